/*
 * Offers a button that installs the application to run out of the browser, and hides the button
 * when it already runs that way.
 */
using System.Windows;
using System.Windows.Controls;

namespace ArtHistoryFlashcards
{
	public partial class InstallPage : UserControl
	{
		public InstallPage()
		{
			InitializeComponent();
			if (Application.Current.IsRunningOutOfBrowser)
			{
				InstallButton.Visibility = Visibility.Collapsed;
			}
		}

		private void InstallButton_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Install();
		}
	}
}
