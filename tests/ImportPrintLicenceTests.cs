/*
 * Checks three things: importing a text file into a card set, printing a set at four or six cards
 * a page, and the trial limit at forty cards with its code dialog. StartWithCards writes a card
 * store straight into isolated storage, restarts so the program loads it, and then selects set S.
 * The assertions read the screen text, the host's recorded messages and printed page counts, and
 * the application settings.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Launcher;
using Xunit;

namespace ArtHistoryFlashcards.Tests
{
    public class ImportPrintLicenceTests
    {
        /// <summary>Starts the program on a store holding group G with set S of the given number of cards, S loaded.</summary>
        private static TestApp StartWithCards(int count)
        {
            // StartFresh runs before the store file is written, and Restart then loads it.
            TestApp.StartFresh();
            // The cards are numbered from 1, with fronts "Front i" and backs "Back i", so a count
            // of 5 gives five cards.
            XElement set = new XElement("CardSet", new XAttribute("name", "S"), Enumerable.Range(1, count).Select(i =>
                new XElement("Card", Face("Front " + i), Face("Back " + i))));
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.CreateFile("ArtHistoryFlashcards.xml"))
            {
                new XElement("Storage", new XElement("CardGroup", new XAttribute("name", "G"), set)).Save(stream);
            }
            TestApp app = TestApp.Restart();
            app.Do("click S");
            return app;
        }

        private static XElement Face(string text)
        {
            return new XElement("Face", new XElement("Paragraph", new XElement("Run", text)));
        }

        [Fact]
        public void ImportAddsTheCardsToTheSelectedSetWithTheirTextsOnFrontAndBack()
        {
            TestApp app = TestApp.StartFresh();
            string file = Path.Combine(TestApp.Home, "cards.txt");
            // Cards are separated by "**" lines. The text after "*Name*" is expected on the front
            // and the next line on the back.
            File.WriteAllText(file, "*Name* Mona Lisa\nLeonardo\n**\n*Name* Night Watch\nRembrandt\n**\n*Name* Guernica\nPicasso\n**\n");

            // With no set selected, the import is refused with a message.
            app.Do("click BtnImport", "OK");
            Assert.Contains("Import: You must select a Card Set for import first.", app.Host.Messages);

            app.Do("click BtnNew");
            app.Do("click MenuItem0");
            app.Do("click BtnNew");
            app.Do("click MenuItem1");
            app.Do("click \"New Set\"");
            // The file path answers the open dialog. The session ends after the import, so the
            // cards are checked after a restart.
            app.Do("click BtnImport", file, "OK");
            Assert.Contains("OpenFileDialog (Import Card Set|*.txt), empty cancels:", app.Output);
            Assert.True(app.Session.IsClosed);

            app = TestApp.Restart();
            app.Do("click \"New Set\"");
            string screen = app.Screen;
            // Singleline lets .* cross lines, so the front designer must show Mona Lisa before the
            // back designer shows Leonardo.
            Assert.Matches(new Regex("DesignerFront.*<<Mona Lisa>>.*DesignerBack.*<<Leonardo>>", RegexOptions.Singleline), screen);
            foreach (string text in new[] { "Night Watch", "Rembrandt", "Guernica", "Picasso" })
            {
                Assert.Contains("<<" + text + ">>", screen);
            }
        }

        [Fact]
        public void PrintPrintsTheSelectedSetsFourOrSixCardsAPage()
        {
            // Five cards at four per page print ceil(5/4) = 2 pages, and at six per page they
            // print 1 page.
            TestApp app = StartWithCards(5);

            app.Do("click btnPrint");
            app.Do("click \"4 per page\"");
            app.Do("click btnPrint");
            app.Do("click \"6 per page\"");

            Assert.Equal(new[] { 2, 1 }, app.Host.PrintedPages);
            Assert.DoesNotContain("PrintProgress", app.Screen);
        }

        [Fact]
        public void AtFortyCardsACodeGoesToTheActivationServiceWhichRefusesAndTheProgramCloses()
        {
            using HttpListener service = ActivationService.Start(0);
            // Refused is read first, so the check below counts only this test's refusal.
            int refused = ActivationService.Refused;
            TestApp app = StartWithCards(40);
            IsolatedStorageSettings.ApplicationSettings["activationService"] = ActivationService.Address(service);

            // With forty cards loaded, adding another card opens the trial window.
            app.Do("click BtnAddCard");
            Assert.Contains("== window TrialMode", app.Screen);
            app.Do("click \"Enter Code\"");
            // A 35-character code leaves OK disabled, while the 36-character code below enables
            // it.
            app.Do("type txtSerialNumber " + new string('7', 35));
            app.Do("click OKButton");
            Assert.Contains("Button #OKButton \"OK\" (disabled)", app.Screen);

            app.Do("type txtSerialNumber " + new string('7', 36));
            app.Answers.Enqueue("OK");
            // The click runs on the session directly after its reply is queued. The loop then
            // polls every 0.1 s, at most 100 times (about 10 s), until the program closes.
            app.Session.Execute("click OKButton");
            for (int i = 0; i < 100 && !app.Session.IsClosed; i++) app.Session.Wait(0.1);

            Assert.True(app.Session.IsClosed);
            Assert.Equal(refused + 1, ActivationService.Refused);
            Assert.Contains("Sorry,we cannt valid your licence,please check your network!", app.Host.Messages);
            // A refused code stores no license setting.
            Assert.False(IsolatedStorageSettings.ApplicationSettings.Contains("license"));
        }

        [Fact]
        public void TrialModeOkOnlyClosesItAndCancellingTheCodeEndsTheProgram()
        {
            TestApp app = StartWithCards(40);

            app.Do("click BtnAddCard");
            // OK only closes the trial window, and the program keeps running.
            app.Do("click OK");
            Assert.DoesNotContain("== window", app.Screen);

            app.Do("click BtnAddCard");
            app.Do("click \"Enter Code\"");
            app.Do("click CancelButton");
            Assert.True(app.Session.IsClosed);
        }
    }
}
