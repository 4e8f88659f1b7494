// Stand-in for Silverlight 4's dependency property system (System.Windows.dll): values kept per
// property, defaults, change callbacks and attached properties. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Threading;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue) { DefaultValue = defaultValue; }
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback) { PropertyChangedCallback = propertyChangedCallback; }
        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }
        public object DefaultValue { get; set; }
        public PropertyChangedCallback PropertyChangedCallback { get; set; }
    }

    public sealed class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
        private static readonly Dictionary<(Type, string), DependencyProperty> registry = new Dictionary<(Type, string), DependencyProperty>();

        private DependencyProperty(string name, Type propertyType, Type ownerType, PropertyMetadata metadata, bool attached)
        {
            Name = name;
            PropertyType = propertyType;
            OwnerType = ownerType;
            Metadata = metadata ?? new PropertyMetadata(null);
            IsAttached = attached;
            if (Metadata.DefaultValue == null && propertyType.IsValueType && Nullable.GetUnderlyingType(propertyType) == null)
            {
                Metadata.DefaultValue = Activator.CreateInstance(propertyType);
            }
            lock (registry) { registry[(ownerType, name)] = this; }
        }

        public string Name { get; }
        public Type PropertyType { get; }
        public Type OwnerType { get; }
        internal PropertyMetadata Metadata { get; }
        internal bool IsAttached { get; }

        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, typeMetadata, false);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(name, propertyType, ownerType, defaultMetadata, true);
        }

        /// <summary>Finds the property registered under name by type or one of its bases.</summary>
        internal static DependencyProperty Find(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                lock (registry)
                {
                    if (registry.TryGetValue((t, name), out DependencyProperty dp)) return dp;
                }
            }
            return null;
        }

        public override string ToString() { return OwnerType.Name + "." + Name; }
    }

    public class DependencyPropertyChangedEventArgs : EventArgs
    {
        public DependencyPropertyChangedEventArgs(DependencyProperty property, object oldValue, object newValue)
        {
            Property = property;
            OldValue = oldValue;
            NewValue = newValue;
        }
        public DependencyProperty Property { get; }
        public object OldValue { get; }
        public object NewValue { get; }
    }

    public delegate void DependencyPropertyChangedEventHandler(object sender, DependencyPropertyChangedEventArgs e);

    public abstract class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();
        internal Dictionary<DependencyProperty, BindingExpression> bindings;

        public Dispatcher Dispatcher { get { return Dispatcher.Main; } }

        public object GetValue(DependencyProperty dp)
        {
            if (values.TryGetValue(dp, out object value)) return value;
            return GetDefaultValue(dp);
        }

        internal virtual object GetDefaultValue(DependencyProperty dp) { return dp.Metadata.DefaultValue; }

        internal bool HasLocalValue(DependencyProperty dp) { return values.ContainsKey(dp); }

        public object ReadLocalValue(DependencyProperty dp)
        {
            return values.TryGetValue(dp, out object value) ? value : DependencyProperty.UnsetValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // In this stub a Binding passed as the value is attached through SetBinding;
            // Silverlight's SetValue does not turn a Binding object into a binding.
            if (value is BindingBase)
            {
                ((FrameworkElement)this).SetBinding(dp, (Binding)value);
                return;
            }
            if (bindings != null && bindings.TryGetValue(dp, out BindingExpression expression) && !expression.IsUpdatingTarget)
            {
                if (expression.ParentBinding.Mode == BindingMode.TwoWay)
                {
                    // As in Silverlight, a text box's text reaches its source when it loses focus.
                    if (!(this is System.Windows.Controls.TextBox && dp == System.Windows.Controls.TextBox.TextProperty)) expression.UpdateSourceFrom(value);
                }
                else
                {
                    bindings.Remove(dp);
                    expression.Detach();
                }
            }
            SetValueCore(dp, value);
        }

        internal void SetValueCore(DependencyProperty dp, object value)
        {
            object old = GetValue(dp);
            // The value is stored with no check against PropertyType, unlike Silverlight, which
            // throws when the value cannot be of the property's type.
            values[dp] = value;
            if (!Equals(old, value)) OnPropertyChangedCore(dp, old, value);
        }

        internal virtual void OnPropertyChangedCore(DependencyProperty dp, object oldValue, object newValue)
        {
            dp.Metadata.PropertyChangedCallback?.Invoke(this, new DependencyPropertyChangedEventArgs(dp, oldValue, newValue));
            DependencyObjectWatch.Changed(this);
        }
    }
}
