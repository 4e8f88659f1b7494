// Stand-in for Silverlight 4's windows and host services: ChildWindow (SDK), Page, OpenFileDialog,
// System.Windows.Browser, System.Windows.Printing, IsolatedStorageSettings (kept in a file of the
// real isolated store), COM automation (only WMI's objects, in Wmi.cs) and the namespaces src/ only imports.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class ChildWindow : ContentControl
    {
        public static readonly DependencyProperty TitleProperty = Dp.R<ChildWindow, object>("Title");

        private bool? dialogResult;

        public object Title { get { return GetValue(TitleProperty); } set { SetValue(TitleProperty, value); } }
        public bool HasCloseButton { get; set; } = true;
        public bool IsOpen { get; private set; }

        public bool? DialogResult
        {
            get { return dialogResult; }
            set
            {
                dialogResult = value;
                if (IsOpen) Close();
            }
        }

        public event EventHandler<CancelEventArgs> Closing;
        public event EventHandler Closed;

        /// <summary>
        /// Show only adds the window to OpenWindows and raises Loaded, so nothing appears on
        /// screen, unlike Silverlight's ChildWindow, which opens as a modal overlay over the
        /// application.
        /// </summary>
        public void Show()
        {
            if (IsOpen) return;
            IsOpen = true;
            OpenWindows.Add(this);
            RaiseLoaded();
        }

        public void Close()
        {
            if (!IsOpen) return;
            CancelEventArgs e = new CancelEventArgs();
            Closing?.Invoke(this, e);
            if (e.Cancel) return;
            IsOpen = false;
            OpenWindows.Remove(this);
            RaiseUnloaded();
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }

    public class Page : UserControl
    {
        public string Title { get; set; }
        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
    }

    public sealed class OpenFileDialog
    {
        private string filter;

        /// <summary>As in Silverlight 4, "description|pattern" pairs; a filter without "|", or a pattern without "*", is refused.</summary>
        public string Filter
        {
            get { return filter; }
            set
            {
                string[] parts = (value ?? "").Split('|');
                if (!string.IsNullOrEmpty(value) && (parts.Length < 2 || parts.Where((p, i) => i % 2 == 1).Any(p => !p.Contains('*')))) throw new ArgumentException("The filter string is not valid.", nameof(value));
                filter = value;
            }
        }
        public bool Multiselect { get; set; }
        public FileInfo File { get; private set; }

        /// <summary>
        /// The path comes from Application.Host.OpenFile instead of a system dialog, and only the
        /// first chosen file is kept even with Multiselect set, unlike Silverlight, which shows the
        /// dialog, fills Files with every choice and throws SecurityException when the call is not
        /// user-initiated.
        /// </summary>
        public bool? ShowDialog()
        {
            string[] chosen = Application.Host.OpenFile(Filter, Multiselect);
            if (chosen == null || chosen.Length == 0) return false;
            File = new FileInfo(chosen[0]);
            return true;
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; }
        public Uri Uri { get; }
    }
}

namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();
    }

    public sealed class HtmlWindow
    {
        /// <summary>No browser here: the host is told the script.</summary>
        public object Eval(string code)
        {
            // Always gives null, unlike Silverlight, where Eval returns the script's result.
            Application.Host.Eval(code);
            return null;
        }
    }

    public static class HttpUtility
    {
        public static string HtmlDecode(string html) { return System.Net.WebUtility.HtmlDecode(html); }
    }
}

namespace System.Windows.Printing
{
    public sealed class PrintPageEventArgs : EventArgs
    {
        public UIElement PageVisual { get; set; }
        public bool HasMorePages { get; set; }
    }

