using System;
using ArtHistoryFlashcards;

namespace ArtHistoryCore
{
    /// <summary>
    /// A media asset on a card face: a file of the data store (its name) or a URL.
    /// </summary>
    public class MediaPlayer : VideoPlayer.Page
    {
        public MediaPlayer(object source)
        {
            this.Source = source;
            this.Loaded += (sender, e) => this.Open();
        }

        public object Source { get; private set; }

        private void Open()
        {
            Uri uri = this.Source as Uri;
            if (uri != null)
            {
                this.MediaElement.Source = uri;
                return;
            }

            try
            {
                this.MediaElement.SetSource(Storage.OpenDataFileForReading((string)this.Source));
            }
            catch (Exception)
            {
            }
        }
    }
}
