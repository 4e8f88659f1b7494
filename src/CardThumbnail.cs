/*
 * Renders a card face into a small bitmap thumbnail and shows it over the configured front or back
 * background. When the control loads or its CardFace changes, it drops any previously staged
 * canvas, shows a blank thumbnail, and adds the face's canvas to a shared staging area in the
 * app's main content. Once that canvas loads, and again when each image asset on it first changes
 * state, the canvas is scaled into a WriteableBitmap stored as the face's Thumbnail. Unloading the
 * control removes its canvas from the staging area.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace ArtHistoryFlashcards
{
    public class CardThumbnail : System.Windows.Controls.ContentControl
    {
        /// <summary>
        /// The canvas currently staged for this control, or null when none is staged. Callbacks
        /// compare against it so that a canvas replaced by a later render is ignored.
        /// </summary>
        private System.Windows.Controls.Canvas canvas;

        public CardThumbnail()
        {
            this.Loaded += this.OnControlLoaded;
            this.Unloaded += this.OnControlUnloaded;
        }

        /// <summary>
        /// Any change of face triggers a full re-render through OnCardFaceChanged.
        /// </summary>
        public static readonly DependencyProperty CardFaceProperty = DependencyProperty.Register("CardFace", typeof(CardFace), typeof(CardThumbnail), new PropertyMetadata(null, OnCardFaceChanged));
        public CardFace CardFace
        {
            get
            {
                return GetValue(CardFaceProperty) as CardFace;
            }
            set
            {
                this.SetValue(CardFaceProperty, value);
            }
        }

        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            RenderCardThumbnail();
        }

        private void OnControlUnloaded(object sender, RoutedEventArgs e)
        {
            UnloadCanvas();
        }

        private static void OnCardFaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CardThumbnail).OnCardFaceChanged();
        }

        private void OnCardFaceChanged()
        {
            RenderCardThumbnail();
        }

        private void RenderCardThumbnail()
        {
            // The earlier canvas is removed first, so the staging area holds at most one canvas
            // from this control.
            UnloadCanvas();

            // A blank bitmap is shown until the canvas has loaded and can be rendered.
            this.CardFace.Thumbnail = CreateBlankThumbnail();
            RenderBackground();

            this.canvas = this.CardFace.GetCanvas();
            this.canvas.Loaded += this.OnLoaded;
            // The canvas must be in the visual tree to raise Loaded and to be laid out before it
            // is rendered.
            App.Instance.MainContent.ThumbnailStagingArea.Children.Add(this.canvas);
        }

        private void RenderBackground()
        {
            Binding backgroundBinding = new Binding();
            backgroundBinding.Source = Settings.Instance;
            // Binds to the front or back background setting, so a change in Settings updates the
            // border without another render.
            backgroundBinding.Path = new PropertyPath(this.CardFace.IsFront ? "CardFrontBackground" : "CardBackBackground");

            Border backgroundBorder = new Border();
            backgroundBorder.SetBinding(Border.BackgroundProperty, backgroundBinding);

            Binding imageBinding = new Binding();
            imageBinding.Source = this.CardFace;
            imageBinding.Path = new PropertyPath("Thumbnail");

            Image thumbnail = new Image();
            thumbnail.SetBinding(Image.SourceProperty, imageBinding);

            backgroundBorder.Child = thumbnail;
            this.Content = backgroundBorder;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Canvas canvas = sender as Canvas;
            // The handler is detached at once, so each canvas triggers one render on load.
            canvas.Loaded -= this.OnLoaded;
            if (canvas == this.canvas)
            {
                foreach (UIElement element in canvas.Children)
                {
                    ImageAsset asset = element as ImageAsset;
                    if (asset != null)
                    {
                        // Each asset's handler removes itself after the first state change, so an
                        // asset causes at most one extra render.
                        asset.StateChanged += this.OnStateChanged;
                    }
                }
                // Forces layout so that the children have sizes and positions before the canvas is
                // rendered.
                canvas.UpdateLayout();
                this.CardFace.Thumbnail = RenderThumbnail(canvas);
                RenderBackground();
            }
        }

        private void OnStateChanged(object sender, EventArgs e)
        {
            ImageAsset asset = sender as ImageAsset;
            asset.StateChanged -= this.OnStateChanged;
            Canvas canvas = asset.Parent as Canvas;
            // Assets whose canvas has since been replaced or unloaded do not update the thumbnail.
            if (canvas == this.canvas)
            {
                canvas.UpdateLayout();
                this.CardFace.Thumbnail = CardThumbnail.RenderThumbnail(canvas);
                RenderBackground();
            }
        }

        private void UnloadCanvas()
        {
            Canvas canvas = this.canvas;
            if (canvas != null)
            {
                canvas.Loaded -= this.OnLoaded;
                this.canvas = null;
                App.Instance.MainContent.ThumbnailStagingArea.Children.Remove(canvas);
            }
        }

        public static ImageSource RenderThumbnail(Canvas canvas)
        {
            double cx = 165.0;
            // Keeps a 13:10 aspect ratio: 165 × 10 / 13 ≈ 126.9, so the bitmap is 165 by 126
            // pixels after truncation.
            double cy = cx * 10.0 / 13.0;
            return RenderThumbnail(canvas, cx, cy);
        }

        public static ImageSource RenderThumbnail(Canvas canvas, double cx, double cy)
        {
            WriteableBitmap wb = new WriteableBitmap((int)cx, (int)cy);

            ScaleTransform transform = new ScaleTransform();
            // Scales the canvas to fit the bitmap; for example, a canvas 650 wide gives ScaleX =
            // 165 / 650 ≈ 0.254.
            transform.ScaleX = cx / canvas.Width;
            transform.ScaleY = cy / canvas.Height;
            wb.Render(canvas, transform);
            wb.Invalidate();

            // The rendered pixels are copied one by one into a second bitmap of the same size, and
            // that copy is returned.
            WriteableBitmap image = new WriteableBitmap((int)cx, (int)cy);
            for (int i = 0; i < image.Pixels.Length; i++)
            {
                image.Pixels[i] = wb.Pixels[i];
            }
            image.Invalidate();

            return image;
        }

        public static ImageSource CreateBlankThumbnail()
        {
            double cx = 165.0;
            double cy = cx * 10.0 / 13.0;
            // A new WriteableBitmap of the same 165 by 126 size, with no drawing applied.
            WriteableBitmap image = new WriteableBitmap((int)cx, (int)cy);
            return image;
        }
    }
}
