/*
 * Code-behind for a card thumbnail list. It exposes the list box's single and multiple selection
 * as card properties. On each selection change it tells the main content to refresh and then
 * redraws a stats panel for the selected card. The panel is hidden when nothing is selected or
 * play mode is on, and a slider scales the item height.
 */
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace ArtHistoryFlashcards
{
  public partial class ThumbnailList : UserControl
  {
    public ThumbnailList()
    {
      InitializeComponent();
    }

    void _card_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      UpdateSpacedCardStats();
    }

    public Card SelectedCard
    {
      get { return ListBoxCardThumbnails.SelectedItem as Card; }
      set
      {
        if (ListBoxCardThumbnails.SelectedItem != value)
          ListBoxCardThumbnails.SelectedItem = value;
      }
    }
    public System.Collections.IList SelectedCards
    {
      get { return ListBoxCardThumbnails.SelectedItems; }
      // Needs at least one item. The first item replaces the whole selection and the rest are then
      // added, so the list ends up selecting these cards.
      set
      {
        ListBoxCardThumbnails.SelectedItem = value[0];
        for (int i = 1;i < value.Count; i++)
        {
          ListBoxCardThumbnails.SelectedItems.Add(value[i]);
        }
      }
    }

    public void ListBoxCardThumbnails_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // The main content is refreshed first, then the stats panel, both reading the list's current
      // selection.
      App.Instance.MainContent .UpdateCardSelection ();
      UpdateSpacedCardStats();
    }

    public void UpdateSpacedCardStats()
    {
      var card = ListBoxCardThumbnails .SelectedItem as Card ;
      if (card == null)
      {
        SpacedCardStats.Visibility = System.Windows.Visibility.Collapsed;
        return;
      }
      if (Settings.Instance.PlayMode)
      {
        SpacedCardStats.Visibility = System.Windows.Visibility.Collapsed;
        return;
      }
      SpacedCardStats.Visibility = System.Windows.Visibility.Visible;
      SpacedCardStats.StatStatus.Text =card .SpacedStatus ;
      // The interval gets a day suffix, so IV 3 shows "3d", and a missing date shows "none".
      SpacedCardStats.StatInterval .Text = card .IV .ToString () + "d";
      if (card.LastViewed.HasValue)
        SpacedCardStats.StatLast.Text = card.LastViewed.Value.ToShortDateString();
      else
        SpacedCardStats.StatLast.Text = "none";
      if (card.NextView.HasValue)
        SpacedCardStats.StatNext.Text =card .NextView.Value .ToShortDateString ();
      else
        SpacedCardStats.StatNext.Text = "none";
    }

    private void SliderThumbnailSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        // Height shrinks as the slider value rises: 0 gives 127, 0.25 gives 95.25 and 1 gives 0.
        ListBoxCardThumbnails.ItemHeight = 127d * (1.0 - e.NewValue);
    }
  }
}
