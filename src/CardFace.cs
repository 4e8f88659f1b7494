/*
 * Holds one side of a flashcard, backed by an XML element shared with the card's other face and
 * read and written through Storage. The editable Canvas is loaded from that XML on first access
 * and kept, while GetCanvas and GetCanvasText read the XML afresh each time. Save writes the kept
 * canvas back only when IsDirty has been set.
 */
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Telerik.Windows.Controls;

namespace ArtHistoryFlashcards
{
    public class CardFace : INotifyPropertyChanged, ISerialization
    {
        XElement _xml;
        ImageSource _thumb;
        Canvas _canvas;
        bool _isDirty;

        public event PropertyChangedEventHandler PropertyChanged;

        public CardFace(XElement xml, bool isFront)
        {
            _xml = xml;
            IsFront = isFront;
        }

        public string Name
        {
            // Derived from IsFront alone: true gives "Front", false gives "Back".
            get { return IsFront ? "Front" : "Back"; }
        }

        public bool IsFront
        {
            get;
            private set;
        }

        public bool IsDirty
        {
            get { return _isDirty; }
            set
            {
                if (_isDirty != value)
                    _isDirty = value;
            }
        }

        public ImageSource Thumbnail
        {
            get { return _thumb; }
            set
            {
                if (_thumb != value)
                {
                    _thumb = value;
                    // Thumbnail is the only member that raises PropertyChanged; IsDirty changes
                    // are not announced.
                    RaisePropertyChanged("Thumbnail");
                }
            }
        }

        public Canvas Canvas
        {
            get
            {
                // Built once and cached, so later reads return the same instance, and edits made
                // to it are what Save writes back.
                if (_canvas == null)
                    _canvas = GetCanvas();
                return _canvas;
            }
        }

        public Canvas GetCanvas()
        {
            // Unlike the Canvas property, this loads a new canvas on every call and does not
            // update the cache.
            return Storage.LoadCardFace(_xml, IsFront);
        }

        public List<string> GetCanvasText()
        {
            return Storage.GetCardFaceText(_xml, IsFront);
        }

        public void Save()
        {
            // Does nothing unless IsDirty is true, and it saves the cached canvas rather than a
            // fresh load.
            if (IsDirty)
                Storage.SaveCardFace(_xml, _canvas, IsFront);
        }

        void RaisePropertyChanged(string property)
        {
            if( PropertyChanged != null )
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }
    }
}
