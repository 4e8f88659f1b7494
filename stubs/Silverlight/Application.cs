// Stand-in for Silverlight 4's Application, Deployment, Window and the out-of-browser host services
// (System.Windows.dll). What only the plug-in knows (elevation, install state, the window's
// answers to message boxes and file dialogs) comes from the Host the launcher or a test sets up.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Xml.Linq;

namespace System.Windows
{
    public enum InstallState { NotInstalled, Installing, Installed, InstallFailed }
    public enum WindowState { Normal, Minimized, Maximized }
    public enum MessageBoxButton { OK = 0, OKCancel = 1 }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public class StartupEventArgs : EventArgs { }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class CheckAndDownloadUpdateCompletedEventArgs : AsyncCompletedEventArgs
    {
        public CheckAndDownloadUpdateCompletedEventArgs(bool updateAvailable, Exception error) : base(error, false, null) { UpdateAvailable = updateAvailable; }
        public bool UpdateAvailable { get; }
    }

    public delegate void CheckAndDownloadUpdateCompletedEventHandler(object sender, CheckAndDownloadUpdateCompletedEventArgs e);

    /// <summary>What the plug-in's host answers: the launcher asks on the console, a test answers from a queue.</summary>
    public interface IHost
    {
        bool IsRunningOutOfBrowser { get; }
        bool HasElevatedPermissions { get; }
        InstallState InstallState { get; }
        MessageBoxResult ShowMessage(string text, string caption, MessageBoxButton button);
        /// <summary>The chosen files' paths, or null when the dialog is cancelled.</summary>
        string[] OpenFile(string filter, bool multiselect);
        /// <summary>Asked once a document is printed; says how many pages it was.</summary>
        void Printed(string documentName, int pages);
        void Eval(string script);
        /// <summary>Asks the user whether to install the application; true (and installed) on yes.</summary>
        bool Install();
    }

    internal sealed class BufferedWebRequestCreator : Net.IWebRequestCreate
    {
        public Net.WebRequest Create(Uri uri)
        {
#pragma warning disable SYSLIB0014
            Net.HttpWebRequest request = Net.WebRequest.CreateHttp(uri);
#pragma warning restore SYSLIB0014
            request.AllowReadStreamBuffering = true;
            return request;
        }
    }

    public class Application
    {
        private static Application current;
        private UIElement rootVisual;
        private ResourceDictionary resources;

        static Application()
        {
            // Silverlight reads a web response whole before handing its stream over (AllowReadStreamBuffering), so the stream has a Length.
            Net.WebRequest.RegisterPrefix("http://", new BufferedWebRequestCreator());
            Net.WebRequest.RegisterPrefix("https://", new BufferedWebRequestCreator());
        }

        public Application()
        {
            current = this;
        }

        public static Application Current { get { return current; } }

        /// <summary>The host the plug-in runs in; set up by the launcher or a test before the App is created.</summary>
        public static IHost Host { get; set; }

        public UIElement RootVisual
        {
            get { return rootVisual; }
            set
            {
                if (rootVisual != null) return;
                rootVisual = value;
                if (value is FrameworkElement fe) fe.RaiseLoaded();
            }
        }

        public ResourceDictionary Resources
        {
            get { return resources ??= new ResourceDictionary(); }
            set { resources = value; }
        }

        public Window MainWindow { get; } = new Window();
        public bool IsRunningOutOfBrowser { get { return Host.IsRunningOutOfBrowser; } }
        public bool HasElevatedPermissions { get { return Host.HasElevatedPermissions; } }
        public InstallState InstallState { get { return Host.InstallState; } }

        public event StartupEventHandler Startup;
        public event EventHandler Exit;
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;
        public event CheckAndDownloadUpdateCompletedEventHandler CheckAndDownloadUpdateCompleted;
        public event EventHandler InstallStateChanged;

