using System.Windows;
using System.Windows.Controls;

namespace ArtHistoryFlashcards
{
  /// <summary>
  /// The list of card thumbnails: several cards can be selected, and each item is ItemHeight high.
  /// </summary>
  public class CardThumbnailListBox : ListBox
  {
    public static readonly DependencyProperty ItemHeightProperty =
      DependencyProperty.Register("ItemHeight", typeof(double), typeof(CardThumbnailListBox), new PropertyMetadata(127d));

    public CardThumbnailListBox()
    {
      DefaultStyleKey = typeof(CardThumbnailListBox);
      SelectionMode = SelectionMode.Extended;
    }

    public double ItemHeight
    {
      get { return (double)GetValue(ItemHeightProperty); }
      set { SetValue(ItemHeightProperty, value); }
    }
  }
}
