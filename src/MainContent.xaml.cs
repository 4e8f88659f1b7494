/*
 * Hosts the flashcard editor: the card set picked in the storage browser is copied into an
 * ObservableCollection that feeds the thumbnail list, and the front and back face designers show
 * the canvases of the selected card. OnCardsCollectionChanged writes single adds and removes on
 * that collection back to the loaded card set. Code that updates the card set itself detaches that
 * handler around its own collection edits so a change is not applied twice.
 * focusedCardFaceDesigner decides which face gets inserted elements and ribbon font commands. The
 * control also reorders thumbnails by buttons or drag and drop, moves cards to another set, and
 * starts or ends play through the curtain storyboards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ArtHistoryCore;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Animation;
using Telerik.Windows.Controls.DragDrop;

namespace ArtHistoryFlashcards
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Card set being edited, or null when none is chosen; UpdateCardEditor sets IsLoaded false
        /// on the old set and true on the new one.
        /// </summary>
        private CardSet loadedCardSet;
        /// <summary>
        /// Column width in pixels saved when the storage pane is hidden and restored when it is
        /// shown; the constructor sets the starting value.
        /// </summary>
        private double? lastWidthStorageBrowser;
        /// <summary>
        /// True only while UpdateData swaps ItemsSource, so UpdateCardSelection does not pick a
        /// card on its own during the swap.
        /// </summary>
        private bool suppressCardSelection;
        /// <summary>
        /// The RichTextBox whose SelectionChanged this control is subscribed to, so the
        /// subscription can be removed when another element is selected.
        /// </summary>
        private RichTextBox selectedRichTextBox;
        /// <summary>
        /// Non-null only while a play session is on screen; IsPlaying tests this field.
        /// </summary>
        private PlayControl playControl;
        private List<SolidColorBrush> fontColors;
        /// <summary>
        /// Editable copy of loadedCardSet.Cards bound as the thumbnail ItemsSource; while
        /// OnCardsCollectionChanged is attached, adds and removes on it reach the card set.
        /// </summary>
        private ObservableCollection<Card> cardCollection;
        /// <summary>
        /// Keeps the license window opened from the trial dialog.
        /// </summary>
        private LicenseCode licenseCode;
        /// <summary>
        /// Which card sets to play, saved by StartPlay and read when the curtain-in storyboard
        /// completes.
        /// </summary>
        private PlayMode playMode;

        public MainContent()
        {
            InitializeComponent();

            // The storage column's starting width becomes the width to restore if the pane is
            // hidden before it was ever resized.
            lastWidthStorageBrowser = ColumnDefinitionStorage.Width.Value;
            fontColors = StockSolidBrushes.Brushes.ToList();
            // The front designer starts focused, so inserts and the CardFaceDesigner property have
            // a target before either pane is clicked.
            focusedCardFaceDesigner = DesignerFront;

            DesignerFront.ThumbnailChanged += OnFrontThumbnailChanged;
            DesignerBack.ThumbnailChanged += OnBackThumbnailChanged;
            DesignerFront.SelectedElementChanged += OnFrontSelectedElementChanged;
            DesignerBack.SelectedElementChanged += OnBackSelectedElementChanged;
            StorageBrowser.SelectedCardSetChanged += StorageBrowser_SelectedCardSetChanged;
            ColorPicker.SelectedBrushChanged += ColorPicker_SelectedBrushChanged;
            ColorPicker.DropDownClosed += ColorPicker_DropDownClosed;

            // The thumbnail list box becomes both drag source and drop target, so cards can be
            // reordered by dragging through the four handlers below.
            var cardThumbnails = ThumbnailList.ListBoxCardThumbnails;
            RadDragAndDropManager.SetAllowDrop(cardThumbnails, true);
            RadDragAndDropManager.AddDragQueryHandler(cardThumbnails, OnDragQuery);
            RadDragAndDropManager.AddDragInfoHandler(cardThumbnails, OnDragInfo);
            RadDragAndDropManager.AddDropQueryHandler(cardThumbnails, OnDropQuery);
            RadDragAndDropManager.AddDropInfoHandler(cardThumbnails, OnDropInfo);

            // The toolbar is reached through App.Instance.MainPage only once the control is
            // loaded; removing the handlers before adding them keeps a single subscription even if
            // Loaded is raised more than once.
            Loaded += (sender, e) =>
            {
                var storagePane = App.Instance.MainPage.ToolBar.BtnShowHideStoragePane;
                storagePane.Checked -= OnShowStorageBrowser;
                storagePane.Unchecked -= OnHideStorageBrowser;
                storagePane.Checked += OnShowStorageBrowser;
                storagePane.Unchecked += OnHideStorageBrowser;
            };
        }

        /// <summary>
        /// Returns the designer that last received a click or a selection.
        /// </summary>
        public CardFaceDesigner CardFaceDesigner
        {
            get
            {
                return focusedCardFaceDesigner;
            }
        }

        private void OnShowStorageBrowser(object sender, RoutedEventArgs e) {
            ShowStorageBrowser(true);
        }

        private void OnHideStorageBrowser(object sender, RoutedEventArgs e) {
            ShowStorageBrowser(false);
        }

        /// <summary>
        /// Delete hands all selected thumbnails to the DeleteCardCommand resource.
        /// </summary>
        private void CardThumbnails_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Delete)
            {
                (Resources["DeleteCardCommand"] as DeleteCardCommand).Execute(ThumbnailList.ListBoxCardThumbnails.SelectedItems);
            }
        }

        /// <summary>
        /// Clicking a pane focuses its designer and clears the selection on the other face.
        /// </summary>
        private void CardBackFacePane_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            ChangeFocusedCardFaceDesigner(DesignerBack);
        }

        private void CardFrontPane_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            ChangeFocusedCardFaceDesigner(DesignerFront);
        }

        /// <summary>
        /// The clip follows the pane size so the card canvas draws only inside the pane.
        /// </summary>
        private void CardFrontPane_SizeChanged(object sender, SizeChangedEventArgs e) {
            ResizeFrontCardClip(e.NewSize);
        }

        private void CardBackFacePane_SizeChanged(object sender, SizeChangedEventArgs e) {
            ResizeBackCardClip(e.NewSize);
        }

        /// <summary>
        /// Clip rectangle starts at the pane origin and covers its full width and height.
        /// </summary>
        private void ResizeFrontCardClip(Size size) {
            FrontClipRect.Rect = new Rect(0, 0, size.Width, size.Height);
        }

        private void ResizeBackCardClip(Size size) {
            BackClipRect.Rect = new Rect(0, 0, size.Width, size.Height);
        }

        /// <summary>
        /// The handler is detached, so only the bound list gains the card and the card set is not
        /// updated here.
        /// </summary>
        public void AddCard(Card card) {
            cardCollection.CollectionChanged -= OnCardsCollectionChanged; // Suppress updates
            cardCollection.Add(card);
            cardCollection.CollectionChanged += OnCardsCollectionChanged; // Resume updates
        }

        /// <summary>
        /// Set in UpdateCardSelection while a card is selected and cleared in UpdateData; when the
        /// selection becomes empty, the card at this position is selected again.
        /// </summary>
        private int? selectedCardIndex = null; // Index of a card that should be selected after the next card set update

        /// <summary>
        /// When the storage browser reports 40 or more cards in total, no card is added: a
        /// TrialMode dialog is shown, and closing it with a true result opens the LicenseCode
        /// window. Otherwise loadedCardSet, which must not be null, creates the card and it is
        /// appended to the list.
        /// </summary>
        public void AddCard() {
            int totalCardcount = StorageBrowser.TotalCardCount;
            if (totalCardcount >= 40)
            {
                var trialMessage = new TrialMode();
                trialMessage.Closed += (sender, e) =>
                {
                    if (trialMessage.DialogResult == true)
                    {
                        licenseCode = new LicenseCode();
                        licenseCode.Show();
                    }
                };
                trialMessage.Show();
                return;
            }

            // The card set already holds the new card, so the list add runs with the handler
            // detached to avoid adding it a second time.
            var newCard = loadedCardSet.AddCard();
            cardCollection.CollectionChanged -= OnCardsCollectionChanged; // Suppress updates
            cardCollection.Add(newCard);
            cardCollection.CollectionChanged += OnCardsCollectionChanged; // Resume updates
            // Selecting and scrolling are deferred so the list box can first create a container
            // for the new item.
            Dispatcher.BeginInvoke(() =>
            {
                ThumbnailList.ListBoxCardThumbnails.SelectedItem = newCard;
                ThumbnailList.ListBoxCardThumbnails.ScrollIntoView(newCard);
            });
        }

        /// <summary>
        /// After OK in the confirmation box, each card leaves both the bound list and the card set.
        /// The list's SelectionChanged handler is detached during the loop, and UpdateCardSelection
        /// then runs once for the final state.
        /// </summary>
        public void DeleteCards(IList cards) {
            if (MessageBox.Show(string.Format("Delete {0} card(s)? This cannot be undone.", cards.Count), "Delete warning", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Cards are copied first because the argument is usually the list box's
                // SelectedItems, which changes as cards are removed.
                var cardsToDelete = new List<Card>(cards.Cast<Card>());
                ThumbnailList.ListBoxCardThumbnails.SelectionChanged -= ThumbnailList.ListBoxCardThumbnails_SelectionChanged; // Suppress updates
                foreach (var card in (cardsToDelete))
                {
                    // The card set is updated directly on the next lines, so the handler is
                    // detached to stop a second RemoveCard.
                    cardCollection.CollectionChanged -= OnCardsCollectionChanged; // Suppress updates

                    cardCollection.Remove(card);
                    
                    loadedCardSet.RemoveCard(card);

                    cardCollection.CollectionChanged += OnCardsCollectionChanged; // Resume updates
                }
                ThumbnailList.ListBoxCardThumbnails.SelectionChanged += ThumbnailList.ListBoxCardThumbnails_SelectionChanged; // Resume updates
                // With no selection left, UpdateCardSelection selects the card now at the last
                // remembered index, or the last card.
                UpdateCardSelection();
                UpdateThumbnailStagingArea();
            }
        }

        /// <summary>
        /// Moves every selected card one step down. moveCards orders them bottom-most first, so
        /// each card moves into a spot already vacated. Example: cards at 2 and 3 in a list of five
        /// are handled as 3 then 2 and end at 3 and 4.
        /// </summary>
        private void moveCardDown() {
            if (ThumbnailList.SelectedCard == null)
            {
                return;
            }

            var selectedCards = new Card[ThumbnailList.SelectedCards.Count];
            ThumbnailList.SelectedCards.CopyTo(selectedCards, 0);
            moveCards(selectedCards, true);

            // After the reverse, the first element is the lowest card; if it is already last,
            // nothing moves.
            if (cardCollection.IndexOf(selectedCards[0]) == cardCollection.Count - 1)
            {
                return;
            }

            foreach (var card in selectedCards)
            {
                var index = cardCollection.IndexOf(card);
                // The handler stays attached here, so this remove and the insert below each reach
                // the card set, and the insert passes its new index.
                cardCollection.Remove(card);


                // After the removal, index + 1 equals Count when the card goes to the end, so it
                // is appended.
                if (index + 1 == cardCollection.Count)
                {
                    cardCollection.Add(card);
                }
                else
                {
                    cardCollection.Insert(index + 1, card);
                }
            }
            // Removing the cards cleared their selection, so the same cards are selected again.
            ThumbnailList.SelectedCards = selectedCards;
        }

        /// <summary>
        /// Sorts the array in place by Card.Index, but only when some adjacent pair is out of
        /// order; moving down then reverses it. Example: indices 4, 1, 3 become 1, 3, 4, then 4, 3,
        /// 1 for a move down. An empty or single-card array is left as it is.
        /// </summary>
        private void moveCards(Card[] cardArray, bool isMovingDown) {
            bool sortNeeded = false;
            for (int i = 0; i < cardArray.Count() - 1; i++)
            {
                if (cardArray[i].Index > cardArray[i + 1].Index)
                {
                    sortNeeded = true;
                    break;
                }
            }
            if (sortNeeded)
            {
                var sortArray = cardArray.OrderBy(x => x.Index).ToArray();
                int count = 0;
                foreach (var card in sortArray)
                {
                    cardArray[count] = card;
                    count++;
                }
            }

            if (isMovingDown)
                Array.Reverse(cardArray);
        }

        /// <summary>
        /// Moves every selected card one step up, top-most first, so each card moves into a spot
        /// already freed. Example: cards at 1 and 2 end at 0 and 1.
        /// </summary>
        private void moveCardUp() {
            if (ThumbnailList.SelectedCard == null)
            {
                return;
            }

            var selectedCards = new Card[ThumbnailList.SelectedCards.Count];
            ThumbnailList.SelectedCards.CopyTo(selectedCards, 0);

            moveCards(selectedCards, false);

            var index = cardCollection.IndexOf(selectedCards[0]);
            // If the top-most selected card is already first, none of the cards move.
            if (index == 0)
            {
                return;
            }
            
            foreach (var card in selectedCards)
            {
                // The index is looked up again for each card because earlier moves shift the
                // positions.
                index = cardCollection.IndexOf(card);
                cardCollection.Remove(card);

                cardCollection.Insert(index - 1, card);
            }
            
            ThumbnailList.SelectedCards = selectedCards;
        }

        /// <summary>
        /// Clicking the empty-editor placeholder adds a card, subject to the same limit as AddCard.
        /// </summary>
        private void TextBlockCardViewPlaceholder_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            AddCard();
        }

        private void StoryboardHideStorage_Completed(object sender, EventArgs e) {}

        private void StoryboardShowStorage_Completed(object sender, EventArgs e) {}

        private void GridSplitter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {}

        /// <summary>
        /// Hiding saves the current width before the column is set to 0, so showing it again
        /// restores that width instead of 0; the splitter is hidden along with the pane.
        /// </summary>
        private void ShowStorageBrowser(bool show) {
            if (show)
            {
                if (StorageBrowser == null)
                    return;
                ColumnDefinitionStorage.Width = new GridLength(lastWidthStorageBrowser.Value, GridUnitType.Pixel);
                GridSplitter.Visibility = Visibility.Visible;
            }
            else
            {
                lastWidthStorageBrowser = ColumnDefinitionStorage.Width.Value;
                ColumnDefinitionStorage.Width = new GridLength(0, GridUnitType.Pixel);
                GridSplitter.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Designer that receives inserted elements and font or color changes.
        /// </summary>
        private CardFaceDesigner focusedCardFaceDesigner;

        /// <summary>
        /// Only one face keeps a selected element: the old designer's selection is cleared before
        /// the focus moves. Nothing changes when the same designer is passed again.
        /// </summary>
        private void ChangeFocusedCardFaceDesigner(CardFaceDesigner cardFaceDesigner)
        {
            if (focusedCardFaceDesigner != cardFaceDesigner)
            {
                if (focusedCardFaceDesigner != null)
                {
                    // Clear the selection in the previous CardFaceDesigner.
                    focusedCardFaceDesigner.SelectedElement = null;
                }

                focusedCardFaceDesigner = cardFaceDesigner;
            }
        }

        private void DesignerFront_Drop(object sender, DragEventArgs e)
        {
            DesignerDrop(sender as CardFaceDesigner, e);
        }

        private void DesignerBack_Drop(object sender, DragEventArgs e)
        {
            DesignerDrop(sender as CardFaceDesigner, e);
        }
        
        /// <summary>
        /// Each dropped file goes to the designer it was dropped on: images become image assets,
        /// media files become media players, and other extensions are skipped. Each file is opened
        /// for reading and the stream is passed on.
        /// </summary>
        private void DesignerDrop(CardFaceDesigner designer, DragEventArgs e)
        {
            var files = e.Data.GetData(DataFormats.FileDrop) as FileInfo[];
            foreach (FileInfo f in files)
            {
                if (isImageExtension(f.Extension))
                    ImportImage(f.OpenRead(), designer);
                else if (isMediaExtension(f.Extension))
                    ImportMediaPlayer(f.OpenRead(), designer);
            }
        }

        /// <summary>
        /// Takes the extension with its leading dot and compares it without case, so ".PNG" matches
        /// ".png".
        /// </summary>
        private bool isImageExtension(string s)
        {
            return s.Equals(".png", StringComparison.CurrentCultureIgnoreCase) ||
                s.Equals(".jpg", StringComparison.CurrentCultureIgnoreCase) ||
                s.Equals(".jpeg", StringComparison.CurrentCultureIgnoreCase);
        }
        
        /// <summary>
        /// Same dot-prefixed, case-insensitive check as the image test, for the audio and video
        /// types accepted here.
        /// </summary>
        private bool isMediaExtension(string s)
        {
            return s.Equals(".mp3", StringComparison.CurrentCultureIgnoreCase) ||
                s.Equals(".wav", StringComparison.CurrentCultureIgnoreCase) ||
                s.Equals(".wmv", StringComparison.CurrentCultureIgnoreCase);
        }

        private void OnFrontThumbnailChanged(ImageSource thumbnail) {
            UpdateCardFaceThumbnail(thumbnail, true);
        }

        private void OnBackThumbnailChanged(ImageSource thumbnail) {
            UpdateCardFaceThumbnail(thumbnail, false);
        }

        /// <summary>
        /// Stores a designer's new thumbnail on the matching face of the selected card and marks
        /// both face and card dirty. Nothing happens when no card is selected.
        /// </summary>
        private void UpdateCardFaceThumbnail(ImageSource thumbnail, bool frontFace) {
            if (ThumbnailList.ListBoxCardThumbnails.SelectedItem != null)
            {
                CardFace face = frontFace ? ThumbnailList.SelectedCard.FrontFace : ThumbnailList.SelectedCard.BackFace;
                face.Thumbnail = thumbnail;
                face.IsDirty = true;
                ThumbnailList.SelectedCard.IsDirty = true;
            }
        }

        private void OnFrontSelectedElementChanged(FrameworkElement fe) {
            SelectedElementChanged(DesignerFront, fe);
        }

        private void OnBackSelectedElementChanged(FrameworkElement fe) {
            SelectedElementChanged(DesignerBack, fe);
        }

        /// <summary>
        /// The designer is focused first because UpdateSelectedRichTextBox reads the focused
        /// designer's selected element; then the insert and asset ribbon groups are told about the
        /// new selection.
        /// </summary>
        private void SelectedElementChanged(CardFaceDesigner designer, FrameworkElement fe) {
            ChangeFocusedCardFaceDesigner(designer);
            UpdateSelectedRichTextBox();
            RibbonGroupInsert.OnSelectedElementChanged(fe);
            RibbonGroupAsset.OnDesignerSelectedElement(designer, fe);
        }

        private void RichTextBox_SelectionChanged(object sender, RoutedEventArgs e) {
            UpdateFontControls();
        }

        /// <summary>
        /// Moves the SelectionChanged subscription to the newly selected element if it is a
        /// RichTextBox. The font group is shown only for such a box, and the font controls are
        /// refreshed either way.
        /// </summary>
        private void UpdateSelectedRichTextBox() {
            if (selectedRichTextBox != null)
            {
                selectedRichTextBox.SelectionChanged -= RichTextBox_SelectionChanged;
            }

            selectedRichTextBox = focusedCardFaceDesigner.SelectedElement as RichTextBox;

            if (selectedRichTextBox != null)
            {
                selectedRichTextBox.SelectionChanged += RichTextBox_SelectionChanged;
                GroupFont.Visibility = Visibility.Visible;
            }
            else
            {
                GroupFont.Visibility = Visibility.Collapsed;
            }

            UpdateFontControls();
        }

        /// <summary>
        /// Makes the ribbon font controls match the current text selection. GetPropertyValue gives
        /// a non-typed value when the selection mixes formats, so the type checks leave the toggles
        /// unchecked and the other controls keep their previous values.
        /// </summary>
        private void UpdateFontControls() {
            if (selectedRichTextBox == null)
            {
                btnBold.IsChecked = false;
                btnItalic.IsChecked = false;
                btnUnderline.IsChecked = false;
                return;
            }

            var selection = selectedRichTextBox.Selection;

            btnBold.IsChecked = selection.GetPropertyValue(Inline.FontWeightProperty) is FontWeight
                && (FontWeight)selection.GetPropertyValue(Inline.FontWeightProperty) == FontWeights.Bold;
            btnItalic.IsChecked = selection.GetPropertyValue(Inline.FontStyleProperty) is FontStyle
                && (FontStyle)selection.GetPropertyValue(Inline.FontStyleProperty) == FontStyles.Italic;
            btnUnderline.IsChecked = selection.GetPropertyValue(Inline.TextDecorationsProperty) is TextDecorationCollection
                && selection.GetPropertyValue(Inline.TextDecorationsProperty) == (object)TextDecorations.Underline;

            var font = selection.GetPropertyValue(Inline.FontFamilyProperty) as FontFamily;
            if (font != null)
            {
                // The font item is matched by its Tag against FontFamily.Source; when no item
                // matches, FirstOrDefault gives null and the combo box selection is cleared.
                CBoxFonts.SelectedItem = CBoxFonts.Items.Cast<ComboBoxItem>().Where(item => (string)item.Tag == font.Source).FirstOrDefault();
            }

            var fontSize = selection.GetPropertyValue(Inline.FontSizeProperty) as double?;
            if (fontSize.HasValue)
            {
                cmbFontSizes.SelectedItem = fontSize.Value;
            }

            var foreground = selection.GetPropertyValue(Inline.ForegroundProperty) as SolidColorBrush;
            if (foreground != null)
            {
                // The picker handler is detached while its brush is set, so showing the current
                // color does not apply it back to the text.
                ColorPicker.SelectedBrushChanged -= ColorPicker_SelectedBrushChanged;
                ColorPicker.SelectedBrush = foreground;
                ColorPicker.SelectedBrushChanged += ColorPicker_SelectedBrushChanged;
            }
        }

        /// <summary>
        /// Adds the element to the given designer, or to the focused one when none is passed,
        /// selects it, and marks the selected card dirty. A card must be selected.
        /// </summary>
        private void AddElement(FrameworkElement element, CardFaceDesigner designer = null) {
            if (designer == null)
            {
                designer = focusedCardFaceDesigner;
            }

            designer.Add(element);
            designer.SelectedElement = element;
            ThumbnailList.SelectedCard.IsDirty = true;
        }

        /// <summary>
        /// New text boxes are 200 by 100 with a transparent background; an RTBController is built
        /// around the box and not kept in a field here.
        /// </summary>
        public void OnInsertTextBox() {
            var textBox = new RichTextBox();
            textBox.Width = 200;
            textBox.Height = 100;
            textBox.Background = new SolidColorBrush(Colors.Transparent);
            textBox.BorderBrush = new SolidColorBrush(Colors.LightGray);
            textBox.BorderThickness = new Thickness(0);
            new RTBController(textBox);
            AddElement(textBox, null);
        }

        /// <summary>
        /// The stream's content is imported into Storage under a new GUID name. If that import
        /// fails, no element is added; otherwise the image asset refers to the stored file instead
        /// of a URL.
        /// </summary>
        public void ImportImage(Stream s, CardFaceDesigner designer = null) {
            string fileName = Guid.NewGuid().ToString();
            if (!Storage.ImportFile(s, fileName))
            {
                return;
            }

            var image = new ImageAsset(null, fileName);
            image.Width = 200;
            image.Height = 120;
            AddElement(image, designer);
        }

        /// <summary>
        /// The URL form passes the address and no stored file name, the reverse of ImportImage.
        /// </summary>
        public void ImportImageAsset(string url, CardFaceDesigner designer = null) {
            var image = new ImageAsset(url, null);
            image.Width = 200;
            image.Height = 120;
            AddElement(image, designer);
        }

        /// <summary>
        /// The player is built with the GUID name before the import, and it is discarded when
        /// Storage.ImportFile fails.
        /// </summary>
        private void ImportMediaPlayer(Stream s, CardFaceDesigner designer = null) {
            string fileName = Guid.NewGuid().ToString();
            var mediaPlayer = new MediaPlayer(fileName);
            mediaPlayer.Width = 256;
            mediaPlayer.Height = 192;
            if (!Storage.ImportFile(s, fileName))
            {
                return;
            }

            AddElement(mediaPlayer, designer);
        }

        /// <summary>
        /// A cancelled dialog returns null, and then nothing is inserted.
        /// </summary>
        public void OnInsertMediaFromFile() {
            var stream = BrowseForFile("Unreadable filter|*.*");
            if (stream != null)
            {
                ImportMediaPlayer(stream, null);
            }
        }

        /// <summary>
        /// The prompt is not awaited; the answer is handled in MediaUrlPrompt_Closed.
        /// </summary>
        public void OnInsertMediaFromUrl() {
            var prompt = new PromptWindow();
            prompt.Title = "UnreadableMediaUrlTitle";
            prompt.Question = "UnreadableMediaUrlQuestion";
            prompt.Closed += MediaUrlPrompt_Closed;
            prompt.Show();
        }

        public void OnInsertImageFromFile() {
            using (var stream = BrowseForFile("Unreadable filter|*.*"))
            {
                if (stream != null)
                {
                    ImportImage(stream, null);
                }
            }
        }

        public void OnInsertImageFromUrl() {
            var prompt = new PromptWindow();
            prompt.Title = "UnreadableImageUrlTitle";
            prompt.Question = "UnreadableImageUrlQuestion";
            prompt.Closed += ImageUrlPrompt_Closed;
            prompt.Show();
        }

        /// <summary>
        /// An empty or whitespace answer adds nothing; otherwise the text is accepted as a relative
        /// or absolute URI for a 256 by 192 player.
        /// </summary>
        private void MediaUrlPrompt_Closed(object sender, EventArgs e) {
            string url = (sender as PromptWindow).Answer;
            if (string.IsNullOrWhiteSpace(url))
            {
                return;
            }

            AddElement(new MediaPlayer(new Uri(url, UriKind.RelativeOrAbsolute)) { Width = 256, Height = 192 }, null);
        }

        private void ImageUrlPrompt_Closed(object sender, EventArgs e) {
            string url = (sender as PromptWindow).Answer;
            if (!string.IsNullOrWhiteSpace(url))
            {
                ImportImageAsset(url, null);
            }
        }

        /// <summary>
        /// Applies the size to the text selection of the RichTextBox selected in the focused
        /// designer, then gives that box keyboard focus again. It does nothing when no text box is
        /// selected.
        /// </summary>
        private void ApplyFontSize(double size) {
            if (focusedCardFaceDesigner == null)
            {
                return;
            }

            var textBox = focusedCardFaceDesigner.SelectedElement as RichTextBox;
            if (textBox == null)
            {
                return;
            }

            textBox.Selection.ApplyPropertyValue(Inline.FontSizeProperty, size);
            textBox.Focus();
        }

        /// <summary>
        /// Same path as ApplyFontSize, for the font family.
        /// </summary>
        private void ApplyFontFamily(FontFamily fontFamily) {
            if (focusedCardFaceDesigner == null)
            {
                return;
            }

            var textBox = focusedCardFaceDesigner.SelectedElement as RichTextBox;
            if (textBox == null)
            {
                return;
            }

            textBox.Selection.ApplyPropertyValue(Inline.FontFamilyProperty, fontFamily);
            textBox.Focus();
        }

        /// <summary>
        /// The filter uses the dialog's "label|pattern" form. The result is null when the dialog is
        /// cancelled; otherwise it is an open read stream owned by the caller.
        /// </summary>
        public static FileStream BrowseForFile(string extension) {
            FileStream stream = null;
            var dialog = new OpenFileDialog();
            dialog.Multiselect = false;
            dialog.Filter = extension;
            if (dialog.ShowDialog() == true)
            {
                stream = dialog.File.OpenRead();
            }
            return stream;
        }

        /// <summary>
        /// Each font item keeps its family name in Tag, and a FontFamily is built from that name.
        /// </summary>
        private void cmbFonts_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.AddedItems.Count > 0)
            {
                ApplyFontFamily(new FontFamily((string)(e.AddedItems[0] as ComboBoxItem).Tag));
            }
        }

        /// <summary>
        /// The new size comes from SelectedValue, which must be a double.
        /// </summary>
        private void cmbFontSizes_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (e.AddedItems.Count > 0)
            {
                ApplyFontSize((double)cmbFontSizes.SelectedValue);
            }
        }

        /// <summary>
        /// Applies the first newly selected brush as the text color of the focused designer's
        /// selected RichTextBox.
        /// </summary>
        private void CBoxFontColors_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (focusedCardFaceDesigner == null)
            {
                return;
            }

            var textBox = focusedCardFaceDesigner.SelectedElement as RichTextBox;
            if (textBox == null)
            {
                return;
            }

            textBox.Selection.ApplyPropertyValue(Inline.ForegroundProperty, (Brush)e.AddedItems[0]);
            textBox.Focus();
        }

        private void MediaElement_Opened(object sender, RoutedEventArgs e) {}

        /// <summary>
        /// Once the element is loaded, it gets a fixed absolute source and starts playing.
        /// </summary>
        private void MediaElement_Loaded(object sender, RoutedEventArgs e) {
            (sender as MediaElement).Source = new Uri("http://placeholder.example/media");
            (sender as MediaElement).Play();
        }

        private void MediaElement_Ended(object sender, RoutedEventArgs e) {}

        private void BtnBrowse_Click(object sender, RoutedEventArgs e) {
            using (var stream = BrowseForFile("Unreadable filter|*.*"))
            {
            }
        }

        /// <summary>
        /// Syncs the editor with the thumbnail selection and points the delete command at the
        /// selected items. With a selection, the designers show the canvases of the primary
        /// selected card. Without one, the canvases are detached and a card is picked automatically
        /// unless suppressed. Example: if the last card of five, at index 4, is deleted,
        /// ElementAtOrDefault(4) is null and the new last card is selected.
        /// </summary>
        public void UpdateCardSelection()
        {
            Card selectedCard = ThumbnailList.ListBoxCardThumbnails.SelectedItem as Card;
            var selectedCount = ThumbnailList.ListBoxCardThumbnails.SelectedItems.Count;
            (Resources["DeleteCardCommand"] as DeleteCardCommand).SelectedCards = ThumbnailList.ListBoxCardThumbnails.SelectedItems;

            if (selectedCount > 0)
            {
                // Remembered so a later empty selection can return to the same position.
                selectedCardIndex = ThumbnailList.ListBoxCardThumbnails.SelectedIndex;
                CardViewPlaceholder.Visibility = Visibility.Collapsed;
                CardView.Visibility = Visibility.Visible;
                DesignerFront.Canvas = selectedCard.FrontFace.Canvas;
                DesignerBack.Canvas = selectedCard.BackFace.Canvas;
                return;
            }

            DesignerFront.Canvas = null;
            DesignerBack.Canvas = null;

            var cards = loadedCardSet == null ? null : loadedCardSet.Cards;
            if (!suppressCardSelection && cards != null && cards.Count > 0)
            {
                ThumbnailList.ListBoxCardThumbnails.SelectedItem = (selectedCardIndex.HasValue ? cards.ElementAtOrDefault(selectedCardIndex.Value) : null)
                    ?? cards.Last();
                return;
            }

            // Reached only when no card can be shown: no set, an empty set, or selection
            // suppressed.
            CardViewPlaceholder.Visibility = Visibility.Visible;
            CardView.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Writes list changes back to the card set. For an add, the first new item goes in at
        /// NewStartingIndex, so the set's order matches the list; for a remove, the first old item
        /// is removed. Other actions are ignored, and only adds refresh the displayed indices.
        /// </summary>
        private void OnCardsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    loadedCardSet.AddCard(e.NewItems[0] as Card, e.NewStartingIndex, false);
                    UpdateThumbnailStagingArea();
                    break;
                case NotifyCollectionChangedAction.Remove:
                    loadedCardSet.RemoveCard(e.OldItems[0] as Card);
                    break;
                default:
                    return;
            }
        }

        private void StorageBrowser_SelectedCardSetChanged(object sender, SelectedCardSetChangedEventArgs e)
        {
            UpdateCardEditor(e.CardSet, e.SelectFirstCard);
        }

        /// <summary>
        /// Switches the editor to another card set, which may be null. The old set's IsLoaded is
        /// cleared before the reference is replaced.
        /// </summary>
        private void UpdateCardEditor(CardSet cardSet, bool selectFirstCard)
        {
            if (loadedCardSet != null)
            {
                loadedCardSet.IsLoaded = false; // Unregister for updates from the last (loaded) CardSet object
            }

            loadedCardSet = cardSet; // Store reference to CardSet object for editing

            if (loadedCardSet != null)
            {
                loadedCardSet.IsLoaded = true; // Register for updates from the current (loaded) CardSet object
            }

            UpdateData(selectFirstCard);
        }

        /// <summary>
        /// Rebuilds the bound list for loadedCardSet. The old list is unhooked so it no longer
        /// writes to any set. A fresh copy is bound with automatic selection held off during the
        /// swap, then the first card is selected on request.
        /// </summary>
        private void UpdateData(bool selectFirstCard)
        {
            IList<Card> cards = loadedCardSet == null ? null : loadedCardSet.Cards;
            selectedCardIndex = null;

            // Changing ItemsSource below clears the selection, and this flag stops
            // UpdateCardSelection from choosing a card during that change.
            suppressCardSelection = true; // Suppress automatic card selection since we want to modify the selection manually.

            if (cardCollection != null)
            {
                cardCollection.CollectionChanged -= OnCardsCollectionChanged;
                cardCollection = null;
            }

            // Decouple our card collection from XML document and convert it into an ObservableCollection so the UI can update automatically
            if (cards != null)
            {
                cardCollection = new ObservableCollection<Card>(cards);
                cardCollection.CollectionChanged += OnCardsCollectionChanged;
            }

            ThumbnailList.ListBoxCardThumbnails.ItemsSource = cardCollection;

            suppressCardSelection = false; // Resume automatic card selection.

            // Deferred until the list box has taken the new items, so the first card exists as an
            // item before it is selected and scrolled to.
            ThumbnailList.ListBoxCardThumbnails.Dispatcher.BeginInvoke(() =>
            {
                if (selectFirstCard)
                {
                    ThumbnailList.ListBoxCardThumbnails.SelectedItem = (cards != null && cards.Count > 0) ? cards.First() : null;
                }
                ThumbnailList.ListBoxCardThumbnails.ScrollIntoView(ThumbnailList.ListBoxCardThumbnails.SelectedItem);
            });

            (Resources["CardThumbnailItemIndexConverter"] as CardThumbnailItemIndexConverter).Cards = cards;

            // Shows the no-set placeholder when loadedCardSet is null and the edit panel
            // otherwise.
            CardSetPlaceholder.Visibility = loadedCardSet == null ? Visibility.Visible : Visibility.Collapsed;
            CardEditPanel.Visibility = loadedCardSet == null ? Visibility.Collapsed : Visibility.Visible;
            UpdateLoadedCardSetPath(loadedCardSet);
        }

        /// <summary>
        /// The title bar path panel is visible only when a set is loaded, and its label binds to
        /// that set.
        /// </summary>
        public void UpdateLoadedCardSetPath(CardSet cardSet)
        {
            App.Instance.MainPage.TitleBar.PanelLoadedCardSetPath.Visibility = cardSet != null ? Visibility.Visible : Visibility.Collapsed;
            App.Instance.MainPage.TitleBar.TxtBlockTitlebarLabel.DataContext = cardSet;
        }

        /// <summary>
        /// Applies the picked brush to the text selection. Focus goes back to the text box in a
        /// deferred call, which runs after the picker has finished handling its event.
        /// </summary>
        private void ColorPicker_SelectedBrushChanged(object sender, SelectedBrushEventArgs e)
        {
            if (focusedCardFaceDesigner == null)
            {
                return;
            }

            var textBox = focusedCardFaceDesigner.SelectedElement as RichTextBox;
            if (textBox == null)
            {
                return;
            }

            textBox.Selection.ApplyPropertyValue(Inline.ForegroundProperty, e.SelectedBrush);
            Dispatcher.BeginInvoke(() => textBox.Focus());
        }

        /// <summary>
        /// Closing the dropdown also gives focus back to the selected text box, if there is one.
        /// </summary>
        private void ColorPicker_DropDownClosed(object sender, EventArgs e)
        {
            var textBox = focusedCardFaceDesigner.SelectedElement as RichTextBox;
            if (textBox != null)
            {
                Dispatcher.BeginInvoke(() => textBox.Focus());
            }
        }

        /// <summary>
        /// When the drag starts from a content control, such as a thumbnail item, the drag cue
        /// shows that item's data with the same template, and the data is wrapped in a
        /// DragDropOperation as the payload. Every query is answered true.
        /// </summary>
        private void OnDragQuery(object sender, DragDropQueryEventArgs e)
        {
            var sourceControl = e.Options.Source as ContentControl;
            if (e.Options.Status == DragStatus.DragQuery && sourceControl != null)
            {
                var source = e.Options.Source;
                var cue = RadDragAndDropManager.GenerateVisualCue(source);
                cue.HorizontalAlignment = HorizontalAlignment.Left;
                cue.Content = source.DataContext;
                cue.ContentTemplate = sourceControl.ContentTemplate;
                e.Options.DragCue = cue;
                e.Options.Payload = new DragDropOperation { Payload = source.DataContext };
            }

            e.QueryResult = true;
            e.Handled = true;
        }

        /// <summary>
        /// When the drag completes, the payload is removed from the source list's ItemsSource. For
        /// the thumbnail list that is cardCollection, so the removal also reaches the card set.
        /// </summary>
        private void OnDragInfo(object sender, DragDropEventArgs e)
        {
            if (e.Options.Status == DragStatus.DragComplete)
            {
                var itemsControl = ControlExtensions.FindItemsConrolParent(e.Options.Source);
                var itemsSource = itemsControl.ItemsSource as IList;
                var operation = e.Options.Payload as DragDropOperation;
                itemsSource.Remove(operation.Payload);
            }
        }

        /// <summary>
        /// Decides whether a drop is allowed and, over an item, whether the drop goes before or
        /// after it. Example: an item whose top is at 100 and height is 80, with the pointer at
        /// 130, gives 30 &lt; 40, so Before.
        /// </summary>
        private void OnDropQuery(object sender, DragDropQueryEventArgs e)
        {
            var destinationItem = e.Options.Destination as ListBoxItem;
            if (e.Options.Status == DragStatus.DropDestinationQuery && destinationItem != null)
            {
                e.QueryResult = true;
                e.Handled = true;
            }

            var destination = e.Options.Destination;
            var operation = e.Options.Payload as DragDropOperation;

            if (e.Options.Status == DragStatus.DropDestinationQuery && destination is ListBoxItem && operation != null)
            {
                // Dropping onto the dragged item itself is accepted by the first block, but no
                // drop position is set for it.
                if (e.Options.Source == e.Options.Destination)
                {
                    return;
                }

                var itemTop = destination.TransformToVisual(null).Transform(new Point());
                var dragPoint = e.Options.CurrentDragPoint;
                bool dropBefore = dragPoint.Y - itemTop.Y < destination.ActualHeight / 2;
                operation.DropPosition = dropBefore ? DropPosition.Before : DropPosition.After;
                e.QueryResult = true;
                e.Handled = true;
            }

            // Over empty list space, the drop means appending: it is allowed when the list is
            // empty or the payload is not already last, and refused when ItemsSource is null.
            if (e.Options.Status == DragStatus.DropDestinationQuery && destination is ListBox && operation != null)
            {
                var listBox = destination as ListBox;
                if (listBox.ItemsSource != null)
                {
                    var items = listBox.ItemsSource.Cast<object>();
                    if (!items.Any() || items.Last() != operation.Payload)
                    {
                        e.QueryResult = true;
                        e.Handled = true;
                        return;
                    }
                }

                e.QueryResult = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Drives the drop indicator through visual states named in the list box template and
        /// inserts the payload on completion.
        /// </summary>
        private void OnDropInfo(object sender, DragDropEventArgs e)
        {
            var destination = e.Options.Destination;

            if (e.Options.Status == DragStatus.DropPossible && destination is ListBoxItem)
            {
                var listBox = ControlExtensions.FindItemsConrolParent(destination) as ListBox;
                VisualStateManager.GoToState(listBox, "UnreadableVisualState1", false);
                var dropIndicator = (VisualTreeHelper.GetChild(listBox, 0) as FrameworkElement).FindName("UnreadableElementName1") as FrameworkElement;
                var operation = e.Options.Payload as DragDropOperation;
                if (operation != null)
                {
                    // The indicator sits at the target item's top for Before and at its bottom for
                    // After, measured within the item's parent panel.
                    var parent = VisualTreeHelper.GetParent(destination) as UIElement;
                    var itemTop = destination.TransformToVisual(parent).Transform(new Point());
                    double offset = operation.DropPosition == DropPosition.Before ? itemTop.Y : itemTop.Y + destination.ActualHeight;
                    dropIndicator.RenderTransform = new TranslateTransform { Y = offset };
                }

                e.Handled = true;
            }

            if (e.Options.Status == DragStatus.DropPossible && destination is ListBox)
            {
                var listBox = destination as ListBox;
                VisualStateManager.GoToState(listBox, "UnreadableVisualState2", false);
                var dropIndicator = (VisualTreeHelper.GetChild(listBox, 0) as FrameworkElement).FindName("UnreadableElementName2") as FrameworkElement;
                var itemsPresenter = ControlExtensions.GetTemplateChild<FrameworkElement>(listBox, "UnreadableTemplatePartName");
                var itemsPanel = VisualTreeHelper.GetChild(itemsPresenter, 0) as Panel;
                if (itemsPanel != null)
                {
                    // For a drop on empty space, the indicator moves to the bottom of the items
                    // panel, just below the last item.
                    dropIndicator.RenderTransform = new TranslateTransform { Y = itemsPanel.ActualHeight };
                }
            }

            // Any end of the drop moves the list box to the closing visual state, whether the
            // destination was the list box or one of its items.
            if (e.Options.Status == DragStatus.DropImpossible || e.Options.Status == DragStatus.DropCancel || e.Options.Status == DragStatus.DropComplete)
            {
                var listBox = destination as ListBox;
                if (listBox == null)
                {
                    listBox = ControlExtensions.FindItemsConrolParent(destination) as ListBox;
                }
                VisualStateManager.GoToState(listBox, "UnreadableVisualState3", false);
            }

            if (e.Options.Status == DragStatus.DropComplete && destination is ListBoxItem)
            {
                var listBox = ControlExtensions.FindItemsConrolParent(destination) as ListBox;
                var itemsSource = listBox.ItemsSource as IList;
                int index = itemsSource.IndexOf(destination.DataContext);
                var operation = e.Options.Payload as DragDropOperation;
                // Example: a destination at index 2 gives insert index 2 for Before and 3 for
                // After.
                int insertIndex = operation.DropPosition == DropPosition.Before ? index : index + 1;
                itemsSource.Insert(insertIndex, operation.Payload);
                // Selection is set in a deferred call so the inserted item has a container first.
                listBox.Dispatcher.BeginInvoke(() => listBox.SelectedIndex = insertIndex);
            }

            if (e.Options.Status == DragStatus.DropComplete && destination is ListBox)
            {
                var listBox = destination as ListBox;
                var itemsSource = listBox.ItemsSource as IList;
                var operation = e.Options.Payload as DragDropOperation;
                // A drop on empty list space appends the payload and selects the last item.
                itemsSource.Add(operation.Payload);
                listBox.Dispatcher.BeginInvoke(() => listBox.SelectedIndex = itemsSource.Count - 1);
            }
        }

        /// <summary>
        /// Opens a centered window whose tree view shares the storage browser's items, with an OK
        /// button below it. OK stores the chosen tree item in the window's Tag; closing any other
        /// way leaves Tag unset. The move happens in MoveCardWindow_Closed.
        /// </summary>
        private void BtnMoveCard_Click(object sender, RoutedEventArgs e)
        {
            var window = new RadWindow { Width = 400, Height = 600 };
            window.Closed += MoveCardWindow_Closed;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            var grid = new Grid();
            window.Content = grid;
            grid.RowDefinitions.Add(new RowDefinition());
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var treeView = new TreeView();
            treeView.ItemsSource = StorageBrowser.TreeViewStorage.ItemsSource;
            treeView.ItemContainerStyle = (Style)(Application.Current as App).Resources["UnreadableStyleKey"];
            treeView.ItemTemplate = (DataTemplate)(Application.Current as App).Resources["UnreadableTemplateKey"];
            grid.Children.Add(treeView);

            var okButton = new Button();
            okButton.Content = "UnreadableButtonText";
            okButton.HorizontalAlignment = HorizontalAlignment.Center;
            okButton.Click += (s, args) =>
            {
                window.DialogResult = true;
                window.Tag = treeView.SelectedItem;
                window.Close();
            };
            Grid.SetRow(okButton, 1);
            grid.Children.Add(okButton);

            window.ShowDialog();
        }

        /// <summary>
        /// Moves the selected cards to the chosen set only when the chosen tree item is a CardSet.
        /// Each card leaves the loaded set and the bound list, is appended at the end of the target
        /// set, and gets its CardSet reassigned.
        /// </summary>
        private void MoveCardWindow_Closed(object sender, WindowClosedEventArgs e)
        {
            var window = sender as FrameworkElement;
            var targetCardSet = window.Tag as CardSet;
            if (targetCardSet == null)
            {
                return;
            }

            var selectedCards = new Card[ThumbnailList.SelectedCards.Count];
            ThumbnailList.SelectedCards.CopyTo(selectedCards, 0);

            foreach (var card in selectedCards)
            {
                loadedCardSet.RemoveCard(card);
                // The loaded set was already updated above, so the handler is detached to stop a
                // second RemoveCard.
                cardCollection.CollectionChanged -= OnCardsCollectionChanged; // Suppress updates
                cardCollection.Remove(card);
                targetCardSet.AddCard(card, targetCardSet.Cards.Count(), true);
                card.CardSet = targetCardSet;
                cardCollection.CollectionChanged += OnCardsCollectionChanged; // Resume updates
                UpdateThumbnailStagingArea();
            }
        }

        private void BtnMoveCardDown_Click(object sender, RoutedEventArgs e)
        {
            moveCardDown();
        }

        private void BtnMoveCardUp_Click(object sender, RoutedEventArgs e)
        {
            moveCardUp();
        }

        /// <summary>
        /// Play from this button covers only the loaded card set.
        /// </summary>
        private void BtnPlay_Click(object sender, RoutedEventArgs e)
        {
            StartPlay(PlayMode.Single);
        }

        /// <summary>
        /// Ending play runs the same curtain; its Completed handler sees IsPlaying and tears the
        /// session down.
        /// </summary>
        private void PlayControl_EndPlayClick(object sender, RoutedEventArgs e)
        {
            StoryboardCurtainIn.Begin();
        }

        /// <summary>
        /// Saves, records the mode, and starts the curtain; the play control is created when the
        /// curtain-in storyboard completes.
        /// </summary>
        public void StartPlay(PlayMode mode)
        {
            App.Instance.Save(false);
            playMode = mode;
            StoryboardCurtainIn.Begin();
        }

        public bool IsPlaying
        {
            get
            {
                return playControl != null;
            }
        }

        /// <summary>
        /// Switches between editing and playing behind the curtain. While playing, it stops the
        /// timers, saves settings, removes the play control, refreshes the spaced-repetition stats
        /// and saves. Otherwise it gathers the sets for playMode, which stay empty for an unknown
        /// mode, and inserts a new PlayControl at position 1 of the main container. The curtain
        /// then opens in both cases.
        /// </summary>
        private void StoryboardCurtainIn_Completed(object sender, EventArgs e)
        {
            if (IsPlaying)
            {
                playControl.StopTimers();
                Settings.Instance.Save();
                playControl.BtnEndPlay.Click -= PlayControl_EndPlayClick;
                App.Instance.MainPage.MainContainer.Children.Remove(playControl);
                playControl = null;
                ThumbnailList.UpdateSpacedCardStats();
                App.Instance.Save(false);
            }
            else
            {
                var cardSets = new List<CardSet>();
                switch (playMode)
                {
                    case PlayMode.All:
                        cardSets = StorageBrowser.GetAllCardSets();
                        break;
                    case PlayMode.Single:
                        cardSets.Add(loadedCardSet);
                        break;
                    case PlayMode.Selected:
                        cardSets = StorageBrowser.GetSelectedCardSets();
                        break;
                }

                playControl = new PlayControl();
                App.Instance.MainPage.MainContainer.Children.Insert(1, playControl);
                playControl.BtnEndPlay.Click += PlayControl_EndPlayClick;
                playControl.SetCardSets(cardSets);
                playControl.Focus();
            }

            StoryboardCurtainOut.Begin();
        }

        /// <summary>
        /// Deferred so the list box has created its containers; UpdateIndex is then called on the
        /// card of each container that GetContainers returns.
        /// </summary>
        private void UpdateThumbnailStagingArea() {
            Dispatcher.BeginInvoke(() =>
            {
                var visibleItems = ThumbnailList.ListBoxCardThumbnails.GetContainers();
                foreach (ListBoxItem item in visibleItems)
                {
                    (item.Content as Card).UpdateIndex();
                }
            });
        }

        /// <summary>
        /// Drag payload: OnDragQuery sets the dragged item, OnDropQuery sets the drop side, and
        /// OnDropInfo reads both to insert.
        /// </summary>
        public class DragDropOperation
        {
            public DropPosition DropPosition { get; set; }

            public object Payload { get; set; }
        }

        /// <summary>
        /// OnDropQuery picks Before or After from which half of the target item is under the
        /// pointer.
        /// </summary>
        public enum DropPosition
        {
            After = 0,
            Before = 1,
            Inside = 2,
        }

        /// <summary>
        /// Chooses the card sets for play: the loaded set, the sets selected in the storage
        /// browser, or all sets.
        /// </summary>
        public enum PlayMode
        {
            Single = 0,
            Selected = 1,
            All = 2,
        }
    }
}
