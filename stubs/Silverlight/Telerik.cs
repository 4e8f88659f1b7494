// Stand-in for Telerik RadControls for Silverlight: RadButton, RadWindow (shown on the host's list
// of open windows) and RadDragAndDropManager, whose drag the host performs from a source element
// to a destination element, raising the query and info events on the handlers registered above them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class RadButton : Button { }

    public enum WindowStartupLocation { Manual, CenterOwner, CenterScreen }

    public class WindowClosedEventArgs : EventArgs
    {
        public bool? DialogResult { get; internal set; }
    }

    public class RadWindow : ContentControl
    {
        public object Header { get; set; }
        public WindowStartupLocation WindowStartupLocation { get; set; }
        public bool? DialogResult { get; set; }
        public bool IsOpen { get; private set; }

        public event EventHandler<WindowClosedEventArgs> Closed;

        public void Show()
        {
            if (IsOpen) return;
            IsOpen = true;
            OpenWindows.Add(this);
            RaiseLoaded();
        }

        /// <summary>
        /// This does the same as Show, so no modal overlay keeps input from the rest of the
        /// application, unlike Telerik's ShowDialog, which opens the window as modal.
        /// </summary>
        public void ShowDialog()
        {
            Show();
        }

        public void Close()
        {
            if (!IsOpen) return;
            IsOpen = false;
            OpenWindows.Remove(this);
            RaiseUnloaded();
            Closed?.Invoke(this, new WindowClosedEventArgs { DialogResult = DialogResult });
        }
    }

    /// <summary>src/ uses the StyleManager's namespace only.</summary>
    public static class StyleManager { }

    /// <summary>The containers of an items control's items, as Telerik's extension gives them.</summary>
    public static class ItemsControlExtensions
    {
        public static IEnumerable<DependencyObject> GetContainers(this ItemsControl itemsControl)
        {
            return itemsControl.ItemsList.Select(i => itemsControl.ItemContainerGenerator.ContainerFromItem(i)).Where(c => c != null).ToList();
        }
    }
}

namespace Telerik.Windows.Controls.DragDrop
{
    public enum DragStatus
    {
        None, DragQuery, DragInProgress, DragComplete, DragCancel,
        DropSourceQuery, DropDestinationQuery, DropPossible, DropImpossible, DropComplete, DropCancel,
    }

    public class DragDropOptions
    {
        public FrameworkElement Source { get; internal set; }
        public FrameworkElement Destination { get; internal set; }
        public DragStatus Status { get; internal set; }
        public object Payload { get; set; }
        public object DragCue { get; set; }
        public Point CurrentDragPoint { get; internal set; }
    }

    public class DragDropQueryEventArgs : RoutedEventArgs
    {
        internal DragDropQueryEventArgs(DragDropOptions options) { Options = options; }
        public DragDropOptions Options { get; }
        public bool? QueryResult { get; set; }
        public bool Handled { get; set; }
    }

    public class DragDropEventArgs : RoutedEventArgs
    {
        internal DragDropEventArgs(DragDropOptions options) { Options = options; }
        public DragDropOptions Options { get; }
        public bool Handled { get; set; }
    }

    public class DragVisualCue : ContentControl { }

    public static class RadDragAndDropManager
    {
        public static readonly DependencyProperty AllowDragProperty = DependencyProperty.RegisterAttached("AllowDrag", typeof(bool), typeof(RadDragAndDropManager), new PropertyMetadata(false));
        public static readonly DependencyProperty AllowDropProperty = DependencyProperty.RegisterAttached("AllowDrop", typeof(bool), typeof(RadDragAndDropManager), new PropertyMetadata(false));

        private static readonly Dictionary<string, List<(DependencyObject, Delegate)>> handlers = new Dictionary<string, List<(DependencyObject, Delegate)>>();

        public static bool GetAllowDrag(DependencyObject obj) { return (bool)obj.GetValue(AllowDragProperty); }
        public static void SetAllowDrag(DependencyObject obj, bool value) { obj.SetValue(AllowDragProperty, value); }
        public static bool GetAllowDrop(DependencyObject obj) { return (bool)obj.GetValue(AllowDropProperty); }
        public static void SetAllowDrop(DependencyObject obj, bool value) { obj.SetValue(AllowDropProperty, value); }

