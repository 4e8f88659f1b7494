/*
 * Ribbon group for font settings whose content comes entirely from its markup through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;

namespace ArtHistoryFlashcards
{
    public partial class RibbonGroupFont : UserControl
    {
        public RibbonGroupFont()
        {
            InitializeComponent();
        }
    }
}
