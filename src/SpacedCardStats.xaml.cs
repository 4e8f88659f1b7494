/*
 * A user control whose code only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ArtHistoryFlashcards
{
  public partial class SpacedCardStats : UserControl
  {
    public SpacedCardStats()
    {
      InitializeComponent();
    }
  }
}
