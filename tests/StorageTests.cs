/*
 * Builds the shared starting state of one group with two sets and a single card, and writes small
 * test files into the home folder. It checks that text, image and media assets, and the
 * unsaved-changes state, survive a save and a restart. The face designers are read through their
 * template's canvas, so these tests depend on that visual layout.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ArtHistoryCore;
using Xunit;

namespace ArtHistoryFlashcards.Tests
{
    public class StorageTests
    {
        internal static string WritePng(string name, int width, int height)
        {
            // Only a header is written. Width and height each take two bytes, high byte first, so
            // 64 becomes 0 and 64, and values past 65535 lose their upper bits; the loaded image
            // must take its size from these bytes.
            byte[] header = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R',
                0, 0, (byte)(width >> 8), (byte)width, 0, 0, (byte)(height >> 8), (byte)height, 8, 2, 0, 0, 0 };
            string path = Path.Combine(TestApp.Home, name);
            File.WriteAllBytes(path, header);
            return path;
        }

        /// <summary>A group with two sets, the first holding one card; its set is loaded in the editor.</summary>
        internal static TestApp StartWithCard()
        {
            TestApp app = TestApp.StartFresh();
            app.Do("click BtnNew");
            app.Do("click MenuItem0");
            app.Do("click BtnNew");
            app.Do("click MenuItem1");
            app.Do("click BtnNew");
            app.Do("click MenuItem1");
            app.Do("click BtnRename");
            // Selecting 0 to 7 covers the seven characters of New Set, so typing replaces the name
            // with Second; clicking New Set afterwards loads the other set, which gets the card.
            app.Do("select TreeViewStorage 0 7");
            app.Do("type TreeViewStorage Second");
            app.Do("key TreeViewStorage Enter");
            app.Do("click \"New Set\"");
            app.Do("click BtnAddCard");
            return app;
        }

        /// <summary>The elements on the face a card face designer shows.</summary>
        internal static UIElement[] FaceElements(TestApp app, string designer)
        {
            // The designer's first visual child is its template, whose cardDesignerCanvas holds an
            // inner canvas with the face's elements; any other layout makes these casts throw.
            FrameworkElement template = (FrameworkElement)VisualTreeHelper.GetChild(app.Session.Find(designer), 0);
            return ((Canvas)((Canvas)template.FindName("cardDesignerCanvas")).Children[0]).Children.ToArray();
        }

        [Fact]
        public void CardsWithEveryKindOfAssetAreThereAfterSavingAndStartingAgain()
        {
            TestApp app = StartWithCard();
            string picture = WritePng("picture.png", 64, 48);
            File.WriteAllText(Path.Combine(TestApp.Home, "sound.wav"), "RIFF");
            app.Do("click \"Text Box\"");
            app.Do("type DesignerFront Mona Lisa");
            // Underlining only the first four characters splits the text into the runs Mona and
            // Lisa, with its leading space, and the reload must keep them apart.
            app.Do("select DesignerFront 0 4");
            app.Do("click btnUnderline");
            app.Do("click BtnInsertImage");
            app.Do("click MenuItem0", picture);
            app.Do("click CardBackFacePane");
            app.Do("click BtnInsertMedia");
            // The file dialog's answer is the path passed to Do; MenuItem1 instead asks for an
            // address typed into AnswerText.
            app.Do("click MenuItem0", Path.Combine(TestApp.Home, "sound.wav"));
            app.Do("click BtnInsertMedia");
            app.Do("click MenuItem1");
            app.Do("type AnswerText http://127.0.0.1:9/clip.wmv");
            app.Do("click OKButton");
            app.Do("click Second");
            app.Do("click BtnAddCard");
            app.Do("click \"Text Box\"");
            app.Do("type DesignerBack Night Watch");
            app.Do("click BtnSave");

            app = TestApp.Restart();
            app.Do("click \"New Set\"");
            UIElement[] front = FaceElements(app, "DesignerFront");
            UIElement[] back = FaceElements(app, "DesignerBack");
            RichTextBox text = Assert.IsType<RichTextBox>(front[0]);
            Run[] runs = text.Blocks.OfType<Paragraph>().Single().Inlines.Cast<Run>().ToArray();
            Assert.Equal(new[] { "Mona", " Lisa" }, runs.Select(r => r.Text));
            Assert.Equal(TextDecorations.Underline, runs[0].TextDecorations);
            Assert.Null(runs[1].TextDecorations);
            ImageAsset image = Assert.IsType<ImageAsset>(front[1]);
            Assert.Equal(64, image.Width);
            Assert.Equal(48, image.Height);
            Assert.Equal(Visibility.Visible, ((Image)image.FindName("Image")).Visibility);
            // In the order they were inserted on the back face, the file picked from disk comes
            // back with a string source and the typed address with a Uri.
            Assert.IsType<string>(Assert.IsType<MediaPlayer>(back[0]).Source);
            Assert.Equal("http://127.0.0.1:9/clip.wmv", ((System.Uri)Assert.IsType<MediaPlayer>(back[1]).Source).OriginalString);
            app.Do("click Second");
            Assert.Contains("<<Night Watch>>", app.Screen);
        }

        [Fact]
        public void UnsavedChangesAreKnownAndSavingClearsThem()
        {
            TestApp app = StartWithCard();
            app.Do("click \"Text Box\"");
            app.Do("type DesignerFront Mona Lisa");

            app.Answers.Enqueue("Cancel");
            // Save is called directly, so its question takes the queued answer: Cancel keeps the
            // modified items, and OK clears them along with the dirty flag.
            App.Instance.Save();
            Assert.Equal("Save: Do you want to save your changes?", app.Host.Messages.Last());
            Assert.NotEmpty(ModifiedItemsContainer.Items);

            app.Answers.Enqueue("OK");
            App.Instance.Save();
            Assert.Empty(ModifiedItemsContainer.Items);
            Assert.False(Storage.IsDirty);
            // With nothing changed, this Save must ask nothing; a question here would find the
            // queue empty and fail, and the message count stays at two.
            App.Instance.Save();
            Assert.Equal(2, app.Host.Messages.Count);
            app = TestApp.Restart();
            app.Do("click \"New Set\"");
            Assert.Contains("<<Mona Lisa>>", app.Screen);
        }
    }
}
