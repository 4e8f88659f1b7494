/*
 * Gives editable items a fixed XML storage element plus editing, selection, name and dirty state,
 * and raises PropertyChanged only when a value really changes. A rename also sets the dirty flag,
 * and a change to that flag raises two notifications, so listeners can react to both. Handler
 * subscription uses a lock-free retry loop, so handlers added or removed from different threads at
 * the same time are not lost.
 */
namespace ArtHistoryFlashcards
{
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Xml.Linq;
    public abstract class EditingBase : INotifyPropertyChanged
    {
        private bool isEditing;

        private bool isSelected;

        private string name;

        private bool isDirty;

        private PropertyChangedEventHandler propertyChanged;

        private XElement storageElement;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected EditingBase(XElement storageElement, string name)
        {
            // The setter is private, so the element cannot be replaced after construction.
            this.StorageElement = storageElement;
            // Writing the field directly skips the Name setter, so a new object starts clean and
            // raises no notification.
            this.name = name;
        }

        public XElement StorageElement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.storageElement;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.storageElement = value;
            }
        }

        public bool IsEditing
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isEditing;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // The equality guard keeps repeated sets of the same value from raising redundant
                // notifications.
                if (isEditing != value)
                {
                    isEditing = value;
                    NotifyPropertyChanged(h.av.arg(0x1042));
                }
            }
        }

        public bool IsSelected
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isSelected;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    NotifyPropertyChanged(h.av.arg(0x1058));
                }
            }
        }

        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return name;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // String inequality compares text, so assigning an equal string leaves the dirty
                // flag untouched.
                if (name != value)
                {
                    name = value;
                    // The flag is set before the name notification, so dirty listeners such as
                    // CardGroup's handler run first.
                    IsDirty = true;
                    NotifyPropertyChanged(h.av.arg(0x1070));
                }
            }
        }

        public bool IsDirty
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return isDirty;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (isDirty != value)
                {
                    isDirty = value;
                    // Each real change raises two notifications in this order, with names given by
                    // h.av.arg.
                    NotifyPropertyChanged(h.av.arg(0x107C));
                    NotifyPropertyChanged(h.av.arg(0x108E));
                }
            }
        }

        public string IsDirtyString
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Nothing is stored for this value; it is chosen from the flag on each read, so it
                // stays in step with IsDirty.
                return IsDirty ? h.av.arg(0x10AC) : h.av.arg(0x1086);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                // The handler is combined with a snapshot; CompareExchange installs the result
                // only if the field still holds that snapshot, and otherwise returns the newer
                // value for the loop to retry with.
                PropertyChangedEventHandler current = propertyChanged;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = current;
                    PropertyChangedEventHandler combined = previous + value;
                    current = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref propertyChanged, combined, previous);
                } while (current != previous);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                PropertyChangedEventHandler current = propertyChanged;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = current;
                    // Delegate subtraction removes the last matching handler, leaves the list
                    // unchanged if none matches, and gives null once the final handler is gone.
                    PropertyChangedEventHandler reduced = previous - value;
                    current = Interlocked.CompareExchange<PropertyChangedEventHandler>(ref propertyChanged, reduced, previous);
                } while (current != previous);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void NotifyPropertyChanged(string name)
        {
            // With no subscribers nothing is raised; otherwise handlers run synchronously on the
            // calling thread before the setter returns.
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
