// Stand-in for Silverlight 4's System.Windows.Media.Animation and VisualStateManager: nothing moves
// over time; Begin sets each animation's end value on its target and raises Completed through the
// dispatcher.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        public Duration Duration { get; set; }
        internal string Name { get; set; }

        public event EventHandler Completed;

        internal void RaiseCompleted() { Completed?.Invoke(this, EventArgs.Empty); }

        /// <summary>The value the animation ends on, or UnsetValue.</summary>
        internal virtual object EndValue(object current) { return DependencyProperty.UnsetValue; }
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        public static readonly DependencyProperty TargetNameProperty = Dp.A<Storyboard, string>("TargetName");
        public static readonly DependencyProperty TargetPropertyProperty = Dp.A<Storyboard, PropertyPath>("TargetProperty");

        private readonly Dictionary<Timeline, DependencyObject> targets = new Dictionary<Timeline, DependencyObject>();

        public List<Timeline> Children { get; } = new List<Timeline>();
        internal FrameworkElement NameScopeOwner { get; set; }

        public static string GetTargetName(Timeline element) { return (string)element.GetValue(TargetNameProperty); }
        public static PropertyPath GetTargetProperty(Timeline element) { return (PropertyPath)element.GetValue(TargetPropertyProperty); }

        public void Begin()
        {
            foreach (Timeline child in Children)
            {
                string name = GetTargetName(child) ?? GetTargetName(this);
                PropertyPath path = GetTargetProperty(child) ?? GetTargetProperty(this);
                object target = name == null ? null : NameScopeOwner?.FindName(name);
                // A child whose target name or property path does not resolve is skipped in this
                // stub, whereas Silverlight's Begin throws InvalidOperationException.
                if (target == null || path == null) continue;
                Apply(target, path.Path, child);
            }
            Dispatcher.BeginInvoke(RaiseCompleted);
        }

        /// <summary>Follows a path such as "(UIElement.Projection).(PlaneProjection.RotationY)" and sets its end value.</summary>
        private static void Apply(object target, string path, Timeline animation)
        {
            string[] steps = path.Split(new[] { ").(" , "." }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim('(', ')')).ToArray();
            List<string> names = new List<string>();
            foreach (string step in steps) names.Add(step.Contains('.') ? step.Substring(step.LastIndexOf('.') + 1) : step);
            names = names.Where(n => !n.Contains("UIElement") && !n.Contains("PlaneProjection") && n != "FrameworkElement" && n != "Border" && n != "Grid").ToList();
            object owner = target;
            for (int i = 0; i < names.Count - 1 && owner != null; i++)
            {
                owner = Data.BindingExpression.GetMember(owner, names[i]);
            }
            if (!(owner is DependencyObject d) || names.Count == 0) return;
            DependencyProperty dp = DependencyProperty.Find(owner.GetType(), names[names.Count - 1]);
            if (dp == null) return;
            object end = animation.EndValue(d.GetValue(dp));
            if (end != DependencyProperty.UnsetValue) d.SetValue(dp, end);
        }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
        internal override object EndValue(object current)
        {
            if (To.HasValue) return To.Value;
            return DependencyProperty.UnsetValue;
        }
    }

}

namespace System.Windows
{
    /// <summary>Visual states only draw; the last state each control went to is kept.</summary>
    public class VisualStateManager : DependencyObject
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Control, string> states = new System.Runtime.CompilerServices.ConditionalWeakTable<Control, string>();

        public static bool GoToState(Control control, string stateName, bool useTransitions)
        {
            // This stub stores any state name and returns true without looking in the control's
            // template or running a storyboard, whereas Silverlight returns false when the control
            // has no such state.
            states.AddOrUpdate(control, stateName);
            return true;
        }

        internal static string CurrentState(Control control) { return states.TryGetValue(control, out string s) ? s : null; }
    }
}
