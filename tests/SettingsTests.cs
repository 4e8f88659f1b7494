/*
 * Tests the settings window. It covers keeping, cancelling and resetting options and brush
 * colours, backup restore points, exporting to Documents and restoring from there, and loading
 * linked images from URLs and unloading them. It also covers Format Cards. StartWith writes one
 * group G's card sets into the store file and restarts, and Data reloads that file to see what the
 * program saved. Until waits for work that finishes after the command returns.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace ArtHistoryFlashcards.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// This is the store file name the program loads on restart.
        /// </summary>
        private const string DataFile = "ArtHistoryFlashcards.xml";

        /// <summary>Starts the program on this card data (the CardSet elements of one group "G").</summary>
        private static TestApp StartWith(string cardSets)
        {
            TestApp.StartFresh();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (StreamWriter writer = new StreamWriter(store.CreateFile(DataFile)))
            {
                writer.Write("<Storage><CardGroup name=\"G\">" + cardSets + "</CardGroup></Storage>");
            }
            return TestApp.Restart();
        }

        private static XDocument Data()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(DataFile, FileMode.Open))
            {
                return XDocument.Load(stream);
            }
        }

        /// <summary>Lets the UI thread run until the screen shows text (background workers report through it).</summary>
        private static void Until(TestApp app, string text)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!app.Screen.Contains(text) && watch.Elapsed.TotalSeconds < 10) app.Session.Wait(0.1);
            Assert.Contains(text, app.Screen);
        }

        /// <summary>The selected colour of each brush picker on screen: front start, front stop, back start, back stop.</summary>
        private static string Colours(TestApp app)
        {
            // Each PART_ComboBoxEx line gives its selected index, for example "13,15,13,15" for
            // the default colours.
            return string.Join(",", Regex.Matches(app.Screen, @"PART_ComboBoxEx selected #(\d+)").Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void SettingsAreKeptAfterOkAndRestartCancelDropsAndResetRestoresTheColours()
        {
            TestApp app = TestApp.StartFresh();
            app.Do("click BtnShowSettings");
            Assert.Equal("13,15,13,15", Colours(app));
            app.Do("check optPlaySpaced");
            app.Do("check chkPrompt");
            // Check toggles the box, which reads back as unchecked after the restart.
            app.Do("check chkCheckLinkedImages");
            // The front start gets index 2 and the back stop gets index 5, giving "2,15,13,5" once
            // reloaded.
            app.Do("select FrontBkgndBrushStart/PART_ComboBoxEx #2");
            app.Do("select BackBkgndBrushStop/PART_ComboBoxEx #5");
            app.Do("click OKButton");

            app = TestApp.Restart();
            app.Do("click BtnShowSettings");
            string screen = app.Screen;
            Assert.Contains("#optPlaySpaced \"Spaced review (Fail / OK / Good / Excellent)\" (checked)", screen);
            Assert.Contains("#chkPrompt \"Prompt automatically while playing\" (checked)", screen);
            Assert.Contains("#chkCheckLinkedImages \"Check linked images at startup\" (unchecked)", screen);
            Assert.Equal("2,15,13,5", Colours(app));

            app.Do("check optPlayNormal");
            app.Do("check chkPrompt");
            app.Do("select FrontBkgndBrushStop/PART_ComboBoxEx #1");
            // Cancel drops these edits, so the saved spaced mode, prompt and colours remain.
            app.Do("click CancelButton");
            app.Do("click BtnShowSettings");
            Assert.Contains("#chkPrompt \"Prompt automatically while playing\" (checked)", app.Screen);
            Assert.Contains("#optPlaySpaced \"Spaced review (Fail / OK / Good / Excellent)\" (checked)", app.Screen);
            Assert.Equal("2,15,13,5", Colours(app));

            // After the confirmation, the colour pickers return to 13,15,13,15.
            app.Do("click BtnResetSettings", "OK");
            Assert.Contains("Reset Settings: Reset all settings to their defaults?", app.Host.Messages);
            Assert.Equal("13,15,13,15", Colours(app));
        }

        [Fact]
        public void BackupMakesARestorePointThatRestoresTheCardsAndCanBeDeleted()
        {
            TestApp app = StartWith("<CardSet name=\"S\"><Card><Face/><Face/></Card><Card><Face/><Face/></Card></CardSet>");
            app.Do("click BtnBackup");
            app.Do("click \"S\"");
            // S is deleted and saved away, so a later S can only come from the restore point.
            app.Do("click BtnDelete", "OK");
            app.Do("click BtnSave");
            Assert.DoesNotContain("[S]", app.Screen);

            app.Do("click BtnShowSettings");
            // The backup appears as an item in lbPoints.
            Assert.Matches(@"ListBox #lbPoints\s+ListBoxItem", app.Screen);
            app.Do("select lbPoints #0");
            app.Do("click btnRestore");
            // Restore finishes later, so the test waits for S and then finds both cards in the
            // saved file.
            Until(app, "TextBox [S]");
            Assert.Equal(2, Data().Descendants("Card").Count());

            app.Do("click BtnShowSettings");
            app.Do("select lbPoints #0");
            app.Do("click btnDelete");
            app.Session.Wait(0.5);
            Assert.DoesNotContain("ListBoxItem", app.Screen);
            // Deleting the only point empties both the list and the stored restore points.
            Assert.Empty(ArtHistoryFlashcards.Storage.GetRestorePointList());
        }

        [Fact]
        public void ExportToMyDocumentsThenRestoreFromThere()
        {
            // The card links p.png as an image file.
            TestApp app = StartWith("<CardSet name=\"S\"><Card><Face><Image File=\"p.png\"/></Face><Face/></Card></CardSet>");
            string exported = Path.Combine(TestApp.Home, "Documents", "ArtHistoryFlashcards");
            app.Do("click BtnExport");
            app.Session.Wait(0.5);
            // Export writes the store file to Documents/ArtHistoryFlashcards under the test home.
            Assert.True(File.Exists(Path.Combine(exported, DataFile)));
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Once p.png exists in the store's Images folder, a second export copies it beside
                // the exported file.
                store.CreateDirectory("Images");
                store.CreateFile("Images/p.png").Dispose();
            }
            app.Do("click BtnExport");
            app.Session.Wait(0.5);
            Assert.True(File.Exists(Path.Combine(exported, "Images", "p.png")));

            app.Do("click \"G\"");
            app.Do("click BtnDelete", "OK");
            app.Do("click BtnSave");
            // With G deleted and saved, the store has no groups, so the one card after restore
            // comes from the export.
            Assert.Empty(Data().Descendants("CardGroup"));

            app.Do("click BtnRestore");
            Until(app, "TextBox [S]");
            Assert.Single(Data().Descendants("Card"));
        }

        [Fact]
        public void LinkedImagesAreOfferedAtStartLoadedFromTheirUrlsAndUnloaded()
        {
            int port;
            // Binding to port 0 yields a free port number, which is released for the HTTP
            // listener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // These bytes are the body of each good.png reply.
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
            using (HttpListener server = new HttpListener())
            {
                server.Prefixes.Add("http://127.0.0.1:" + port + "/");
                server.Start();
                new Thread(() =>
                {
                    while (server.IsListening)
                    {
                        HttpListenerContext context;
                        // GetContext throws once the listener stops or is disposed, and the thread
                        // then ends.
                        try { context = server.GetContext(); } catch (HttpListenerException) { return; } catch (ObjectDisposedException) { return; }
                        // Only paths ending in good.png get status 200 and the bytes; every other
                        // path gets 404.
                        bool found = context.Request.Url.AbsolutePath.EndsWith("good.png");
                        context.Response.StatusCode = found ? 200 : 404;
                        if (found) context.Response.OutputStream.Write(png, 0, png.Length);
                        context.Response.Close();
                    }
                }) { IsBackground = true }.Start();

                string url = "http://127.0.0.1:" + port + "/";
                // There are three URLs: two good.png under different paths and one broken.png, so
                // loading ends with 1 failed of 3.
                TestApp app = StartWith("<CardSet name=\"S\"><Card><Face><Image URL=\"" + url + "1/good.png\"/></Face><Face><Image URL=\"" + url + "2/good.png\"/></Face></Card>" +
                    "<Card><Face><Image URL=\"" + url + "broken.png\"/></Face><Face/></Card></CardSet>");
                Assert.Contains("== window LinkedImagesCheck title \"Linked Images\"", app.Screen);
                app.Do("click YesButton");
                Until(app, "(1 failed of 3)");
                app.Do("click OKButton");
                // Each loaded image gets an Image attribute and one file in Images, so both counts
                // are 2.
                Assert.Equal(2, Data().Descendants("Image").Count(e => e.Attribute("Image") != null));
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    Assert.Equal(2, store.GetFileNames("Images/*").Length);
                }

                app.Do("click BtnShowSettings");
                Assert.Contains("#LinkedImagesLoaded \"2\"", app.Screen);
                Assert.Contains("#LinkedImagesTotal \"3\"", app.Screen);
                // Unloading deletes both stored files, and the loaded count then reads 0.
                app.Do("click btnUnloadLinkedImages");
                Until(app, "Removed 2 of 2 images");
                app.Do("click OKButton");
                app.Do("click BtnShowSettings");
                Assert.Contains("#LinkedImagesLoaded \"0\"", app.Screen);
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    Assert.Empty(store.GetFileNames("Images/*"));
                }
            }
        }

        [Fact]
        public void FormatCardsSetsFontAndSizeOfEveryTextAndKeepsItInsideTheCard()
        {
            // There are three runs in two blocks, one with its own size and one with its own font,
            // so the check shows every run is overwritten.
            TestApp app = StartWith("<CardSet name=\"S\"><Card>" +
                "<Face><Text X=\"0.8\" Y=\"0.9\" Z=\"0.1\" ZZ=\"0.05\"><Paragraph><Run FontSize=\"9\">A rather long line of text about the Parthenon and its sculptures</Run></Paragraph></Text></Face>" +
                "<Face><Text X=\"0.1\" Y=\"0.1\" Z=\"0.5\" ZZ=\"0.2\"><Paragraph><Run FontFamily=\"Georgia\">Athens</Run></Paragraph><Paragraph><Run>447 BC</Run></Paragraph></Text></Face>" +
                "</Card></CardSet>");
            app.Do("click BtnShowSettings");
            app.Do("click \"Format Cards...\"");
            app.Do("select CBoxFonts Verdana");
            app.Do("select cmbFontSizes 24");
            app.Do("click OKButton");
            app.Session.Wait(0.5);
            Assert.DoesNotContain("== window", app.Screen);

            XDocument data = Data();
            // All three runs end with Verdana at size 24, including the runs that had size 9 or
            // Georgia.
            Assert.Equal(3, data.Descendants("Run").Count(r => (string)r.Attribute("FontFamily") == "Verdana" && (string)r.Attribute("FontSize") == "24"));
            foreach (XElement text in data.Descendants("Text"))
            {
                // Positions and sizes are fractions of a 400 by 307.87 card. Each block must stay
                // 10 inside every edge: x + w ≤ 390 and y + h ≤ 297.87, with a small tolerance.
                double x = (double)text.Attribute("X") * 400, y = (double)text.Attribute("Y") * 307.87;
                double w = (double)text.Attribute("Z") * 400, h = (double)text.Attribute("ZZ") * 307.87;
                Assert.True(x >= 10 && y >= 10 && w > 0 && h > 0, text.ToString());
                Assert.True(x + w <= 390.001 && y + h <= 297.871, text.ToString());
            }
        }
    }
}
