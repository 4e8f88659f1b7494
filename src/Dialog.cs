/*
 * Shows a subclass's content at a point in an open Popup, on a transparent canvas the size of the
 * main window. Clicks that land on the canvas itself go to OnClickOutside, which does nothing
 * unless a subclass overrides it. Close hides the popup and raises Closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace ArtHistoryFlashcards
{
    /// <summary>
    /// A light dialog: its content shown at a point in a popup, over an overlay that
    /// catches clicks outside it.
    /// </summary>
    public abstract class Dialog
    {
        private Popup popup;
        private Canvas overlay;

        public event EventHandler Closed;

        protected abstract FrameworkElement GetContent();

        protected virtual void OnClickOutside()
        {
        }

        public void Show(Point position)
        {
            FrameworkElement content = GetContent();
            Canvas.SetLeft(content, position.X);
            Canvas.SetTop(content, position.Y);

            overlay = new Canvas();
            // A transparent brush, unlike no brush, makes the empty canvas area receive mouse
            // clicks.
            overlay.Background = new SolidColorBrush(Colors.Transparent);
            overlay.Width = Application.Current.MainWindow.Width;
            overlay.Height = Application.Current.MainWindow.Height;
            overlay.MouseLeftButtonDown += Overlay_MouseLeftButtonDown;
            overlay.Children.Add(content);

            popup = new Popup();
            popup.Child = overlay;
            popup.IsOpen = true;
        }

        public void Close()
        {
            // Close before Show, or a second Close, does nothing, so Closed is raised only when an
            // open popup is hidden.
            if (popup == null || !popup.IsOpen)
            {
                return;
            }

            popup.IsOpen = false;
            if (Closed != null)
            {
                Closed(this, EventArgs.Empty);
            }
        }

        private void Overlay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on the content bubble up to the canvas too, and only those whose source is
            // the canvas count as outside.
            if (e.OriginalSource == overlay)
            {
                OnClickOutside();
            }
        }
    }
}
