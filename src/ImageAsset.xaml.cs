/*
 * Shows one image, read either from a stored data file or from a URL, with a loading panel until
 * the outcome is known. If the image cannot be shown, a failure panel names its source.
 * ImageAsset_Loaded starts the load and prefers the file when both are set. Success runs
 * Image_ImageOpened and failure runs Image_ImageFailed; each collapses the loading panel and
 * raises StateChanged. Once a bitmap is in place, FitToSize can shrink the control to fit a
 * container.
 */
namespace ArtHistoryFlashcards {
    using ArtHistoryFlashcards;
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    
    
    public class ImageAsset : UserControl {

        internal Grid LayoutRoot;

        internal Grid Failed;

        internal TextBlock BrokenUrl;
        
        internal Image Image;
        
        internal Grid Loading;
        
        private bool contentLoaded;
        
        private string imageUrl;
        
        private string imageFile;
        
        public string ImageUrl {
            get {
                return this.imageUrl;
            }
            set {
                this.imageUrl = value;
            }
        }
        
        public string ImageFile {
            get {
                return this.imageFile;
            }
            set {
                this.imageFile = value;
            }
        }

        /// <summary>
        /// Raised when a load succeeds and also when it fails; the event args carry nothing, so
        /// listeners inspect the control to tell which.
        /// </summary>
        public event EventHandler StateChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ImageAsset() {
        }

        public ImageAsset(string url, string file) {
            this.InitializeComponent();
            this.ImageUrl = url;
            this.ImageFile = file;
        }
        
        /// <summary>
        /// Expects Image.Source to already hold a BitmapImage. It shrinks in two passes that keep
        /// the aspect ratio and never enlarge: 800 by 600 in a 400 by 400 box becomes 400 by 300
        /// after the width pass, and the height pass leaves it unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FitToSize(Size container) {
            BitmapImage bitmap = this.Image.Source as BitmapImage;
            Size size = new Size(bitmap.PixelWidth, bitmap.PixelHeight);
            if (size.Width > container.Width) {
                double widthScale = container.Width / size.Width;
                size.Width = size.Width * widthScale;
                size.Height = size.Height * widthScale;
            }
            if (size.Height > container.Height) {
                double heightScale = container.Height / size.Height;
                size.Width = size.Width * heightScale;
                size.Height = size.Height * heightScale;
            }
            base.Width = size.Width;
            base.Height = size.Height;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ImageAsset_Loaded(object sender, RoutedEventArgs e) {
            // When both are set the file wins; when neither is set nothing starts, and the loading
            // panel stays visible.
            if (this.ImageFile != null) {
                try {
                    BitmapImage bitmap = new BitmapImage();
                    using (System.IO.Stream stream = Storage.OpenDataFileForReading(this.ImageFile)) {
                        bitmap.SetSource(stream);
                    }
                    this.Image.Source = bitmap;
                    // The success handler is posted to the dispatcher instead of being called
                    // directly, so StateChanged fires after this handler returns. Any exception
                    // while opening or decoding the file posts the failure handler instead.
                    base.Dispatcher.BeginInvoke(() => this.Image_ImageOpened(this, null));
                } catch {
                    base.Dispatcher.BeginInvoke(() => this.Image_ImageFailed(this, null));
                }
            } else if (this.ImageUrl != null) {
                // The handlers are attached before Source is set, so the download cannot finish
                // without being observed.
                this.Image.ImageOpened += this.Image_ImageOpened;
                this.Image.ImageFailed += this.Image_ImageFailed;
                this.Image.Source = new BitmapImage(new System.Uri(this.ImageUrl, System.UriKind.RelativeOrAbsolute));
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Image_ImageOpened(object sender, RoutedEventArgs e) {
            this.Loading.Visibility = Visibility.Collapsed;
            this.Image.Visibility = Visibility.Visible;
            if (this.StateChanged != null) {
                this.StateChanged(this, new EventArgs());
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Image_ImageFailed(object sender, ExceptionRoutedEventArgs e) {
            this.Loading.Visibility = Visibility.Collapsed;
            this.Failed.Visibility = Visibility.Visible;
            if (this.ImageFile != null) {
                this.BrokenUrl.Text = this.ImageFile;
            } else {
                this.BrokenUrl.Text = this.ImageUrl;
            }
            if (this.StateChanged != null) {
                this.StateChanged(this, new EventArgs());
            }
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/ArtHistoryFlashcards;component/ImageAsset.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((Grid)(this.FindName("LayoutRoot")));
            this.Failed = ((Grid)(this.FindName("Failed")));
            this.BrokenUrl = ((TextBlock)(this.FindName("BrokenUrl")));
            this.Image = ((Image)(this.FindName("Image")));
            this.Loading = ((Grid)(this.FindName("Loading")));
        }
    }
}
