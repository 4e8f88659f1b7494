/*
 * Code-behind for a page that lays out six cards, each with a front and a back content control;
 * the constructor loads the page's XAML and binds each named element to its matching field.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

namespace ArtHistoryFlashcards {
	public class Print6 : Page {
		private bool _contentLoaded;

		internal Grid LayoutRoot;

		internal ContentControl card1front;

		internal ContentControl card1back;

		internal ContentControl card2front;

		internal ContentControl card2back;

		internal ContentControl card3front;

		internal ContentControl card3back;

		internal ContentControl card4front;

		internal ContentControl card4back;

		internal ContentControl card5front;

		internal ContentControl card5back;

		internal ContentControl card6front;

		internal ContentControl card6back;

		public Print6() {
			InitializeComponent();
		}

		protected override void OnNavigatedTo(NavigationEventArgs e) {
		}

		/// <summary>
		/// Runs its body once per instance, because the _contentLoaded flag makes later calls
		/// return before LoadComponent; each cast throws if the markup element has a different
		/// type.
		/// </summary>
		[DebuggerNonUserCode]
		public void InitializeComponent() {
			if(_contentLoaded) return;
			_contentLoaded = true;
			Application.LoadComponent(this, new Uri("/ArtHistoryFlashcards;component/Print6.xaml", UriKind.Relative));
			LayoutRoot = (Grid) FindName("LayoutRoot");
			card1front = (ContentControl) FindName("card1front");
			card1back = (ContentControl) FindName("card1back");
			card2front = (ContentControl) FindName("card2front");
			card2back = (ContentControl) FindName("card2back");
			card3front = (ContentControl) FindName("card3front");
			card3back = (ContentControl) FindName("card3back");
			card4front = (ContentControl) FindName("card4front");
			card4back = (ContentControl) FindName("card4back");
			card5front = (ContentControl) FindName("card5front");
			card5back = (ContentControl) FindName("card5back");
			card6front = (ContentControl) FindName("card6front");
			card6back = (ContentControl) FindName("card6back");
		}
	}
}
