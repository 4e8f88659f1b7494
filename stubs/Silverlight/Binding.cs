// Stand-in for Silverlight 4's data binding (System.Windows.Data): Binding with Source, ElementName,
// Path, Mode and Converter; the target follows the source through INotifyPropertyChanged and the
// inherited DataContext, and a TwoWay binding writes back.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Data
{
    public enum BindingMode { OneWay = 1, OneTime = 2, TwoWay = 3 }
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public abstract class BindingBase { }

    /// <summary>
    /// Unlike Silverlight 4's Binding, this stub has no FallbackValue, TargetNullValue,
    /// StringFormat, UpdateSourceTrigger, RelativeSource, ConverterCulture or
    /// ValidatesOnExceptions.
    /// </summary>
    public class Binding : BindingBase
    {
        public Binding() { }
        public Binding(string path) { Path = new PropertyPath(path); }
        public PropertyPath Path { get; set; }
        public BindingMode Mode { get; set; } = BindingMode.OneWay;
        public object Source { get; set; }
        public string ElementName { get; set; }
        internal FrameworkElement ElementScope { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
    }

    public class BindingExpressionBase { }

    public class BindingExpression : BindingExpressionBase
    {
        private readonly DependencyObject target;
        private readonly DependencyProperty property;
        private readonly List<(INotifyPropertyChanged, PropertyChangedEventHandler)> listening = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        private DependencyObject sourceElement;
        private List<object> mentorStack;

        internal BindingExpression(DependencyObject target, DependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            ParentBinding = binding;
        }

        public Binding ParentBinding { get; }
        public object DataItem { get { return ResolveSource(); } }
        internal bool IsUpdatingTarget { get; private set; }

        /// <summary>A binding on an object outside the element tree (a Run, a transform) takes its data from the nearest element being built.</summary>
        internal static void BindOn(DependencyObject target, DependencyProperty dp, Binding binding, List<object> stack)
        {
            target.bindings ??= new Dictionary<DependencyProperty, BindingExpression>();
            BindingExpression expression = new BindingExpression(target, dp, binding) { mentorStack = new List<object>(stack) };
            target.bindings[dp] = expression;
            expression.Attach();
        }

        private FrameworkElement Mentor
        {
            get
            {
                if (target is FrameworkElement fe) return fe;
                if (mentorStack == null) return null;
                for (int i = mentorStack.Count - 1; i >= 0; i--)
                {
                    if (mentorStack[i] is FrameworkElement m) return m;
                }
                return null;
            }
        }

        internal void Attach()
        {
            if (ParentBinding.Source == null && ParentBinding.ElementName == null && Mentor != null)
            {
                Mentor.DataContextChangedInternal += OnContextChanged;
            }
            if (ParentBinding.ElementName != null && Mentor != null)
            {
                Mentor.Loaded += OnMentorLoaded;
            }
            UpdateTarget();
        }

        internal void Detach()
        {
            if (Mentor != null) Mentor.DataContextChangedInternal -= OnContextChanged;
            if (Mentor != null) Mentor.Loaded -= OnMentorLoaded;
            StopListening();
        }

        private void OnContextChanged(object sender, EventArgs e) { UpdateTarget(); }
        private void OnMentorLoaded(object sender, RoutedEventArgs e) { UpdateTarget(); }

        private object ResolveSource()
        {
            if (ParentBinding.Source != null) return ParentBinding.Source;
            if (ParentBinding.ElementName != null)
            {
                object found = (ParentBinding.ElementScope ?? Mentor)?.FindName(ParentBinding.ElementName) ?? Mentor?.FindName(ParentBinding.ElementName);
                return found;
            }
            return Mentor?.DataContext;
        }

        private void StopListening()
        {
            foreach ((INotifyPropertyChanged source, PropertyChangedEventHandler handler) in listening) source.PropertyChanged -= handler;
            listening.Clear();
            if (sourceElement != null) DependencyObjectWatch.Unwatch(sourceElement, this);
            sourceElement = null;
        }

        /// <summary>Walks the path from the source, listening to each step; returns the last object and member.</summary>
        private bool Walk(out object owner, out string member)
        {
            StopListening();
            owner = ResolveSource();
            member = null;
            string path = ParentBinding.Path?.Path ?? "";
            if (path.Length == 0 || path == ".") return owner != null || ParentBinding.Source != null;
            string[] steps = path.Split('.');
            for (int i = 0; i < steps.Length; i++)
            {
                if (owner == null) return false;
                string step = steps[i].Trim('(', ')');
                if (step.Contains(".")) step = step.Substring(step.LastIndexOf('.') + 1);
                // Mode is never checked here, so a OneTime binding follows later PropertyChanged
                // notifications just as a OneWay binding does, whereas in Silverlight a OneTime
                // binding ignores changes to the source.
                Listen(owner, step);
                if (i == steps.Length - 1)
                {
                    member = step;
                    return true;
                }
                owner = GetMember(owner, step);
            }
            return false;
        }

        private void Listen(object owner, string member)
        {
            if (owner is INotifyPropertyChanged notify)
            {
                PropertyChangedEventHandler handler = (s, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == member) UpdateTarget();
                };
                notify.PropertyChanged += handler;
                listening.Add((notify, handler));
            }
            else if (owner is DependencyObject d)
            {
                sourceElement = d;
                DependencyObjectWatch.Watch(d, this);
            }
        }

        internal void OnSourceElementChanged(DependencyObject d)
        {
            if (d == sourceElement) UpdateTarget();
        }

        internal static object GetMember(object owner, string name)
        {
            PropertyInfo p = owner.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (p != null && p.GetIndexParameters().Length == 0) return p.GetValue(owner);
            if (owner is DependencyObject d)
            {
                DependencyProperty dp = DependencyProperty.Find(owner.GetType(), name);
                if (dp != null) return d.GetValue(dp);
            }
            return null;
        }

        public void UpdateTarget()
        {
            object value;
            bool resolved = Walk(out object owner, out string member);
            if (resolved)
            {
                value = member == null ? owner : GetMember(owner, member);
            }
            else
            {
                value = property.Metadata.DefaultValue;
            }
            if (ParentBinding.Converter != null && resolved)
            {
                // The converter always gets CurrentCulture in this stub, whereas Silverlight
                // passes ConverterCulture or the target's Language, which defaults to en-US.
                value = ParentBinding.Converter.Convert(value, property.PropertyType, ParentBinding.ConverterParameter, CultureInfo.CurrentCulture);
            }
            if (value is string s && property.PropertyType != typeof(string) && property.PropertyType != typeof(object))
            {
                try { value = XamlReader.ConvertValue(s, property.PropertyType, null); } catch (XamlParseException) { }
            }
            if (value != null && property.PropertyType.IsPrimitive && value.GetType().IsPrimitive && value.GetType() != property.PropertyType)
            {
                value = System.Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture);
            }
            if (value == null && property.PropertyType.IsValueType && Nullable.GetUnderlyingType(property.PropertyType) == null)
            {
                value = property.Metadata.DefaultValue;
            }
            if (value != null && property.PropertyType == typeof(string) && !(value is string)) value = value.ToString();
            IsUpdatingTarget = true;
            try { target.SetValueCore(property, value); }
            finally { IsUpdatingTarget = false; }
        }

        public void UpdateSource()
        {
            UpdateSourceFrom(target.GetValue(property));
        }

        internal void UpdateSourceFrom(object value)
        {
            if (!Walk(out object owner, out string member) || member == null) return;
            PropertyInfo p = owner.GetType().GetProperty(member);
            if (ParentBinding.Converter != null)
            {
                value = ParentBinding.Converter.ConvertBack(value, p?.PropertyType ?? typeof(object), ParentBinding.ConverterParameter, CultureInfo.CurrentCulture);
            }
            if (p != null && p.CanWrite)
            {
                try
                {
                    if (value is string s && p.PropertyType != typeof(string) && p.PropertyType != typeof(object)) value = XamlReader.ConvertValue(s, p.PropertyType, null);
                    p.SetValue(owner, value);
                }
                catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is XamlParseException)
                {
                    // As in Silverlight, a value that does not convert leaves the source as it was.
                }
            }
            else if (owner is DependencyObject d && DependencyProperty.Find(owner.GetType(), member) is DependencyProperty dp)
            {
                d.SetValue(dp, value);
            }
        }
    }

    /// <summary>Lets a binding follow the dependency properties of an element it reads from.</summary>
    internal static class DependencyObjectWatch
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<DependencyObject, List<WeakReference<BindingExpression>>> watchers =
            new System.Runtime.CompilerServices.ConditionalWeakTable<DependencyObject, List<WeakReference<BindingExpression>>>();

        public static void Watch(DependencyObject d, BindingExpression expression)
        {
            List<WeakReference<BindingExpression>> list = watchers.GetOrCreateValue(d);
            list.Add(new WeakReference<BindingExpression>(expression));
        }

        public static void Unwatch(DependencyObject d, BindingExpression expression)
        {
            if (watchers.TryGetValue(d, out List<WeakReference<BindingExpression>> list)) list.RemoveAll(weak => !weak.TryGetTarget(out BindingExpression e) || e == expression);
        }

        public static void Changed(DependencyObject d)
        {
            if (!watchers.TryGetValue(d, out List<WeakReference<BindingExpression>> list)) return;
            foreach (WeakReference<BindingExpression> weak in list.ToArray())
            {
                if (weak.TryGetTarget(out BindingExpression e)) e.OnSourceElementChanged(d);
                else list.Remove(weak);
            }
        }
    }
}

namespace System.Windows
{
    public sealed class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public PropertyPath(object parameter) { Path = parameter is DependencyProperty dp ? dp.Name : parameter?.ToString(); }
        public string Path { get; }
    }
}
