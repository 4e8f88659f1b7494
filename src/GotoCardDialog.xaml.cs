/*
 * Dialog that asks for a card number. Enter or OK closes it with a true result, and Escape or
 * Cancel closes it with a false result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ArtHistoryFlashcards
{
	public partial class GotoCardDialog : ChildWindow
	{
		private void CardNumber_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Enter)
			{
				this.DialogResult = true;
			}
			if (e.Key == Key.Escape)
			{
				this.DialogResult = false;
			}
		}
		/// <summary>
		/// Focuses the number box and selects its text, so typing replaces the previous value.
		/// </summary>
		private void OnLoad(object sender, RoutedEventArgs e)
		{
			this.CardNumber.Focus();
			this.CardNumber.SelectAll();
		}
		public GotoCardDialog()
		{
			this.InitializeComponent();
		}
		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}
	}
}
