using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// A command for underlining text. It can be used independetly of any textbox. It will automaticaly detect the textbox with
    /// focus and use it for applying underlining. To add this command, drag the XAML to the container in which you wish to add it to.
    /// </summary>
    public class UnderlineCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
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

        public void Execute(object parameter)
        {
            RichTextBox richTextBox = null;
            while (true)
            {
                // Only a focused RichTextBox is acted on; with anything else focused the command
                // does nothing.
                richTextBox = FocusManager.GetFocusedElement() as RichTextBox;

                if (richTextBox == null)
                {
                    return;
                }
                else if (richTextBox.Selection.GetPropertyValue(Inline.TextDecorationsProperty) != null)
                {
                    // Any decoration, or mixed decorations across the selection, counts as set, so
                    // this toggle clears every decoration, strikethrough included, not only
                    // underline.
                    richTextBox.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, null);
                    richTextBox.Focus();
                    return;
                }
                else
                {
                    // With an empty selection the underline applies to text typed next at the
                    // caret.
                    richTextBox.Selection.ApplyPropertyValue(Inline.TextDecorationsProperty, TextDecorations.Underline);
                    richTextBox.Focus();
                    return;
                }
            }
        }
    }
}
