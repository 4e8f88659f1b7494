/*
 * Tests that drive the card editor with text commands on a TestApp session and check the result in
 * the screen text, in control state, or by saving and parsing the XML data file in isolated
 * storage. Open writes that file directly and restarts the app on it, while NewCardWithTextBox
 * builds a card through the UI instead. Save clicks Save and reads the file back, and Fronts and
 * Face pick parts out of it. MakeFiles and Serve supply the image and media assets from disk and
 * from a local HTTP server. The static Png and Mp3 paths are shared by every test that uses them,
 * and MakeFiles rewrites them.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Xml.Linq;
using Xunit;

namespace ArtHistoryFlashcards.Tests
{
    /// <summary>The card editor: cards, their faces, assets and fonts.</summary>
    public class CardEditorTests
    {
        /// <summary>
        /// Shared asset paths: MakeFiles writes them, Serve reads Png on each request, and the
        /// insert and drop tests pass them as file answers.
        /// </summary>
        private static readonly string Png = Path.Combine(TestApp.Home, "pic.png");
        private static readonly string Mp3 = Path.Combine(TestApp.Home, "song.mp3");

        /// <summary>Starts on group G with set S holding a card per paragraph given (its front's runs) and an empty set T; S is loaded.</summary>
        private static TestApp Open(params string[] fronts)
        {
            // StartFresh runs before the write and Restart runs after it, so the restarted app
            // starts on the seeded file.
            TestApp.StartFresh();
            // Each front is pasted in as raw XML, so callers pass run markup such as
            // "<Run>x</Run>", and every card gets an empty back face; three fronts give S three
            // cards in the order given.
            string cards = string.Concat(fronts.Select(f => "<Card><Face><Text><Paragraph>" + f + "</Paragraph></Text></Face><Face /></Card>"));
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.CreateFile(Constants.DBFileName)))
            {
                // The writer is disposed at the end of the using block, before Restart, so the
                // whole document is on disk when the app reads it.
                writer.Write("<Storage><CardGroup name=\"G\"><CardSet name=\"S\">" + cards + "</CardSet><CardSet name=\"T\" /></CardGroup></Storage>");
            }
            TestApp app = TestApp.Restart();
            // Clicking S loads its cards into the thumbnail list, which later commands act on.
            app.Do("click S");
            return app;
        }

        /// <summary>Starts fresh, makes a group and a set through the UI and adds a card with a new text box.</summary>
        private static TestApp NewCardWithTextBox(string text)
        {
            TestApp app = TestApp.StartFresh();
            // The set made here is named "New Set", which is the name tests pass to Fronts.
            Do(app, "click BtnNew", "click MenuItem0", "click BtnNew", "click MenuItem1", "click \"New Set\"", "click BtnAddCard");
            Do(app, "click \"Text Box\"", "type DesignerFront " + text);
            return app;
        }

        /// <summary>Clicks Save and reads the data file.</summary>
        private static XElement Save(TestApp app)
        {
            // The file is read after the save, so assertions check what was written rather than
            // in-memory state.
            app.Do("click BtnSave");
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(Constants.DBFileName, FileMode.Open))
            {
                return XDocument.Load(stream).Root;
            }
        }

        /// <summary>The front text of each card of a set in the saved data.</summary>
        private static string[] Fronts(XElement root, string set)
        {
            // Single throws when no set or more than one set has the name. A card's first child
            // element is its front, and its run texts are joined with no separator, so runs "Mona
            // " and "Lisa" give "Mona Lisa"; a set with no cards gives an empty array.
            return root.Descendants("CardSet").Single(s => (string)s.Attribute("name") == set).Elements("Card")
                .Select(c => string.Concat(c.Elements().First().Descendants("Run").Select(r => r.Value))).ToArray();
        }

        private static XElement Face(XElement root, int index)
        {
            // Takes the first card in document order across all sets; index 0 is the front and 1
            // the back, and a face's first child is its text, so asset checks skip one element.
            return root.Descendants("Card").First().Elements().ElementAt(index);
        }

        /// <summary>
        /// Commands run in order, and each one acts on the UI state the one before it left.
        /// </summary>
        private static void Do(TestApp app, params string[] commands)
        {
            foreach (string command in commands) app.Do(command);
        }

        private static bool? IsChecked(TestApp app, string name)
        {
            // The cast throws if the named control is not a ToggleButton; a null result means the
            // button is in its indeterminate state.
            return ((ToggleButton)app.Session.Find(name)).IsChecked;
        }

        private static int ThumbnailCount(TestApp app)
        {
            // Counts the items bound to the thumbnail list, which is one per card of the loaded
            // set.
            return ((ItemsControl)app.Session.Find("ListBoxCardThumbnails")).ItemsSource.Cast<object>().Count();
        }

        private static void MakeFiles()
        {
            // Both files are overwritten on each call, so a test never depends on files left over
            // from an earlier run.
            byte[] header = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 40, 0, 0, 0, 30, 8, 2, 0, 0, 0 };
            File.WriteAllBytes(Png, header);
            File.WriteAllBytes(Mp3, new byte[] { 0x49, 0x44, 0x33 });
        }

        /// <summary>Serves the test PNG at every address of a local port; returns the base address.</summary>
        private static string Serve(HttpListener listener)
        {
            // Port 0 asks the OS for a free port; its number is read and the probe released so the
            // HttpListener can bind the same port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // Each request gets the bytes of Png, whatever path was asked for, so the "song.mp3"
            // URL is answered with the same bytes.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    byte[] body = File.ReadAllBytes(Png);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            // The prefix ends with "/", so callers append a file name such as "pic.png".
            return prefix;
        }

        [Fact]
        public void AddsCardsUpToTheTrialLimitThenShowsTrialMode()
        {
            // 39 seeded cards: the first add makes 40 and is accepted, and the second is refused,
            // leaving 40 and opening the TrialMode window.
            TestApp app = Open(Enumerable.Repeat("<Run>x</Run>", 39).ToArray());

            app.Do("click BtnAddCard");
            Assert.Equal(40, ThumbnailCount(app));
            Assert.DoesNotContain("TrialMode", app.Screen);

            app.Do("click BtnAddCard");
            Assert.Equal(40, ThumbnailCount(app));
            Assert.Contains("== window TrialMode title \"Trial Version\"", app.Screen);
        }

        [Fact]
        public void DeletesTheSelectedCardsOnlyAfterTheConfirmation()
        {
            TestApp app = Open("<Run>One</Run>", "<Run>Two</Run>", "<Run>Three</Run>");
            // The second selection is added to the first, so One and Three are selected.
            Do(app, "select ListBoxCardThumbnails #0", "select ListBoxCardThumbnails #2 add");

            // Cancel leaves all three cards; OK then deletes the two selected ones, leaving only
            // Two.
            app.Do("click BtnDeleteCards", "Cancel");
            Assert.Equal(3, ThumbnailCount(app));
            app.Do("click BtnDeleteCards", "OK");

            Assert.Equal("Delete warning: Delete 2 card(s)? This cannot be undone.", app.Host.Messages.Last());
            Assert.Equal(new[] { "Two" }, Fronts(Save(app), "S"));
        }

        [Fact]
        public void MovesTheSelectedCardUpAndDown()
        {
            TestApp app = Open("<Run>One</Run>", "<Run>Two</Run>", "<Run>Three</Run>");
            // One, Two, Three; moving Three up gives One, Three, Two; then moving One down gives
            // Three, One, Two.
            Do(app, "select ListBoxCardThumbnails #2", "click BtnMoveCardUp", "select ListBoxCardThumbnails #0", "click BtnMoveCardDown");

            Assert.Equal(new[] { "Three", "One", "Two" }, Fronts(Save(app), "S"));
        }

        [Fact]
        public void MovesTheSelectedCardToTheSetPickedInTheTree()
        {
            TestApp app = Open("<Run>One</Run>", "<Run>Two</Run>");
            // T is picked in the tree and confirmed, so Two leaves S and becomes T's only card.
            Do(app, "select ListBoxCardThumbnails #1", "click BtnMoveCard", "click T", "click UnreadableButtonText");

            XElement root = Save(app);
            Assert.Equal(new[] { "One" }, Fronts(root, "S"));
            Assert.Equal(new[] { "Two" }, Fronts(root, "T"));
        }

        [Fact]
        public void DraggingACardOntoAnotherPutsItBefore()
        {
            TestApp app = Open("<Run>One</Run>", "<Run>Two</Run>", "<Run>Three</Run>");

            // Dropping card 2 onto card 0 puts Three before One, giving Three, One, Two.
            app.Do("drag ListBoxCardThumbnails 2 0");

            Assert.Equal(new[] { "Three", "One", "Two" }, Fronts(Save(app), "S"));
        }

        [Fact]
        public void TypedTextChangesTheThumbnailMarksTheCardDirtyAndIsSavedEachTime()
        {
            TestApp app = NewCardWithTextBox("Mona");
            Card card = ((ThumbnailList)app.Session.Find("ThumbnailList")).SelectedCard;
            // The old thumbnail object is kept so the later NotSame check can show that editing
            // replaced it.
            ImageSource thumbnail = card.FrontFace.Thumbnail;
            Assert.Equal(new[] { "Mona" }, Fronts(Save(app), "New Set"));

            // Start 4 with length 0 puts the caret after "Mona", so "Lisa" is appended to give
            // "MonaLisa".
            Do(app, "select DesignerFront 4 0", "type DesignerFront Lisa");

            Assert.NotSame(thumbnail, card.FrontFace.Thumbnail);
            Assert.True(card.IsDirty);
            // The "*" text block on screen is the dirty marker for the edited card.
            Assert.Contains("TextBlock \"*\"", app.Screen);
            Assert.Equal(new[] { "MonaLisa" }, Fronts(Save(app), "New Set"));
        }

        [Fact]
        public void FormattingButtonsFollowTheSelectionAndUnderlineApplies()
        {
            TestApp app = Open("<Run FontWeight=\"Bold\">Mona</Run><Run FontStyle=\"Italic\"> Lisa</Run>");
            app.Do("click \"Mona Lisa\"");

            // Start 0 with length 4 covers the bold "Mona"; start 5 with length 4 skips the space
            // at index 4 and covers the italic "Lisa".
            app.Do("select \"Mona Lisa\" 0 4");
            Assert.Equal(new bool?[] { true, false }, new[] { IsChecked(app, "btnBold"), IsChecked(app, "btnItalic") });
            app.Do("select \"Mona Lisa\" 5 4");
            Assert.Equal(new bool?[] { false, true }, new[] { IsChecked(app, "btnBold"), IsChecked(app, "btnItalic") });
            // Underline is applied to "Lisa" only, so reselecting "Mona" shows the button
            // unchecked.
            app.Do("click btnUnderline");
            Assert.True(IsChecked(app, "btnUnderline"));
            app.Do("select \"Mona Lisa\" 0 4");
            Assert.False(IsChecked(app, "btnUnderline"));

            // After saving, the first run has no Underline attribute and the last run has "true".
            XElement[] runs = Face(Save(app), 0).Descendants("Run").ToArray();
            Assert.Null(runs[0].Attribute("Underline"));
            Assert.Equal("true", (string)runs.Last().Attribute("Underline"));
        }

        [Fact]
        public void BoldAndItalicApplyToTheSelectionAndStayAfterARestart()
        {
            TestApp app = Open("<Run>Mona Lisa</Run>");
            // Bold and italic are applied to "Mona" and saved before the restart, so the check
            // after Restart reads formatting that was loaded from the file.
            Do(app, "click \"Mona Lisa\"", "select \"Mona Lisa\" 0 4", "click btnBold", "click btnItalic", "click BtnSave");

            app = TestApp.Restart();
            Do(app, "click S", "click \"Mona Lisa\"", "select \"Mona Lisa\" 0 4");
            Assert.Equal(new bool?[] { true, true }, new[] { IsChecked(app, "btnBold"), IsChecked(app, "btnItalic") });
            // Turning bold off removes FontWeight from the saved run while FontStyle stays
            // "Italic".
            app.Do("click btnBold");
            Assert.False(IsChecked(app, "btnBold"));

            XElement run = Face(Save(app), 0).Descendants("Run").First();
            Assert.Equal(new[] { "Mona", null, "Italic" }, new[] { run.Value, (string)run.Attribute("FontWeight"), (string)run.Attribute("FontStyle") });
        }

        [Fact]
        public void FontSizeAndColourApplyToTheSelection()
        {
            TestApp app = Open("<Run>Mona Lisa</Run>");
            // Font, size and the fourth entry of the colour list are applied to "Mona"; the saved
            // run shows that colour as "#FF00FFFF".
            Do(app, "click \"Mona Lisa\"", "select \"Mona Lisa\" 0 4", "select CBoxFonts Georgia", "select cmbFontSizes 24", "select PART_ComboBoxEx #3");
            // Selecting 9 characters replaces the colour field's text with "#123456", which is
            // saved with an "FF" alpha prefix as "#FF123456".
            Do(app, "select \"Mona Lisa\" 5 4", "click PART_OpenColorPickerButton", "select ColorText 0 9", "type ColorText #123456", "close");

            XElement[] runs = Face(Save(app), 0).Descendants("Run").ToArray();
            Assert.Equal(new[] { "Georgia", "24", "#FF00FFFF" }, new[] { "FontFamily", "FontSize", "Foreground" }.Select(a => (string)runs[0].Attribute(a)));
            Assert.Equal("#FF123456", (string)runs.Last().Attribute("Foreground"));
        }

        [Fact]
        public void TextInAFontTheListLacksCanBeSelectedAndFormatted()
        {
            // Selecting "Lisa", whose run keeps a family of its own, must leave no entry in
            // Host.Scripts; bold is then added while the saved family stays "Segoe UI".
            TestApp app = Open("<Run FontFamily=\"Georgia\">Mona </Run><Run FontFamily=\"Segoe UI\">Lisa</Run>");
            Do(app, "click \"Mona Lisa\"", "select \"Mona Lisa\" 0 4", "select \"Mona Lisa\" 5 4", "click btnBold");

            Assert.Empty(app.Host.Scripts);
            XElement run = Face(Save(app), 0).Descendants("Run").Last();
            Assert.Equal(new[] { "Lisa", "Segoe UI", "Bold" }, new[] { run.Value, (string)run.Attribute("FontFamily"), (string)run.Attribute("FontWeight") });
        }

        [Fact]
        public void InsertsImagesAndMediaFromAFileAndFromAUrl()
        {
            TestApp app = Open("<Run>x</Run>");
            MakeFiles();
            using HttpListener listener = new HttpListener();
            string server = Serve(listener);

            // Each button is used twice, once from a file and once from a URL, so the face gets
            // four assets in the order image file, image URL, media file, media URL.
            foreach ((string button, string file, string url) in new[] { ("BtnInsertImage", Png, server + "pic.png"), ("BtnInsertMedia", Mp3, server + "song.mp3") })
            {
                app.Do("click " + button);
                // The second command answers the file dialog with the file's path.
                app.Do("click \"From your computer...\"", file);
                Do(app, "click " + button, "click \"From a URL...\"", "type AnswerText " + url, "click OKButton");
            }
            // This wait gives the URL downloads time to finish before the screen is checked.
            app.Session.Wait(1);

            Assert.Contains("image " + server + "pic.png 40x30", app.Screen);
            XElement[] assets = Face(Save(app), 0).Elements().Skip(1).ToArray();
            Assert.Equal(new[] { "Image", "Image", "Media", "Media" }, assets.Select(e => e.Name.LocalName));
            // Assets inserted from a file carry a File attribute, and assets from a URL carry a
            // URL attribute instead.
            Assert.Equal(new[] { true, false, true, false }, assets.Select(e => e.Attribute("File") != null));
            Assert.Equal(new[] { null, server + "pic.png", null, server + "song.mp3" }, assets.Select(e => (string)e.Attribute("URL")));
        }

        [Fact]
        public void DroppedImageAndMediaFilesLandOnTheFace()
        {
            TestApp app = Open("<Run>x</Run>");
            MakeFiles();

            // Both files are dropped in one command, and the back face keeps them in drop order.
            app.Do("drop DesignerBack " + Png + " " + Mp3);

            Assert.Equal(new[] { "Image", "Media" }, Face(Save(app), 1).Elements().Select(e => e.Name.LocalName));
        }

        [Fact]
        public void FitsAndDeletesTheSelectedAsset()
        {
            TestApp app = Open("<Run>Hello</Run>");
            MakeFiles();
            app.Do("click BtnInsertImage");
            app.Do("click \"From your computer...\"", Png);

            app.Do("click BtnFitAsset");
            Assert.Contains("ImageAsset at 0,0 size 400x307.9", app.Screen);
            // Clicking Hello selects the text box, so Delete removes the text and leaves the image
            // as the face's only element.
            Do(app, "click Hello", "click BtnDeleteAsset");

            XElement image = Face(Save(app), 0).Elements().Single();
            Assert.Equal(new[] { "Image", "1", "1" }, new[] { image.Name.LocalName, (string)image.Attribute("Z"), (string)image.Attribute("ZZ") });
        }

        [Fact]
        public void InsertsASymbolIntoTheSelectedTextBox()
        {
            TestApp app = Open("<Run>Mona Lisa</Run>");
            // Start 9 with length 0 puts the caret after "Mona Lisa", so the symbol is appended.
            Do(app, "click \"Mona Lisa\"", "select \"Mona Lisa\" 9 0");

            Do(app, "click BtnInsertSymbol", "select ListBox ©");

            Assert.Equal(new[] { "Mona Lisa©" }, Fronts(Save(app), "S"));
        }

        [Fact]
        public void ALoadedTextBoxHasTheCutCopyAndPasteMenu()
        {
            TestApp app = Open("<Run>Mona Lisa</Run>");

            // Copy "Mona " (five characters with the space), paste it at the end to get "Mona
            // LisaMona ", then cut the first five to leave "LisaMona "; each right-click finds the
            // box by its current text.
            Do(app, "click \"Mona Lisa\"", "select \"Mona Lisa\" 0 5", "rclick \"Mona Lisa\"", "click CopyButton");
            Do(app, "select \"Mona Lisa\" 9 0", "rclick \"Mona Lisa\"", "click PasteButton");
            Do(app, "select \"Mona LisaMona \" 0 5", "rclick \"Mona LisaMona \"", "click CutButton");

            Assert.Equal(new[] { "LisaMona " }, Fronts(Save(app), "S"));
        }

        [Fact]
        public void CutCopyAndPasteThroughTheTextBoxMenu()
        {
            TestApp app = NewCardWithTextBox("Mona Lisa");

            // Cut "Mona " leaves "Lisa"; paste at 4 gives "LisaMona "; copy "Lisa" and paste at 9
            // to give "LisaMona Lisa".
            Do(app, "select DesignerFront 0 5", "rclick \"Mona Lisa\"", "click CutButton");
            Do(app, "select DesignerFront 4 0", "rclick Lisa", "click PasteButton");
            Do(app, "select DesignerFront 0 4", "rclick \"LisaMona \"", "click CopyButton");
            Do(app, "select DesignerFront 9 0", "rclick \"LisaMona \"", "click PasteButton");

            Assert.Equal(new[] { "LisaMona Lisa" }, Fronts(Save(app), "New Set"));
        }
    }
}
