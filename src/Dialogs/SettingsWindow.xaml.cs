/*
 * A Silverlight child dialog for editing the app's shared Settings instance. The constructor fills
 * the controls from Settings, and then the OK handler writes them back and saves. The brush
 * pickers change the card background gradients in place, so those edits show at once, and Cancel
 * relies on Settings.Reload to undo them. The dialog also shows counts of linked images and the
 * list of restore points, and passes load, unload, restore and delete work to LinkedImagesWindow
 * and BackupRestore.
 */
namespace ArtHistoryFlashcards
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    public class SettingsWindow : ChildWindow
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal BrushPickerDropDown FrontBkgndBrushStart;
        internal BrushPickerDropDown FrontBkgndBrushStop;
        internal BrushPickerDropDown BackBkgndBrushStart;
        internal BrushPickerDropDown BackBkgndBrushStop;
        internal System.Windows.Controls.ListBox lbPoints;
        internal System.Windows.Controls.Button btnRestore;
        internal System.Windows.Controls.Button btnDelete;
        internal System.Windows.Controls.RadioButton optPlayNormal;
        internal System.Windows.Controls.RadioButton optPlaySpaced;
        internal System.Windows.Controls.CheckBox chkPrompt;
        internal System.Windows.Controls.TextBlock LinkedImagesLoaded;
        internal System.Windows.Controls.TextBlock LinkedImagesTotal;
        internal System.Windows.Controls.Button btnLoadLinkedImages;
        internal System.Windows.Controls.Button btnUnloadLinkedImages;
        internal System.Windows.Controls.CheckBox chkCheckLinkedImages;
        internal System.Windows.Controls.HyperlinkButton BtnResetSettings;
        internal System.Windows.Controls.Button OKButton;
        internal System.Windows.Controls.Button CancelButton;
        /// <summary>
        /// Set by the first InitializeComponent call so that later calls return early instead of
        /// loading the XAML and looking up the named elements again.
        /// </summary>
        private bool _contentLoaded;

        public SettingsWindow() {
            InitializeComponent();
            // Load has to run after InitializeComponent, because the control fields stay null
            // until FindName assigns them.
            Load();
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/ArtHistoryFlashcards;component/Dialogs/SettingsWindow.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.FrontBkgndBrushStart = ((BrushPickerDropDown)(this.FindName("FrontBkgndBrushStart")));
            this.FrontBkgndBrushStop = ((BrushPickerDropDown)(this.FindName("FrontBkgndBrushStop")));
            this.BackBkgndBrushStart = ((BrushPickerDropDown)(this.FindName("BackBkgndBrushStart")));
            this.BackBkgndBrushStop = ((BrushPickerDropDown)(this.FindName("BackBkgndBrushStop")));
            this.lbPoints = ((System.Windows.Controls.ListBox)(this.FindName("lbPoints")));
            this.btnRestore = ((System.Windows.Controls.Button)(this.FindName("btnRestore")));
            this.btnDelete = ((System.Windows.Controls.Button)(this.FindName("btnDelete")));
            this.optPlayNormal = ((System.Windows.Controls.RadioButton)(this.FindName("optPlayNormal")));
            this.optPlaySpaced = ((System.Windows.Controls.RadioButton)(this.FindName("optPlaySpaced")));
            this.chkPrompt = ((System.Windows.Controls.CheckBox)(this.FindName("chkPrompt")));
            this.LinkedImagesLoaded = ((System.Windows.Controls.TextBlock)(this.FindName("LinkedImagesLoaded")));
            this.LinkedImagesTotal = ((System.Windows.Controls.TextBlock)(this.FindName("LinkedImagesTotal")));
            this.btnLoadLinkedImages = ((System.Windows.Controls.Button)(this.FindName("btnLoadLinkedImages")));
            this.btnUnloadLinkedImages = ((System.Windows.Controls.Button)(this.FindName("btnUnloadLinkedImages")));
            this.chkCheckLinkedImages = ((System.Windows.Controls.CheckBox)(this.FindName("chkCheckLinkedImages")));
            this.BtnResetSettings = ((System.Windows.Controls.HyperlinkButton)(this.FindName("BtnResetSettings")));
            this.OKButton = ((System.Windows.Controls.Button)(this.FindName("OKButton")));
            this.CancelButton = ((System.Windows.Controls.Button)(this.FindName("CancelButton")));
        }

        void Load() {
            // PlayMode false maps to the spaced radio button and true maps to the normal one;
            // OKButton_Click applies the same mapping in reverse.
            if (Settings.Instance.PlayMode == false) {
                optPlaySpaced.IsChecked = true;
            } else {
                optPlayNormal.IsChecked = true;
            }

            chkPrompt.IsChecked = Settings.Instance.AutoPrompt;
            LoadCardColors(this.FrontBkgndBrushStart, this.FrontBkgndBrushStop, Settings.Instance.CardFrontBackground);
            LoadCardColors(this.BackBkgndBrushStart, this.BackBkgndBrushStop, Settings.Instance.CardBackBackground);
            LoadLinkedImageInfo();
            LoadBackups();
        }

        void LoadLinkedImageInfo() {
            int linked;
            int loaded = Storage.LoadedLinkedImageAssets.Count;
            linked = Storage.LinkedImageAssets.Count;
            LinkedImagesTotal.Text = linked.ToString();
            LinkedImagesLoaded.Text = loaded.ToString();
            // With 3 of 5 linked images loaded, both buttons are enabled; with 5 of 5 only unload
            // is enabled; with 0 of 5 only load is enabled.
            btnLoadLinkedImages.IsEnabled = (loaded < linked);
            btnUnloadLinkedImages.IsEnabled = (loaded > 0);
            chkCheckLinkedImages.IsChecked = Settings.Instance.CheckLinkedImages;
        }

        void LoadBackups() {
            lbPoints.Items.Clear();
            // Each restore point goes in as a DateTime, so the restore and delete handlers can
            // cast SelectedItem straight back to DateTime.
            foreach (DateTime dt in Storage.GetRestorePointList()) {
                lbPoints.Items.Add(dt);
            }
        }

        /// <summary>
        /// Each picker handler changes the live gradient brush in Settings: stop 0 is the start
        /// color and stop 1 is the stop color. This expects the background to be a
        /// LinearGradientBrush with at least two stops, and the picker to supply a SolidColorBrush.
        /// </summary>
        private void FrontBkgndBrushStart_SelectedBrushChanged(object sender, SelectedBrushEventArgs args) {
            var br = Settings.Instance.CardFrontBackground as LinearGradientBrush;
            br.GradientStops[0].Color = (args.SelectedBrush as SolidColorBrush).Color;
        }

        private void FrontBkgndBrushStop_SelectedBrushChanged(object sender, SelectedBrushEventArgs args) {
            var br = Settings.Instance.CardFrontBackground as LinearGradientBrush;
            br.GradientStops[1].Color = (args.SelectedBrush as SolidColorBrush).Color;
        }

        private void BackBkgndBrushStart_SelectedBrushChanged(object sender, SelectedBrushEventArgs args) {
            var br = Settings.Instance.CardBackBackground as LinearGradientBrush;
            br.GradientStops[0].Color = (args.SelectedBrush as SolidColorBrush).Color;
        }

        private void BackBkgndBrushStop_SelectedBrushChanged(object sender, SelectedBrushEventArgs args) {
            var br = Settings.Instance.CardBackBackground as LinearGradientBrush;
            br.GradientStops[1].Color = (args.SelectedBrush as SolidColorBrush).Color;
        }

        /// <summary>
        /// The pickers go the other way from the change handlers: each stop's color is wrapped in a
        /// new SolidColorBrush for display.
        /// </summary>
        void LoadCardColors(BrushPickerDropDown start, BrushPickerDropDown stop, Brush background) {
            LinearGradientBrush back = background as LinearGradientBrush;
            start.SelectedBrush = new SolidColorBrush(back.GradientStops[0].Color);
            stop.SelectedBrush = new SolidColorBrush(back.GradientStops[1].Color);
        }

        #region Button Handlers
        private void OKButton_Click(object sender, RoutedEventArgs e) {
            Settings.Instance.AutoPrompt = (bool)chkPrompt.IsChecked;
            if (optPlayNormal.IsChecked.Value == true) {
                Settings.Instance.PlayMode = true;
            } else {
                Settings.Instance.PlayMode = false;
            }

            Settings.Instance.CheckLinkedImages = (bool)chkCheckLinkedImages.IsChecked;
            Settings.Instance.Save();
        
            // In a ChildWindow, setting DialogResult also closes the window.
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            // Reload throws away in-memory edits, including the gradient colors the pickers
            // already changed on the live brushes.
            Settings.Instance.Reload();
            this.DialogResult = false;
        }

        private void BtnResetSettings_Click(object sender, RoutedEventArgs e) {
            MessageBoxResult result = MessageBox.Show(
                AppResources.SETTINGS_DIALOG_RESET_CONFIRMATION,
                AppResources.SETTINGS_DIALOG_RESET_TITLE,
                MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.OK) {
                Settings.Instance.Reset();
                // The controls are filled again so that they show the values after the reset.
                Load();
            }
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e) {
            if (this.lbPoints.SelectedItem == null) {
                return;
            }

            DateTime backuptimeutc = (DateTime)this.lbPoints.SelectedItem;
            BackupRestore restore = new BackupRestore();
            bool okay = restore.Restore(backuptimeutc);
            // The Done subscription, unloading the storage browser, showing the progress window
            // and closing this dialog all happen only when Restore returns true. When the restore
            // finishes, OnBackupComplete loads the browser again.
            if (okay) {
                restore.Done += OnBackupComplete;
                App.Instance.MainContent.StorageBrowser.Unload();
                restore.Show();
                this.Close();
            }
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e) {
            if (this.lbPoints.SelectedItem == null) {
                return;
            }

            DateTime backuptimeutc = (DateTime)this.lbPoints.SelectedItem;
            BackupRestore restore = new BackupRestore();
            bool okay = restore.Delete(backuptimeutc);
            // This dialog stays open after a delete, so OnBackupComplete can refresh the
            // restore-point list it shows.
            if (okay) {
                restore.Done += OnBackupComplete;
                restore.Show();
            }
        }

        void OnBackupComplete(object sender, EventArgs args) {
            // Done is expected to carry BackupRestoreArgs. A delete refreshes this dialog's list,
            // and a restore reloads the main storage browser. Any other Type does nothing.
            BackupRestoreArgs backupargs = (BackupRestoreArgs)args;
            switch (backupargs.Type) {
                case BackupRestoreArgs.RestoreType.Delete: {
                        LoadBackups();
                        break;
                    }

                case BackupRestoreArgs.RestoreType.Restore: {
                        App.Instance.MainContent.StorageBrowser.Load();
                        break;
                    }
            }
        }

        void btnLoadLinkedImages_Click(object sender, RoutedEventArgs e) {
            // May be called even when there are already images loaded.
            LinkedImagesWindow win = new LinkedImagesWindow();

            win.LoadLinkedImages();
            // The dialog closes without saving, so pending edits in the controls are not written
            // back.
            this.Close();
        }

        void btnUnloadLinkedImages_Click(object sender, RoutedEventArgs e) {
            LinkedImagesWindow win = new LinkedImagesWindow();
            win.UnloadLinkedImages();
            this.Close();
        }

        private void FormatButton_Click(object sender, RoutedEventArgs e) {
            FormatCardsDialog dlg = new FormatCardsDialog();

            // The dialog closes with a true result but skips the Save that OKButton_Click
            // performs, so the settings controls are not written back.
            this.DialogResult = true;
            dlg.Show();
        }
        #endregion
    }
}
