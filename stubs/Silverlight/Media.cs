// Stand-in for Silverlight 4's System.Windows.Media (brushes, colours, fonts, transforms,
// projections, geometry), .Imaging (BitmapImage reads the size from a PNG/JPEG header,
// WriteableBitmap keeps a blank pixel array), .Effects, Shapes and VisualTreeHelper. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Imaging;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }

        public override string ToString() { return "#" + A.ToString("X2") + R.ToString("X2") + G.ToString("X2") + B.ToString("X2"); }
        public static bool operator ==(Color a, Color b) { return a.A == b.A && a.R == b.R && a.G == b.G && a.B == b.B; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Color c && c == this; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
    }

    internal static class ColorConverter
    {
        public static Color Parse(string value)
        {
            value = value.Trim();
            if (value.StartsWith("#"))
            {
                string hex = value.Substring(1);
                if (hex.Length == 3 || hex.Length == 4) hex = string.Concat(hex.Select(c => new string(c, 2)));
                if (hex.Length == 6) hex = "FF" + hex;
                uint argb = Convert.ToUInt32(hex, 16);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            System.Drawing.Color named = System.Drawing.Color.FromName(value);
            if (!named.IsKnownColor) throw new XamlParseException("Unknown colour " + value);
            return Color.FromArgb(named.A, named.R, named.G, named.B);
        }
    }

    public sealed class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Brown { get { return Color.FromArgb(255, 165, 42, 42); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Purple { get { return Color.FromArgb(255, 128, 0, 128); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
    }

    public abstract class Brush : DependencyObject { }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = Dp.R<SolidColorBrush, Color>("Color");

        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }

        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }

        public override string ToString() { return Color.ToString(); }
    }

    public sealed class GradientStop : DependencyObject
    {
        public GradientStop() { }
        /// <summary>
        /// These are plain properties, unlike Silverlight, where GradientStop's Color and Offset
        /// are dependency properties that can be bound, styled and animated.
        /// </summary>
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public sealed class GradientStopCollection : List<GradientStop> { }

    [ContentProperty("GradientStops")]
    public abstract class GradientBrush : Brush
    {
        public GradientStopCollection GradientStops { get; set; } = new GradientStopCollection();
    }

    public sealed class LinearGradientBrush : GradientBrush
    {
        public override string ToString() { return string.Join("-", GradientStops.Select(s => s.Color.ToString())); }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; }
        public override string ToString() { return Source; }
        public override bool Equals(object o) { return o is FontFamily f && f.Source == Source; }
        public override int GetHashCode() { return (Source ?? "").GetHashCode(); }
    }

    public abstract class ImageSource : DependencyObject { }

    public abstract class GeneralTransform : DependencyObject
    {
        public Point Transform(Point point) { return TryTransform(point, out Point result) ? result : point; }
        public abstract bool TryTransform(Point inPoint, out Point outPoint);
        public virtual GeneralTransform Inverse { get { return null; } }
    }

    public abstract class Transform : GeneralTransform
    {
        internal abstract Matrix Value { get; }

        public override bool TryTransform(Point inPoint, out Point outPoint)
        {
            outPoint = Value.Transform(inPoint);
            return true;
        }

        public override GeneralTransform Inverse { get { return new MatrixTransform { Matrix = Value.Inverted() }; } }
    }

    public struct Matrix
    {
        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY)
        {
            M11 = m11; M12 = m12; M21 = m21; M22 = m22; OffsetX = offsetX; OffsetY = offsetY;
        }
        public double M11 { get; set; }
        public double M12 { get; set; }
        public double M21 { get; set; }
        public double M22 { get; set; }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public static Matrix Identity { get { return new Matrix(1, 0, 0, 1, 0, 0); } }
        public Point Transform(Point p) { return new Point(p.X * M11 + p.Y * M21 + OffsetX, p.X * M12 + p.Y * M22 + OffsetY); }
        internal static Matrix Multiply(Matrix a, Matrix b)
        {
            return new Matrix(a.M11 * b.M11 + a.M12 * b.M21, a.M11 * b.M12 + a.M12 * b.M22,
                a.M21 * b.M11 + a.M22 * b.M21, a.M21 * b.M12 + a.M22 * b.M22,
                a.OffsetX * b.M11 + a.OffsetY * b.M21 + b.OffsetX, a.OffsetX * b.M12 + a.OffsetY * b.M22 + b.OffsetY);
        }
        internal Matrix Inverted()
        {
            double det = M11 * M22 - M12 * M21;
            if (det == 0) return Identity;
            return new Matrix(M22 / det, -M12 / det, -M21 / det, M11 / det,
                (M21 * OffsetY - M22 * OffsetX) / det, (M12 * OffsetX - M11 * OffsetY) / det);
        }
    }

    public sealed class MatrixTransform : Transform
    {
        public Matrix Matrix { get; set; } = Matrix.Identity;
        internal override Matrix Value { get { return Matrix; } }
    }

    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = Dp.R<TranslateTransform, double>("X", 0.0);
        public static readonly DependencyProperty YProperty = Dp.R<TranslateTransform, double>("Y", 0.0);
        public double X { get { return (double)GetValue(XProperty); } set { SetValue(XProperty, value); } }
        public double Y { get { return (double)GetValue(YProperty); } set { SetValue(YProperty, value); } }
        internal override Matrix Value { get { return new Matrix(1, 0, 0, 1, X, Y); } }
    }

    public sealed class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = Dp.R<ScaleTransform, double>("ScaleX", 1.0);
        public static readonly DependencyProperty ScaleYProperty = Dp.R<ScaleTransform, double>("ScaleY", 1.0);
        public double ScaleX { get { return (double)GetValue(ScaleXProperty); } set { SetValue(ScaleXProperty, value); } }
        public double ScaleY { get { return (double)GetValue(ScaleYProperty); } set { SetValue(ScaleYProperty, value); } }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        internal override Matrix Value { get { return new Matrix(ScaleX, 0, 0, ScaleY, CenterX - ScaleX * CenterX, CenterY - ScaleY * CenterY); } }
    }

    public abstract class Projection : DependencyObject { }

    public sealed class PlaneProjection : Projection
    {
        public static readonly DependencyProperty RotationYProperty = Dp.R<PlaneProjection, double>("RotationY", 0.0);
        public double RotationY { get { return (double)GetValue(RotationYProperty); } set { SetValue(RotationYProperty, value); } }
    }

    public abstract class Geometry : DependencyObject { }

    public sealed class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            return (reference as UIElement)?.parent;
        }

        public static int GetChildrenCount(DependencyObject reference) { return Children(reference).Count; }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex) { return Children(reference)[childIndex]; }

        internal static List<DependencyObject> Children(DependencyObject reference)
        {
            return reference is FrameworkElement fe ? fe.VisualChildren().ToList() : new List<DependencyObject>();
        }

        internal static IEnumerable<DependencyObject> Descendants(DependencyObject root)
        {
            if (root == null) yield break;
            foreach (DependencyObject child in Children(root))
            {
                yield return child;
                foreach (DependencyObject d in Descendants(child)) yield return d;
            }
        }

        /// <summary>No hit testing without layout: the elements under subtree whose estimated bounds hold the point.</summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            List<UIElement> found = new List<UIElement>();
            foreach (UIElement element in new[] { subtree }.Concat(Descendants(subtree).OfType<UIElement>()))
            {
                if (!(element is FrameworkElement fe)) continue;
                Point origin = element.TransformToVisual(null).Transform(new Point());
                // The test uses only the estimated position and ActualWidth and ActualHeight.
                // Visibility, IsHitTestVisible, clipping and scaling transforms are not
                // considered, unlike Silverlight, which hit-tests the rendered elements and leaves
                // out those that are not hit-test visible.
                if (new Rect(origin.X, origin.Y, fe.ActualWidth, fe.ActualHeight).Contains(intersectingPoint)) found.Add(element);
            }
            found.Reverse();
            return found;
        }

        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Rect intersectingRect, UIElement subtree)
        {
            // Only the rectangle's top-left corner is tested, so this gives the elements holding
            // that one point. Silverlight's overload gives every element that intersects the whole
            // rectangle.
            return FindElementsInHostCoordinates(new Point(intersectingRect.X, intersectingRect.Y), subtree);
        }
    }
}

