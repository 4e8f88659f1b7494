/*
 * A child window that runs storage copy jobs on a BackgroundWorker while a progress bar counts
 * image files: making a backup, restoring one, deleting one, and copying data from local storage
 * into isolated storage or back. Each operation first sizes the source with GetTotalFilesSize and
 * asks the target storage for that much space, then sets the title and progress range. It then
 * starts a worker that copies or deletes the database file and each image, reporting one step per
 * image. The completion handler runs after the worker and either closes the window through
 * DialogResult and raises Done, or shows the stored exception message.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.IO;
using System.ComponentModel;

namespace ArtHistoryFlashcards
{
    public partial class BackupRestore : ChildWindow
    {
        /// <summary>
        /// Raised by the completion handlers with the operation type and a success flag, so the
        /// caller learns how the background job ended rather than just whether it started.
        /// </summary>
        public event EventHandler<BackupRestoreArgs> Done;

        /// <summary>
        /// Invokes Done only when there is a subscriber, so raising it with no listeners does
        /// nothing.
        /// </summary>
        protected virtual void OnDone(BackupRestoreArgs e)
        {
            if (Done != null)
            {
                Done(this, e);
            }
        }

        /// <summary>
        /// Adds the database file size under baseDir to the size of every file in baseDir's images
        /// folder. For example, a 2000-byte database plus images of 500 and 1500 bytes gives 4000.
        /// An images folder that does not exist adds nothing, but the database size is always
        /// requested.
        /// </summary>
        private static long GetTotalFilesSize(StorageSystem s, string baseDir)
        {
            long l = 0;
            {
                l += s.GetFileSize(Path.Combine(baseDir, Constants.DBFileName));
            }
            {
                string dir = Path.Combine(baseDir, Constants.ImagesDir);
                if (s.DirectoryExists(dir))
                {
                    foreach (string f in s.GetFileNames(dir))
                    {
                        l += s.GetFileSize(Path.Combine(dir, f));
                    }
                }
            }
            return l;
        }

        /// <summary>
        /// Shows only the exception message, under the localized error title, with a single OK
        /// button.
        /// </summary>
        private static void ShowException(Exception e)
        {
            MessageBox.Show(e.Message, Languages.Strings.SomethingWrong, MessageBoxButton.OK);
        }

        public BackupRestore()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Setting DialogResult closes the ChildWindow and reports the result to whoever opened it.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Returns true only when the worker has been started, not when the backup has finished. It
        /// returns false when the space request is refused or when something throws before the
        /// start; in that case the exception is shown here. Failures during copying come back later
        /// through the completion handler.
        /// </summary>
        public bool Backup()
        {
            bool b = false;
            try
            {
                // Sizes the whole main storage root and asks the backup storage for that much free
                // space, since a backup is added beside any existing ones.
                long l = GetTotalFilesSize(Storage.MainStorage, "");
                if (Storage.BackupStorage.RequestFreeSpace(l))
                {
                    Title = Languages.Strings.CreateBackup;
                    {
                        progressBar1.Minimum = 0;
                        // One step per image in the main images folder. Each copied image reports
                        // once, so the bar reaches Maximum when every image is done. The database
                        // copy adds no step.
                        progressBar1.Maximum = Storage.MainStorage.GetFileNames(Constants.ImagesDir).Count();
                        progressBar1.Value = 0;
                    }
                    {
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.WorkerReportsProgress = true;
                        bw.DoWork += new DoWorkEventHandler(
                            delegate(object o, DoWorkEventArgs args)
                            {
                                {
                                    // The sender is the worker itself, needed to call
                                    // ReportProgress from inside the delegate.
                                    BackgroundWorker b2 = (BackgroundWorker)o;
                                    // A null Result tells the completion handler that the job
                                    // succeeded; a caught exception replaces it below.
                                    args.Result = null;
                                    int progress = 0;
                                    try
                                    {
                                        string dir1 = Constants.BackupDir;
                                        Storage.BackupStorage.CreateDirectory(dir1);
                                        // Names the backup folder after the current time in ticks.
                                        // Restore and Delete rebuild this path from a DateTime's
                                        // Ticks, so only a DateTime with exactly these ticks finds
                                        // the folder again. For example, ticks 638000000000000000
                                        // give BackupDir/638000000000000000.
                                        string dir2 = Path.Combine(dir1, System.DateTime.Now.Ticks.ToString());
                                        Storage.BackupStorage.CreateDirectory(dir2);
                                        string dir3 = Path.Combine(dir2, Constants.ImagesDir);
                                        Storage.BackupStorage.CreateDirectory(dir3);
                                        // The database is copied before any image, into the new
                                        // timestamped folder beside the images subfolder.
                                        Storage.BackupStorage.CopyFrom(Storage.MainStorage, Constants.DBFileName, Path.Combine(dir2, Constants.DBFileName));
                                        foreach (string f in Storage.MainStorage.GetFileNames(Constants.ImagesDir))
                                        {
                                            Storage.BackupStorage.CopyFrom(
                                                Storage.MainStorage,
                                                Path.Combine(Constants.ImagesDir, f),
                                                Path.Combine(dir3, f));
                                            // The running count is passed as the progress value,
                                            // but the handler ignores it and just increments the
                                            // bar.
                                            b2.ReportProgress(++progress);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // The exception is stored instead of rethrown, so the
                                        // completion handler reads it from Result and not from the
                                        // worker's Error property.
                                        args.Result = e;
                                    }
                                }
                            });
                        bw.ProgressChanged += new ProgressChangedEventHandler(
                            delegate(object o, ProgressChangedEventArgs args)
                            {
                                // Runs on the UI thread through the worker's progress event, so it
                                // can touch the progress bar directly.
                                progressBar1.Value++;
                            });
                        bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                            delegate(object o, RunWorkerCompletedEventArgs args)
                            {
                                // Result is either null for success or the exception caught in
                                // DoWork.
                                if (args.Result == null)
                                {
                                    DialogResult = true;
                                    OnDone(new BackupRestoreArgs(BackupRestoreArgs.RestoreType.Backup, true));
                                }
                                else
                                {
                                    // On failure only the message is shown: the window stays open
                                    // and Done is not raised for a backup.
                                    MessageBox.Show(((Exception)args.Result).Message);
                                }
                            });
                        bw.RunWorkerAsync();
                        b = true;
                    }
                }
            }
            catch (Exception e)
            {
                ShowException(e);
            }
            return b;
        }

        /// <summary>
        /// Returns false at once for a null point. Otherwise it follows the same pattern as Backup,
        /// copying from the chosen backup folder into main storage.
        /// </summary>
        public bool Restore(DateTime? point)
        {
            bool b = false;
            try
            {
                if (point.HasValue)
                {
                    // Rebuilds the folder name Backup created from the ticks of the chosen point.
                    string dir2 = Path.Combine(Constants.BackupDir, point.Value.Ticks.ToString());
                    string dir3 = Path.Combine(dir2, Constants.ImagesDir);
                    // Sizes the backup folder and asks main storage for that much total space,
                    // since the restore replaces the main data rather than adding to it.
                    long l = GetTotalFilesSize(Storage.BackupStorage, dir2);
                    if (Storage.MainStorage.RequestTotalSpace(l))
                    {
                        Title = Languages.Strings.RestoreBackup;
                        {
                            progressBar1.Minimum = 0;
                            // Counts the images in the backup's images folder, one step per image
                            // copied back.
                            progressBar1.Maximum = Storage.BackupStorage.GetFileNames(dir3).Count();
                            progressBar1.Value = 0;
                        }
                        {
                            BackgroundWorker bw = new BackgroundWorker();
                            bw.WorkerReportsProgress = true;
                            bw.DoWork += new DoWorkEventHandler(
                                delegate(object o, DoWorkEventArgs args)
                                {
                                    {
                                        BackgroundWorker b2 = (BackgroundWorker)o;
                                        args.Result = null;
                                        int progress = 0;
                                        try
                                        {
                                            // The point passed to RunWorkerAsync arrives here as
                                            // Argument, and the paths are rebuilt from it inside
                                            // the worker.
                                            DateTime? p1 = (DateTime?)args.Argument;
                                            string dir1 = Path.Combine(Constants.BackupDir, p1.Value.Ticks.ToString());
                                            string dir3 = Path.Combine(dir1, Constants.ImagesDir);
                                            {
                                                // The current database and images folder are removed
                                                // before anything is copied, so if a copy throws,
                                                // main storage holds only the files copied up to
                                                // that point.
                                                Storage.MainStorage.DeleteFile(Constants.DBFileName);
                                                Storage.MainStorage.DeleteDirectory(Constants.ImagesDir);
                                                Storage.MainStorage.CreateDirectory(Constants.ImagesDir);
                                                foreach (string f in Storage.BackupStorage.GetFileNames(dir3))
                                                {
                                                    Storage.MainStorage.CopyFrom(
                                                        Storage.BackupStorage,
                                                        Path.Combine(dir3, f),
                                                        Path.Combine(Constants.ImagesDir, f));
                                                    b2.ReportProgress(++progress);
                                                }
                                                // The database is copied back after all images, as
                                                // the final step.
                                                Storage.MainStorage.CopyFrom(
                                                    Storage.BackupStorage,
                                                    Path.Combine(dir1, Constants.DBFileName),
                                                    Constants.DBFileName);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            args.Result = e;
                                        }
                                    }
                                });
                            bw.ProgressChanged += new ProgressChangedEventHandler(
                                delegate(object o, ProgressChangedEventArgs args)
                                {
                                    progressBar1.Value++;
                                });
                            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                                delegate(object o, RunWorkerCompletedEventArgs args)
                                {
                                    if (args.Result == null)
                                    {
                                        DialogResult = true;
                                        OnDone(new BackupRestoreArgs(BackupRestoreArgs.RestoreType.Restore, true));
                                    }
                                    else
                                    {
                                        // Unlike Backup, a failed restore also raises Done with
                                        // false, so listeners hear about both outcomes.
                                        MessageBox.Show(((Exception)args.Result).Message);
                                        OnDone(new BackupRestoreArgs(BackupRestoreArgs.RestoreType.Restore, false));
                                    }
                                });
                            bw.RunWorkerAsync(point);
                            b = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ShowException(e);
            }
            return b;
        }

        /// <summary>
        /// Removes the backup folder for the given point. There is no space request here, and a
        /// null point returns false without doing anything.
        /// </summary>
        public bool Delete(DateTime? point)
        {
            bool b = false;
            try
            {
                if (point.HasValue)
                {
                    string dir2 = Path.Combine(Constants.BackupDir, point.Value.Ticks.ToString());
                    string dir3 = Path.Combine(dir2, Constants.ImagesDir);
                    {
                        Title = Languages.Strings.RemoveBackup;
                        {
                            progressBar1.Minimum = 0;
                            // One step per image file deleted from the backup.
                            progressBar1.Maximum = Storage.BackupStorage.GetFileNames(dir3).Count();
                            progressBar1.Value = 0;
                        }
                        {
                            BackgroundWorker bw = new BackgroundWorker();
                            bw.WorkerReportsProgress = true;
                            bw.DoWork += new DoWorkEventHandler(
                                delegate(object o, DoWorkEventArgs args)
                                {
                                    {
                                        BackgroundWorker b2 = (BackgroundWorker)o;
                                        args.Result = null;
                                        int progress = 0;
                                        try
                                        {
                                            DateTime? p1 = (DateTime?)args.Argument;
                                            string dir1 = Path.Combine(Constants.BackupDir, p1.Value.Ticks.ToString());
                                            string dir3 = Path.Combine(dir1, Constants.ImagesDir);
                                            {
                                                // Images are deleted one by one so each deletion can
                                                // advance the bar.
                                                foreach (string f in Storage.BackupStorage.GetFileNames(dir3))
                                                {
                                                    Storage.BackupStorage.DeleteFile(Path.Combine(dir3, f));
                                                    b2.ReportProgress(++progress);
                                                }
                                                // After the images are gone, the timestamped backup
                                                // folder itself is passed to DeleteDirectory.
                                                Storage.BackupStorage.DeleteDirectory(dir1);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            args.Result = e;
                                        }
                                    }
                                });
                            bw.ProgressChanged += new ProgressChangedEventHandler(
                                delegate(object o, ProgressChangedEventArgs args)
                                {
                                    progressBar1.Value++;
                                });
                            bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                                delegate(object o, RunWorkerCompletedEventArgs args)
                                {
                                    if (args.Result == null)
                                    {
                                        DialogResult = true;
                                        OnDone(new BackupRestoreArgs(BackupRestoreArgs.RestoreType.Delete, true));
                                    }
                                    else
                                    {
                                        // On failure only the message is shown; Done is not raised
                                        // and the window stays open.
                                        MessageBox.Show(((Exception)args.Result).Message);
                                    }
                                });
                            bw.RunWorkerAsync(point);
                            b = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ShowException(e);
            }
            return b;
        }

        /// <summary>
        /// Copies the database and images from local storage into isolated storage, replacing what
        /// isolated storage held. It returns nothing and shows the window itself after starting the
        /// worker. Done is raised with false if the space request is refused or something throws
        /// before the start.
        /// </summary>
        public void ImportIsolatedStorage()
        {
            try
            {
                // Sizes the local root and asks isolated storage for that much total space,
                // because its current contents are replaced.
                long l = GetTotalFilesSize(StorageSystemLocal.Instance, "");
                if (StorageSystemIsolated.Instance.RequestTotalSpace(l))
                {
                    Title = Languages.Strings.ImportMessage;
                    {
                        progressBar1.Minimum = 0;
                        progressBar1.Maximum = StorageSystemLocal.Instance.GetFileNames(Constants.ImagesDir).Count();
                        progressBar1.Value = 0;
                    }
                    {
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.WorkerReportsProgress = true;
                        bw.DoWork += new DoWorkEventHandler(
                            delegate(object o, DoWorkEventArgs args)
                            {
                                {
                                    BackgroundWorker b2 = (BackgroundWorker)o;
                                    args.Result = null;
                                    int progress = 0;
                                    try
                                    {
                                        StorageSystem localStorage = StorageSystemLocal.Instance;
                                        StorageSystem isolatedStorage = StorageSystemIsolated.Instance;
                                        {
                                            // Isolated storage's database and images folder are
                                            // removed first, before any check on the local side.
                                            isolatedStorage.DeleteFile(Constants.DBFileName);
                                            isolatedStorage.DeleteDirectory(Constants.ImagesDir);
                                            // The images folder is recreated and filled only when
                                            // local storage has one, so a local store without
                                            // images yields an isolated store without an images
                                            // folder.
                                            if (localStorage.DirectoryExists(Constants.ImagesDir))
                                            {
                                                isolatedStorage.CreateDirectory(Constants.ImagesDir);
                                                foreach (string f in localStorage.GetFileNames(Constants.ImagesDir))
                                                {
                                                    isolatedStorage.CopyFrom(localStorage,
                                                        Path.Combine(Constants.ImagesDir, f),
                                                        Path.Combine(Constants.ImagesDir, f));
                                                    b2.ReportProgress(++progress);
                                                }
                                            }
                                            // The database is copied last, whether or not any
                                            // images were present.
                                            isolatedStorage.CopyFrom(localStorage,
                                                Constants.DBFileName,
                                                Constants.DBFileName);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        args.Result = e;
                                    }
                                }
                            });
                        bw.ProgressChanged += new ProgressChangedEventHandler(
                            delegate(object o, ProgressChangedEventArgs args)
                            {
                                progressBar1.Value++;
                            });
                        bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                            delegate(object o, RunWorkerCompletedEventArgs args)
                            {
                                if (args.Result == null)
                                {
                                    DialogResult = true;
                                    OnDone(new BackupRestoreArgs(BackupRestoreArgs.RestoreType.Import, true));
                                }
                                else
                                {
                                    MessageBox.Show(((Exception)args.Result).Message);
                                    OnDone(new BackupRestoreArgs(BackupRestoreArgs.RestoreType.Import, false));
                                }
                            });
                        bw.RunWorkerAsync();
                        // The window is shown only after the worker has started, so the progress
                        // bar is already set up when it appears.
                        Show();
                    }
                }
                else
                {
                    // A refused space request ends the import at once with Done false, and the
                    // window is never shown.
                    OnDone(new BackupRestoreArgs(BackupRestoreArgs.RestoreType.Import, false));
                }
            }
            catch (Exception e)
            {
                ShowException(e);
                // Any exception before the worker starts is shown and also reported through Done
                // with false.
                OnDone(new BackupRestoreArgs(BackupRestoreArgs.RestoreType.Import, false));
            }
        }

        /// <summary>
        /// The reverse of ImportIsolatedStorage: it copies isolated storage into local storage,
        /// replacing the local database and images. It shows the window after starting the worker.
        /// </summary>
        public void ExportIsolatedStorage()
        {
            try
            {
                // Sizes the isolated root and asks local storage for that much total space.
                long l = GetTotalFilesSize(StorageSystemIsolated.Instance, "");
                if (StorageSystemLocal.Instance.RequestTotalSpace(l))
                {
                    Title = Languages.Strings.ExportMessage;
                    {
                        progressBar1.Minimum = 0;
                        // One step per image in isolated storage's images folder.
                        progressBar1.Maximum = StorageSystemIsolated.Instance.GetFileNames(Constants.ImagesDir).Count();
                        progressBar1.Value = 0;
                    }
                    {
                        BackgroundWorker bw = new BackgroundWorker();
                        bw.WorkerReportsProgress = true;
                        bw.DoWork += new DoWorkEventHandler(
                            delegate(object o, DoWorkEventArgs args)
                            {
                                {
                                    BackgroundWorker b2 = (BackgroundWorker)o;
                                    args.Result = null;
                                    int progress = 0;
                                    try
                                    {
                                        StorageSystem isolatedStorage = StorageSystemIsolated.Instance;
                                        StorageSystem localStorage = StorageSystemLocal.Instance;
                                        {
                                            localStorage.DeleteFile(Constants.DBFileName);
                                            localStorage.DeleteDirectory(Constants.ImagesDir);
                                            // Unlike import, the local images folder is always
                                            // recreated, even when isolated storage has no images
                                            // folder.
                                            localStorage.CreateDirectory(Constants.ImagesDir);
                                            if (isolatedStorage.DirectoryExists(Constants.ImagesDir))
                                            {
                                                foreach (string f in isolatedStorage.GetFileNames(Constants.ImagesDir))
                                                {
                                                    localStorage.CopyFrom(isolatedStorage,
                                                        Path.Combine(Constants.ImagesDir, f),
                                                        Path.Combine(Constants.ImagesDir, f));
                                                    b2.ReportProgress(++progress);
                                                }
                                            }
                                            // The database is copied after the images.
                                            localStorage.CopyFrom(isolatedStorage,
                                                Constants.DBFileName,
                                                Constants.DBFileName);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        args.Result = e;
                                    }
                                }
                            });
                        bw.ProgressChanged += new ProgressChangedEventHandler(
                            delegate(object o, ProgressChangedEventArgs args)
                            {
                                progressBar1.Value++;
                            });
                        bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
                            delegate(object o, RunWorkerCompletedEventArgs args)
                            {
                                if (args.Result == null)
                                {
                                    DialogResult = true;
                                    OnDone(new BackupRestoreArgs(BackupRestoreArgs.RestoreType.Export, true));
                                }
                                else
                                {
                                    // On failure the message is shown without raising Done, unlike
                                    // import.
                                    MessageBox.Show(((Exception)args.Result).Message);
                                }
                            });
                        bw.RunWorkerAsync();
                        Show();
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions before the start are shown. A refused space request falls through
                // silently, with no Done and no window.
                ShowException(e);
            }
        }
    }
}
