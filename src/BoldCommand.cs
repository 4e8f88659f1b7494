using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// A command for making text bold. Like UnderlineCommand, it detects the textbox with focus and toggles bold on its selection.
    /// </summary>
    public class BoldCommand : ICommand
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
                // A selection of mixed weights does not equal Bold, so the first click makes all
                // of it bold.
                bool isBold = FontWeights.Bold.Equals(richTextBox.Selection.GetPropertyValue(Inline.FontWeightProperty));
                richTextBox.Selection.ApplyPropertyValue(Inline.FontWeightProperty, isBold ? FontWeights.Normal : FontWeights.Bold);
                // Focus returns to the text box so typing continues in it.
                richTextBox.Focus();
            }
        }
    }
}
