/*
 * Runs a flashcard study session over the cards of the given sets, in one of two modes chosen by
 * Settings.Instance.PlayMode: a status mode, where cards are marked correct or incorrect and
 * filtered by the selection box, and a spaced mode, where each answer updates an ease factor, an
 * interval and the next review date. SetCardSets copies every card into allCards, and the fill
 * methods then build playList as indices into allCards. ShowCard displays the entry at
 * currentCardIndex, and -1 stands for the start card shown when nothing is dealt. Buttons, keys
 * and the answer dialog all funnel into the same click handlers, which update the card, the counts
 * and the position. Timed play exists only while advanceTimer is non-null; it flips each card,
 * then prompts or advances, while clockTimer fills the progress bar once a second.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;
using System.Windows.Threading;

namespace ArtHistoryFlashcards
{
    public partial class PlayControl : UserControl
    {
        /// <summary>
        /// Every card from the loaded sets, in set order. playList entries are positions in this
        /// list, so it must not be reordered while a play list is in use.
        /// </summary>
        private List<Card> allCards;
        /// <summary>
        /// Positions into allCards in dealt order. Answered cards can be removed from it, which
        /// moves every later entry down by one place.
        /// </summary>
        private List<int> playList;
        /// <summary>
        /// Position within playList of the shown card, or -1 while the start card is shown; at -1
        /// every navigation and answer handler returns without doing anything.
        /// </summary>
        private int currentCardIndex;
        /// <summary>
        /// Non-null only while timed play runs. The handlers test it for null to choose between
        /// manual stepping, which wraps around, and timed play, which stops after the last card.
        /// </summary>
        private DispatcherTimer advanceTimer;
        /// <summary>
        /// Ticks once a second to fill the progress bar. It is created once here and afterwards
        /// only started and stopped.
        /// </summary>
        private DispatcherTimer clockTimer;
        /// <summary>
        /// Cached by UpdatePlayCounts. BtnCorrect and BtnIncorrect read newCount right after
        /// UpdateCounts to see whether the new cards have run out.
        /// </summary>
        private int newCount;
        private int missedCount;
        private int correctCount;
        /// <summary>
        /// One dialog instance is reused for every go-to-card request.
        /// </summary>
        private GotoCardDialog gotoCardForm;

        public PlayControl()
        {
            InitializeComponent();

            allCards = new List<Card>();
            playList = new List<int>();
            clockTimer = new DispatcherTimer();
            clockTimer.Interval = new TimeSpan(0, 0, 1);
            clockTimer.Tick += clockTimer_Tick;
            gotoCardForm = new GotoCardDialog();

            cbPlaySelection.SelectedIndex = 0;
            // Both elements take the shared settings as their data context, so their bindings read
            // and write the same object whose changes raise Settings_PropertyChanged.
            TxtAdvanceDelay.DataContext = Settings.Instance;
            ProgressBarClock.DataContext = Settings.Instance;

            KeyDown += UserControl_KeyDown;
            // Any settings change while timed play runs rebuilds the timers; see
            // Settings_PropertyChanged.
            Settings.Instance.PropertyChanged += Settings_PropertyChanged;
        }

        /// <summary>
        /// Stops both timers and clears both references, which ends any timed play.
        /// </summary>
        public void StopTimers()
        {
            if (advanceTimer != null)
            {
                advanceTimer.Stop();
            }
            advanceTimer = null;

            if (clockTimer != null)
            {
                clockTimer.Stop();
            }
            clockTimer = null;

        }


        /// <summary>
        /// Shortcuts call the button handlers with null sender and args. Each handler checks the
        /// mode itself, so Up/C and Down/M/W only act in status mode, F/O/G/E only act in spaced
        /// mode, and Ctrl, Left and Right act in both.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Ctrl: //Flip card
                    FlipButton_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Left: //Previous card
                    btnPrev_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Right: //Advance card
                    btnNext_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Up:
                case Key.C:
                    BtnCorrect_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.Down:
                case Key.M:
                case Key.W:
                    BtnIncorrect_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.F:
                    BtnFail_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.O:
                    BtnOK_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.G:
                    BtnGood_Click(null, null);
                    e.Handled = true;
                    break;
                case Key.E:
                    BtnExcellent_Click(null, null);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Intializes and starts the timer, as some timers aren't initialized till first play.
        /// </summary>
        private void SetUpTimers()
        {
            ProgressBarClock.Visibility = Visibility.Visible;

            // While playing, the play button shows the stop image; ResetCountdownTimer puts the go
            // image back.
            ImgPlay.Source = new BitmapImage(new Uri("/Resources/Stop.png", UriKind.RelativeOrAbsolute));

            ToolTipService.SetToolTip(btnPlay, "Stop play");

            // A new advance timer is built on every start so that it picks up the current
            // AdvanceDelay in whole seconds; for example, 5 gives one tick every five seconds.
            advanceTimer = new DispatcherTimer();
            advanceTimer.Interval = new TimeSpan(0, 0, Settings.Instance.AdvanceDelay);
            advanceTimer.Tick += advanceTimer_Tick;

            advanceTimer.Start();
            // The bar restarts at zero and grows by one with each clockTimer second until the next
            // card or flip resets it.
            ProgressBarClock.Value = 0;
            clockTimer.Start();
        }

        /// <summary>
        /// Shuts down play and resets to default number of cards.
        /// </summary>
        private void ResetCountdownTimer()
        {
            ImgPlay.Source = new BitmapImage(new Uri("/Resources/Go.png", UriKind.RelativeOrAbsolute));

            ToolTipService.SetToolTip(btnPlay, "Start play");
            ProgressBarClock.Visibility = Visibility.Collapsed;

            // clockTimer is stopped only when timed play was actually running.
            if (advanceTimer != null)
            {
                advanceTimer.Stop();
                advanceTimer = null;
                clockTimer.Stop();
            }

            // Stopping play also re-deals the play list without shuffling (in spaced mode the due
            // cards are still shuffled), so the order and the membership of the list can change.
            FillRandomizedList();
            UpdateCounts();
        }

        /// <summary>
        /// Loads all cards of the given card sets and deals them for play.
        /// </summary>
        /// <param name="cardSets"></param>
        public void SetCardSets(List<CardSet> cardSets)
        {
            // Clearing keeps the same list instance, which also serves as the DataContext.
            allCards.Clear();
            foreach (CardSet aCardSet in cardSets)
            {
                foreach (Card aCard in aCardSet.Cards)
                {
                    allCards.Add(aCard);
                }
            }
            this.DataContext = allCards;
            FillRandomizedList();

            UpdateCounts();
            // With nothing dealt, ShowCard(0) shows the start card.
            ShowCard(0);
        }

        /// <summary>
        /// Builds the play list in card order, by status in play mode or by review dates otherwise.
        /// </summary>
        private void FillRandomizedList()
        {
            if (Settings.Instance.PlayMode)
            {
                RandomizePlayList(false);
            }
            else
            {
                RandomizePlayListSpaced(false);
            }
        }

        private void btnShuffle_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode)
            {
                // Re-deals the current selection in shuffled order and returns to the first
                // position.
                RandomizePlayList(true);
            }
            else
            {
                RandomizePlayListSpaced(true);
            }
            ShowCard(0);
        }

        /// <summary>
        /// Fills the Play List with the cards whose status matches the current play selection,
        /// optionally in shuffled order.
        /// </summary>
        private void RandomizePlayList(bool shuffle)
        {
            int[] intPlayListTemp;
            // A new list replaces the old one, so a selection label that matches no case leaves
            // the play list empty.
            playList = new List<int>();
            switch (((ComboBoxItem)cbPlaySelection.SelectedValue).Content.ToString())
            {
                case "New":
                case "New Cards":
                    {
                        // An empty status marks a card that has never been answered in status
                        // mode.
                        var readOnlyList = allCards.Where(card => card.Status == "");
                        intPlayListTemp = new int[readOnlyList.Count()];
                        int index = 0;
                        foreach (Card card in readOnlyList)
                        {
                            // IndexOf maps each matched card back to its position in allCards,
                            // taking the first match.
                            intPlayListTemp[index] = allCards.IndexOf(card);
                            index++;
                        }
                        if (shuffle)
                        {
                            intPlayListTemp = ShuffleArray(intPlayListTemp);
                        }
                        playList.AddRange(intPlayListTemp);
                    }
                    break;
                case "Missed":
                case "Missed Cards":
                    {
                        var readOnlyList = allCards.Where(card => card.Status == Status.INCORRECT);
                        intPlayListTemp = new int[readOnlyList.Count()];
                        int index = 0;
                        foreach (Card card in readOnlyList)
                        {
                            intPlayListTemp[index] = allCards.IndexOf(card);
                            index++;
                        }
                        if (shuffle)
                        {
                            intPlayListTemp = ShuffleArray(intPlayListTemp);
                        }
                        playList.AddRange(intPlayListTemp);
                    }
                    break;
                case "Correct":
                case "Correct Cards":
                    {
                        var readOnlyList = allCards.Where(card => card.Status == Status.CORRECT);
                        intPlayListTemp = new int[readOnlyList.Count()];
                        int index = 0;
                        foreach (Card card in readOnlyList)
                        {
                            intPlayListTemp[index] = allCards.IndexOf(card);
                            index++;
                        }
                        if (shuffle)
                        {
                            intPlayListTemp = ShuffleArray(intPlayListTemp);
                        }
                        playList.AddRange(intPlayListTemp);
                    }
                    break;
            }
        }

        /// <summary>
        /// Fills the play list with the cards missed when last viewed, optionally in shuffled order.
        /// </summary>
        private void RandomizePlayListMissed(bool shuffle)
        {
            int[] intPlayListTemp;
            playList = new List<int>();
            // A card counts as missed when its last view and its next view fall on the same date,
            // which is what a quality below 4 sets in SetCardCharacteristics.
            var readOnlyList = allCards.Where(card =>
                                              card.LastViewed.HasValue
                                              && card.NextView.HasValue
                                              && card.LastViewed.Value.Date == card.NextView.Value.Date);

            intPlayListTemp = new int[readOnlyList.Count()];
            int index = 0;
            foreach (Card card in readOnlyList)
            {
                intPlayListTemp[index] = allCards.IndexOf(card);
                index++;
            }
            if (shuffle)
            {
                intPlayListTemp = ShuffleArray(intPlayListTemp);
            }
            playList.AddRange(intPlayListTemp);
        }

        /// <summary>
        /// Fills the play list for spaced review: new cards, then missed cards, then cards due today.
        /// When Review Missed is checked only missed cards are dealt, as long as there are any.
        /// </summary>
        private void RandomizePlayListSpaced(bool shuffle)
        {
            // If Review Missed is checked but no missed cards exist, the box is unchecked and the
            // full spaced list is dealt instead.
            if (IsReviewMissed)
            {
                RandomizePlayListMissed(shuffle);
                if (playList.Count > 0) return;
                ReviewMissedCheckBox.IsChecked = false;
            }

            playList = new List<int>();
            int[] intPlayListTemp;
            int index;

            // New cards have neither date set, as after ResetCardsPlay.
            var newCards = allCards.Where(card => !card.LastViewed.HasValue && !card.NextView.HasValue);
            intPlayListTemp = new int[newCards.Count()];
            index = 0;
            foreach (Card card in newCards)
            {
                intPlayListTemp[index] = allCards.IndexOf(card);
                index++;
            }
            if (shuffle)
            {
                intPlayListTemp = ShuffleArray(intPlayListTemp);
            }
            playList.AddRange(intPlayListTemp);

            // Only dates are compared, so the time of day never matters.
            DateTime today = DateTime.Now.Date;

            var missedCards = allCards.Where(card =>
                                             card.LastViewed.HasValue
                                             && card.NextView.HasValue
                                             && card.LastViewed.Value.Date == card.NextView.Value.Date);
            intPlayListTemp = new int[missedCards.Count()];
            index = 0;
            foreach (Card card in missedCards)
            {
                intPlayListTemp[index] = allCards.IndexOf(card);
                index++;
            }
            if (shuffle)
            {
                intPlayListTemp = ShuffleArray(intPlayListTemp);
            }
            playList.AddRange(intPlayListTemp);

            // Due cards were last viewed before today and are due today or earlier. Excluding
            // same-date pairs keeps missed cards out of this group: a card viewed two days ago and
            // due yesterday is due, while one viewed yesterday and due yesterday is missed.
            var dueCards = allCards.Where(card =>
                                          card.LastViewed.HasValue
                                          && card.LastViewed.Value.Date < today
                                          && card.NextView.HasValue
                                          && card.NextView.Value.Date <= today
                                          && card.NextView.Value.Date != card.LastViewed.Value.Date);
            intPlayListTemp = new int[dueCards.Count()];
            index = 0;
            foreach (Card card in dueCards)
            {
                intPlayListTemp[index] = allCards.IndexOf(card);
                index++;
            }
            // Due cards are shuffled on every fill, whatever the shuffle flag says.
            playList.AddRange(ShuffleArray(intPlayListTemp));
        }

        /// <summary>
        /// Removes a card from the play list. Allows for dynamically updated play lists as cards are answered.
        /// </summary>
        /// <param name="index"></param>
        private void RemoveCardFromPlayList(int index)
        {
            // Later entries move down by one, so the same index now names the card that followed
            // the removed one.
            playList.RemoveAt(index);
        }

        private void UpdateCounts()
        {
            if (Settings.Instance.PlayMode)
            {
                UpdatePlayCounts();
            }
            else
            {
                UpdateSpacedCounts();
            }
        }

        private void UpdateSpacedCounts()
        {
            // The filters repeat those of RandomizePlayListSpaced, so the shown counts match the
            // dealt groups.
            int newCards = allCards.Where(card => !card.LastViewed.HasValue && !card.NextView.HasValue).Count();
            DateTime today = DateTime.Now.Date;
            int missedCards = allCards.Where(card =>
                                             card.LastViewed.HasValue
                                             && card.NextView.HasValue
                                             && card.LastViewed.Value.Date == card.NextView.Value.Date).Count();
            int reviewCards = allCards.Where(card =>
                                             card.LastViewed.HasValue
                                             && card.LastViewed.Value.Date < today
                                             && card.NextView.HasValue
                                             && card.NextView.Value.Date <= today
                                             && card.NextView.Value.Date != card.LastViewed.Value.Date).Count();
            // Correct cards are scheduled after today, so no fill deals them.
            int correctCards = allCards.Where(card =>
                                              card.LastViewed.HasValue
                                              && card.LastViewed.Value.Date <= today
                                              && card.NextView.HasValue
                                              && card.NextView.Value.Date > today).Count();

            txtNew.Text = newCards.ToString();
            txtMissed.Text = missedCards.ToString();
            txtReview.Text = reviewCards.ToString();
            txtCorrect.Text = correctCards.ToString();
            // Review Missed can only be turned on while at least one missed card exists.
            ReviewMissedCheckBox.IsEnabled = missedCards > 0;
        }

        private void UpdatePlayCounts()
        {
            newCount = allCards.Where(card => card.Status == "").Count();
            missedCount = allCards.Where(card => card.Status == Status.INCORRECT).Count();
            correctCount = allCards.Where(card => card.Status == Status.CORRECT).Count();

            txtNew.Text = newCount.ToString();
            txtMissed.Text = missedCount.ToString();
            txtCorrect.Text = correctCount.ToString();
        }

        /// <summary>
        /// Shuffles the order of an Array. The shuffling routine actually may result in the same array, as the
        /// only assumption is that 2*arrayLength iterations of random swaps of position. Subsequent cards in a series will,
        /// nonetheless, get mixed in as each position gets on average 1 chance to be swapped with another position (but not
        /// guaranteed). Calling the shuffle routine again will further mix the sequence of numbers.
        /// </summary>
        /// <param name="b">Integer array to shuffle.</param>
        /// <returns>The shuffled array.</returns>
        private static int[] ShuffleArray(int[] b)
        {
            // Swaps in place and returns the same array. For 3 entries it makes 6 random swaps; a
            // swap with k equal to l changes nothing, and an empty array skips the loop.
            Random rand = new Random();
            int arrayCount = b.Count();
            int k, l;
            for (int i = 0; i < arrayCount * 2; i++)
            {
                k = rand.Next(0, arrayCount);
                l = rand.Next(0, arrayCount);

                int temp = b[k];
                b[k] = b[l];
                b[l] = temp;
            }
            return b;
        }

        public Canvas CardFaceCanvas
        {
            get { return GetValue(CardFaceCanvasProperty) as Canvas; }
            set { SetValue(CardFaceCanvasProperty, value); }
        }

        public static readonly DependencyProperty CardFaceCanvasProperty =
            DependencyProperty.Register("CardFaceCanvas", typeof(Canvas), typeof(PlayControl),
                new PropertyMetadata(null, new PropertyChangedCallback(OnDependencyPropertyChanged)));

        private static void OnDependencyPropertyChanged(
            DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Shows the card at the given play list position, wrapping around at both ends.
        /// Shows the start card when the play list is empty.
        /// </summary>
        /// <param name="playIndex"></param>
        private void ShowCard(int playIndex)
        {
            // Resetting IsBack puts each newly shown card on its first side: the front, unless
            // backs come first.
            IsBack = true;
            if (playList.Count() == 0)
            {
                TxtCardIndex.Text = "0";
                TxtCardCount.Text = "0";
                txtFrontBack.Text = "Click page for next card.";
                txtCardStatus.Text = "Click page for next star selection.";
                // -1 marks the start card, which blocks flipping, stepping and answering until a
                // list is dealt.
                currentCardIndex = -1;

                TextBlock cardTile = new TextBlock();
                cardTile.Text = "Gallery Art Flashcards";
                cardTile.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                cardTile.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                cardTile.FontSize = 24;

                this.CardFaceCanvasContainer.Content = cardTile;
                this.CardFaceContainer.Background = Settings.Instance.CardFrontBackground;
                return;
            }

            // Positions wrap around: with 5 cards, -1 becomes 4 and 5 becomes 0.
            if (playIndex < 0)
            {
                playIndex = playList.Count() - 1;
            }
            if (playIndex >= playList.Count())
            {
                playIndex = 0;
            }
            currentCardIndex = playIndex;

            ShowCardFace();

            TxtCardIndex.Text = (currentCardIndex + 1).ToString();
            TxtCardCount.Text = playList.Count().ToString();

            // In status mode an empty status is shown as New; in spaced mode the card's own
            // SpacedStatus text is shown.
            if (Settings.Instance.PlayMode)
            {
                string status = allCards[playList[currentCardIndex]].Status;
                if (status == "")
                {
                    status = "New";
                }
                txtCardStatus.Text = status;
            }
            else
            {
                txtCardStatus.Text = allCards[playList[currentCardIndex]].SpacedStatus;
            }

            // Restarting the advance timer gives every newly shown card a full delay.
            if (advanceTimer != null)
            {
                advanceTimer.Stop();
                advanceTimer.Start();
                ProgressBarClock.Value = 0;
            }
        }

        /// <summary>
        /// Shows the front or back face of the current card.
        /// </summary>
        private void ShowCardFace()
        {
            if (IsFrontShown())
            {
                Canvas frontCanvas = allCards[playList[currentCardIndex]].FrontFace.GetCanvas();
                SetCardFace(frontCanvas);
                this.CardFaceContainer.Background = Settings.Instance.CardFrontBackground;
                txtFrontBack.Text = "Front";
            }
            else
            {
                Canvas backCanvas = allCards[playList[currentCardIndex]].BackFace.GetCanvas();
                SetCardFace(backCanvas);
                this.CardFaceContainer.Background = Settings.Instance.CardBackBackground;
                txtFrontBack.Text = "Back";
            }
        }

        private void SetCardFace(Canvas cardFace)
        {
            this.CardFaceCanvasContainer.Content = cardFace;
            // Only direct children of the canvas are set read-only, so text on the card face
            // cannot be edited during study.
            foreach (UIElement element in cardFace.Children)
            {
                RichTextBox richTextBox = element as RichTextBox;
                if (richTextBox != null)
                {
                    richTextBox.IsReadOnly = true;
                }
            }
        }

        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // This only runs while playing. The reset and set-up pair rebuilds advanceTimer with
            // the new delay; the reset also re-deals the list but keeps currentCardIndex.
            if (advanceTimer != null)
            {
                ResetCountdownTimer();
                SetUpTimers();
            }
        }

        private void advanceTimer_Tick(object sender, EventArgs e)
        {
            if (currentCardIndex == -1 /*If card is the start card*/) return;

            // While the first side shows, a tick only flips the card, so each card gets one delay
            // per side.
            if (IsBack)
            {
                ProgressBarClock.Value = 0;
                FlipButton_Click(null, null);
                return;
            }

            // With AutoPrompt on, both timers pause until the answer dialog closes, and
            // AnswerForm_Closed restarts them.
            if (Settings.Instance.AutoPrompt)
            {
                Answer answerForm = new Answer(Settings.Instance.PlayMode);
                answerForm.Closed += new EventHandler(AnswerForm_Closed);
                answerForm.Show();
                ProgressBarClock.Value = 0;
                advanceTimer.Stop();
                clockTimer.Stop();
                return;
            }

            // Without prompting, play steps forward; after the last card it stops and returns to
            // the first card.
            if (currentCardIndex < playList.Count() - 1)
            {
                ShowCard(currentCardIndex + 1);
                return;
            }

            ResetCountdownTimer();
            btnPlay.IsChecked = false;
            ShowCard(0);
        }

        private void AnswerForm_Closed(object sender, EventArgs e)
        {
            // The timers restart before the answer is applied, so an answer on the last card can
            // still end play through ResetCountdownTimer.
            advanceTimer.Start();
            clockTimer.Start();
            Answer answerForm = sender as Answer;
            // -1 and 0 act only in status mode and 1 to 4 only in spaced mode, because each
            // handler returns in the other mode; any other value leaves the card unanswered.
            switch (answerForm.GetAnswer)
            {
                case -1:
                    BtnIncorrect_Click(null, null);
                    break;
                case 0:
                    BtnCorrect_Click(null, null);
                    break;
                case 1:
                    BtnFail_Click(null, null);
                    break;
                case 2:
                    BtnOK_Click(null, null);
                    break;
                case 3:
                    BtnGood_Click(null, null);
                    break;
                case 4:
                    BtnExcellent_Click(null, null);
                    break;
            }
        }

        private void clockTimer_Tick(object sender, EventArgs e)
        {
            ProgressBarClock.Value += 1;
        }

        private void FlipButton_Click(object sender, RoutedEventArgs e)
        {
            if (currentCardIndex == -1 /*If card is the start card*/) return;
            // This only starts the first half of the turn. The face swap happens in
            // StoryboardFlipToMiddle_Completed.
            this.StoryboardFlipToMiddle.Begin();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (currentCardIndex == -1 /*If card is the start card*/) return;
            // Stepping past either end wraps around inside ShowCard.
            ShowCard(currentCardIndex + 1);
        }

        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {
            if (currentCardIndex == -1 /*If card is the start card*/) return;
            ShowCard(currentCardIndex - 1);
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            // Play cannot start without dealt cards, so the toggle is unchecked again.
            if (currentCardIndex == -1 || playList.Count() == 0)
            {
                btnPlay.IsChecked = false;
                return;
            }
            if (btnPlay.IsChecked == true && playList.Count() != 0)
            {
                SetUpTimers();
            }
            else
            {
                ResetCountdownTimer();
            }
        }

        private void BtnResetToNew_Click(object sender, RoutedEventArgs e)
        {
            // In status mode statuses are cleared; otherwise the spaced review history is cleared.
            if (Settings.Instance.PlayMode)
            {
                ResetCardsDesign();
                return;
            }
            ResetCardsPlay();
        }

        /// <summary>
        /// Resets the review history of all cards so they are dealt as new cards for spaced review.
        /// </summary>
        private void ResetCardsPlay()
        {
            foreach (Card card in allCards)
            {
                if (card.LastViewed != null)
                {
                    card.LastViewed = null;
                }
                if (card.NextView != null)
                {
                    card.NextView = null;
                }
                // Start values for spaced review. With these, a first Good or Excellent answer
                // keeps the interval at 2 and schedules the card two days ahead.
                card.IV = 2;
                card.Iteration = 1;
                card.EF = 2.5;
            }

            // Re-deals, recounts and returns to the first card, so every card now shows up as new.
            FillRandomizedList();
            UpdateCounts();
            ShowCard(0);
        }

        /// <summary>
        /// Resets the status of all cards to new.
        /// </summary>
        private void ResetCardsDesign()
        {
            foreach (Card card in allCards)
            {
                // An empty status makes every card count as new again in status mode.
                card.Status = "";
            }

            FillRandomizedList();
            UpdateCounts();
            ShowCard(0);
        }

        private void StoryboardFlipToMiddle_Completed(object sender, EventArgs e)
        {
            // The face is swapped at the midpoint of the turn, and the second half then turns it
            // back into view.
            this.CardFaceProjection.RotationY = 180;
            // Each completed flip toggles the side, and ShowCardFace picks the face from the new
            // value.
            IsBack = !IsBack;
            ShowCardFace();

            this.StoryboardFlipFromMiddle.Begin();
        }

        private void TxtAdvanceDelay_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.btnPlay.Focus(); //Just to make the lost focus event happen
            }
        }

        private void StoryboardFlipFromMiddle_Completed(object sender, EventArgs e)
        {
            // Both rotations return to zero so the next flip starts from a flat card.
            this.CardFaceProjection.RotationY = 0;
            this.PlaneProjectionBorder.RotationY = 0;
        }

        private void BtnCorrect_Click(object sender, RoutedEventArgs e)
        {
            if (!Settings.Instance.PlayMode) return;
            if (currentCardIndex == -1 /*If card is the start card*/) return;

            // The status changes on the shared card object, so the new status persists across
            // re-deals.
            allCards[playList[currentCardIndex]].Status = Status.CORRECT;

            string selection = ((ComboBoxItem)cbPlaySelection.SelectedValue).Content.ToString();
            // When a card leaves the current selection it is taken out of the list, and the index
            // steps back so that +1 lands on the card that moved into its place. For example, with
            // [5, 8, 2] at position 1, removal gives [5, 2] and ShowCard(1) shows 2.
            if (selection == "New Cards" || selection == "Missed Cards")
            {
                playList.Remove(playList[currentCardIndex]);
                currentCardIndex--;
            }
            UpdateCounts();

            // Once the new cards run out, the selection switches to missed cards and play stops.
            if (selection == "New Cards" && newCount == 0)
            {
                foreach (ComboBoxItem item in cbPlaySelection.Items)
                {
                    if (item.Content.ToString() == "Missed Cards")
                    {
                        cbPlaySelection.SelectedItem = item;
                        break;
                    }
                }
                currentCardIndex = 0;
                if (advanceTimer != null)
                {
                    ResetCountdownTimer();
                    btnPlay.IsChecked = false;
                }
                ShowCard(0);
                return;
            }

            // Manual stepping wraps around through ShowCard.
            if (advanceTimer == null)
            {
                ShowCard(currentCardIndex + 1);
                return;
            }
            // In timed play, answering the last card ends play and returns to the first card.
            if (currentCardIndex < playList.Count() - 1)
            {
                ShowCard(currentCardIndex + 1);
                return;
            }
            ResetCountdownTimer();
            btnPlay.IsChecked = false;
            ShowCard(0);
        }

        private void BtnIncorrect_Click(object sender, RoutedEventArgs e)
        {
            if (!Settings.Instance.PlayMode) return;
            if (currentCardIndex == -1 /*If card is the start card*/) return;

            allCards[playList[currentCardIndex]].Status = Status.INCORRECT;

            string selection = ((ComboBoxItem)cbPlaySelection.SelectedValue).Content.ToString();
            // Same flow as BtnCorrect, except that cards leave the new and correct lists, since
            // they now belong to the missed list.
            if (selection == "New Cards" || selection == "Correct Cards")
            {
                playList.Remove(playList[currentCardIndex]);
                currentCardIndex--;
            }
            UpdateCounts();

            if (selection == "New Cards" && newCount == 0)
            {
                foreach (ComboBoxItem item in cbPlaySelection.Items)
                {
                    if (item.Content.ToString() == "Missed Cards")
                    {
                        cbPlaySelection.SelectedItem = item;
                        break;
                    }
                }
                currentCardIndex = 0;
                if (advanceTimer != null)
                {
                    ResetCountdownTimer();
                    btnPlay.IsChecked = false;
                }
                ShowCard(0);
                return;
            }

            if (advanceTimer == null)
            {
                ShowCard(currentCardIndex + 1);
                return;
            }
            if (currentCardIndex < playList.Count() - 1)
            {
                ShowCard(currentCardIndex + 1);
                return;
            }
            ResetCountdownTimer();
            btnPlay.IsChecked = false;
            ShowCard(0);
        }

        private void BtnFail_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode) return;
            if (currentCardIndex == -1 /*If card is the start card*/) return;
            Card currentCard = allCards[playList[currentCardIndex]];
            // Quality 0 counts as missed: the card is due again today.
            SetCardCharacteristics(currentCard, 0);
            AdvanceAfterMissedAnswer();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode) return;
            if (currentCardIndex == -1 /*If card is the start card*/) return;
            Card currentCard = allCards[playList[currentCardIndex]];
            // Quality 2 is also below 4, so OK counts as missed too, with a smaller ease penalty
            // than Fail.
            SetCardCharacteristics(currentCard, 2);
            AdvanceAfterMissedAnswer();
        }

        /// <summary>
        /// Updates the counts and moves on to the next card, ending timed play after the last card.
        /// </summary>
        private void AdvanceAfterMissedAnswer()
        {
            // Missed cards stay in the play list, so manual stepping will bring them round again.
            UpdateSpacedCounts();
            if (advanceTimer == null)
            {
                ShowCard(currentCardIndex + 1);
                return;
            }
            // In timed play, a missed answer on the last card ends play.
            if (currentCardIndex < playList.Count() - 1)
            {
                ShowCard(currentCardIndex + 1);
                return;
            }
            ResetCountdownTimer();
            btnPlay.IsChecked = false;
            ShowCard(0);
        }

        private void BtnGood_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode) return;
            if (currentCardIndex == -1 /*If card is the start card*/) return;
            Card currentCard = allCards[playList[currentCardIndex]];
            // Quality 4 schedules the card ahead and removes it from the play list.
            SetCardCharacteristics(currentCard, 4);
            AdvanceAfterKnownAnswer();
        }

        private void BtnExcellent_Click(object sender, RoutedEventArgs e)
        {
            if (Settings.Instance.PlayMode) return;
            if (currentCardIndex == -1 /*If card is the start card*/) return;
            Card currentCard = allCards[playList[currentCardIndex]];
            // Quality 5 gives the same schedule as Good, because SetCardCharacteristics passes 4
            // for both.
            SetCardCharacteristics(currentCard, 5);
            AdvanceAfterKnownAnswer();
        }

        /// <summary>
        /// Takes the answered card out of the play list and shows the card now at its position.
        /// When the last missed card under review is done, deals the full review list again.
        /// </summary>
        private void AdvanceAfterKnownAnswer()
        {
            // After removal, the same index names the next card, so no step is needed.
            RemoveCardFromPlayList(currentCardIndex);

            // When the last missed card is learned, Review Missed turns off and the full spaced
            // list is dealt again.
            if (IsReviewMissed && playList.Count == 0)
            {
                ReviewMissedCheckBox.IsChecked = false;
                FillRandomizedList();
                UpdateCounts();
                currentCardIndex = 0;
                if (advanceTimer != null)
                {
                    ResetCountdownTimer();
                    btnPlay.IsChecked = false;
                }
                ShowCard(0);
                return;
            }

            UpdateSpacedCounts();
            if (advanceTimer == null)
            {
                // If the removed card was the last one, ShowCard wraps to 0; if the list is now
                // empty, it shows the start card.
                ShowCard(currentCardIndex);
                return;
            }
            // The test uses <= because the list has already shrunk. With 3 cards at position 2,
            // the count becomes 2, and 2 <= 1 fails, so play ends.
            if (currentCardIndex <= playList.Count() - 1)
            {
                ShowCard(currentCardIndex);
                return;
            }
            ResetCountdownTimer();
            btnPlay.IsChecked = false;
            ShowCard(0);
        }

        private void cbPlaySelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing the selection re-deals, recounts and restarts from the first card.
            FillRandomizedList();
            UpdateCounts();
            ShowCard(0);
            FlipButton.Focus();
        }

        /// <summary>
        /// Processes single card iteration, updating ease factor, interval and review dates.
        /// </summary>
        /// <param name="card"></param>
        /// <param name="quality"></param>
        private void SetCardCharacteristics(Card card, int quality)
        {
            // Qualities 0 to 3 mark a miss: the interval drops to 1, the iteration restarts and
            // both dates are set to today, which is the missed pattern.
            switch (quality)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    // The ease factor falls with the quality; for example, 2.5 with quality 2
                    // becomes 2.18.
                    card.EF = CalculateEaseFactor(card.EF, quality);
                    card.Iteration = 1;
                    card.IV = 1;
                    card.NextView = DateTime.Now.Date;
                    card.LastViewed = DateTime.Now.Date;
                    break;
                case 4:
                case 5:
                    // Both known qualities pass 4, which leaves the ease factor unchanged.
                    card.EF = CalculateEaseFactor(card.EF, 4);
                    switch (card.Iteration)
                    {
                        // On iteration 1, an interval of 1 (left by a miss) stays 1, so the card
                        // is due tomorrow; any other interval becomes 2.
                        case 1:
                            if (card.IV != 1)
                            {
                                card.IV = 2;
                            }
                            break;
                        // On iteration 2 the interval becomes 2 after a miss, otherwise 4.
                        case 2:
                            if (card.IV == 1)
                            {
                                card.IV = 2;
                            }
                            else
                            {
                                card.IV = 4;
                            }
                            break;
                        default:
                            // From iteration 3 on, the interval grows by the ease factor; for
                            // example, interval 4 with 2.5 gives 10 days.
                            card.IV = NextInterval(card.EF, card.IV);
                            break;
                    }
                    card.Iteration += 1;
                    card.NextView = DateTime.Now.Date.AddDays(card.IV);
                    card.LastViewed = DateTime.Now.Date;
                    break;
            }
        }

        private double CalculateEaseFactor(double ef, int quality)
        {
            // Change = 0.1 − (5 − q)(0.08 + 0.02(5 − q)): q = 5 adds 0.1, q = 4 adds 0, q = 2
            // subtracts 0.32 and q = 0 subtracts 0.8.
            double tempDouble = ef + (0.1 - (5 - quality) * (0.08 + (5 - quality) * 0.02));
            // The ease factor never drops below 1.3.
            return (tempDouble < 1.3) ? 1.3 : tempDouble;
        }

        private int NextInterval(double easeFactor, int interval)
        {
            // Rounds the product up to whole days: 4 × 2.5 = 10 stays 10, while 5 × 1.3 = 6.5
            // becomes 7.
            double dTemp = interval * easeFactor;
            return (dTemp % 1.0 != 0.0) ? (int)dTemp + 1 : (int)dTemp;
        }




        /// <summary>
        /// Whether only missed cards are reviewed.
        /// </summary>
        private bool IsReviewMissed
        {
            get { return ReviewMissedCheckBox.IsChecked == true; }
        }

        private void ReviewMissedCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Toggling Review Missed re-deals the list, recounts and restarts from the first card.
            FillRandomizedList();
            UpdateCounts();
            ShowCard(0);
            FlipButton.Focus();
        }

        private bool IsFrontFirst
        {
            // An unchecked box, or a box in the null state, counts as fronts first.
            get { return BacksFirstCheckBox.IsChecked != true; }
        }

        /// <summary>
        /// True while the card shows its first side. ShowCard sets it to true and each completed
        /// flip toggles it.
        /// </summary>
        bool isBack;
        private bool IsBack
        {
            get { return isBack; }
            set { isBack = value; }
        }

        private bool IsFrontShown()
        {
            // With fronts first, true shows the front and false the back; with backs first the
            // mapping reverses.
            if (IsBack)
            {
                if (IsFrontFirst) return true;
                else return false;
            }
            if (IsFrontFirst) return false;
            return true;
        }

        private void BacksFirstCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // The extra toggle cancels the one made at the flip midpoint, so only the changed
            // checkbox decides which face appears. On the start card no flip runs, and ShowCard
            // later resets the value.
            IsBack = !IsBack;

            FlipButton_Click(null, null);
        }

        private void GotoCardButton_Click(object sender, RoutedEventArgs e)
        {
            // The handler is attached for each opening and detached in gotoCardForm_Closed, so
            // each close runs it once.
            gotoCardForm.Closed += new EventHandler(gotoCardForm_Closed);
            gotoCardForm.Show();
        }

        void gotoCardForm_Closed(object sender, EventArgs e)
        {
            gotoCardForm.Closed -= new EventHandler(gotoCardForm_Closed);
            if (gotoCardForm.DialogResult == true)
            {
                int cardNumber;
                if (int.TryParse(gotoCardForm.CardNumber.Text, out cardNumber))
                {
                    // Card numbers are 1-based, so 3 becomes position 2; out-of-range or
                    // non-numeric input is ignored.
                    int newIndex = cardNumber - 1;
                    if (newIndex >= 0 && newIndex < playList.Count())
                    {
                        ShowCard(newIndex);
                    }
                }
            }
        }
    }
}
