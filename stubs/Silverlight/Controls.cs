// Stand-in for Silverlight 4's controls and panels (System.Windows.Controls, System.Windows.dll and
// the SDK): templates, content, children and the tree VisualTreeHelper walks. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Disabled, Auto, Hidden, Visible }
    public enum SelectionMode { Single, Multiple, Extended }

    public class Control : FrameworkElement
    {
        public static readonly DependencyProperty TemplateProperty = Dp.R<Control, ControlTemplate>("Template", null, (d, e) => ((Control)d).templateApplied = false);
        public static readonly DependencyProperty BackgroundProperty = Dp.R<Control, Brush>("Background");
        public static readonly DependencyProperty ForegroundProperty = Dp.R<Control, Brush>("Foreground");
        public static readonly DependencyProperty BorderBrushProperty = Dp.R<Control, Brush>("BorderBrush");
        public static readonly DependencyProperty BorderThicknessProperty = Dp.R<Control, Thickness>("BorderThickness");
        public static readonly DependencyProperty FontFamilyProperty = Dp.R<Control, FontFamily>("FontFamily", new FontFamily("Portable User Interface"));
        public static readonly DependencyProperty FontSizeProperty = Dp.R<Control, double>("FontSize", 11.0);
        public static readonly DependencyProperty FontWeightProperty = Dp.R<Control, FontWeight>("FontWeight", FontWeights.Normal);
        public static readonly DependencyProperty FontStyleProperty = Dp.R<Control, FontStyle>("FontStyle", FontStyles.Normal);
        public static readonly DependencyProperty IsEnabledProperty = Dp.R<Control, bool>("IsEnabled", true);
        public static readonly DependencyProperty IsTabStopProperty = Dp.R<Control, bool>("IsTabStop", true);
        public static readonly DependencyProperty HorizontalContentAlignmentProperty = Dp.R<Control, HorizontalAlignment>("HorizontalContentAlignment");
        public static readonly DependencyProperty DefaultStyleKeyProperty = Dp.R<Control, object>("DefaultStyleKey");

        private bool templateApplied;
        internal FrameworkElement templateRoot;

        public ControlTemplate Template { get { return (ControlTemplate)GetValue(TemplateProperty); } set { SetValue(TemplateProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush Foreground { get { return (Brush)GetValue(ForegroundProperty); } set { SetValue(ForegroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public FontFamily FontFamily { get { return (FontFamily)GetValue(FontFamilyProperty); } set { SetValue(FontFamilyProperty, value); } }
        public double FontSize { get { return (double)GetValue(FontSizeProperty); } set { SetValue(FontSizeProperty, value); } }
        public FontWeight FontWeight { get { return (FontWeight)GetValue(FontWeightProperty); } set { SetValue(FontWeightProperty, value); } }
        public FontStyle FontStyle { get { return (FontStyle)GetValue(FontStyleProperty); } set { SetValue(FontStyleProperty, value); } }
        public bool IsEnabled { get { return (bool)GetValue(IsEnabledProperty); } set { SetValue(IsEnabledProperty, value); } }
        public bool IsTabStop { get { return (bool)GetValue(IsTabStopProperty); } set { SetValue(IsTabStopProperty, value); } }
        public HorizontalAlignment HorizontalContentAlignment { get { return (HorizontalAlignment)GetValue(HorizontalContentAlignmentProperty); } set { SetValue(HorizontalContentAlignmentProperty, value); } }
        protected object DefaultStyleKey { get { return GetValue(DefaultStyleKeyProperty); } set { SetValue(DefaultStyleKeyProperty, value); } }

        public bool Focus()
        {
            // This stub checks only IsTabStop and IsEnabled, whereas Silverlight's Focus also
            // returns false for a control that is collapsed or not in the live tree.
            if (!IsTabStop || !IsEnabled) return false;
            FocusManager.SetFocus(this);
            return true;
        }

        public bool ApplyTemplate()
        {
            if (templateApplied) return false;
            templateApplied = true;
            if (Template == null && DefaultStyleKey is Type key)
            {
                Style style = GenericTheme.Find(key);
                if (style != null && Style == null) style.Apply(this);
            }
            if (Template == null)
            {
                templateApplied = true;
                return false;
            }
            if (templateRoot != null) Orphan(this, templateRoot);
            templateRoot = Template.Build(this, null, false);
            if (templateRoot != null) Adopt(this, templateRoot);
            OnApplyTemplate();
            return true;
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            if (templateRoot?.nameScope != null && templateRoot.nameScope.TryGetValue(childName, out object found)) return found as DependencyObject;
            return null;
        }

        internal override void BeforeLoaded() { ApplyTemplate(); }

        internal override IEnumerable<DependencyObject> VisualChildren()
        {
            if (templateRoot != null) yield return templateRoot;
        }

        protected virtual void OnDrop(DragEventArgs e) { }
        internal void RaiseOnDrop(DragEventArgs e) { OnDrop(e); }
        protected virtual void OnMouseMove(MouseEventArgs e) { }
    }

    /// <summary>Finds a control's default style in the Themes/Generic.xaml of its assembly.</summary>
    internal static class GenericTheme
    {
        private static readonly Dictionary<Assembly, ResourceDictionary> themes = new Dictionary<Assembly, ResourceDictionary>();

        public static Style Find(Type key)
        {
            Assembly assembly = key.Assembly;
            if (!themes.TryGetValue(assembly, out ResourceDictionary theme))
            {
                theme = new ResourceDictionary();
                using (System.IO.Stream stream = Application.OpenResource(assembly, "Themes/Generic.xaml"))
                {
                    if (stream != null) XamlReader.LoadInto(theme, XElement.Load(stream));
                }
                themes[assembly] = theme;
            }
            return theme.Find(key, out object style) ? style as Style : null;
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control
    {
        public static readonly DependencyProperty ContentProperty = Dp.R<ContentControl, object>("Content", null, (d, e) => ((ContentControl)d).OnContentChanged(e.OldValue, e.NewValue));
        public static readonly DependencyProperty ContentTemplateProperty = Dp.R<ContentControl, DataTemplate>("ContentTemplate", null, (d, e) => ((ContentControl)d).RebuildContent());

        internal FrameworkElement builtContent;

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }

        protected virtual void OnContentChanged(object oldContent, object newContent)
        {
            if (oldContent is UIElement) Orphan(this, oldContent);
            if (newContent is UIElement) Adopt(this, newContent);
            RebuildContent();
        }

        private void RebuildContent()
        {
            if (builtContent != null) Orphan(this, builtContent);
            builtContent = null;
            if (!(Content is UIElement) && Content != null && ContentTemplate != null)
            {
                builtContent = ContentTemplate.Build(null, Content, true);
                Adopt(this, builtContent);
            }
        }

        internal override IEnumerable<DependencyObject> VisualChildren()
        {
            if (templateRoot != null) yield return templateRoot;
            else if (Content is UIElement ui) yield return ui;
            else if (builtContent != null) yield return builtContent;
        }
    }

    [ContentProperty("Content")]
    public class UserControl : Control
    {
        public static readonly DependencyProperty ContentProperty = Dp.R<UserControl, UIElement>("Content", null, (d, e) =>
        {
            Orphan(d, e.OldValue);
            Adopt(d, e.NewValue);
        });

        public UIElement Content { get { return (UIElement)GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }

        internal override IEnumerable<DependencyObject> VisualChildren()
        {
            if (Content != null) yield return Content;
        }
    }

    public class ContentPresenter : FrameworkElement
    {
        public static readonly DependencyProperty ContentProperty = Dp.R<ContentPresenter, object>("Content", null, (d, e) => ((ContentPresenter)d).Rebuild(e.OldValue));
        public static readonly DependencyProperty ContentTemplateProperty = Dp.R<ContentPresenter, DataTemplate>("ContentTemplate", null, (d, e) => ((ContentPresenter)d).Rebuild(null));

        private FrameworkElement built;

        public object Content { get { return GetValue(ContentProperty); } set { SetValue(ContentProperty, value); } }
        public DataTemplate ContentTemplate { get { return (DataTemplate)GetValue(ContentTemplateProperty); } set { SetValue(ContentTemplateProperty, value); } }
        public HorizontalAlignment HorizontalContentAlignment { get; set; }

        internal override void BeforeLoaded()
        {
            if (templatedParent is ContentControl cc && !HasLocalValue(ContentProperty) && bindings == null)
            {
                SetBinding(ContentProperty, new System.Windows.Data.Binding("Content") { Source = cc });
                SetBinding(ContentTemplateProperty, new System.Windows.Data.Binding("ContentTemplate") { Source = cc });
            }
        }

        private void Rebuild(object old)
        {
            if (old is UIElement oldElement && !(templatedParent is ContentControl)) Orphan(this, oldElement);
            if (built != null) Orphan(this, built);
            built = null;
            if (Content is UIElement ui)
            {
                if (!(templatedParent is ContentControl)) Adopt(this, ui);
            }
            else if (Content != null && ContentTemplate != null)
            {
                built = ContentTemplate.Build(null, Content, true);
                Adopt(this, built);
            }
        }

        internal override IEnumerable<DependencyObject> VisualChildren()
        {
            if (Content is UIElement ui) yield return ui;
            else if (built != null) yield return built;
        }

        internal override Size MeasureCore(Size availableSize)
        {
            if (Content is UIElement ui) { ui.Measure(availableSize); return ui.DesiredSize; }
            return base.MeasureCore(availableSize);
        }
    }

    /// <summary>A list of children that makes each a child of the owner in the tree.</summary>
    public class UIElementCollection : Collection<UIElement>
    {
        private readonly DependencyObject owner;

        internal UIElementCollection(DependencyObject owner) { this.owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            if (item.parent != null && item.parent != owner) throw new InvalidOperationException("Element is already the child of another element.");
            base.InsertItem(index, item);
            FrameworkElement.Adopt(owner, item);
        }

        protected override void RemoveItem(int index)
        {
            UIElement item = this[index];
            base.RemoveItem(index);
            FrameworkElement.Orphan(owner, item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            FrameworkElement.Orphan(owner, this[index]);
            base.SetItem(index, item);
            FrameworkElement.Adopt(owner, item);
        }

        protected override void ClearItems()
        {
            List<UIElement> old = this.ToList();
            base.ClearItems();
            foreach (UIElement item in old) FrameworkElement.Orphan(owner, item);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = Dp.R<Panel, Brush>("Background");

        public Panel() { Children = new UIElementCollection(this); }

        public UIElementCollection Children { get; }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }

        internal override IEnumerable<DependencyObject> VisualChildren() { return Children.ToList(); }

        /// <summary>
        /// Every panel in this stub, StackPanel and Grid included, measures to the largest child in
        /// each direction, whereas Silverlight's StackPanel adds its children up along its
        /// orientation, Grid sizes them by its rows and columns, and Canvas asks for no space; no
        /// arrange pass places children either.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double w = 0, h = 0;
            foreach (UIElement child in Children)
            {
                child.Measure(availableSize);
                w = Math.Max(w, child.DesiredSize.Width);
                h = Math.Max(h, child.DesiredSize.Height);
            }
            return new Size(w, h);
        }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = Dp.A<Canvas, double>("Left", 0.0);
        public static readonly DependencyProperty TopProperty = Dp.A<Canvas, double>("Top", 0.0);

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = Dp.R<StackPanel, Orientation>("Orientation");
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }
    }

    public class RowDefinition : DependencyObject
    {
        public GridLength Height { get; set; } = new GridLength(1, GridUnitType.Star);
        /// <summary>
        /// Without a layout pass, this is the fixed height for a pixel row and 0 for star or auto
        /// rows, whereas Silverlight reports the height the last arrange gave; Height is also a
        /// plain property here, not a dependency property, so it cannot be bound or styled.
        /// </summary>
        public double ActualHeight { get { return Height.IsAbsolute ? Height.Value : 0; } }
    }

    public class ColumnDefinition : DependencyObject
    {
        public static readonly DependencyProperty WidthProperty = Dp.R<ColumnDefinition, GridLength>("Width", new GridLength(1, GridUnitType.Star));
        public GridLength Width { get { return (GridLength)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double MinWidth { get; set; }
        public double MaxWidth { get; set; } = double.PositiveInfinity;
        /// <summary>
        /// This is the fixed width for a pixel column and 0 for star or auto columns, and MinWidth
        /// and MaxWidth are never applied, whereas Silverlight reports the width the last arrange
        /// gave within those limits.
        /// </summary>
        public double ActualWidth { get { return Width.IsAbsolute ? Width.Value : 0; } }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = Dp.A<Grid, int>("Row", 0);
        public static readonly DependencyProperty ColumnProperty = Dp.A<Grid, int>("Column", 0);
        public static readonly DependencyProperty ColumnSpanProperty = Dp.A<Grid, int>("ColumnSpan", 1);

        public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>();
        public List<ColumnDefinition> ColumnDefinitions { get; } = new List<ColumnDefinition>();

        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = Dp.R<Border, UIElement>("Child", null, (d, e) =>
        {
            Orphan(d, e.OldValue);
            Adopt(d, e.NewValue);
        });
        public static readonly DependencyProperty BackgroundProperty = Dp.R<Border, Brush>("Background");
        public static readonly DependencyProperty BorderBrushProperty = Dp.R<Border, Brush>("BorderBrush");
        public static readonly DependencyProperty BorderThicknessProperty = Dp.R<Border, Thickness>("BorderThickness");

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }

        internal override IEnumerable<DependencyObject> VisualChildren()
        {
            if (Child != null) yield return Child;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            if (Child == null) return new Size();
            Child.Measure(availableSize);
            return Child.DesiredSize;
        }
    }

    /// <summary>Scales its child to its own size: its one visual child is a Border whose RenderTransform is the scale.</summary>
    [ContentProperty("Child")]
    public class Viewbox : FrameworkElement
    {
        private readonly Border border = new Border { RenderTransform = new ScaleTransform() };

        public Viewbox()
        {
            Adopt(this, border);
            SizeChanged += (s, e) => Rescale();
        }

        public UIElement Child
        {
            get { return border.Child; }
            set { border.Child = value; Rescale(); }
        }

        public Stretch Stretch { get; set; } = Stretch.Uniform;

        private void Rescale()
        {
            ScaleTransform scale = (ScaleTransform)border.RenderTransform;
            FrameworkElement child = Child as FrameworkElement;
            double sx = 1, sy = 1;
            if (child != null && child.Width > 0 && child.Height > 0 && !double.IsNaN(Width) && !double.IsNaN(Height))
            {
                sx = Width / child.Width;
                sy = Height / child.Height;
                // Only Uniform keeps the aspect ratio: any other Stretch, None and UniformToFill
                // included, scales each axis on its own as Fill does, and the scale stays at 1
                // unless both this Viewbox and the child have an explicit Width and Height; in
                // Silverlight, None leaves the child unscaled, UniformToFill takes the larger
                // factor, and the child's desired size is used.
                if (Stretch == Stretch.Uniform) sx = sy = Math.Min(sx, sy);
            }
            scale.ScaleX = sx;
            scale.ScaleY = sy;
        }

        internal override IEnumerable<DependencyObject> VisualChildren()
        {
            yield return border;
        }
    }

    /// <summary>
    /// This stub does no scrolling and has no offsets, ScrollToVerticalOffset or scroll-bar
    /// visibility, all of which Silverlight's ScrollViewer provides.
    /// </summary>
    public class ScrollViewer : ContentControl { }

    public class Image : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = Dp.R<Image, ImageSource>("Source", null, (d, e) => ((Image)d).OnSourceChanged());

        public ImageSource Source { get { return (ImageSource)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public Stretch Stretch { get; set; } = Stretch.Uniform;

        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;
        public event EventHandler<RoutedEventArgs> ImageOpened;

        private void OnSourceChanged()
        {
            if (Source is System.Windows.Media.Imaging.BitmapImage bitmap)
            {
                bitmap.ImageOpened += (s, e) => ImageOpened?.Invoke(this, e);
                bitmap.ImageFailed += (s, e) => ImageFailed?.Invoke(this, e);
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The desired size is the bitmap's pixel size whatever the Stretch and the available
            // size, whereas Silverlight's Image scales to fit the available space unless Stretch
            // is None.
            if (Source is System.Windows.Media.Imaging.BitmapSource b) return new Size(b.PixelWidth, b.PixelHeight);
            return new Size();
        }
    }

    public class MediaElement : FrameworkElement
    {
        public static readonly DependencyProperty SourceProperty = Dp.R<MediaElement, Uri>("Source", null, (d, e) => ((MediaElement)d).Open());

        public Uri Source { get { return (Uri)GetValue(SourceProperty); } set { SetValue(SourceProperty, value); } }
        public bool AutoPlay { get; set; } = true;

        public event RoutedEventHandler MediaOpened;
        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;

        public void SetSource(System.IO.Stream stream)
        {
            // The stream is ignored and MediaOpened is raised anyway; nothing is decoded, so
            // MediaFailed is never raised here, whereas Silverlight raises it for media it cannot
            // open.
            Open();
        }

        private void Open()
        {
            Dispatcher.BeginInvoke(() => MediaOpened?.Invoke(this, new RoutedEventArgs { OriginalSource = this }));
        }

        /// <summary>
        /// Play does nothing in this stub, and there is no playback state, position or AutoPlay
        /// behaviour.
        /// </summary>
        public void Play() { }
    }

    public class ToolTip : ContentControl { }

    public static class ToolTipService
    {
        public static readonly DependencyProperty ToolTipProperty = Dp.A<ToolTip, object>("ToolTip");
        public static void SetToolTip(DependencyObject element, object value) { element.SetValue(ToolTipProperty, value); }
    }

    public class ProgressBar : RangeBase
    {
        public bool IsIndeterminate { get; set; }
    }

    public class Slider : RangeBase
    {
        public Orientation Orientation { get; set; } = Orientation.Horizontal;
    }

    [ContentProperty("Child")]
    public class GridSplitter : Control { }

    public class ItemsPresenter : FrameworkElement
    {
        internal override IEnumerable<DependencyObject> VisualChildren()
        {
            if (templatedParent is ItemsControl owner) return owner.ContainersList.Cast<DependencyObject>().ToList();
            return Enumerable.Empty<DependencyObject>();
        }
    }
}