namespace System.Windows
{
    public struct FontWeight
    {
        internal int Weight;
        public override string ToString() { return Weight == 700 ? "Bold" : Weight == 400 ? "Normal" : Weight.ToString(); }
        public static bool operator ==(FontWeight a, FontWeight b) { return a.Weight == b.Weight; }
        public static bool operator !=(FontWeight a, FontWeight b) { return a.Weight != b.Weight; }
        public override bool Equals(object obj) { return obj is FontWeight w && w.Weight == Weight; }
        public override int GetHashCode() { return Weight; }
    }

    public static class FontWeights
    {
        public static FontWeight Normal { get { return new FontWeight { Weight = 400 }; } }
        public static FontWeight Bold { get { return new FontWeight { Weight = 700 }; } }
    }

    public struct FontStyle
    {
        internal int Style;
        public override string ToString() { return Style == 2 ? "Italic" : "Normal"; }
        public static bool operator ==(FontStyle a, FontStyle b) { return a.Style == b.Style; }
        public static bool operator !=(FontStyle a, FontStyle b) { return a.Style != b.Style; }
        public override bool Equals(object obj) { return obj is FontStyle s && s.Style == Style; }
        public override int GetHashCode() { return Style; }
    }

    public static class FontStyles
    {
        public static FontStyle Normal { get { return new FontStyle { Style = 0 }; } }
        public static FontStyle Italic { get { return new FontStyle { Style = 2 }; } }
    }

