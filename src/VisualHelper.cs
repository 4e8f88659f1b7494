using System.Windows;
using System.Windows.Media;

namespace ArtHistoryFlashcards
{
  /// <summary>
  /// Searches the visual tree.
  /// </summary>
  public static class VisualHelper
  {
    /// <summary>
    /// The first descendant of parent, depth first, that is a T; null if there is none.
    /// </summary>
    public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
    {
      if (parent == null)
        return null;

      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
      {
        DependencyObject child = VisualTreeHelper.GetChild(parent, i);
        T found = child as T ?? FindVisualChild<T>(child);
        if (found != null)
          return found;
      }
      return null;
    }
  }
}
