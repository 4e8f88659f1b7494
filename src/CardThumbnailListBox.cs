/*
 * A ListBox of card thumbnails that allows extended multi-selection. It binds the height of every
 * item container to its own ItemHeight property and marks each container as both a drag source and
 * a drop target for the drag-and-drop manager.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.DragDrop;

namespace ArtHistoryFlashcards
{
  /// <summary>
  /// The list of card thumbnails: several cards can be selected, and each item is ItemHeight high.
  /// </summary>
  public class CardThumbnailListBox : ListBox
  {
    /// <summary>
    /// Defaults to 127. Items are bound to this value, so changing it resizes existing items as
    /// well as new ones.
    /// </summary>
    public static readonly DependencyProperty ItemHeightProperty =
      DependencyProperty.Register("ItemHeight", typeof(double), typeof(CardThumbnailListBox), new PropertyMetadata(127d));

    public CardThumbnailListBox()
    {
      // Makes the control pick up a style keyed by its own type rather than the plain ListBox
      // style.
      DefaultStyleKey = typeof(CardThumbnailListBox);
      SelectionMode = SelectionMode.Extended;
    }

    protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
    {
      // The base sets the container up first. Height is then bound to ItemHeight with this list as
      // the source, so the binding follows later changes.
      base.PrepareContainerForItemOverride(element, item);
      ((FrameworkElement)element).SetBinding(HeightProperty, new Binding("ItemHeight") { Source = this });
      RadDragAndDropManager.SetAllowDrag(element, true);
      RadDragAndDropManager.SetAllowDrop(element, true);
    }

    public double ItemHeight
    {
      get { return (double)GetValue(ItemHeightProperty); }
      set { SetValue(ItemHeightProperty, value); }
    }
  }
}
