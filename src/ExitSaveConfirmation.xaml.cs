/*
 * Offers three exit choices through the shared App.Instance: Yes saves then shuts down, No shuts
 * down without saving, and Cancel or Escape only closes this window so the application keeps
 * running.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ArtHistoryFlashcards
{
    public partial class ExitSaveConfirmation : ChildWindow
    {
        public ExitSaveConfirmation()
        {
            InitializeComponent();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.SaveAndShutdown();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.Shutdown();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing leaves the application running; nothing is saved or shut down.
            this.Close();
        }

        private void ChildWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape takes the same path as Cancel.
            if (e.Key == Key.Escape)
                Close();
        }
    }
}
