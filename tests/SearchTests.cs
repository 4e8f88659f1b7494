/*
 * Tests the search window opened from the toolbar box. It checks matching on either face, the
 * case, whole-word and face-scope options, empty and invalid patterns, and showing a found card in
 * the editor. StartSearching writes three cards in two sets, restarts, types "monet" into the
 * toolbar box, opens the window and runs the search. Found turns the screen text into the result
 * count followed by each row's text.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Xunit;

namespace ArtHistoryFlashcards.Tests
{
    public class SearchTests
    {
        /// <summary>
        /// "monet" occurs as Monet on one front and one back, and inside "monetary" on another
        /// back, which lets the case and whole-word checks tell the matches apart.
        /// </summary>
        private const string Data =
            "<Storage><CardGroup name='Painters'><CardSet name='Impressionists'>" +
            "<Card status='New'><Face><Text><Paragraph><Run>Claude Monet</Run></Paragraph></Text></Face><Face><Text><Paragraph><Run>Water Lilies</Run></Paragraph></Text></Face></Card>" +
            "<Card status='New'><Face><Text><Paragraph><Run>Edgar Degas</Run></Paragraph></Text></Face><Face><Text><Paragraph><Run>monetary dancers</Run></Paragraph></Text></Face></Card>" +
            "</CardSet><CardSet name='Baroque'>" +
            "<Card status='New'><Face><Text><Paragraph><Run>Caravaggio</Run></Paragraph></Text></Face><Face><Text><Paragraph><Run>after Monet</Run></Paragraph></Text></Face></Card>" +
            "</CardSet></CardGroup></Storage>";

        /// <summary>Starts on three cards in two sets and searches "monet" from the toolbar.</summary>
        private static TestApp StartSearching()
        {
            TestApp.StartFresh();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.CreateFile(Constants.DBFileName)))
            {
                writer.Write(Data);
            }
            TestApp app = TestApp.Restart();
            // SearchButton opens the window with the toolbar text, and Search runs it.
            app.Do("type AutocompleteSearchBox monet");
            app.Do("click SearchButton");
            app.Do("click Search");
            return app;
        }

        /// <summary>The result count, then each result row's text.</summary>
        private static string Found(TestApp app)
        {
            // Only the ResultCount line and the DataGridRow lines are kept, each from its first
            // quote on with the quotes trimmed. Three rows give "3,Claude Monet,monetary
            // dancers,after Monet".
            return string.Join(",", app.Screen.Split('\n').Select(l => l.Trim())
                .Where(l => l.StartsWith("TextBlock #ResultCount") || l.StartsWith("DataGridRow"))
                .Select(l => l.Substring(l.IndexOf('"')).Trim('"')));
        }

        [Fact]
        public void TheToolbarOpensTheSearchOnItsTextByButtonOrEnter()
        {
            TestApp app = StartSearching();
            app.Do("click Cancel");

            app.Do("type AutocompleteSearchBox Degas");
            // Enter in the toolbar box opens the window with Degas in SearchText, and Enter there
            // runs the search.
            app.Do("key AutocompleteSearchBox Enter");
            Assert.Contains("TextBox #SearchText [Degas]", app.Screen);
            app.Do("key SearchText Enter");
            Assert.Equal("1,Edgar Degas", Found(app));

            app.Do("type SearchText Caravaggio");
            // Typing in the window's text box updates the toolbar box too.
            Assert.Contains("AutoCompleteBox #AutocompleteSearchBox [Caravaggio]", app.Screen);
        }

        [Fact]
        public void SearchMatchesEitherFaceAndKeepsToItsOptions()
        {
            TestApp app = StartSearching();
            // The default search is case-insensitive on both faces, and each row shows the face
            // text that matched.
            Assert.Equal("3,Claude Monet,monetary dancers,after Monet", Found(app));

            app.Do("check CaseSensitive");
            app.Do("click Search");
            // Case sensitive keeps only the lowercase match. Checking it again clears it before
            // the next option is tried.
            Assert.Equal("1,monetary dancers", Found(app));
            app.Do("check CaseSensitive");

            app.Do("check WholeWord");
            app.Do("click Search");
            // Whole word drops "monetary" and keeps the two standalone Monet matches.
            Assert.Equal("2,Claude Monet,after Monet", Found(app));
            app.Do("check WholeWord");

            app.Do("check ScopeFrontOnly");
            app.Do("click Search");
            // Front only finds the one front match. Back only then finds the two back matches, so
            // the scope options replace each other.
            Assert.Equal("1,Claude Monet", Found(app));

            app.Do("check ScopeBackOnly");
            app.Do("click Search");
            Assert.Equal("2,monetary dancers,after Monet", Found(app));
        }

        [Fact]
        public void EmptyTextFindsNothingAndABadPatternSaysWhy()
        {
            TestApp app = StartSearching();

            // An empty search text returns zero results.
            app.Do("type SearchText \"\"");
            app.Do("click Search");
            Assert.Equal("0", Found(app));

            app.Do("type SearchText Mon(et");
            // "Mon(et" is not a valid regular expression, so the message names it and no rows are
            // listed.
            app.Do("click Search", "OK");
            Assert.Contains(app.Output, l => l.Contains("Invalid pattern 'Mon(et'"));
            Assert.Equal("0", Found(app));
        }

        [Fact]
        public void ClickingAResultShowsItsCardInTheEditor()
        {
            TestApp app = StartSearching();

            // A single click shows the card in the editor while the search window stays open.
            app.Do("click \"monetary dancers\"");

            string screen = app.Screen;
            Assert.Contains("TxtBlockTitlebarLabel \"Impressionists\"", screen);
            // "monetary dancers" is the second card, index 1, of Impressionists.
            Assert.Contains("#ListBoxCardThumbnails selected #1", screen);
            Assert.Contains("CardSearchWindow", screen);
        }

        [Fact]
        public void DoubleClickOrOkShowsTheCardAndClosesCancelOrEscapeJustClose()
        {
            TestApp app = StartSearching();
            // Double-click shows Baroque's card and closes the window.
            app.Do("dblclick \"after Monet\"");
            Assert.DoesNotContain("CardSearchWindow", app.Screen);
            Assert.Contains("TxtBlockTitlebarLabel \"Baroque\"", app.Screen);

            foreach (string close in new[] { "click OK", "click Cancel", "key SearchText Escape" })
            {
                app.Do("click SearchButton");
                app.Do("click Search");
                // Selecting a row already shows its card, so after Cancel or Escape the editor
                // still shows the second Impressionists card.
                app.Do("select Results \"monetary dancers\"");
                app.Do(close);
                Assert.DoesNotContain("CardSearchWindow", app.Screen);
            }
            Assert.Contains("#ListBoxCardThumbnails selected #1", app.Screen);
            Assert.Contains("TxtBlockTitlebarLabel \"Impressionists\"", app.Screen);
        }
    }
}
