using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// A command for making text italic. Like UnderlineCommand, it detects the textbox with focus and toggles italic on its selection.
    /// </summary>
    public class ItalicCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            RichTextBox richTextBox = FocusManager.GetFocusedElement() as RichTextBox;
            if (richTextBox != null)
            {
                bool isItalic = FontStyles.Italic.Equals(richTextBox.Selection.GetPropertyValue(Inline.FontStyleProperty));
                // A mixed selection does not report Italic, so toggling it makes the whole
                // selection italic rather than normal.
                richTextBox.Selection.ApplyPropertyValue(Inline.FontStyleProperty, isItalic ? FontStyles.Normal : FontStyles.Italic);
                // Focus goes back to the box so the next formatting command can still find it
                // through FocusManager.
                richTextBox.Focus();
            }
        }
    }
}
