/*
 * Offers to load linked images that are still unloaded, and lets the user turn this prompt off.
 */
using System.Windows;
using System.Windows.Controls;

namespace ArtHistoryFlashcards
{
    public partial class LinkedImagesCheck : ChildWindow
    {
        public LinkedImagesCheck()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the prompt only when the setting allows it and at least one linked image asset is
        /// unloaded; otherwise it does nothing.
        /// </summary>
        public static void Check ()
        {
            if (Settings.Instance.CheckLinkedImages && Storage.UnloadedLinkedImageAssets.Count > 0)
            {
                LinkedImagesCheck window = new LinkedImagesCheck();
                window.Show ();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            // Yes and No both save the checkbox as the new CheckLinkedImages value before acting,
            // so unchecking it stops Check from showing the prompt later.
            Settings.Instance.CheckLinkedImages = chkCheckLinkedImages.IsChecked.Value;
            Settings.Instance.Save ();

            // Only Yes opens the linked images window and starts loading the images.
            LinkedImagesWindow window = new LinkedImagesWindow ();
            window.LoadLinkedImages ();

            this.DialogResult = true;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            Settings.Instance.CheckLinkedImages = chkCheckLinkedImages.IsChecked.Value;
            Settings.Instance.Save();

            this.DialogResult = false;
        }
    }
}
