/*
 * A child window whose code only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ArtHistoryFlashcards
{
    public partial class FormatCardsProgress : ChildWindow
    {
        public FormatCardsProgress()
        {
            InitializeComponent();
        }
    }
}
