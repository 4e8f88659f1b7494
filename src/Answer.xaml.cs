using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// Asks for the answer to the card shown when timed play reaches it (Settings.AutoPrompt).
    /// </summary>
    public partial class Answer : ChildWindow
    {
        /// <summary>What GetAnswer holds when the window is closed without an answer.</summary>
        private const int NoAnswer = -2;

        /// <summary>
        /// Normal mode: -1 incorrect, 0 correct. Spaced review: 1 fail, 2 OK, 3 good, 4 excellent.
        /// </summary>
        public int GetAnswer { get; private set; }

        /// <param name="playMode">True for normal mode (Correct / Incorrect), false for spaced review.</param>
        public Answer(bool playMode)
        {
            // Starts at NoAnswer so a caller can tell a window closed by Escape or the close
            // button from one closed by an answer button.
            this.InitializeComponent();
            GetAnswer = NoAnswer;
            // Only one button row is visible, so GetAnswer can only become -1 or 0 in normal mode,
            // or 1 to 4 in spaced review.
            NormalModeButtons.Visibility = playMode ? Visibility.Visible : Visibility.Collapsed;
            SpacedModeButtons.Visibility = playMode ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The value is stored before DialogResult closes the window, so the caller always reads
        /// the chosen answer.
        /// </summary>
        private void SetAnswer(int answer)
        {
            GetAnswer = answer;
            this.DialogResult = true;
        }

        private void BtnIncorrect_Click(object sender, RoutedEventArgs e)
        {
            SetAnswer(-1);
        }

        private void BtnCorrect_Click(object sender, RoutedEventArgs e)
        {
            SetAnswer(0);
        }

        private void BtnFail_Click(object sender, RoutedEventArgs e)
        {
            SetAnswer(1);
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            SetAnswer(2);
        }

        private void BtnGood_Click(object sender, RoutedEventArgs e)
        {
            SetAnswer(3);
        }

        private void BtnExcellent_Click(object sender, RoutedEventArgs e)
        {
            SetAnswer(4);
        }

        private void ChildWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes with DialogResult false and leaves GetAnswer at NoAnswer.
            if (e.Key == Key.Escape)
                this.DialogResult = false;
        }
    }
}
