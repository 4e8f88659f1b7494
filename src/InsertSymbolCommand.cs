/*
 * Writes the command parameter as text into the rich text box stored in the SelectedElement
 * dependency property, replacing the current selection and then focusing that box. The target is
 * read through Element on each execution, so it can be changed at any time; when it is null or not
 * a RichTextBox, executing does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using System.Runtime.CompilerServices;

namespace ArtHistoryFlashcards
{
    public class InsertSymbolCommand: DependencyObject, ICommand
    {
        public static readonly DependencyProperty SelectedElementProperty =
            DependencyProperty.Register("SelectedElement", typeof(FrameworkElement),
                typeof(InsertSymbolCommand), new PropertyMetadata(null, new PropertyChangedCallback(_onElementChanged)));

        public FrameworkElement Element
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return GetValue(SelectedElementProperty) as FrameworkElement;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetValue(SelectedElementProperty, value);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void _onElementChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanExecute(object parameter)
        {
            // Always reports executable, so a bound button stays enabled; whether a rich text box
            // is actually set is only checked in Execute.
            return true;
        }

        public event EventHandler CanExecuteChanged;
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _canExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute(object parameter)
        {
            RichTextBox richTextBox = null;
            while (true)
            {
                richTextBox = Element as RichTextBox;

                if (richTextBox != null)
                {
                    // string.Format turns any parameter into text, and a null parameter becomes an
                    // empty string, which just clears the selection; with no selection the text
                    // goes in at the caret.
                    richTextBox.Selection.Text = string.Format("{0}", parameter);
                    richTextBox.Focus();
                    return;
                }

                return;
            }
        }
    }
}
