/*
 * Code-behind for a XAML user control whose constructor only loads its markup.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace ArtHistoryFlashcards
{
	public partial class AlreadyInstalled : UserControl
	{
		public AlreadyInstalled()
		{
			InitializeComponent();
		}
	}
}
