// Stand-in for Silverlight 4's System.Windows.Input (keys, mouse and keyboard events, cursors,
// focus) and file drag and drop (DragEventArgs, DataFormats). The host raises the events.
using System;
using System.IO;
using System.Windows.Controls;

namespace System.Windows.Input
{
    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8, Space = 9,
        PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 30, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 56, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumPad0 = 68, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 78, Add = 79, Subtract = 80, Decimal = 81, Divide = 82, Unknown = 255,
    }

    [Flags]
    public enum ModifierKeys { None = 0, Alt = 1, Control = 2, Shift = 4, Windows = 8, Apple = 8 }

    /// <summary>
    /// Silverlight's Keyboard.Modifiers can only be read; this stub gives it a public setter.
    /// </summary>
    public static class Keyboard
    {
        /// <summary>The modifier keys held down; the host sets them around a key or click.</summary>
        public static ModifierKeys Modifiers { get; set; }
    }

    public class KeyEventArgs : RoutedEventArgs, IHandled
    {
        public KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; }
        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseEventArgs : RoutedEventArgs, IHandled
    {
        private readonly Point position;

        public MouseEventArgs(Point position) { this.position = position; }

        public bool Handled { get; set; }

        /// <summary>The point relative to element, from the point the host gave relative to the root.</summary>
        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null) return position;
            Point origin = relativeTo.TransformToVisual(null).Transform(new Point());
            return new Point(position.X - origin.X, position.Y - origin.Y);
        }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public MouseButtonEventArgs(Point position) : base(position) { }
        /// <summary>
        /// Silverlight 4 gives ClickCount only a getter; here it can be set and starts at 1.
        /// </summary>
        public int ClickCount { get; set; } = 1;
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public sealed class Cursor
    {
        internal Cursor(string name) { Name = name; }
        internal string Name { get; }
        public override string ToString() { return Name; }
    }

    /// <summary>
    /// Only these five cursors exist in this stub; Silverlight's Cursors also has Arrow, IBeam,
    /// Wait, None and more.
    /// </summary>
    public static class Cursors
    {
        public static Cursor Hand { get; } = new Cursor("Hand");
        public static Cursor SizeNS { get; } = new Cursor("SizeNS");
        public static Cursor SizeWE { get; } = new Cursor("SizeWE");
        public static Cursor SizeNESW { get; } = new Cursor("SizeNESW");
        public static Cursor SizeNWSE { get; } = new Cursor("SizeNWSE");
    }

    public static class FocusManager
    {
        private static object focused;

        public static object GetFocusedElement() { return focused; }

        internal static void SetFocus(UIElement element)
        {
            if (focused == element) return;
            UIElement old = focused as UIElement;
            focused = element;
            old?.RaiseLostFocus(new RoutedEventArgs { OriginalSource = old });
            element.RaiseGotFocus(new RoutedEventArgs { OriginalSource = element });
        }
    }
}

namespace System.Windows
{
    public interface IDataObject
    {
        object GetData(string format);
        void SetData(string format, object data);
    }

    public static class DataFormats
    {
        public const string FileDrop = "FileDrop";
    }

    public sealed class DataObject : IDataObject
    {
        private readonly System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        public object GetData(string format) { return data.TryGetValue(format, out object value) ? value : null; }
        public void SetData(string format, object value) { data[format] = value; }
    }

    public sealed class DragEventArgs : System.Windows.Input.MouseEventArgs
    {
        public DragEventArgs(IDataObject data, Point position) : base(position) { Data = data; }
        public IDataObject Data { get; }
    }

    public delegate void DragEventHandler(object sender, DragEventArgs e);
}
