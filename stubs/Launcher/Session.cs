// Stand-in for the Silverlight out-of-browser host: sets up the runtime, creates App (the class the
// host calls), raises Startup and does what a user does on the screen, which it shows as text.
// The launcher and the tests drive the program through this class.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.DragDrop;

namespace Launcher
{
    public class Session
    {
        public Session(Host host)
        {
            Host = host;
        }

        public Host Host { get; }
        public Application App { get; private set; }
        public Dispatcher Dispatcher { get; private set; }
        public bool IsClosed { get { return App == null || App.MainWindow.IsClosed || Dispatcher.IsStopped; } }

        /// <summary>Sets up a fresh runtime on the calling thread, creates App and raises Startup.</summary>
        public void Start()
        {
            Dispatcher = Dispatcher.Reset();
            Application.Host = Host;
            OpenWindows.Clear();
            IsolatedStorageSettings.Reset();
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create); // the user's My Documents exists
            Keyboard.Modifiers = ModifierKeys.None;
            App = new ArtHistoryFlashcards.App();
            Dispatcher.BeginInvoke(() => App.RaiseStartup());
            Settle();
        }

        /// <summary>Runs the UI thread's work until it has been idle for idleMilliseconds.</summary>
        public void Settle(int idleMilliseconds = 100, int maxMilliseconds = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!Dispatcher.IsStopped && watch.ElapsedMilliseconds < maxMilliseconds && Dispatcher.RunPending(TimeSpan.FromMilliseconds(idleMilliseconds)))
            {
            }
        }

        /// <summary>
        /// Lets the given time pass: each timer due ticks in turn, the work it starts settling in between; then the UI
        /// thread runs that long for work from other threads.
        /// </summary>
        public void Wait(double seconds)
        {
            // Timers due within the span tick on the dispatcher's own clock straight away, with no
            // real time passing. Real DispatcherTimers fire only after that much wall-clock time.
            TimeSpan until = Dispatcher.Clock + TimeSpan.FromSeconds(seconds);
            while (!Dispatcher.IsStopped && Dispatcher.TickNext(until))
            {
                Settle();
            }
            Stopwatch watch = Stopwatch.StartNew();
            while (!Dispatcher.IsStopped && watch.Elapsed.TotalSeconds < seconds)
            {
                Dispatcher.RunPending(TimeSpan.FromMilliseconds(20));
            }
            Settle();
        }

        /// <summary>Runs one command as the user's action, on the UI thread; returns what it printed.</summary>
        public string Execute(string line)
        {
            List<string> words = Split(line);
            if (words.Count == 0) return "";
            string output = Run(words[0].ToLowerInvariant(), words.Skip(1).ToList());
            Settle();
            return output;
        }

        private string Run(string command, List<string> args)
        {
            switch (command)
            {
                case "show":
                    return Show();
                case "click":
                    FrameworkElement clicked = Find(args[0]);
                    Act(() => Click(clicked, Modifiers(args.Skip(1)), 1));
                    return "";
                case "dblclick":
                    FrameworkElement doubleClicked = Find(args[0]);
                    Act(() => Click(doubleClicked, ModifierKeys.None, 1));
                    Act(() => Click(doubleClicked, ModifierKeys.None, 2));
                    return "";
                case "rclick":
                    FrameworkElement rightClicked = Find(args[0]);
                    Act(() => RightClick(rightClicked));
                    return "";
                case "type":
                    FrameworkElement typedInto = TextElementIn(Find(args[0]));
                    Act(() => Type(typedInto, string.Join(" ", args.Skip(1))));
                    return "";
                case "key":
                    FrameworkElement keyed = Find(args[0]);
                    if (FocusManager.GetFocusedElement() is FrameworkElement focused && Shown(keyed).Contains(focused)) keyed = focused;
                    Key key = (Key)Enum.Parse(typeof(Key), args[1], true);
                    Act(() => Key(keyed, key, Modifiers(args.Skip(2))));
                    return "";
                case "select":
                    FrameworkElement selected = Find(args[0]);
                    if (!(selected is Selector)) selected = TextElementIn(selected);
                    Act(() => Select(selected, args.Skip(1).ToList()));
                    return "";
                case "check":
                    ToggleButton toggle = (ToggleButton)Find(args[0]);
                    Act(() => toggle.PerformClick());
                    return "";
                case "drop":
                    FrameworkElement target = Find(args[0]);
                    Act(() => Drop(target, args.Skip(1).ToList()));
                    return "";
                case "drag":
                    ItemsControl list = (ItemsControl)Find(args[0]);
                    Act(() => Drag(list, int.Parse(args[1]), int.Parse(args[2])));
                    return "";
                case "close":
                    Act(Close);
                    return "";
                default:
                    throw new ArgumentException("Unknown command " + command);
            }
        }

        /// <summary>A user's action runs as work on the UI thread: what a handler throws goes to Application.UnhandledException.</summary>
        private static void Act(Action action)
        {
            Dispatcher.Run(action);
        }

        private static List<string> Split(string line)
        {
            List<string> words = new List<string>();
            StringBuilder current = null;
            bool quoted = false;
            foreach (char c in line.Trim())
            {
                if (c == '"') { quoted = !quoted; current ??= new StringBuilder(); continue; }
                if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (current != null) words.Add(current.ToString());
                    current = null;
                    continue;
                }
                (current ??= new StringBuilder()).Append(c);
            }
            if (current != null) words.Add(current.ToString());
            return words;
        }

        private static ModifierKeys Modifiers(IEnumerable<string> words)
        {
            ModifierKeys keys = ModifierKeys.None;
            foreach (string word in words)
            {
                if (word.Equals("ctrl", StringComparison.OrdinalIgnoreCase)) keys |= ModifierKeys.Control;
                if (word.Equals("shift", StringComparison.OrdinalIgnoreCase)) keys |= ModifierKeys.Shift;
                if (word.Equals("alt", StringComparison.OrdinalIgnoreCase)) keys |= ModifierKeys.Alt;
            }
            return keys;
        }

        #region What is on screen

        /// <summary>The windows and popups on screen, the topmost first, then the root visual.</summary>
        public List<FrameworkElement> Screens()
        {
            List<FrameworkElement> screens = OpenWindows.All.Reverse().ToList();
            if (App.RootVisual is FrameworkElement root) screens.Add(root);
            return screens;
        }

        private static bool IsShown(DependencyObject element)
        {
            return !(element is UIElement ui) || ui.Visibility == Visibility.Visible;
        }

        private static IEnumerable<DependencyObject> Children(DependencyObject element)
        {
            if (element is Popup popup && !popup.IsOpen) return Enumerable.Empty<DependencyObject>();
            List<DependencyObject> children = new List<DependencyObject>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++) children.Add(VisualTreeHelper.GetChild(element, i));
            return children.Where(IsShown);
        }

        private static IEnumerable<DependencyObject> Shown(DependencyObject root)
        {
            if (!IsShown(root)) yield break;
            yield return root;
            foreach (DependencyObject child in Children(root))
            {
                foreach (DependencyObject d in Shown(child)) yield return d;
            }
        }

        /// <summary>The element shown under this name, or showing this text, the topmost window first; OUTER/NAME looks inside OUTER.</summary>
        public FrameworkElement Find(string name)
        {
            List<DependencyObject> all = Screens().SelectMany(Shown).ToList();
            FrameworkElement found = all.OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name)
                ?? all.OfType<FrameworkElement>().FirstOrDefault(e => Text(e) == name);
            int slash = name.LastIndexOf('/');
            if (found == null && slash > 0) found = Shown(Find(name.Substring(0, slash))).OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name.Substring(slash + 1));
            if (found == null) throw new ArgumentException("Nothing on screen is named or shows \"" + name + "\"");
            return found;
        }

        /// <summary>The text an element shows, if it shows one.</summary>
        public static string Text(DependencyObject element)
        {
            switch (element)
            {
                case TextBlock tb: return tb.Text.Length > 0 ? tb.Text : string.Concat(tb.Inlines.OfType<Run>().Select(r => r.Text));
                case TextBox box: return box.Text;
                case AutoCompleteBox auto: return auto.Text;
                case RichTextBox rich: return string.Join("\\n", rich.Blocks.OfType<Paragraph>().Select(p => string.Concat(p.Inlines.OfType<Run>().Select(r => r.Text))));
                case ContentControl cc when cc.Content is string || cc.Content is ValueType: return cc.Content.ToString();
                case ContentPresenter cp when cp.Content is string || cp.Content is ValueType: return cp.Content.ToString();
                case DataGridRow row when VisualTreeHelper.GetParent(row) is DataGrid grid: return grid.RowText(row.DataContext);
                default: return null;
            }
        }

        public string Show()
        {
            StringBuilder sb = new StringBuilder();
            if (App.IsRunningOutOfBrowser)
            {
                sb.AppendLine(string.Format("Window {0}x{1} {2}", App.MainWindow.Width, App.MainWindow.Height, App.MainWindow.WindowState));
            }
            foreach (FrameworkElement screen in Screens())
            {
                if (screen != App.RootVisual) sb.Append("== window ");
                Describe(screen, 0, sb);
            }
            return sb.ToString();
        }

        private static void Describe(DependencyObject element, int depth, StringBuilder sb)
        {
            if (!IsShown(element)) return;
            sb.Append(new string(' ', depth * 2)).Append(element.GetType().Name);
            if (element is FrameworkElement fe && !string.IsNullOrEmpty(fe.Name)) sb.Append(" #").Append(fe.Name);
            string detail = Detail(element);
            if (!string.IsNullOrEmpty(detail)) sb.Append(' ').Append(detail);
            sb.AppendLine();
            foreach (DependencyObject child in Children(element)) Describe(child, depth + 1, sb);
        }

        private static string Detail(DependencyObject element)
        {
            List<string> parts = new List<string>();
            string text = Text(element);
            if (text != null && !(element is TextBox) && !(element is RichTextBox) && !(element is AutoCompleteBox)) parts.Add("\"" + text + "\"");
            if (element is TextBox || element is AutoCompleteBox) parts.Add("[" + text + "]");
            if (element is RichTextBox) parts.Add("<<" + text + ">>");
            if (element is ChildWindow cw && cw.Title != null) parts.Add("title \"" + cw.Title + "\"");
            if (element is RadWindow rw && rw.Header != null) parts.Add("header \"" + rw.Header + "\"");
            if (element is ToggleButton toggle) parts.Add(toggle.IsChecked == true ? "(checked)" : "(unchecked)");
            if (element is Control control && !control.IsEnabled) parts.Add("(disabled)");
            if (element is Selector selector && selector.SelectedIndex >= 0) parts.Add("selected #" + selector.SelectedIndex);
            if (element is SelectorItem item && item.IsSelected) parts.Add("(selected)");
            if (element is TreeViewItem treeItem && treeItem.IsSelected) parts.Add("(selected)");
            if (element is RangeBase range) parts.Add("value " + range.Value);
            if (element is Image image && image.Source is BitmapSource bitmap) parts.Add("image " + ((bitmap as BitmapImage)?.UriSource?.OriginalString ?? "") + " " + bitmap.PixelWidth + "x" + bitmap.PixelHeight);
            if (element is FrameworkElement fe && VisualTreeHelper.GetParent(fe) is Canvas)
            {
                parts.Add(string.Format("at {0:0.#},{1:0.#} size {2:0.#}x{3:0.#}", Canvas.GetLeft(fe), Canvas.GetTop(fe), fe.Width, fe.Height));
            }
            return string.Join(" ", parts);
        }

        #endregion

        #region What a user does

        private static Point PointOn(UIElement element)
        {
            Point origin = element.TransformToVisual(null).Transform(new Point());
            return new Point(origin.X + 1, origin.Y + 1);
        }

        public void Click(FrameworkElement element, ModifierKeys modifiers, int clickCount)
        {
            // Silverlight's Keyboard.Modifiers is read-only. This stub sets it only for the length
            // of the click and resets it to None afterwards, even when a handler throws.
            Keyboard.Modifiers = modifiers;
            try
            {
                // A button gets PerformClick and no MouseLeftButtonDown or MouseLeftButtonUp. A
                // real mouse click raises those events on it first.
                if (element is ButtonBase button)
                {
                    button.PerformClick();
                    return;
                }
                Point point = PointOn(element);
                element.RaiseMouseLeftButtonDown(new MouseButtonEventArgs(point) { ClickCount = clickCount, OriginalSource = element });
                element.RaiseMouseLeftButtonUp(new MouseButtonEventArgs(point) { ClickCount = clickCount, OriginalSource = element });
            }
            finally
            {
                Keyboard.Modifiers = ModifierKeys.None;
            }
        }

        public void RightClick(FrameworkElement element)
        {
            Point point = PointOn(element);
            element.RaiseMouseRightButtonDown(new MouseButtonEventArgs(point) { OriginalSource = element });
            element.RaiseMouseRightButtonUp(new MouseButtonEventArgs(point) { OriginalSource = element });
        }

        private static bool TakesText(DependencyObject element)
        {
            return element is TextBox || element is AutoCompleteBox || element is RichTextBox;
        }

        /// <summary>The element if it takes text, else the focused (or the first) element in it that does.</summary>
        private static FrameworkElement TextElementIn(FrameworkElement element)
        {
            if (TakesText(element)) return element;
            List<DependencyObject> inside = Shown(element).Where(TakesText).ToList();
            FrameworkElement found = (FrameworkElement)(inside.FirstOrDefault(e => e == FocusManager.GetFocusedElement()) ?? inside.FirstOrDefault());
            if (found == null) throw new ArgumentException(element.Name + " holds no text");
            return found;
        }

        public void Type(FrameworkElement element, string text)
        {
            if (element is Control control) control.Focus();
            switch (element)
            {
                case TextBox box: box.Type(text); break;
                // Sets Text in one step with no key events, whereas typing in Silverlight raises
                // KeyDown for each key.
                case AutoCompleteBox auto: auto.Text = text; break;
                case RichTextBox rich: rich.Selection.Text = text; break;
                default: throw new ArgumentException(element.Name + " takes no text");
            }
        }

        public void Key(FrameworkElement element, Key key, ModifierKeys modifiers)
        {
            // As with clicks, the read-only Silverlight Keyboard.Modifiers is set here only around
            // the two key events.
            Keyboard.Modifiers = modifiers;
            try
            {
                element.RaiseKeyDown(new KeyEventArgs(key) { OriginalSource = element });
                element.RaiseKeyUp(new KeyEventArgs(key) { OriginalSource = element });
            }
            finally
            {
                Keyboard.Modifiers = ModifierKeys.None;
            }
        }

        /// <summary>Selects an item by what it shows (or #index); "add" keeps the others selected. For text, selects START LENGTH.</summary>
        public void Select(FrameworkElement element, List<string> args)
        {
            if (element is RichTextBox rich)
            {
                int start = int.Parse(args[0]), length = int.Parse(args[1]);
                rich.Selection.Select(rich.ContentStart.GetPositionAtOffset(start, LogicalDirection.Forward), rich.ContentStart.GetPositionAtOffset(start + length, LogicalDirection.Forward));
                return;
            }
            if (element is TextBox box)
            {
                box.Select(int.Parse(args[0]), int.Parse(args[1]));
                return;
            }
            string wanted = args[0];
            bool add = args.Skip(1).Any(a => a == "add");
            Selector selector = (Selector)element;
            List<object> items = selector.ItemsList;
            int index = wanted.StartsWith("#") ? int.Parse(wanted.Substring(1)) : items.FindIndex(i => ItemText(selector, i) == wanted);
            if (index < 0 || index >= items.Count) throw new ArgumentException(element.Name + " has no item " + wanted);
            selector.Select(items[index], true, add);
        }

        private static string ItemText(ItemsControl owner, object item)
        {
            if (item is ContentControl cc) return cc.Content?.ToString();
            if (item is string || item is ValueType) return item.ToString();
            DependencyObject container = owner.ItemContainerGenerator.ContainerFromItem(item);
            return container == null ? item.ToString() : Shown(container).Select(Text).FirstOrDefault(t => !string.IsNullOrEmpty(t)) ?? item.ToString();
        }

        public void Drop(FrameworkElement element, List<string> files)
        {
            DataObject data = new DataObject();
            data.SetData(DataFormats.FileDrop, files.Select(f => new FileInfo(f)).ToArray());
            element.RaiseDrop(new DragEventArgs(data, PointOn(element)));
        }

        /// <summary>Drags the item at index from onto the item at index to (dropped on its upper half, so before it).</summary>
        public void Drag(ItemsControl list, int from, int to)
        {
            FrameworkElement source = (FrameworkElement)list.ItemContainerGenerator.ContainerFromIndex(from);
            FrameworkElement destination = (FrameworkElement)list.ItemContainerGenerator.ContainerFromIndex(to) ?? list;
            RadDragAndDropManager.Drag(source, destination, PointOn(destination));
        }

        /// <summary>Closes the topmost window; a popup by a click beside what it shows; with none open, the main window.</summary>
        public void Close()
        {
            FrameworkElement top = OpenWindows.All.LastOrDefault();
            switch (top)
            {
                case ChildWindow child: child.Close(); break;
                case RadWindow rad: rad.Close(); break;
                case Popup popup:
                    if (popup.Child is FrameworkElement beside) Click(beside, ModifierKeys.None, 1);
                    popup.IsOpen = false;
                    break;
                default: App.MainWindow.Close(); break;
            }
        }

        #endregion
    }
}