    public sealed class EndPrintEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
    }

    /// <summary>Raises the print events page by page, then tells the host how many pages were printed.</summary>
    public class PrintDocument : DependencyObject
    {
        public int PrintedPageCount { get; private set; }

        public event EventHandler<PrintPageEventArgs> PrintPage;
        public event EventHandler<EndPrintEventArgs> EndPrint;

        /// <summary>
        /// No print dialog is shown and no BeginPrint event is raised, unlike Silverlight, which
        /// asks the user for a printer and raises BeginPrint before the first PrintPage.
        /// </summary>
        public void Print(string documentName)
        {
            PrintedPageCount = 0;
            EndPrintEventArgs end = new EndPrintEventArgs();
            try
            {
                PrintPageEventArgs page;
                do
                {
                    page = new PrintPageEventArgs();
                    PrintPage?.Invoke(this, page);
                    if (page.PageVisual != null) PrintedPageCount++;
                } while (page.HasMorePages);
            }
            catch (Exception ex)
            {
                end.Error = ex;
            }
            Application.Host.Printed(documentName, PrintedPageCount);
            EndPrint?.Invoke(this, end);
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>The application's settings, kept as XML in a file of the real isolated store.</summary>
    public sealed class IsolatedStorageSettings : IDictionary<string, object>
    {
        private const string FileName = "__LocalSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        private IsolatedStorageSettings() { Load(); }

        public static IsolatedStorageSettings ApplicationSettings { get { return applicationSettings ??= new IsolatedStorageSettings(); } }

        /// <summary>As in Silverlight, the settings are saved when the application exits.</summary>
        internal static void SaveOnExit()
        {
            applicationSettings?.Save();
        }

        /// <summary>Forgets the settings read so far, so the next use reads the file again (a new start).</summary>
        public static void Reset() { applicationSettings = null; }

        private void Load()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return;
                using (Stream stream = store.OpenFile(FileName, FileMode.Open, FileAccess.Read))
                {
                    foreach (XElement entry in XElement.Load(stream).Elements("Setting"))
                    {
                        Type type = Type.GetType((string)entry.Attribute("Type"));
                        if (type == null) continue;
                        string text = entry.Value;
                        // Only values that Convert.ChangeType can rebuild from their invariant
                        // text, such as numbers, strings, booleans, dates and enums, come back
                        // here, unlike Silverlight, which also stores other serializable types.
                        values[(string)entry.Attribute("Key")] = type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        public void Save()
        {
            XElement root = new XElement("Settings", values.Where(v => v.Value != null).Select(v =>
                new XElement("Setting", new XAttribute("Key", v.Key), new XAttribute("Type", v.Value.GetType().AssemblyQualifiedName),
                    Convert.ToString(v.Value, CultureInfo.InvariantCulture))));
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(FileName, FileMode.Create, FileAccess.Write))
            {
                root.Save(stream);
            }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            if (values.TryGetValue(key, out object v) && v is T t)
            {
                value = t;
                return true;
            }
            value = default;
            return false;
        }

        bool IDictionary<string, object>.TryGetValue(string key, out object value) { return values.TryGetValue(key, out value); }

        public object this[string key] { get { return values[key]; } set { values[key] = value; } }
        public bool Contains(string key) { return values.ContainsKey(key); }
        public void Add(string key, object value) { values.Add(key, value); }
        public bool Remove(string key) { return values.Remove(key); }
        public void Clear() { values.Clear(); }
        public int Count { get { return values.Count; } }
        public ICollection<string> Keys { get { return values.Keys; } }
        public ICollection<object> Values { get { return values.Values; } }
        public bool IsReadOnly { get { return false; } }
        bool IDictionary<string, object>.ContainsKey(string key) { return values.ContainsKey(key); }
        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) { values.Add(item.Key, item.Value); }
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) { return values.Contains(item); }
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int index) { ((ICollection<KeyValuePair<string, object>>)values).CopyTo(array, index); }
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) { return values.Remove(item.Key); }
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { return values.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return values.GetEnumerator(); }
    }
}

namespace System.Runtime.InteropServices.Automation
{
    /// <summary>COM automation, available out of the browser with elevated permissions; its only objects are WMI's (Wmi.cs).</summary>
    public static class AutomationFactory
    {
        public static bool IsAvailable { get { return Windows.Application.Current.IsRunningOutOfBrowser && Windows.Application.Current.HasElevatedPermissions; } }
        public static object CreateObject(string progID) { return WbemScripting.WbemObjects.Create(progID); }
    }
}

namespace System.Windows.Automation
{
    /// <summary>src/ imports this namespace but takes nothing from it.</summary>
    public static class AutomationProperties { }
}

namespace System.Windows.Automation.Peers
{
    /// <summary>src/ imports this namespace but takes nothing from it.</summary>
    public abstract class AutomationPeer : DependencyObject { }
}

namespace System.Windows.Ink
{
    /// <summary>src/ imports this namespace but takes nothing from it.</summary>
    public sealed class Stroke { }
}
