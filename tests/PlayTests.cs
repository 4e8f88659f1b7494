/*
 * Exercises playing card sets in normal mode (correct or incorrect) and in spaced review (fail,
 * OK, good, excellent). It covers the counters, wrapping navigation, flipping, backs first,
 * shuffle, go-to, reset, key shortcuts and timed play. Play writes a store of two groups and three
 * sets from the Cards template, restarts, sets the play mode and starts playing S1. Counts, Face
 * and Text read control text through the session. Saved reloads the store file, so a test can
 * check what ending play wrote.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using System.Xml.Linq;
using Launcher;
using Xunit;

namespace ArtHistoryFlashcards.Tests
{
    public class PlayTests
    {
        /// <summary>
        /// {0}, {1} and {2} take the card markup of sets S1, S2 and S3.
        /// </summary>
        private const string Cards = "<Storage><CardGroup name='G1'><CardSet name='S1'>{0}</CardSet><CardSet name='S2'>{1}</CardSet></CardGroup>"
            + "<CardGroup name='G2'><CardSet name='S3'>{2}</CardSet></CardGroup></Storage>";

        private static string Card(string front, string attributes = "")
        {
            // The back repeats the front text with " back" added, so a face's text shows which
            // side is up.
            return "<Card " + attributes + "><Face><Paragraph><Run>" + front + "</Run></Paragraph></Face><Face><Paragraph><Run>"
                + front + " back</Run></Paragraph></Face></Card>";
        }

        private static string Day(int days)
        {
            // Dates use the current culture's short form relative to today, so -2 gives two days
            // ago.
            return DateTime.Now.Date.AddDays(days).ToShortDateString();
        }

        /// <summary>Starts on three card sets (S1: A1-A3, S2: B1-B2, S3: C1), S1 (or the given cards) played in the given mode.</summary>
        private static TestApp Play(bool normalMode = true, string s1 = null)
        {
            TestApp.StartFresh();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.CreateFile(Constants.DBFileName)))
            {
                // When s1 is given, it replaces the default cards A1, A2 and A3 in S1.
                writer.Write(string.Format(Cards, s1 ?? Card("A1") + Card("A2") + Card("A3"), Card("B1") + Card("B2"), Card("C1")));
            }
            TestApp app = TestApp.Restart();
            // True selects normal mode and false selects spaced review; the tests below show these
            // by the status texts "New" and "Off".
            Settings.Instance.PlayMode = normalMode;
            Do(app, "click S1", "click BtnPlay");
            return app;
        }

        private static void Do(TestApp app, params string[] commands)
        {
            foreach (string command in commands) app.Do(command);
        }

        private static string Text(TestApp app, string name)
        {
            return Session.Text(app.Session.Find(name));
        }

        /// <summary>The counts and the place: "new missed review correct | index of count".</summary>
        private static string Counts(TestApp app)
        {
            // For example, "3 0 0 0 | 1 of 3" means three new cards and none missed, due or
            // correct, at card 1 of 3.
            return string.Join(" ", new[] { "txtNew", "txtMissed", "txtReview", "txtCorrect" }.Select(n => Text(app, n)))
                + " | " + Text(app, "TxtCardIndex") + " of " + Text(app, "TxtCardCount");
        }

        private static string Face(TestApp app)
        {
            // The shown face is the first child of the canvas held by CardFaceCanvasContainer.
            Canvas face = (Canvas)((ContentControl)app.Session.Find("CardFaceCanvasContainer")).Content;
            return Session.Text(face.Children[0]);
        }

        private static XElement[] Saved()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(Constants.DBFileName, FileMode.Open))
            {
                // Cards come back in document order, so index 0 is A1, or the first card passed as
                // s1.
                return XDocument.Load(stream).Descendants("Card").ToArray();
            }
        }

        [Fact]
        public void PlaysOneSetTheSelectedSetsOrAllAndEndPlaySaves()
        {
            TestApp app = Play();
            Assert.Equal("3 0 0 0 | 1 of 3", Counts(app));
            Do(app, "click BtnCorrect", "click BtnEndPlay");

            Assert.DoesNotContain("PlayControl", app.Screen);
            // Ending play saves the answer, so A1 is stored with status Correct.
            Assert.Equal("Correct", (string)Saved()[0].Attribute("status"));
            Do(app, "click G1", "click BtnPlaySelected");
            // Playing G1 covers S1 and S2: A2, A3, B1 and B2 are new and A1 stays correct. Playing
            // all then adds C1, giving 5 new.
            Assert.Equal("4 0 0 1 | 1 of 4", Counts(app));
            Do(app, "click BtnEndPlay", "click BtnPlayAll");
            Assert.Equal("5 0 0 1 | 1 of 5", Counts(app));
        }

        [Fact]
        public void NormalModeDealsNewCardsFirstAndTurnsToMissedCards()
        {
            TestApp app = Play();
            Assert.Equal("New", Text(app, "txtCardStatus"));

            app.Do("click BtnCorrect");
            // Normal mode deals new cards first. With A1 correct, two new cards remain and the
            // place reads 1 of 2.
            Assert.Equal("2 0 0 1 | 1 of 2", Counts(app));
            app.Do("click BtnIncorrect");
            // A2 moves to the missed count, leaving A3 as the only new card.
            Assert.Equal("1 1 0 1 | 1 of 1", Counts(app));
            Assert.Equal("A3", Face(app));
            app.Do("click BtnCorrect");

            // With no new cards left, play switches to selection 1, the missed pile. That pile
            // holds only A2, shown with status Incorrect.
            Assert.Contains("cbPlaySelection selected #1", app.Screen);
            Assert.Equal("0 1 0 2 | 1 of 1", Counts(app));
            Assert.Equal("A2", Face(app));
            Assert.Equal("Incorrect", Text(app, "txtCardStatus"));
        }

        [Fact]
        public void SpacedReviewCountsAndReviewsMissedCardsWhileThereAreAny()
        {
            TestApp app = Play(false);
            Assert.Equal("Off", Text(app, "txtCardStatus"));
            // In spaced review, both Fail on A1 and OK on A2 count as missed, and the place moves
            // to A3, card 3 of 3.
            Do(app, "click BtnFail", "click BtnOK");
            Assert.Equal("1 2 0 0 | 3 of 3", Counts(app));

            // Reviewing missed cards narrows the deal to the two missed cards.
            app.Do("check ReviewMissedCheckBox");
            Assert.Equal("1 2 0 0 | 1 of 2", Counts(app));
            app.Do("click BtnExcellent");
            Assert.Equal("1 1 0 1 | 1 of 1", Counts(app));
            app.Do("click BtnGood");

            // Once no missed cards remain, the box is cleared and disabled, and play returns to
            // the new card A3.
            Assert.Contains("ReviewMissedCheckBox \"Review missed\" (unchecked) (disabled)", app.Screen);
            Assert.Equal("1 0 0 2 | 1 of 1", Counts(app));
            Assert.Equal("A3", Face(app));

            // A card missed on an earlier day is missed, not also due.
            app = Play(false, Card("A1", "last_viewed='" + Day(-2) + "' next_view='" + Day(-2) + "'"));
            Assert.Equal("0 1 0 0 | 1 of 1", Counts(app));
        }

        [Fact]
        public void SpacedAnswersSetEaseFactorIntervalIterationAndViews()
        {
            // These three cards were last viewed three days ago and are due today; the other three
            // are new.
            string due = "last_viewed='" + Day(-3) + "' next_view='" + Day(0) + "' ";
            TestApp app = Play(false, Card("fail") + Card("good") + Card("ok", "ef='1.4'")
                + Card("after-fail", due + "ef='1.7' iv='1' iteration='1'")
                + Card("second", due + "ef='2.5' iv='2' iteration='2'") + Card("third", due + "ef='2.5' iv='4' iteration='3'"));
            string[] answers = { "BtnFail", "BtnGood", "BtnOK", "BtnGood", "BtnGood", "BtnExcellent" };
            string[] fronts = { "fail", "good", "ok", "after-fail", "second", "third" };
            for (int i = 0; i < 6; i++)
            {
                // The deal order is not assumed: each shown front picks its answer by its position
                // in fronts.
                app.Do("click " + answers[Array.IndexOf(fronts, Face(app))]);
            }
            app.Do("click BtnEndPlay");

            // ef, iv, iteration, days from last to next view; last view is today.
            string[] expected = { "1.7 1 1 0", "2.5 2 2 2", "1.3 1 1 0", "1.7 1 2 1", "2.5 4 3 4", "2.5 10 4 10" };
            // The saved order matches the order written, so row i checks card i.
            XElement[] cards = Saved();
            for (int i = 0; i < 6; i++)
            {
                DateTime last = DateTime.Parse((string)cards[i].Attribute("last_viewed"));
                DateTime next = DateTime.Parse((string)cards[i].Attribute("next_view"));
                Assert.Equal(DateTime.Now.Date, last);
                // InvariantCulture with 0.## prints at most two decimals with a point, so 2.5
                // prints as "2.5".
                Assert.Equal(expected[i], string.Format(CultureInfo.InvariantCulture, "{0:0.##} {1} {2} {3}",
                    double.Parse((string)cards[i].Attribute("ef")), (string)cards[i].Attribute("iv"),
                    (string)cards[i].Attribute("iteration"), (next - last).Days));
            }
        }

        [Fact]
        public void FlipsWrapsShufflesAndShowsBacksFirst()
        {
            TestApp app = Play();
            app.Do("click FlipButton");
            // Flipping shows the back face and sets the side label to Back.
            Assert.Equal("A1 back Back", Face(app) + " " + Text(app, "txtFrontBack"));
            app.Do("click FlipButton");
            Assert.Equal("A1", Face(app));
            app.Do("click btnPrev");
            // Previous from the first card wraps to A3 at index 3, and Next wraps back to A1.
            Assert.Equal("A3 3", Face(app) + " " + Text(app, "TxtCardIndex"));
            app.Do("click btnNext");
            Assert.Equal("A1", Face(app));

            app.Do("check BacksFirstCheckBox");
            // With backs first, the current card and each card moved to show their back face.
            Assert.Equal("A1 back Back", Face(app) + " " + Text(app, "txtFrontBack"));
            app.Do("click btnNext");
            Assert.Equal("A2 back", Face(app));

            app.Do("click btnShuffle");
            // Shuffling puts the place back at 1 of 3 and leaves the counts unchanged.
            Assert.Equal("3 0 0 0 | 1 of 3", Counts(app));
            string[] dealt = new string[3];
            for (int i = 0; i < 3; i++)
            {
                dealt[i] = Face(app);
                app.Do("click btnNext");
            }
            // The faces are sorted before comparing, because the shuffled order is not fixed.
            Assert.Equal(new[] { "A1 back", "A2 back", "A3 back" }, dealt.OrderBy(f => f));
        }

        [Fact]
        public void GoesToACardNumberInRangeOnly()
        {
            TestApp app = Play();
            Do(app, "click GotoCardButton", "type CardNumber 3", "click OKButton");
            Assert.Equal("A3 3", Face(app) + " " + Text(app, "TxtCardIndex"));

            // 4 and 0 are outside 1 to 3 and x is not a number, so each leaves A3 shown and no
            // dialog left open.
            foreach (string number in new[] { "4", "0", "x" })
            {
                Do(app, "click GotoCardButton", "type CardNumber " + number, "key CardNumber Enter");
                Assert.Equal("A3", Face(app));
            }
            Assert.DoesNotContain("== window", app.Screen);
        }

        [Fact]
        public void ResetsCardsToNewInEitherMode()
        {
            TestApp app = Play();
            // Reset after a miss returns all three cards to new.
            Do(app, "click BtnIncorrect", "click BtnResetToNew");
            Assert.Equal("3 0 0 0 | 1 of 3", Counts(app));

            Settings.Instance.PlayMode = false;
            Do(app, "click BtnFail", "click BtnGood", "click BtnResetToNew");
            Assert.Equal("3 0 0 0 | 1 of 3", Counts(app));
            app.Do("click BtnEndPlay");
            // A spaced reset saves no status and no last view, with ef 2.5, iv 2 and iteration 1.
            Assert.All(Saved().Take(3), c => Assert.Equal("status= ef=2.5 iv=2 iteration=1 last_viewed=",
                string.Join(" ", new[] { "status", "ef", "iv", "iteration", "last_viewed" }.Select(n => n + "=" + (string)c.Attribute(n)))));
        }

        [Fact]
        public void KeysFlipMoveAndAnswer()
        {
            TestApp app = Play();
            // Ctrl flips the card. Right and then Left move forward and back to A1.
            app.Do("key FlipButton Ctrl");
            Assert.Equal("A1 back", Face(app));
            Do(app, "key FlipButton Right", "key FlipButton Left");
            Assert.Equal("A1", Face(app));
            // C and W answer the way the Correct and Incorrect buttons do.
            Do(app, "key FlipButton C", "key FlipButton W");
            Assert.Equal("1 1 0 1 | 1 of 1", Counts(app));
            // The three keys together take A3 from new to correct.
            Do(app, "key FlipButton Up", "key FlipButton Down", "key FlipButton M");
            Assert.Equal("0 1 0 2 | 1 of 1", Counts(app));

            app.Do("click BtnResetToNew");
            Settings.Instance.PlayMode = false;
            // After resets in both modes, the spaced answer keys F, O, G and E are played.
            Do(app, "click BtnResetToNew", "key FlipButton F", "key FlipButton O", "key FlipButton G", "key FlipButton E");
            Assert.Equal("0 1 0 2 | 1 of 1", Counts(app));
        }

        [Fact]
        public void TimedPlayFlipsAdvancesAndPromptsForTheAnswer()
        {
            TestApp app = Play();
            // The delay text is selected, replaced with 1 and confirmed with Enter before btnPlay
            // starts the timer.
            Do(app, "select TxtAdvanceDelay 0 2", "type TxtAdvanceDelay 1", "key TxtAdvanceDelay Enter", "click btnPlay");
            Assert.Contains("ProgressBar #ProgressBarClock value 0", app.Screen);
            // With a 1 s delay, the card shows its back by 1.5 s and the next card by 2.5 s. The
            // clock bar's maximum equals the delay.
            app.Session.Wait(1.5);
            Assert.Equal("A1 back", Face(app));
            app.Session.Wait(1);
            Assert.Equal("A2 2", Face(app) + " " + Text(app, "TxtCardIndex"));
            Assert.Equal(1, ((System.Windows.Controls.Primitives.RangeBase)app.Session.Find("ProgressBarClock")).Maximum);

            // With auto prompt on, an Answer window appears during timed play.
            Settings.Instance.AutoPrompt = true;
            app.Session.Wait(2.5);
            Assert.Contains("== window Answer", app.Screen);
            app.Do("click Incorrect");
            Assert.Equal("2 1 0 0 | 2 of 2", Counts(app));
            // btnPlay stays checked after the answer, and a second click stops play and removes
            // the clock bar.
            Assert.Contains("btnPlay (checked)", app.Screen);
            app.Do("click btnPlay");
            Assert.DoesNotContain("ProgressBarClock", app.Screen);
        }
    }
}
