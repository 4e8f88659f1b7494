/*
 * Drives the program through TestApp, which starts a fresh or restarted session and runs text
 * commands on it. It checks the start pages, the MAC Addresses window, the title bar, the exit
 * questions, the saved window size and how a handler's exception reaches the page. A command that
 * raises a question needs its answer passed to Do or queued first: Do fails when an answer is left
 * over, and an unexpected question fails too.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using Launcher;
using Xunit;

namespace ArtHistoryFlashcards.Tests
{
    public class StartTests
    {
        [Theory]
        [InlineData(Start.OutOfBrowser, "MainPage", false)]
        [InlineData(Start.OutOfBrowserWithoutElevation, "InstallPage", false)]
        [InlineData(Start.InBrowserInstalled, "AlreadyInstalled", false)]
        [InlineData(Start.InBrowserNotInstalled, "InstallPage", true)]
        public void EachStartShowsItsPage(Start start, string page, bool offersInstall)
        {
            // closeMacWindow is false, so the MAC Addresses window stays open and the next
            // assertion can check that only the OutOfBrowser start opens it.
            TestApp app = TestApp.StartFresh(start, false);

            Assert.Equal(page, app.Session.App.RootVisual.GetType().Name);
            Assert.Equal(start == Start.OutOfBrowser, app.Screen.Contains("== window MacTest title \"MAC Addresses\""));
            Assert.Equal(offersInstall, app.Screen.Contains("#InstallButton"));
            if (offersInstall)
            {
                // The install click raises one question, and Yes answers it; if the question is
                // never asked, the answer stays queued and Do fails the test.
                app.Do("click InstallButton", "Yes");
                Assert.Equal(InstallState.Installed, app.Session.App.InstallState);
            }
        }

        [Fact]
        public void MacWindowListsThisMachinesAdaptersAndOkOrCancelClosesIt()
        {
            TestApp app = TestApp.StartFresh(Start.OutOfBrowser, false);
            // The expected list keeps adapters that are up, are not loopback and have a unicast
            // address, and it writes each MAC as colon-separated hex, so 00-1A-2B from
            // BitConverter becomes 00:1A:2B; the list box must show the same strings in the same
            // order.
            string[] adapters = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetIPProperties().UnicastAddresses.Any())
                .Select(n => BitConverter.ToString(n.GetPhysicalAddress().GetAddressBytes()).Replace('-', ':')).ToArray();

            Assert.Equal(adapters, ((ListBox)app.Session.Find("ListBox")).Items.Cast<string>());
            app.Do("click OKButton");
            Assert.DoesNotContain("MAC Addresses", app.Screen);
            // A second fresh start is needed because OK has already closed the window that this
            // run kept open.
            app = TestApp.StartFresh(Start.OutOfBrowser, false);
            app.Do("click CancelButton");
            Assert.DoesNotContain("MAC Addresses", app.Screen);
        }

        [Fact]
        public void MainPageShowsTitleBarToolBarAndEditor()
        {
            string screen = TestApp.StartFresh().Screen;

            Assert.Contains("TitleBar #TitleBar", screen);
            Assert.Contains("ToolBar #ToolBar", screen);
            Assert.Contains("StorageBrowser #StorageBrowser", screen);
        }

        [Fact]
        public void TitleBarMinimisesMaximisesRestoresAndCloses()
        {
            TestApp app = TestApp.StartFresh();
            Window window = app.Session.App.MainWindow;

            app.Do("click BtnMaxRestoreApp");
            Assert.Equal(WindowState.Maximized, window.WindowState);
            app.Do("dblclick Title");
            Assert.Equal(WindowState.Normal, window.WindowState);
            Assert.Equal(2, window.DragMoves);
            app.Do("click BtnMinimizeApp");
            Assert.Equal(WindowState.Minimized, window.WindowState);
            app.Do("click BtnCloseApp");
            Assert.True(app.Session.IsClosed);
        }

        [Fact]
        public void ClosingWithUnsavedChangesAsksToSave()
        {
            TestApp app = TestApp.StartFresh();
            app.Do("click BtnNew");
            app.Do("click MenuItem0");

            // BtnNew then MenuItem0 made a card group, so closing now meets unsaved changes.
            // Cancel and Escape on YesButton must each keep the session open; only No closes it
            // without saving.
            app.Do("close");
            Assert.Contains("window ExitSaveConfirmation", app.Screen);
            app.Do("click CancelButton");
            Assert.False(app.Session.IsClosed);
            app.Do("close");
            app.Do("key YesButton Escape");
            Assert.False(app.Session.IsClosed);
            app.Do("close");
            app.Do("click NoButton");
            Assert.True(app.Session.IsClosed);
            // After No the group must be missing on the next start; this restart only inspects the
            // store, and the next one runs the Yes path.
            Assert.DoesNotContain("New Card Group", TestApp.Restart().Screen);

            app = TestApp.Restart();
            app.Do("click BtnNew");
            app.Do("click MenuItem0");
            app.Do("close");
            app.Do("click YesButton");
            Assert.True(app.Session.IsClosed);
            // Yes saves before closing, so the group comes back on the next start.
            Assert.Contains("New Card Group", TestApp.Restart().Screen);
        }

        [Fact]
        public void ClosingWhilePlayingAsksToStop()
        {
            TestApp app = StorageTests.StartWithCard();
            app.Do("click BtnPlay");

            // Playing a set that has a card makes closing ask ExitConfirmation, where No keeps the
            // program running and Yes lets it close.
            app.Do("close");
            Assert.Contains("window ExitConfirmation", app.Screen);
            app.Do("click NoButton");
            Assert.False(app.Session.IsClosed);
            app.Do("close");
            app.Do("click YesButton");
            Assert.True(app.Session.IsClosed);
        }

        [Fact]
        public void WindowSizeComesBackAtTheNextStart()
        {
            TestApp app = TestApp.StartFresh();
            app.Session.App.MainWindow.Width = 800;
            app.Session.App.MainWindow.Height = 600;
            // Closing stores the size, and Restart reads what this run left instead of clearing
            // the store.
            app.Do("close");

            Window window = TestApp.Restart().Session.App.MainWindow;

            Assert.Equal(800, window.Width);
            Assert.Equal(600, window.Height);
        }

        [Fact]
        public void HandlerExceptionIsReportedToThePage()
        {
            TestApp app = TestApp.StartFresh();
            ((Button)app.Session.Find("BtnSave")).Click += (sender, e) => { throw new System.InvalidOperationException("broken \"handler\""); };

            app.Do("click BtnSave");

            string script = Assert.Single(app.Host.Scripts);
            Assert.StartsWith("throw new Error(\"Unhandled error in application: broken 'handler'", script);
        }
    }
}
