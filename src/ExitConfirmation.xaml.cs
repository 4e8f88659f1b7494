/*
 * A yes/no dialog. Yes shuts the whole application down through App.Instance; No or Escape only
 * closes this window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ArtHistoryFlashcards
{
    public partial class ExitConfirmation : ChildWindow
    {
        public ExitConfirmation()
        {
            InitializeComponent();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // The application shuts down without setting DialogResult or closing the window first.
            App.Instance.Shutdown();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ChildWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                Close();
        }
    }
}
