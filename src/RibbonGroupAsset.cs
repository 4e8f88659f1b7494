/*
 * Ribbon group for the asset chosen in a CardFaceDesigner. It shows its layout only while an
 * element is selected, and it passes the designer and element on to its delete and fit commands.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace ArtHistoryFlashcards
{
    public partial class RibbonGroupAsset : UserControl
    {
        public RibbonGroupAsset()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null element collapses the group. The command resources still receive the null
        /// element, so they always track the latest selection.
        /// </summary>
        public void OnDesignerSelectedElement(CardFaceDesigner designer, FrameworkElement element)
        {
            this.LayoutRoot.Visibility = (element != null) ? Visibility.Visible : Visibility.Collapsed;
            ((DeleteAssetCommand)this.Resources["DeleteAssetCommand"]).Element = element;
            ((DeleteAssetCommand)this.Resources["DeleteAssetCommand"]).Designer = designer;
            ((FitAssetCommand)this.Resources["FitAssetCommand"]).Designer = designer;
            ((FitAssetCommand)this.Resources["FitAssetCommand"]).Element = element;
        }
    }
}
