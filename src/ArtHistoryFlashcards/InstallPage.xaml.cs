using System.Windows;
using System.Windows.Controls;

namespace ArtHistoryFlashcards
{
	public partial class InstallPage : UserControl
	{
		public InstallPage()
		{
			InitializeComponent();
		}

		private void InstallButton_Click(object sender, RoutedEventArgs e)
		{
			Application.Current.Install();
		}
	}
}
