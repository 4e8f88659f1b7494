/*
 * Extension helpers that search the visual tree: the nearest ItemsControl owning an element, the
 * nearest ancestor of a given type, or a named part inside a control's applied template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ArtHistoryFlashcards
{
    public static class ControlExtensions
    {
        /// <summary>
        /// Tries the logical parent first, then the ItemsControl that generated the element as an
        /// item container, and only then climbs the visual tree; returns null when none of these
        /// finds one.
        /// </summary>
        public static ItemsControl FindItemsConrolParent(this FrameworkElement target)
        {
            ItemsControl controlParent = target.Parent as ItemsControl;

            if (controlParent == null)
                controlParent = ItemsControl.ItemsControlFromItemContainer (target);

            if (controlParent != null)
                return controlParent;

            return FindVisualParent<ItemsControl>(target);
        }

        /// <summary>
        /// Recursion ends with null once the parent is not a FrameworkElement or the root is
        /// passed.
        /// </summary>
        public static T FindVisualParent<T>(FrameworkElement target) where T : FrameworkElement
        {
            if (target == null)
                return null;

            DependencyObject parent = VisualTreeHelper.GetParent(target);
            T parentAsFrameworkElement = parent as T;

            if (parentAsFrameworkElement != null)
                return parentAsFrameworkElement;

            return FindVisualParent<T>(parent as FrameworkElement);
        }

        /// <summary>
        /// The name is looked up from the control's first visual child, the template root, so the
        /// result is null until the template has been applied.
        /// </summary>
        public static T GetTemplateChild<T> (this Control target, string templtePartName) where T : FrameworkElement
        {
            if (target == null)
                throw new ArgumentNullException ("target", "target cannot be null");

            int childCount = VisualTreeHelper.GetChildrenCount (target);

            if (childCount == 0)
                return null;

            return (VisualTreeHelper.GetChild(target, 0) as FrameworkElement).FindName(templtePartName) as T;
        }
    }
}
