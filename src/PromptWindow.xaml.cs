/*
 * A text prompt dialog. OK, or Enter in the answer box, accepts; Cancel, or Escape there, rejects.
 * Question and Answer pass text through to the window's two text controls.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// Asks a question; Answer is the text typed, or null when cancelled.
    /// </summary>
    public partial class PromptWindow : ChildWindow
    {
        public PromptWindow()
        {
            InitializeComponent();
        }

        public string Question
        {
            get { return QuestionText.Text; }
            set { QuestionText.Text = value; }
        }

        public string Answer
        {
            // DialogResult is a nullable bool, so the text comes back only when it is exactly
            // true; while the window is open (null) or after a cancel, the result is null.
            get { return DialogResult == true ? AnswerText.Text : null; }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Only Enter and Escape act; releasing any other key in the answer box does nothing.
        /// </summary>
        private void AnswerText_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                DialogResult = true;
            }
            else if (e.Key == Key.Escape)
            {
                DialogResult = false;
            }
        }
    }
}
