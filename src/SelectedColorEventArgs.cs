/*
 * Event data carrying one chosen color, set at construction and read-only afterwards.
 */
namespace ArtHistoryFlashcards
{
  using System.Windows.Media;

  public class SelectedColorEventArgs : System.EventArgs
  {
    public readonly Color SelectedColor;

    public SelectedColorEventArgs(Color selectedColor)
    {
      SelectedColor = selectedColor;
    }
  }
}
