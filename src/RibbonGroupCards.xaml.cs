/*
 * Code-behind for a ribbon group that only loads its XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ArtHistoryFlashcards
{
    public partial class RibbonGroupCards : UserControl
    {
        public RibbonGroupCards()
        {
            InitializeComponent();
        }
    }
}
