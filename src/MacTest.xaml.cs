/*
 * Plain OK/Cancel child window whose buttons only set DialogResult, which closes the window and
 * tells the caller which button was chosen.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Printing;
using System.Windows.Resources;
using Telerik.Windows.Data;

namespace ArtHistoryFlashcards
{
    public partial class MacTest : ChildWindow
    {
        public MacTest()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // True marks confirmation; the window closes once this is set.
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // False marks cancellation and also closes the window.
            this.DialogResult = false;
        }
    }
}
