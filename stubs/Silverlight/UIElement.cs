// Stand-in for Silverlight 4's UIElement and FrameworkElement (System.Windows.dll): the element tree,
// name scopes, resources, styles, bindings, Loaded and events. No layout engine and no drawing:
// ActualWidth/ActualHeight follow Width/Height, Measure estimates a desired size.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    internal static class Dp
    {
        public static DependencyProperty R<TOwner, TValue>(string name, object defaultValue = null, PropertyChangedCallback callback = null)
        {
            return DependencyProperty.Register(name, typeof(TValue), typeof(TOwner), new PropertyMetadata(defaultValue, callback));
        }

        public static DependencyProperty A<TOwner, TValue>(string name, object defaultValue = null, PropertyChangedCallback callback = null)
        {
            return DependencyProperty.RegisterAttached(name, typeof(TValue), typeof(TOwner), new PropertyMetadata(defaultValue, callback));
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { Wrap = 1, NoWrap = 2 }

    public class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = Dp.R<UIElement, Visibility>("Visibility");
        public static readonly DependencyProperty OpacityProperty = Dp.R<UIElement, double>("Opacity", 1.0);
        public static readonly DependencyProperty RenderTransformProperty = Dp.R<UIElement, Transform>("RenderTransform");
        public static readonly DependencyProperty ProjectionProperty = Dp.R<UIElement, Projection>("Projection");
        public static readonly DependencyProperty ClipProperty = Dp.R<UIElement, Geometry>("Clip");
        public static readonly DependencyProperty IsHitTestVisibleProperty = Dp.R<UIElement, bool>("IsHitTestVisible", true);
        public static readonly DependencyProperty AllowDropProperty = Dp.R<UIElement, bool>("AllowDrop");
        public static readonly DependencyProperty EffectProperty = Dp.R<UIElement, System.Windows.Media.Effects.Effect>("Effect");

        internal DependencyObject parent;
        internal Size desiredSize;

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public Transform RenderTransform { get { return (Transform)GetValue(RenderTransformProperty); } set { SetValue(RenderTransformProperty, value); } }
        public Projection Projection { get { return (Projection)GetValue(ProjectionProperty); } set { SetValue(ProjectionProperty, value); } }
        public Geometry Clip { get { return (Geometry)GetValue(ClipProperty); } set { SetValue(ClipProperty, value); } }
        public bool IsHitTestVisible { get { return (bool)GetValue(IsHitTestVisibleProperty); } set { SetValue(IsHitTestVisibleProperty, value); } }
        public bool AllowDrop { get { return (bool)GetValue(AllowDropProperty); } set { SetValue(AllowDropProperty, value); } }
        public System.Windows.Media.Effects.Effect Effect { get { return (System.Windows.Media.Effects.Effect)GetValue(EffectProperty); } set { SetValue(EffectProperty, value); } }
        public Size DesiredSize { get { return desiredSize; } }

        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;
        public event MouseButtonEventHandler MouseRightButtonDown;
        public event MouseButtonEventHandler MouseRightButtonUp;
        public event MouseEventHandler MouseMove;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event DragEventHandler Drop;

        /// <summary>
        /// This always returns true and captures nothing. Silverlight returns false when capture
        /// can't be taken, and a captured element keeps getting mouse events outside its bounds.
        /// </summary>
        public bool CaptureMouse() { return true; }
        public void ReleaseMouseCapture() { }
        /// <summary>
        /// This does nothing here. Silverlight runs a layout pass that updates ActualWidth,
        /// ActualHeight and DesiredSize.
        /// </summary>
        public void UpdateLayout() { }

        public void Measure(Size availableSize)
        {
            desiredSize = MeasureCore(availableSize);
        }

        internal virtual Size MeasureCore(Size availableSize) { return new Size(); }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            // Positions here add up only Canvas.Left/Top and margins up the tree. Alignment, panel
            // layout and render transforms are left out, while Silverlight's transform uses the
            // laid-out positions and transforms.
            Point a = PositionInRoot(this), b = visual == null ? new Point() : PositionInRoot(visual);
            return new TranslateTransform { X = a.X - b.X, Y = a.Y - b.Y };
        }

        private static Point PositionInRoot(UIElement element)
        {
            double x = 0, y = 0;
            for (DependencyObject e = element; e != null; e = VisualTreeHelper.GetParent(e))
            {
                if (e is UIElement ui && ui.parent is Canvas)
                {
                    x += Canvas.GetLeft(ui);
                    y += Canvas.GetTop(ui);
                }
                if (e is FrameworkElement fe)
                {
                    x += fe.Margin.Left;
                    y += fe.Margin.Top;
                }
            }
            return new Point(x, y);
        }

        #region Raising events (the host and the controls call these)

        internal void RaiseMouseLeftButtonDown(MouseButtonEventArgs e) { OnMouseLeftButtonDown(e); if (!e.Handled) MouseLeftButtonDown?.Invoke(this, e); BubbleUp(x => x.RaiseMouseLeftButtonDown(e), e); }
        internal void RaiseMouseLeftButtonUp(MouseButtonEventArgs e) { OnMouseLeftButtonUp(e); if (!e.Handled) MouseLeftButtonUp?.Invoke(this, e); BubbleUp(x => x.RaiseMouseLeftButtonUp(e), e); }
        internal void RaiseMouseRightButtonDown(MouseButtonEventArgs e) { MouseRightButtonDown?.Invoke(this, e); BubbleUp(x => x.RaiseMouseRightButtonDown(e), e); }
        internal void RaiseMouseRightButtonUp(MouseButtonEventArgs e) { MouseRightButtonUp?.Invoke(this, e); BubbleUp(x => x.RaiseMouseRightButtonUp(e), e); }
        internal void RaiseMouseMove(MouseEventArgs e) { MouseMove?.Invoke(this, e); if (VisualTreeHelper.GetParent(this) is UIElement p) p.RaiseMouseMove(e); }
        internal void RaiseKeyDown(KeyEventArgs e) { if (!e.Handled) KeyDown?.Invoke(this, e); BubbleUp(x => x.RaiseKeyDown(e), e); }
        internal void RaiseKeyUp(KeyEventArgs e) { OnKeyUp(e); if (!e.Handled) KeyUp?.Invoke(this, e); BubbleUp(x => x.RaiseKeyUp(e), e); }
        /// <summary>
        /// GotFocus and LostFocus reach only this element here. In Silverlight they are routed
        /// events that bubble to the ancestors.
        /// </summary>
        internal void RaiseGotFocus(RoutedEventArgs e) { OnGotFocus(e); GotFocus?.Invoke(this, e); }
        internal void RaiseLostFocus(RoutedEventArgs e) { OnLostFocus(e); LostFocus?.Invoke(this, e); }
        internal void RaiseDrop(DragEventArgs e) { (this as Control)?.RaiseOnDrop(e); Drop?.Invoke(this, e); BubbleUp(x => x.RaiseDrop(e), e); }

        private void BubbleUp(Action<UIElement> raise, RoutedEventArgs e)
        {
            if (e is IHandled h && h.Handled) return;
            if (VisualTreeHelper.GetParent(this) is UIElement p) raise(p);
        }

        protected virtual void OnMouseLeftButtonDown(MouseButtonEventArgs e) { }
        protected virtual void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }
        protected virtual void OnKeyUp(KeyEventArgs e) { }
        protected virtual void OnGotFocus(RoutedEventArgs e) { }
        protected virtual void OnLostFocus(RoutedEventArgs e) { }

        #endregion
    }

    internal interface IHandled { bool Handled { get; } }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = Dp.R<FrameworkElement, double>("Width", double.NaN);
        public static readonly DependencyProperty HeightProperty = Dp.R<FrameworkElement, double>("Height", double.NaN);
        public static readonly DependencyProperty MinWidthProperty = Dp.R<FrameworkElement, double>("MinWidth", 0.0);
        public static readonly DependencyProperty MaxWidthProperty = Dp.R<FrameworkElement, double>("MaxWidth", double.PositiveInfinity);
        public static readonly DependencyProperty MarginProperty = Dp.R<FrameworkElement, Thickness>("Margin");
        public static readonly DependencyProperty HorizontalAlignmentProperty = Dp.R<FrameworkElement, HorizontalAlignment>("HorizontalAlignment", HorizontalAlignment.Stretch);
        public static readonly DependencyProperty VerticalAlignmentProperty = Dp.R<FrameworkElement, VerticalAlignment>("VerticalAlignment", VerticalAlignment.Stretch);
        public static readonly DependencyProperty DataContextProperty = Dp.R<FrameworkElement, object>("DataContext", null, (d, e) => ((FrameworkElement)d).OnDataContextChanged());
        public static readonly DependencyProperty TagProperty = Dp.R<FrameworkElement, object>("Tag");
        public static readonly DependencyProperty StyleProperty = Dp.R<FrameworkElement, Style>("Style", null, (d, e) => ((Style)e.NewValue)?.Apply((FrameworkElement)d));
        public static readonly DependencyProperty CursorProperty = Dp.R<FrameworkElement, Cursor>("Cursor");
        public static readonly DependencyProperty NameProperty = Dp.R<FrameworkElement, string>("Name", "");
        public static readonly DependencyProperty ActualWidthProperty = Dp.R<FrameworkElement, double>("ActualWidth", 0.0);
        public static readonly DependencyProperty ActualHeightProperty = Dp.R<FrameworkElement, double>("ActualHeight", 0.0);

        private ResourceDictionary resources;
        internal Dictionary<string, object> nameScope;
        internal bool isLoaded;
        internal FrameworkElement templatedParent;

        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinWidth { get { return (double)GetValue(MinWidthProperty); } set { SetValue(MinWidthProperty, value); } }
        public double MaxWidth { get { return (double)GetValue(MaxWidthProperty); } set { SetValue(MaxWidthProperty, value); } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); } set { SetValue(HorizontalAlignmentProperty, value); } }
        public VerticalAlignment VerticalAlignment { get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); } set { SetValue(VerticalAlignmentProperty, value); } }
        public object DataContext { get { return GetValue(DataContextProperty); } set { SetValue(DataContextProperty, value); } }
        public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }
        public Cursor Cursor { get { return (Cursor)GetValue(CursorProperty); } set { SetValue(CursorProperty, value); } }
        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public double ActualWidth { get { double w = Width; return double.IsNaN(w) ? (double)GetValue(ActualWidthProperty) : w; } }
        public double ActualHeight { get { double h = Height; return double.IsNaN(h) ? (double)GetValue(ActualHeightProperty) : h; } }
        public DependencyObject Parent { get { return parent; } }
        public bool IsLoaded { get { return isLoaded; } }

        public ResourceDictionary Resources
        {
            get { return resources ??= new ResourceDictionary(); }
            set { resources = value; }
        }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;

        internal event EventHandler DataContextChangedInternal;

        internal override object GetDefaultValue(DependencyProperty dp)
        {
            if (dp == DataContextProperty)
            {
                for (DependencyObject p = VisualTreeHelper.GetParent(this); p != null; p = VisualTreeHelper.GetParent(p))
                {
                    if (p is FrameworkElement fe) return fe.DataContext;
                }
            }
            return base.GetDefaultValue(dp);
        }

        internal override void OnPropertyChangedCore(DependencyProperty dp, object oldValue, object newValue)
        {
            base.OnPropertyChangedCore(dp, oldValue, newValue);
            if (dp == WidthProperty || dp == HeightProperty)
            {
                // SizeChanged is raised at once, inside the Width or Height setter, with the new
                // Width and Height as the size. Silverlight raises it after a layout pass, when
                // the laid-out size changes.
                SizeChanged?.Invoke(this, new SizeChangedEventArgs(new Size(ActualWidth, ActualHeight)));
            }
        }

        internal void OnDataContextChanged()
        {
            DataContextChangedInternal?.Invoke(this, EventArgs.Empty);
            foreach (DependencyObject child in VisualTreeHelper.Children(this))
            {
                if (child is FrameworkElement fe && !fe.HasLocalValue(DataContextProperty)) fe.OnDataContextChanged();
            }
        }

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = VisualTreeHelper.GetParent(e) as FrameworkElement)
            {
                if (e.nameScope != null && e.nameScope.TryGetValue(name, out object found)) return found;
                if (e.templatedParent != null && e.nameScope == null) continue;
            }
            return null;
        }

        internal void RegisterName(string name, object element)
        {
            (nameScope ??= new Dictionary<string, object>())[name] = element;
        }

        public BindingExpression SetBinding(DependencyProperty dp, Binding binding)
        {
            bindings ??= new Dictionary<DependencyProperty, BindingExpression>();
            if (bindings.TryGetValue(dp, out BindingExpression old)) old.Detach();
            BindingExpression expression = new BindingExpression(this, dp, binding);
            bindings[dp] = expression;
            expression.Attach();
            return expression;
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            return bindings != null && bindings.TryGetValue(dp, out BindingExpression e) ? e : null;
        }

        public virtual void OnApplyTemplate() { }

        protected virtual Size MeasureOverride(Size availableSize) { return new Size(); }

        /// <summary>
        /// This differs from Silverlight's Measure in three ways. The margin isn't taken off the
        /// available size before MeasureOverride. MinWidth and MaxWidth don't clamp the result. A
        /// Collapsed element still gets a size, where Silverlight gives it zero.
        /// </summary>
        internal override Size MeasureCore(Size availableSize)
        {
            Size inner = MeasureOverride(availableSize);
            double w = double.IsNaN(Width) ? inner.Width : Width;
            double h = double.IsNaN(Height) ? inner.Height : Height;
            return new Size(w + Margin.Left + Margin.Right, h + Margin.Top + Margin.Bottom);
        }

        #region Joining and leaving the tree

        /// <summary>Makes child a child of parent in the tree, raising Loaded when parent is shown.</summary>
        internal static void Adopt(DependencyObject parent, object child)
        {
            if (child is UIElement element)
            {
                element.parent = parent;
                if (element is FrameworkElement fe)
                {
                    if (!fe.HasLocalValue(DataContextProperty)) fe.OnDataContextChanged();
                    if (parent is FrameworkElement p && p.isLoaded) fe.RaiseLoaded();
                }
            }
        }

        internal static void Orphan(DependencyObject parent, object child)
        {
            if (child is UIElement element && element.parent == parent)
            {
                element.parent = null;
                if (element is FrameworkElement fe && fe.isLoaded) fe.RaiseUnloaded();
            }
        }

        internal virtual void BeforeLoaded() { }

        internal void RaiseLoaded()
        {
            if (isLoaded) return;
            isLoaded = true;
            BeforeLoaded();
            foreach (DependencyObject child in VisualTreeHelper.Children(this))
            {
                if (child is FrameworkElement fe) fe.RaiseLoaded();
            }
            Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        internal void RaiseUnloaded()
        {
            if (!isLoaded) return;
            isLoaded = false;
            foreach (DependencyObject child in VisualTreeHelper.Children(this))
            {
                if (child is FrameworkElement fe) fe.RaiseUnloaded();
            }
            Unloaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
        }

        /// <summary>The tree's children, as VisualTreeHelper walks them.</summary>
        internal virtual IEnumerable<DependencyObject> VisualChildren() { yield break; }

        #endregion
    }
}
