/*
 * Runs the application's lifecycle. At startup it reloads settings. Out of browser, it restores
 * the saved window size and checks for an update before choosing the root page; in the browser it
 * shows only an install page or an already-installed page. If the update check passes and the app
 * has elevated permissions, the main page is shown, and closing the window saves its size and asks
 * about unsaved work or an active session. Saving writes every modified item, then the storage,
 * then clears the dirty groups. Unhandled exceptions are marked handled and, when no debugger is
 * attached, rethrown as a JavaScript error in the hosting page.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;

namespace ArtHistoryFlashcards
{
    public partial class App : Application
    {
        private Window _mainWindow;
        private MACAddressManager _macAddressManager;
        private MacTest _macTest;

        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;
            InitializeComponent();
        }

        public static App Instance
        {
            get { return (App)Application.Current; }
        }

        public MainPage MainPage
        {
            get { return RootVisual as MainPage; }
        }

        public MainContent MainContent
        {
            get
            {
                MainPage mainPage = RootVisual as MainPage;
                // Returns null whenever the root is not a MainPage, for example while the install
                // or already-installed page is shown.
                return mainPage == null ? null : mainPage.MainContent;
            }
        }

        public bool IsShuttingDown { get; set; }

        private void OnMacAddressReceived(object sender, EventArgs e)
        {
            MACAddressManager manager = (MACAddressManager)sender;
            _macTest.ListBox.Items.Add(manager.MACAddress);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            Settings.Instance.Reload();

            if (Application.Current.IsRunningOutOfBrowser)
            {
                _mainWindow = MainWindow;
                object width, height;
                // The size is restored only when both keys exist. They are cast to double because
                // MainWindow_Closing stores the window's Width and Height values.
                if (IsolatedStorageSettings.ApplicationSettings.TryGetValue("WindowWidth", out width) &&
                    IsolatedStorageSettings.ApplicationSettings.TryGetValue("WindowHeight", out height))
                {
                    _mainWindow.Width = (double)width;
                    _mainWindow.Height = (double)height;
                }
                // No main page is created here. OnCheckAndDownloadUpdateCompleted decides what to
                // show once the update check finishes.
                Application.Current.CheckAndDownloadUpdateCompleted += OnCheckAndDownloadUpdateCompleted;
                Application.Current.CheckAndDownloadUpdateAsync();
            }
            else if (Application.Current.InstallState == InstallState.Installed)
            {
                RootVisual = new AlreadyInstalled();
            }
            else
            {
                RootVisual = new InstallPage();
            }
        }

        public void Save(bool askConfirmation = true)
        {
            if (!HasUnsavedChanges())
            {
                return;
            }

            // SaveAndShutdown passes false to skip this prompt. Choosing Cancel leaves everything
            // unsaved and untouched.
            if (askConfirmation &&
                MessageBox.Show("Do you want to save your changes?", "Save", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
            {
                return;
            }

            // The loop runs over a copy, so it does not enumerate the live collection while items
            // save. The container is cleared only after every item has saved, and the storage is
            // saved only after that.
            foreach (ISerialization item in ModifiedItemsContainer.Items.ToArray())
            {
                item.Save();
            }

            ModifiedItemsContainer.Items.Clear();
            Storage.Save();
            MainContent.StorageBrowser.ClearDirtyCardGroups();
        }

        private static bool HasUnsavedChanges()
        {
            return Storage.IsDirty || ModifiedItemsContainer.Items.Count > 0;
        }

        private void OnCheckAndDownloadUpdateCompleted(object sender, CheckAndDownloadUpdateCompletedEventArgs e)
        {
            bool startApplication = true;

            if (e.UpdateAvailable)
            {
                MessageBox.Show("An update has been downloaded. Please restart the application.");
                startApplication = false;
            }
            else if (e.Error != null && e.Error is PlatformNotSupportedException)
            {
                MessageBox.Show("An update is available, but it requires a newer version of Silverlight.");
                startApplication = false;
            }

            if (!startApplication)
            {
                MainWindow.Close();
                return;
            }

            if (Application.Current.HasElevatedPermissions)
            {
                RootVisual = new MainPage();
                _mainWindow.Closing += MainWindow_Closing;
                LinkedImagesCheck.Check();

                _macTest = new MacTest();
                _macTest.Show();
                _macAddressManager = new MACAddressManager();
                _macAddressManager.OnGetMACAddressCompleted += OnMacAddressReceived;
                _macAddressManager.BeginGetMACAddress();
            }
            else
            {
                RootVisual = new InstallPage();
            }
        }

        public void Shutdown()
        {
            // This flag is set before closing so that MainWindow_Closing skips its save and
            // playback confirmations.
            IsShuttingDown = true;
            MainWindow.Close();
        }

        public void SaveAndShutdown()
        {
            Save(false);
            Shutdown();
        }

        private void MainWindow_Closing(object sender, System.ComponentModel.ClosingEventArgs e)
        {
            try
            {
                // The size is stored on every close attempt, including one that is cancelled
                // below. Any failure here is ignored so the close handling still runs.
                IsolatedStorageSettings.ApplicationSettings["WindowWidth"] = Application.Current.MainWindow.Width;
                IsolatedStorageSettings.ApplicationSettings["WindowHeight"] = Application.Current.MainWindow.Height;
            }
            catch
            {
            }

            if (IsShuttingDown)
            {
                return;
            }

            // Unsaved changes are checked before playback. In either case the close is cancelled
            // and the shown dialog is left to decide what happens next.
            if (HasUnsavedChanges())
            {
                ChildWindow confirmation = new ExitSaveConfirmation();
                confirmation.Show();
                e.Cancel = true;
            }
            else if (MainContent.IsPlaying)
            {
                ChildWindow confirmation = new ExitConfirmation();
                confirmation.Show();
                e.Cancel = true;
            }
        }

        private void Application_Exit(object sender, EventArgs e)
        {
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Marking the exception handled keeps the application running. The report is queued on
            // the dispatcher rather than run inline.
            e.Handled = true;

            if (!System.Diagnostics.Debugger.IsAttached)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => ReportErrorToDOM(e));
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Backslashes are doubled, double quotes become single quotes and every line-break
                // form becomes \n, so the text fits inside the double-quoted JavaScript string
                // built below.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'')
                    .Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");

                HtmlPage.Window.Eval("throw new Error(\"Unhandled error in application: " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