        public static void AddDragQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler) { Add("DragQuery", target, handler); }
        public static void AddDragInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler) { Add("DragInfo", target, handler); }
        public static void AddDropQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler) { Add("DropQuery", target, handler); }
        public static void AddDropInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler) { Add("DropInfo", target, handler); }

        private static void Add(string kind, DependencyObject target, Delegate handler)
        {
            if (!handlers.TryGetValue(kind, out List<(DependencyObject, Delegate)> list)) handlers[kind] = list = new List<(DependencyObject, Delegate)>();
            list.Add((target, handler));
        }

        public static DragVisualCue GenerateVisualCue(FrameworkElement source) { return new DragVisualCue(); }

        /// <summary>Raises one kind of event on the handlers registered on element or above it; true when handled.</summary>
        private static bool Raise(string kind, FrameworkElement element, RoutedEventArgs e)
        {
            if (!handlers.TryGetValue(kind, out List<(DependencyObject, Delegate)> list)) return false;
            for (DependencyObject d = element; d != null; d = VisualTreeHelper.GetParent(d))
            {
                foreach ((DependencyObject target, Delegate handler) in list.Where(h => h.Item1 == d).ToList())
                {
                    handler.DynamicInvoke(d, e);
                    if (e is DragDropQueryEventArgs q && q.Handled || e is DragDropEventArgs i && i.Handled) return true;
                }
            }
            return false;
        }

        /// <summary>What a user's drag does, for the host: from the element that allows dragging at or above source to destination.</summary>
        public static bool Drag(FrameworkElement source, FrameworkElement destination, Point dropPoint)
        {
            FrameworkElement dragged = source;
            while (dragged != null && !GetAllowDrag(dragged)) dragged = VisualTreeHelper.GetParent(dragged) as FrameworkElement;
            if (dragged == null) return false;
            DragDropOptions options = new DragDropOptions { Source = dragged, Status = DragStatus.DragQuery, CurrentDragPoint = dropPoint };
            DragDropQueryEventArgs query = new DragDropQueryEventArgs(options);
            Raise("DragQuery", dragged, query);
            if (query.QueryResult != true) return false;
            options.Status = DragStatus.DragInProgress;
            Raise("DragInfo", dragged, new DragDropEventArgs(options));

            FrameworkElement target = destination;
            while (target != null && !GetAllowDrop(target)) target = VisualTreeHelper.GetParent(target) as FrameworkElement;
            options.Destination = target;
            bool accepted = false;
            if (target != null)
            {
                options.Status = DragStatus.DropDestinationQuery;
                DragDropQueryEventArgs dropQuery = new DragDropQueryEventArgs(options);
                Raise("DropQuery", target, dropQuery);
                accepted = dropQuery.QueryResult == true;
            }
            if (!accepted)
            {
                options.Status = DragStatus.DropImpossible;
                if (target != null) Raise("DropInfo", target, new DragDropEventArgs(options));
                options.Status = DragStatus.DragCancel;
                Raise("DragInfo", dragged, new DragDropEventArgs(options));
                return false;
            }
            options.Status = DragStatus.DropPossible;
            Raise("DropInfo", target, new DragDropEventArgs(options));
            options.Status = DragStatus.DragComplete;
            Raise("DragInfo", dragged, new DragDropEventArgs(options));
            options.Status = DragStatus.DropComplete;
            Raise("DropInfo", target, new DragDropEventArgs(options));
            return true;
        }
    }
}

namespace Telerik.Windows
{
    /// <summary>src/ imports this namespace but takes nothing from it.</summary>
    public class RadRoutedEventArgs : RoutedEventArgs { }
}

namespace Telerik.Windows.Data
{
    /// <summary>src/ imports this namespace but takes nothing from it.</summary>
    public class DataItemCollection : System.Collections.ObjectModel.ObservableCollection<object> { }
}

namespace Telerik.Windows.Controls.ColorPickerPrimitives
{
    /// <summary>src/ imports this namespace but takes nothing from it.</summary>
    public class ColorSelector : Control { }
}

namespace Telerik.Windows.Controls.Animation
{
    /// <summary>src/ imports this namespace but takes nothing from it.</summary>
    public static class AnimationManager { }
}

namespace Telerik.Windows.Controls.Navigation
{
    /// <summary>src/ imports this namespace but takes nothing from it.</summary>
    public static class RadWindowInteropHelper { }
}
