// Stand-in for Silverlight 4's basic value types, routed events, resources, styles and templates
// (System.Windows.dll). Templates keep their XAML and build it when used.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Markup;
using System.Xml.Linq;

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public override string ToString() { return X.ToString(CultureInfo.InvariantCulture) + "," + Y.ToString(CultureInfo.InvariantCulture); }
    }

    public struct Size
    {
        public Size(double width, double height) { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Rect
    {
        /// <summary>
        /// A negative width or height is stored as given here. Silverlight's Rect throws
        /// ArgumentException for either.
        /// </summary>
        public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Left { get { return X; } }
        public double Top { get { return Y; } }
        public double Right { get { return X + Width; } }
        public double Bottom { get { return Y + Height; } }
        public bool Contains(Point p) { return p.X >= X && p.X <= Right && p.Y >= Y && p.Y <= Bottom; }
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute { get { return GridUnitType == GridUnitType.Pixel; } }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; }
        public TimeSpan TimeSpan { get; }
        /// <summary>
        /// Automatic here is a zero TimeSpan, so it can't be told apart from new
        /// Duration(TimeSpan.Zero). In Silverlight it is a distinct value, and reading its TimeSpan
        /// throws.
        /// </summary>
        public static Duration Automatic { get { return new Duration(); } }
        public static implicit operator Duration(TimeSpan timeSpan) { return new Duration(timeSpan); }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedPropertyChangedEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangedEventArgs(T oldValue, T newValue) { OldValue = oldValue; NewValue = newValue; }
        public T OldValue { get; }
        public T NewValue { get; }
    }

    public delegate void RoutedPropertyChangedEventHandler<T>(object sender, RoutedPropertyChangedEventArgs<T> e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size newSize) { NewSize = newSize; }
        public Size NewSize { get; }
    }

    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public ExceptionRoutedEventArgs(Exception e) { ErrorException = e; }
        public Exception ErrorException { get; }
    }

    [ContentProperty("Setters")]
    public class Style
    {
        public Style() { }
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; set; }
        public SetterBaseCollection Setters { get; } = new SetterBaseCollection();

        internal void Apply(FrameworkElement element)
        {
            foreach (Setter setter in Setters)
            {
                DependencyProperty dp = setter.Property ?? DependencyProperty.Find(element.GetType(), setter.PropertyName);
                if (dp == null || element.HasLocalValue(dp) && dp.Name != "Template") continue;
                // A Binding given as a setter's value is set on the element as a binding here.
                // Silverlight 4 does not support bindings in style setters.
                if (setter.Value is System.Windows.Data.Binding binding)
                {
                    element.SetBinding(dp, binding);
                    continue;
                }
                object value = setter.Value is string s ? XamlReader.ConvertValue(s, dp.PropertyType, null) : setter.Value;
                element.SetValueCore(dp, value);
            }
        }
    }

    public class SetterBase { }

    public class SetterBaseCollection : List<SetterBase> { }

    [ContentProperty("Value")]
    public class Setter : SetterBase
    {
        public Setter() { }
        public Setter(DependencyProperty property, object value) { Property = property; Value = value; }
        public DependencyProperty Property { get; set; }
        internal string PropertyName { get; set; }
        public object Value { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {

        public new object this[object key]
        {
            get { return TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }

        internal bool Find(object key, out object value)
        {
            return TryGetValue(key, out value);
        }
    }

    /// <summary>A template keeps its XAML and builds it each time it is used.</summary>
    public abstract class FrameworkTemplate : DependencyObject
    {
        internal XElement Xaml { get; set; }
        internal XamlReader.Context Context { get; set; }

        internal FrameworkElement Build(FrameworkElement templatedParent, object dataContext, bool setDataContext)
        {
            if (Xaml == null) return null;
            foreach (XElement child in Xaml.Elements())
            {
                FrameworkElement root = (FrameworkElement)new XamlReader(Context, templatedParent).BuildTemplateRoot(child);
                if (root != null && setDataContext) root.DataContext = dataContext;
                return root;
            }
            return null;
        }
    }

    public class DataTemplate : FrameworkTemplate
    {
        public DependencyObject LoadContent() { return Build(null, null, false); }
    }

    public class HierarchicalDataTemplate : DataTemplate
    {
        public System.Windows.Data.Binding ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public Style ItemContainerStyle { get; set; }
    }
}

namespace System.Windows.Controls
{
    public class ControlTemplate : FrameworkTemplate
    {
        public Type TargetType { get; set; }
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; }
    }
}
