/*
 * Title bar for the application's main window: buttons minimize it, toggle maximize or restore, or
 * close it. A mouse handler drags the window, and two presses within 700 ms count as a
 * double-click that toggles maximize. Every handler acts on Application.Current.MainWindow.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;

namespace ArtHistoryFlashcards {
	public class TitleBar: UserControl {
		private bool _contentLoaded;

		internal Grid LayoutRoot;

		internal TextBlock Title;

		internal Border PanelLoadedCardSetPath;

		internal TextBlock TxtBlockTitlebarLabel;

		internal RadButton BtnMinimizeApp;

		internal RadButton BtnMaxRestoreApp;

		internal RadButton BtnCloseApp;

		/// <summary>
		/// Time of the first press of a pending double-click, or null when no press is waiting.
		/// </summary>
		private DateTime? lastClick;

		public TitleBar() {
			this.InitializeComponent();
		}

		private void BtnCloseApp_Click(object sender, RoutedEventArgs e) {
			Application.Current.MainWindow.Close();
		}

		private void BtnMaxRestore_Click(object sender, RoutedEventArgs e) {
			if(Application.Current.MainWindow.WindowState == WindowState.Maximized) {
				Application.Current.MainWindow.WindowState = WindowState.Normal;
				return;
			}
			Application.Current.MainWindow.WindowState = WindowState.Maximized;
		}

		private void BtnMinimizeApp_Click(object sender, RoutedEventArgs e) {
			Application.Current.MainWindow.WindowState = WindowState.Minimized;
		}

		/// <summary>
		/// Presses alternate between setting and clearing lastClick: presses at 0 and 500 ms toggle
		/// maximize, but presses at 0 and 900 ms do not, and a third press starts a new pair.
		/// </summary>
		private void MoveWindow(object sender, MouseButtonEventArgs e) {
		  if( this.lastClick.HasValue ) {
		    TimeSpan? elapsed = DateTime.Now - this.lastClick;
		    if( elapsed <= TimeSpan.FromMilliseconds(700.0) ) {
		      // Null arguments are passed because the handler reads neither of them.
		      this.BtnMaxRestore_Click(null, null);
		    }
		    this.lastClick = null;
		  } else {
		    this.lastClick = DateTime.Now;
		  }
		  // Dragging happens only out of browser with elevated permissions, but the press still
		  // counts toward a double-click.
		  if( Application.Current.IsRunningOutOfBrowser && Application.Current.HasElevatedPermissions ) {
		    Application.Current.MainWindow.DragMove();
		  }
		}

		[DebuggerNonUserCode]
		public void InitializeComponent() {
			if(_contentLoaded) return;
			_contentLoaded = true;
			Application.LoadComponent(this, new Uri("/ArtHistoryFlashcards;component/TitleBar.xaml", UriKind.Relative));
			LayoutRoot = (Grid) FindName("LayoutRoot");
			Title = (TextBlock) FindName("Title");
			PanelLoadedCardSetPath = (Border) FindName("PanelLoadedCardSetPath");
			TxtBlockTitlebarLabel = (TextBlock) FindName("TxtBlockTitlebarLabel");
			BtnMinimizeApp = (RadButton) FindName("BtnMinimizeApp");
			BtnMaxRestoreApp = (RadButton) FindName("BtnMaxRestoreApp");
			BtnCloseApp = (RadButton) FindName("BtnCloseApp");
		}
	}
}
