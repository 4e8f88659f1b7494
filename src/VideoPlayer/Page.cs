/*
 * Wraps a MediaElement with AutoPlay off, so loaded media waits for Play. It re-raises the
 * element's MediaOpened and MediaFailed with the page as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace VideoPlayer
{
    /// <summary>
    /// A media player page: a MediaElement that tells when its media opened or failed.
    /// </summary>
    public class Page : UserControl
    {
        public Page()
        {
            this.MediaElement = new MediaElement();
            this.MediaElement.AutoPlay = false;
            // With no subscribers, the element's event is dropped.
            this.MediaElement.MediaOpened += (sender, e) => { if (this.MediaOpened != null) this.MediaOpened(this, e); };
            this.MediaElement.MediaFailed += (sender, e) => { if (this.MediaFailed != null) this.MediaFailed(this, e); };
            this.Content = this.MediaElement;
        }

        public MediaElement MediaElement { get; private set; }

        public event RoutedEventHandler MediaOpened;

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
    }
}