        /// <summary>As in Silverlight: asks the user and, on yes, the application is installed; throws when it already is.</summary>
        public bool Install()
        {
            if (InstallState == InstallState.Installed) throw new InvalidOperationException("The application is already installed.");
            if (!Host.Install()) return false;
            InstallStateChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        /// <summary>No update server here: the answer is always "no update".</summary>
        public void CheckAndDownloadUpdateAsync()
        {
            Dispatcher.Main.BeginInvoke(() => CheckAndDownloadUpdateCompleted?.Invoke(this, new CheckAndDownloadUpdateCompletedEventArgs(false, null)));
        }

        internal void RaiseStartup() { Startup?.Invoke(this, new StartupEventArgs()); }
        internal void RaiseExit()
        {
            Exit?.Invoke(this, EventArgs.Empty);
            System.IO.IsolatedStorage.IsolatedStorageSettings.SaveOnExit();
        }

        /// <summary>An exception from a handler on the UI thread goes here, as in Silverlight; true when handled.</summary>
        internal bool RaiseUnhandledException(Exception ex)
        {
            ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs(ex, false);
            UnhandledException?.Invoke(this, e);
            return e.Handled;
        }

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            int index = path.IndexOf(";component/", StringComparison.Ordinal);
            string assemblyName = path.Substring(1, index - 1);
            string name = path.Substring(index + ";component/".Length);
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == assemblyName);
            using (Stream stream = OpenResource(assembly, name))
            {
                if (stream == null) throw new XamlParseException("No resource " + path);
                XamlReader.LoadInto(component, XElement.Load(stream));
            }
        }

        /// <summary>Finds an embedded resource by its path, else by its file name alone.</summary>
        internal static Stream OpenResource(Assembly assembly, string name)
        {
            string[] names = assembly.GetManifestResourceNames();
            string found = names.FirstOrDefault(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase))
                ?? names.FirstOrDefault(n => string.Equals(Path.GetFileName(n), Path.GetFileName(name), StringComparison.OrdinalIgnoreCase));
            return found == null ? null : assembly.GetManifestResourceStream(found);
        }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            string path = uriResource.OriginalString;
            int index = path.IndexOf(";component/", StringComparison.Ordinal);
            string name = index < 0 ? path.TrimStart('/') : path.Substring(index + ";component/".Length);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Stream stream = OpenResource(assembly, name);
                if (stream != null) return new StreamResourceInfo(stream, null);
            }
            return null;
        }
    }

    public delegate void StartupEventHandler(object sender, StartupEventArgs e);

    public class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }

    public class Window : DependencyObject
    {
        private WindowState windowState;

        /// <summary>
        /// These start at 1024 by 768 and setting them resizes nothing in this stub, whereas
        /// Silverlight's Window reports and changes the real window's size.
        /// </summary>
        public double Width { get; set; } = 1024;
        public double Height { get; set; } = 768;
        public bool IsClosed { get; private set; }
        public int DragMoves { get; private set; }

        public WindowState WindowState
        {
            get { return windowState; }
            set { windowState = value; }
        }

        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler Closed;

        public void Close()
        {
            ClosingEventArgs e = new ClosingEventArgs(true);
            Closing?.Invoke(this, e);
            if (e.Cancel) return;
            IsClosed = true;
            Closed?.Invoke(this, EventArgs.Empty);
            Application.Current?.RaiseExit();
            Dispatcher.Main.Stop();
        }

        /// <summary>
        /// This only counts calls in DragMoves, a member Silverlight's Window does not have, and
        /// the window does not move.
        /// </summary>
        public void DragMove() { DragMoves++; }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) { return Show(messageBoxText, "", MessageBoxButton.OK); }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            return Application.Host.ShowMessage(messageBoxText, caption, button);
        }
    }

    public static class Clipboard
    {
        /// <summary>
        /// The text is kept only in this static field, with no system clipboard and no prompt,
        /// whereas Silverlight uses the system clipboard and throws SecurityException when the user
        /// refuses access.
        /// </summary>
        private static string text = "";
        public static void SetText(string value) { text = value ?? ""; }
        public static string GetText() { return text; }
    }

    public class Analytics
    {
        /// <summary>
        /// The list is always empty in this stub, whereas in Silverlight it lists the machine's
        /// graphics adapters.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<GpuInformation> GpuCollection { get; } =
            new System.Collections.ObjectModel.ReadOnlyCollection<GpuInformation>(new List<GpuInformation>());
    }

    public class GpuInformation
    {
        public int DeviceId { get; internal set; }
    }
}

namespace System.ComponentModel
{
    public class ClosingEventArgs : CancelEventArgs
    {
        /// <summary>
        /// isCancelable is ignored and no IsCancelable property is kept, unlike Silverlight's
        /// ClosingEventArgs.
        /// </summary>
        public ClosingEventArgs(bool isCancelable) { }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        /// <summary>
        /// contentType is dropped, whereas Silverlight's StreamResourceInfo keeps it as
        /// ContentType.
        /// </summary>
        public StreamResourceInfo(Stream stream, string contentType) { Stream = stream; }
        public Stream Stream { get; }
    }
}
