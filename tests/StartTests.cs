using Launcher;
using Xunit;

namespace ArtHistoryFlashcards.Tests
{
    public class StartTests
    {
        [Fact]
        public void OutOfBrowserWithElevationShowsTheMainPage()
        {
            TestApp app = TestApp.StartFresh();

            string screen = app.Screen;

            Assert.StartsWith("MainPage", screen);
            Assert.Contains("TitleBar #TitleBar", screen);
            Assert.Contains("ToolBar #ToolBar", screen);
            Assert.Contains("MainContent #MainContent", screen);
        }
    }
}
