/*
 * Runs a dialog that either downloads images linked from asset metadata into local storage or
 * deletes earlier downloads, each on its own BackgroundWorker. For import, the worker takes one
 * asset at a time: it starts a WebClient read and spins until the completion handler has stored
 * the stream under a new GUID file name, written that name to the element's Image attribute and
 * saved the metadata. Work that belongs on the UI thread, such as the progress bars and the
 * free-space request, goes through ReportProgress while the worker spins on a flag that the UI
 * handler clears. Unloading removes each element's Image attribute, saves, and then deletes the
 * file. Both paths end by reloading the storage browser and enabling OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Xml.Linq;
using System.ComponentModel;
using System.Windows.Browser;
using System.IO;

namespace ArtHistoryFlashcards
{
    public partial class LinkedImagesWindow : ChildWindow
    {
        // What a progress report asks the ui thread to do
        private enum ProgressRequest
        {
            /// <summary>
            /// Sent once for each asset before its download; the UI handler counts it and moves the
            /// overall bar.
            /// </summary>
            requestedConnection,
            /// <summary>
            /// Carries the current download's percentage; it is the only request that does not
            /// release a waiting worker.
            /// </summary>
            progressPercentage,
            /// <summary>
            /// Counts one failed asset for the closing summary.
            /// </summary>
            errorMessage,
            /// <summary>
            /// Asks the UI thread to request totalLenth bytes of storage and store the answer in
            /// hasFreeSpace.
            /// </summary>
            requestFreeSpace
        }

        // Import
        private StorageSystem fs;
        /// <summary>
        /// Runs importLinkedImages; its handlers are attached once in the constructor, so repeated
        /// LoadLinkedImages calls reuse them.
        /// </summary>
        private BackgroundWorker worker;
        /// <summary>
        /// One client serves every download; its completion and progress handlers are added per
        /// asset and removed in client_OpenReadCompleted, so each read fires them once.
        /// </summary>
        private WebClient client;
        /// <summary>
        /// Assets still to import; LoadLinkedImages replaces it with the list from Storage.
        /// </summary>
        private List<XElement> xElements;
        /// <summary>
        /// The element the running download belongs to; client_OpenReadCompleted writes the stored
        /// file name onto it.
        /// </summary>
        private XElement currentElement;
        /// <summary>
        /// processedCount over numberOfAssets drives the overall bar; failedCount feeds the closing
        /// message.
        /// </summary>
        private int processedCount, numberOfAssets, failedCount;
        /// <summary>
        /// Byte length of the current response, read on the UI thread by the free-space request.
        /// </summary>
        private long totalLenth;
        /// <summary>
        /// Starts true; once a free-space request is refused, the worker stops after the current
        /// asset.
        /// </summary>
        private bool hasFreeSpace;
        /// <summary>
        /// The worker waits while this is true; client_OpenReadCompleted clears it as its last
        /// step.
        /// </summary>
        private bool downloadingImage;
        /// <summary>
        /// Handshake flag for setProgress: the worker sets it, and updateProgress clears it once
        /// the request is handled.
        /// </summary>
        private bool nextImage;

        // Unload
        private BackgroundWorker unloadWorker;
        /// <summary>
        /// Assets whose downloaded file is to be deleted; UnloadLinkedImages replaces it with the
        /// list from Storage.
        /// </summary>
        private List<XElement> unloadElements;
        private XElement currentUnloadElement;
        /// <summary>
        /// unloadedCount goes up before each element is deleted, so the bar counts the element
        /// being worked on; the second of four shows 50.
        /// </summary>
        private int unloadedCount, numberOfUnloadAssets;
        /// <summary>
        /// The unload worker waits while this is true; progressUnload clears it after updating the
        /// UI.
        /// </summary>
        private bool deletingImage;

        /// <summary>
        /// InitializeComponent must come first because the initialize steps set controls, and both
        /// lists must exist before the setup calls because those steps clear them. Because
        /// setupUnloading runs last, a new window shows the unloader panel until LoadLinkedImages
        /// switches it back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LinkedImagesWindow() {
            InitializeComponent();
            fs = Storage.MainStorage;
            worker = new BackgroundWorker();
            unloadWorker = new BackgroundWorker();
            client = new WebClient();
            xElements = new List<XElement>();
            unloadElements = new List<XElement>();
            setUpProgessHandlers();
            setupUnloading();
            Closing += new EventHandler<CancelEventArgs>(LinkedImagesWindow_Closing);
        }

        /// <summary>
        /// Closing only requests cancellation; the import worker sees it between assets, after the
        /// current completion handler has released it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void LinkedImagesWindow_Closing(object sender, CancelEventArgs e) {
            if(client.IsBusy) { client.CancelAsync(); }
            if(worker.IsBusy) { worker.CancelAsync(); }
            if(unloadWorker.IsBusy) { unloadWorker.CancelAsync(); }
        }

        // Begins importing assets
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void LoadLinkedImages() {
            initialize(); // Set up the ui
            // The count is taken from the new list; with zero assets the worker loop never runs,
            // so updateProgress never divides by numberOfAssets.
            xElements = Storage.UnloadedLinkedImageAssets;
            numberOfAssets = xElements.Count;
            // OK stays disabled until finishedImport enables it again.
            OKButton.IsEnabled = false;
            Show();
            worker.RunWorkerAsync();
        }

        // Hooks into the background worker events 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void setUpProgessHandlers() {
            initialize();
            worker.WorkerReportsProgress = true;
            worker.WorkerSupportsCancellation = true;
            worker.DoWork += new DoWorkEventHandler(importLinkedImages);
            worker.ProgressChanged += new ProgressChangedEventHandler(updateProgress);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(finishedImport);
        }

        // Set up the ui
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void initialize() {
            xElements.Clear();
            currentElement = null;
            processedCount = 0;
            numberOfAssets = 0;
            failedCount = 0;
            totalLenth = 0L;
            hasFreeSpace = true;
            downloadingImage = false;
            nextImage = false;
            ProgressMessage.Text = wcover2.Resource.downloadinginprogress;
            LoaderProgressBar1.Value = 0.0;
            LoaderProgressBar2.Value = 0.0;
            LoaderProgressBar2.IsIndeterminate = false;
            LoaderStatus.Visibility = System.Windows.Visibility.Visible;
            UnloaderStatus.Visibility = System.Windows.Visibility.Collapsed;
        }

        // Hands a progress update to the ui thread and waits until it has been handled
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void setProgress(ProgressRequest target) {
            // The flag is set before reporting so the UI handler cannot clear it before the worker
            // starts waiting.
            nextImage = true;
            worker.ReportProgress(0, target);
            // Blocks until updateProgress has acted, so any value it sets, such as hasFreeSpace,
            // is in place when setProgress returns.
            while(nextImage) {
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Handles every import progress report; a report whose state is not a ProgressRequest is
        /// ignored and releases no one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void updateProgress(object sender, ProgressChangedEventArgs e) {
            // The boxed enum state unboxes through as into a nullable; any other state gives null.
            ProgressRequest? target = e.UserState as ProgressRequest?;
            if(target == null)
                return;

            switch(target.Value) {
            case ProgressRequest.requestedConnection:
                processedCount++;
                // Integer division happens before the conversion: the third of eight assets gives
                // 300 / 8 = 37, so the bar moves in whole percents.
                LoaderProgressBar1.Value = Convert.ToDouble(100 * processedCount / numberOfAssets);
                LoaderProgressBar2.Value = 0;
                // Stays indeterminate until this asset's first download progress report arrives.
                LoaderProgressBar2.IsIndeterminate = true;
                LoaderStatusText.Text = wcover2.Resource.downloadproressover +
                    processedCount.ToString() +
                    wcover2.Resource.progressof +
                    numberOfAssets.ToString() +
                    wcover2.Resource.totalcovers;
                break;
            case ProgressRequest.progressPercentage:
                LoaderProgressBar2.Value = Convert.ToDouble(e.ProgressPercentage);
                LoaderProgressBar2.IsIndeterminate = false;
                return; // reported without setProgress: nothing waits for it
            case ProgressRequest.errorMessage:
                failedCount++;
                break;
            case ProgressRequest.requestFreeSpace:
                // Makes the free-space request on the UI thread; the result decides whether
                // client_OpenReadCompleted copies the file.
                hasFreeSpace = fs.RequestFreeSpace(totalLenth);
                break;
            }
            // Releases the worker waiting in setProgress.
            nextImage = false;
        }

        /// <summary>
        /// Runs once the worker ends, whether it finished, was cancelled or returned early for lack
        /// of space.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void finishedImport(object sender, RunWorkerCompletedEventArgs e) {
            LoaderProgressBar1.Value = 100.0;
            LoaderProgressBar2.Value = 100.0;
            LoaderProgressBar2.IsIndeterminate = false;
            // failedCount covers read errors, refused space, copy failures and an exception that
            // escapes the worker loop.
            if(failedCount > 0) {
                ProgressMessage.Text += wcover2.Resource.progressfailed;
                ProgressMessage.Text += "(" +
                    failedCount.ToString() +
                    wcover2.Resource.progressfailed2 +
                    numberOfAssets.ToString() + ")";
            } else {
                ProgressMessage.Text += wcover2.Resource.downloadfinished;
            }
            // Result is read only when the run was not cancelled, because
            // RunWorkerCompletedEventArgs.Result throws for a cancelled run.
            if(!e.Cancelled) {
                Exception error = e.Result as Exception;
                if(error != null) {
                    MessageBox.Show(error.Message);
                }
            }
            // Reloads the storage browser so it shows the newly stored images.
            App.Instance.MainContent.StorageBrowser.Unload();
            App.Instance.MainContent.StorageBrowser.Load();
            OKButton.IsEnabled = true;
        }

        // Do the work, download the linked images
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void importLinkedImages(object sender, DoWorkEventArgs e) {
            e.Result = null;
            BackgroundWorker work = sender as BackgroundWorker;
            try {
                // Assets are handled strictly in turn: the worker first blocks on the UI handshake
                // and then on the download.
                foreach(XElement element in xElements) {
                    setProgress(ProgressRequest.requestedConnection);
                    XAttribute urlAttribute;
                    urlAttribute = element.Attribute(wcover2.Resource.URL);

                    // An element without a URL attribute is still counted as processed but
                    // downloads nothing.
                    if(urlAttribute != null) {
                        string url;
                        // The value is HTML-decoded, so an entity such as &amp; becomes a plain
                        // character before the Uri is built.
                        url = HttpUtility.HtmlDecode(urlAttribute.Value);
                        client.OpenReadCompleted += new OpenReadCompletedEventHandler(client_OpenReadCompleted);
                        client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                        // currentElement and downloadingImage are set before OpenReadAsync so the
                        // completion handler sees this element and its clearing of the flag is not
                        // overwritten.
                        currentElement = element;
                        downloadingImage = true;
                        client.OpenReadAsync(new Uri(url, UriKind.RelativeOrAbsolute));
                        while(downloadingImage) {
                            System.Threading.Thread.Sleep(1);
                        }
                    }
                    if(work.CancellationPending) {
                        e.Cancel = true;
                        return;
                    }
                    // A refused free-space request ends the import here and leaves the remaining
                    // assets without images.
                    if(!hasFreeSpace) {
                        return;
                    }
                }
            } catch(Exception ex) {
                // The exception goes to finishedImport and counts as one failure.
                e.Result = ex;
                setProgress(ProgressRequest.errorMessage);
            }
        }

        // Called when the client reports download progress
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            // Reports directly instead of through setProgress, so no handshake flag is involved;
            // updateProgress returns early for this request.
            worker.ReportProgress(e.ProgressPercentage, ProgressRequest.progressPercentage);
        }

        // Called when the file IO from client is done 
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void client_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e) {
            WebClient webClient = sender as WebClient;
            // Handlers are removed first so the next asset's subscription starts fresh.
            webClient.OpenReadCompleted -= new OpenReadCompletedEventHandler(client_OpenReadCompleted);
            webClient.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            if(e.Error != null) {
                // A failed read counts as one failure and writes no file.
                setProgress(ProgressRequest.errorMessage);
            } else {
                // Copy the response stream into a file
                using(Stream readStream = e.Result) {
                    // Each image gets a new GUID as its file name, so it does not overwrite
                    // earlier files.
                    string guid = Guid.NewGuid().ToString();
                    string storageFile = System.IO.Path.Combine(wcover2.Resource.CoverStoragePath, guid);
                    fs.CreateDirectory(wcover2.Resource.CoverStoragePath);
                    try {
                        // Copy the file
                        totalLenth = readStream.Length;
                        // Blocks until the UI thread has answered, so hasFreeSpace below reflects
                        // this stream's length.
                        setProgress(ProgressRequest.requestFreeSpace);
                        if(hasFreeSpace) {
                            using(Stream writeStream = fs.OpenFileForWriting(storageFile)) {
                                StorageSystem.CopyStreams(readStream, writeStream);
                            }
                            // Add the rest to the meta data
                            currentElement.SetAttributeValue(wcover2.Resource.Image, guid);
                            Storage.Save();
                        } else {
                            setProgress(ProgressRequest.errorMessage);
                        }
                    } catch {
                        //Discard and delete the file on exception
                        fs.DeleteFile(storageFile);
                        setProgress(ProgressRequest.errorMessage);
                    }
                }
            }
            // Cleared at the end of both the success and the error branches, which releases the
            // worker to the next asset.
            downloadingImage = false;
        }

        // Start deleting the linked images
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UnloadLinkedImages() {
            // The fields are reset before the list is replaced; with zero assets progressUnload is
            // never called, so its division never sees zero.
            initializeUnloading();
            unloadElements = Storage.LoadedLinkedImageAssets;
            numberOfUnloadAssets = unloadElements.Count;
            OKButton.IsEnabled = false;
            Show();
            unloadWorker.RunWorkerAsync();
        }

        // Hook up the progress handlers that call the functions that do the work
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void setupUnloading() {
            initializeUnloading();
            unloadWorker.WorkerReportsProgress = true;
            unloadWorker.WorkerSupportsCancellation = true;
            unloadWorker.DoWork += new DoWorkEventHandler(unloadLinkedImages);
            unloadWorker.ProgressChanged += new ProgressChangedEventHandler(progressUnload);
            unloadWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(unloadFinished);
        }

        // Get ready for unloading
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void initializeUnloading() {
            unloadElements.Clear();
            currentUnloadElement = null;
            unloadedCount = 0;
            numberOfUnloadAssets = 0;
            deletingImage = false;
            ProgressMessage.Text = wcover2.Resource.deletingimagesfromlocalstorage;
            UnloaderProgressBar.Value = 0;
            LoaderStatus.Visibility = System.Windows.Visibility.Collapsed;
            UnloaderStatus.Visibility = System.Windows.Visibility.Visible;
        }

        // Update ui with the current progress
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void progressUnload(object sender, ProgressChangedEventArgs c) {
            // unloadedCount already includes the element about to be deleted.
            UnloaderStatusText.Text = wcover2.Resource.deletingdownloadproressover +
                    unloadedCount.ToString() +
                    wcover2.Resource.progressof +
                    numberOfUnloadAssets.ToString() +
                    wcover2.Resource.totalcovers;
            // Integer percentage: the first of three gives 100 / 3 = 33.
            UnloaderProgressBar.Value = Convert.ToDouble(100 * unloadedCount / numberOfUnloadAssets);
            // Releases the worker blocked in unloadLinkedImages.
            deletingImage = false;
        }

        // When unloading is done report it and refresh the storage browser
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void unloadFinished(object sender, RunWorkerCompletedEventArgs e) {
            // Fills the bar whether the run completed, was cancelled or failed.
            UnloaderProgressBar.Value = 100.0;
            ProgressMessage.Text += wcover2.Resource.deletedimagesdone;
            if(!e.Cancelled) {
                Exception error = e.Result as Exception;
                if(error != null) {
                    MessageBox.Show(error.Message);
                }
            }
            // Reloads the storage browser so deleted images disappear from it.
            App.Instance.MainContent.StorageBrowser.Unload();
            App.Instance.MainContent.StorageBrowser.Load();
            OKButton.IsEnabled = true;
        }

        // Delete the linked images from local storage
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void unloadLinkedImages(object sender, DoWorkEventArgs e) {
            e.Result = null;
            try {
                BackgroundWorker work = sender as BackgroundWorker;
                foreach(XElement element in unloadElements) {
                    currentUnloadElement = element;
                    unloadedCount++;
                    deletingImage = true;
                    // Reports before deleting, then waits until the UI has shown the new count.
                    work.ReportProgress(0);
                    while(deletingImage) {
                        System.Threading.Thread.Sleep(1);
                    }

                    XAttribute fileNameAttribute;
                    fileNameAttribute = element.Attribute(wcover2.Resource.Image);
                    if(fileNameAttribute != null) {
                        string fileName = fileNameAttribute.Value;
                        string storageFile;
                        storageFile =
                            System.IO.Path.Combine(wcover2.Resource.CoverStoragePath, fileName);
                        // The link is removed and the metadata saved before the file is deleted,
                        // so a failed delete leaves a stray file rather than a link to a missing
                        // one.
                        fileNameAttribute.Remove();
                        Storage.Save();
                        fs.DeleteFile(storageFile);
                    }

                    // Cancellation is checked after each element, so an element already started is
                    // finished first.
                    if(work.CancellationPending) {
                        e.Cancel = true;
                        return;
                    }
                }
            } catch(Exception exception) {
                // The first failure stops the loop; unloadFinished shows its message.
                e.Result = exception;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OKButton_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the ChildWindow, which raises Closing and cancels any
            // running work.
            DialogResult = true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            // Closes with a false result; LinkedImagesWindow_Closing still cancels any running
            // work.
            DialogResult = false;
        }
    }
}
