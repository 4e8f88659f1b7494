/*
 * Checks the storage tree's New, Rename, Delete and selection commands against a flattened list of
 * group and set names, often saving and restarting so the names are read back from the store.
 */
using System.Linq;
using Xunit;

namespace ArtHistoryFlashcards.Tests
{
    public class StorageBrowserTests
    {
        /// <summary>
        /// Lists each group's name, then one group/set path per set, in tree order, so group A with
        /// sets x and y gives A, A/x, A/y; it reads the static App.Instance.
        /// </summary>
        private static string[] Names(TestApp app)
        {
            return App.Instance.MainContent.StorageBrowser.CardGroups
                .SelectMany(g => new[] { g.Name }.Concat(g.CardSets.Select(s => g.Name + "/" + s.Name))).ToArray();
        }

        [Fact]
        public void NewOffersACardSetOnlyWhenAGroupOrSetIsSelected()
        {
            TestApp app = TestApp.StartFresh();

            app.Do("click BtnNew");
            // With nothing selected the New menu has only the group item; once the new group
            // exists, MenuItem1 offers a card set inside it.
            Assert.DoesNotContain("MenuItem1", app.Screen);
            app.Do("click MenuItem0");
            app.Do("click BtnNew");
            Assert.Contains("Button #MenuItem1 \"New Card Set\"", app.Screen);
            app.Do("click MenuItem1");

            Assert.Equal(new[] { "New Card Group", "New Card Group/New Set" }, Names(app));
        }

        [Fact]
        public void RenameKeepsTheNameOnEnterAndRestoresItOnEscape()
        {
            TestApp app = StorageTests.StartWithCard();

            app.Do("click \"New Card Group\"");
            app.Do("key TreeViewStorage F2");
            // Selecting 0 to 14 covers all of New Card Group, so typing replaces the whole name,
            // and Escape must throw that edit away.
            app.Do("select TreeViewStorage 0 14");
            app.Do("type TreeViewStorage Renaissance");
            app.Do("key TreeViewStorage Escape");
            Assert.Equal("New Card Group", Names(app)[0]);

            app.Do("click BtnRename");
            app.Do("select TreeViewStorage 0 14");
            app.Do("type TreeViewStorage Renaissance");
            // Enter keeps the name; the save and restart must show it on the group, with both sets
            // kept in their order under it.
            app.Do("key TreeViewStorage Enter");
            app.Do("click BtnSave");

            Assert.Equal(new[] { "Renaissance", "Renaissance/New Set", "Renaissance/Second" }, Names(TestApp.Restart()));
        }

        [Fact]
        public void ASetOrGroupRenamedAgainAfterASaveKeepsTheSecondName()
        {
            TestApp app = StorageTests.StartWithCard();
            app.Do("click BtnSave");

            foreach (string[] names in new[] { new[] { "Second", "Florence", "Siena" }, new[] { "New Card Group", "Italy", "Tuscany" } })
            {
                // Each pass selects exactly the length of names[i - 1], renames it to names[i] and
                // saves. Second becomes Florence then Siena, and the group becomes Italy then
                // Tuscany, with no script reported along the way.
                for (int i = 1; i < names.Length; i++)
                {
                    app.Do("click \"" + names[i - 1] + "\"");
                    app.Do("click BtnRename");
                    app.Do("select TreeViewStorage 0 " + names[i - 1].Length);
                    app.Do("type TreeViewStorage " + names[i]);
                    app.Do("key TreeViewStorage Enter");
                    app.Do("click BtnSave");
                }
            }

            Assert.Empty(app.Host.Scripts);
            Assert.Equal(new[] { "Tuscany", "Tuscany/New Set", "Tuscany/Siena" }, Names(TestApp.Restart()));
        }

        [Fact]
        public void DeleteRemovesTheSelectedItemAfterTheConfirmation()
        {
            TestApp app = TestApp.StartFresh();
            // On a fresh start nothing is selected, so the Delete key must raise no message.
            app.Do("key TreeViewStorage Delete");
            Assert.Empty(app.Host.Messages);
            app = StorageTests.StartWithCard();

            app.Do("click Second");
            // Cancel keeps all three names; OK through the Delete key removes only the selected
            // set and leaves the placeholder in the editor.
            app.Do("click BtnDelete", "Cancel");
            Assert.Equal(3, Names(app).Length);
            app.Do("key TreeViewStorage Delete", "OK");
            Assert.Equal(new[] { "New Card Group", "New Card Group/New Set" }, Names(app));
            Assert.Contains("#CardSetPlaceholder", app.Screen);
            app.Do("click \"New Card Group\"");
            app.Do("click BtnDelete", "OK");
            Assert.Empty(Names(app));
            app.Do("click BtnSave");

            Assert.Empty(Names(TestApp.Restart()));
        }

        [Fact]
        public void SelectingASetLoadsItForEditing()
        {
            TestApp app = StorageTests.StartWithCard();

            Assert.Contains("TextBlock #TxtBlockTitlebarLabel \"New Set\"", app.Screen);
            Assert.Contains("ListBoxItem (selected)", app.Screen);
            // StartWithCard leaves New Set loaded with one selected card, while Second has none,
            // so no list item remains after switching.
            app.Do("click Second");

            Assert.Contains("TextBlock #TxtBlockTitlebarLabel \"Second\"", app.Screen);
            Assert.DoesNotContain("ListBoxItem", app.Screen);
        }
    }
}