    public sealed class TextDecorationCollection
    {
        internal TextDecorationCollection() { }
        public override string ToString() { return "Underline"; }
    }

    public static class TextDecorations
    {
        public static TextDecorationCollection Underline { get; } = new TextDecorationCollection();
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        public virtual void SetSource(Stream streamSource)
        {
            (int w, int h) = ImageHeader.Read(streamSource);
            PixelWidth = w;
            PixelHeight = h;
        }
    }

    /// <summary>Reads an image's size from its PNG, JPEG, GIF or BMP header; no pixels are decoded.</summary>
    internal static class ImageHeader
    {
        public static (int, int) Read(Stream stream)
        {
            byte[] b = new byte[26];
            int n = stream.Read(b, 0, b.Length);
            if (n >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                return ((b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19], (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23]);
            }
            // GIF and BMP sizes are accepted here, unlike Silverlight's BitmapImage, which decodes
            // only PNG and JPEG and raises ImageFailed for other formats.
            if (n >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F') return (b[6] | (b[7] << 8), b[8] | (b[9] << 8));
            if (n >= 26 && b[0] == 'B' && b[1] == 'M') return (BitConverter.ToInt32(b, 18), Math.Abs(BitConverter.ToInt32(b, 22)));
            if (n >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                MemoryStream rest = new MemoryStream();
                rest.Write(b, 2, n - 2);
                stream.CopyTo(rest);
                byte[] data = rest.ToArray();
                int i = 0;
                while (i + 9 < data.Length)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte marker = data[i + 1];
                    int length = (data[i + 2] << 8) | data[i + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        return ((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]);
                    }
                    i += 2 + length;
                }
            }
            throw new InvalidDataException("Not an image this runtime can read.");
        }
    }

    public sealed class BitmapImage : BitmapSource
    {
        private Uri uriSource;

        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }

