using System.Windows.Controls;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// A pane that a ScaleControl inside it fits itself to.
    /// </summary>
    public class PaneView : ContentControl
    {
    }
}
