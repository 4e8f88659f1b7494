using System.Windows;
using System.Windows.Controls;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// Tells that the trial's 40 cards are used up.
    /// </summary>
    public partial class TrialMode : ChildWindow
    {
        public TrialMode()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void CodeButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