        public Uri UriSource
        {
            get { return uriSource; }
            set
            {
                uriSource = value;
                // Loading starts as soon as a non-null URI is set, on the dispatcher.
                // Silverlight's default CreateOptions of DelayCreation waits until the image is
                // needed.
                if (value != null) Dispatcher.BeginInvoke(Open);
            }
        }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public override void SetSource(Stream streamSource)
        {
            try
            {
                base.SetSource(streamSource);
            }
            catch (InvalidDataException ex)
            {
                Dispatcher.BeginInvoke(() => ImageFailed?.Invoke(this, new ExceptionRoutedEventArgs(ex)));
                throw;
            }
            Dispatcher.BeginInvoke(() => ImageOpened?.Invoke(this, new RoutedEventArgs { OriginalSource = this }));
        }

        /// <summary>Reads the size from the file, the application's resources or the web.</summary>
        private void Open()
        {
            try
            {
                Stream stream;
                if (uriSource.IsAbsoluteUri && (uriSource.Scheme == "http" || uriSource.Scheme == "https"))
                {
                    using (System.Net.Http.HttpClient client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                    {
                        stream = new MemoryStream(client.GetByteArrayAsync(uriSource).GetAwaiter().GetResult());
                    }
                }
                else if (uriSource.IsAbsoluteUri && uriSource.IsFile)
                {
                    stream = File.OpenRead(uriSource.LocalPath);
                }
                else
                {
                    stream = Application.GetResourceStream(uriSource)?.Stream ?? throw new FileNotFoundException(uriSource.OriginalString);
                }
                using (stream) base.SetSource(stream);
                ImageOpened?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            }
            catch (Exception ex)
            {
                ImageFailed?.Invoke(this, new ExceptionRoutedEventArgs(ex));
            }
        }
    }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Pixels = new int[Math.Max(0, pixelWidth * pixelHeight)];
        }

        /// <summary>
        /// Only the size is taken, and the pixel array stays zeroed. Silverlight's constructor
        /// copies the source's pixels.
        /// </summary>
        public WriteableBitmap(BitmapSource source) : this(source.PixelWidth, source.PixelHeight) { }

        /// <summary>
        /// The element is not drawn and the transform is ignored. The bitmap is blank and sized
        /// from the element's ActualWidth and ActualHeight, at least 1 by 1, while Silverlight
        /// renders the element into it.
        /// </summary>
        public WriteableBitmap(UIElement element, Transform transform)
            : this(Math.Max(1, (int)((element as FrameworkElement)?.ActualWidth ?? 1)), Math.Max(1, (int)((element as FrameworkElement)?.ActualHeight ?? 1)))
        {
        }

        public int[] Pixels { get; }

        /// <summary>
        /// Both bodies are empty, so Pixels never changes. In Silverlight, Render draws the element
        /// into the bitmap and Invalidate makes it redraw.
        /// </summary>
        public void Render(UIElement element, Transform transform) { }
        public void Invalidate() { }
    }
}

namespace System.Windows.Media.Effects
{
    public abstract class Effect : DependencyObject { }

    public sealed class DropShadowEffect : Effect
    {
        public double BlurRadius { get; set; } = 5;
        /// <summary>
        /// With no value set, the colour is default(Color), which is all zero and so transparent
        /// black. Silverlight's DropShadowEffect defaults to opaque black.
        /// </summary>
        public Color Color { get; set; }
    }

}

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty = Dp.R<Shape, System.Windows.Media.Brush>("Fill");
        public static readonly DependencyProperty StrokeProperty = Dp.R<Shape, System.Windows.Media.Brush>("Stroke");
        public System.Windows.Media.Brush Fill { get { return (System.Windows.Media.Brush)GetValue(FillProperty); } set { SetValue(FillProperty, value); } }
        public System.Windows.Media.Brush Stroke { get { return (System.Windows.Media.Brush)GetValue(StrokeProperty); } set { SetValue(StrokeProperty, value); } }
        public double StrokeThickness { get; set; } = 1;
    }

    public sealed class Rectangle : Shape { }
}
