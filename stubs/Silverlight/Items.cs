// Stand-in for Silverlight 4's buttons and items controls (System.Windows.Controls and .Primitives,
// System.Windows.dll and the SDK/Toolkit: ListBox, ComboBox, TreeView, DataGrid, AutoCompleteBox):
// items with their containers, selection and clicks. Nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty CommandProperty = Dp.R<ButtonBase, ICommand>("Command");
        public static readonly DependencyProperty CommandParameterProperty = Dp.R<ButtonBase, object>("CommandParameter");

        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }

        public event RoutedEventHandler Click;

        /// <summary>What a user's click does: the host calls it.</summary>
        protected virtual void OnClick()
        {
            Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            if (Command != null && Command.CanExecute(CommandParameter)) Command.Execute(CommandParameter);
        }

        internal void PerformClick()
        {
            if (!IsEnabled) return;
            Focus();
            OnClick();
        }
    }

    public class ToggleButton : ButtonBase
    {
        public static readonly DependencyProperty IsCheckedProperty = Dp.R<ToggleButton, bool?>("IsChecked", false, (d, e) => ((ToggleButton)d).OnIsCheckedChanged((bool?)e.NewValue));

        public bool? IsChecked { get { return (bool?)GetValue(IsCheckedProperty); } set { SetValue(IsCheckedProperty, value); } }

        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        internal virtual void OnIsCheckedChanged(bool? value)
        {
            RoutedEventArgs e = new RoutedEventArgs { OriginalSource = this };
            if (value == true) Checked?.Invoke(this, e);
            else if (value == false) Unchecked?.Invoke(this, e);
        }

        protected override void OnClick()
        {
            OnToggle();
            base.OnClick();
        }

        protected virtual void OnToggle() { IsChecked = IsChecked != true; }
    }

    public abstract class RangeBase : Control
    {
        /// <summary>
        /// Value is never coerced here: setting it below Minimum or above Maximum stores it as
        /// given, and ValueChanged reports it unchanged. Silverlight's RangeBase keeps Value within
        /// Minimum and Maximum.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = Dp.R<RangeBase, double>("Value", 0.0, (d, e) =>
            ((RangeBase)d).ValueChanged?.Invoke(d, new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue)));
        public static readonly DependencyProperty MaximumProperty = Dp.R<RangeBase, double>("Maximum", 1.0);
        public static readonly DependencyProperty MinimumProperty = Dp.R<RangeBase, double>("Minimum", 0.0);

        public double Value { get { return (double)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }

        public event RoutedPropertyChangedEventHandler<double> ValueChanged;
    }

    public class SelectorItem : ContentControl
    {
        public static readonly DependencyProperty IsSelectedProperty = Dp.R<SelectorItem, bool>("IsSelected", false, (d, e) => ((SelectorItem)d).OnIsSelectedChanged((bool)e.NewValue));

        internal Selector owner;

        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }

        private void OnIsSelectedChanged(bool value) { owner?.OnContainerSelectionChanged(this, value); }
    }

    public abstract class Selector : ItemsControl
    {
        public static readonly DependencyProperty SelectedIndexProperty = Dp.R<Selector, int>("SelectedIndex", -1, (d, e) => ((Selector)d).SelectIndex((int)e.NewValue));
        public static readonly DependencyProperty SelectedItemProperty = Dp.R<Selector, object>("SelectedItem", null, (d, e) => ((Selector)d).SelectItem(e.NewValue));

        internal readonly List<object> selected = new List<object>();
        private bool changing;
        private int pendingIndex = -1;

        public int SelectedIndex { get { return (int)GetValue(SelectedIndexProperty); } set { SetValue(SelectedIndexProperty, value); } }
        public object SelectedItem { get { return GetValue(SelectedItemProperty); } set { SetValue(SelectedItemProperty, value); } }
        /// <summary>
        /// SelectedValue here is always the selected item itself, with no SelectedValuePath. In
        /// Silverlight 4's Selector, SelectedValue is the value found on the selected item at
        /// SelectedValuePath.
        /// </summary>
        public object SelectedValue { get { return SelectedItem; } set { SelectedItem = value; } }

        public event SelectionChangedEventHandler SelectionChanged;

        internal virtual bool Multiple { get { return false; } }

        private void SelectIndex(int index)
        {
            if (changing) return;
            if (index >= 0 && index >= ItemsList.Count)
            {
                pendingIndex = index;
                return;
            }
            Select(index < 0 ? null : ItemsList[index], index >= 0, false);
        }

        private void SelectItem(object item)
        {
            if (changing) return;
            Select(item, item != null && IndexOfItem(item) >= 0, false);
        }

        /// <summary>Selects item (alone, unless add), updating containers and raising SelectionChanged.</summary>
        internal void Select(object item, bool isSelected, bool add)
        {
            List<object> removed = new List<object>(), added = new List<object>();
            if (!add || !Multiple)
            {
                foreach (object old in selected.ToList())
                {
                    if (isSelected && Equals(old, item)) continue;
                    selected.Remove(old);
                    removed.Add(old);
                }
            }
            if (isSelected && !selected.Contains(item))
            {
                selected.Add(item);
                added.Add(item);
            }
            else if (!isSelected && add && selected.Remove(item))
            {
                removed.Add(item);
            }
            Commit(removed, added);
        }

        internal void Commit(List<object> removed, List<object> added)
        {
            changing = true;
            try
            {
                object first = selected.FirstOrDefault();
                SetValueCore(SelectedItemProperty, first);
                SetValueCore(SelectedIndexProperty, first == null ? -1 : IndexOfItem(first));
                foreach (SelectorItem container in ContainersList.OfType<SelectorItem>())
                {
                    container.IsSelected = selected.Contains(ItemForContainer(container));
                }
                OnSelectedItemsChanged(removed, added);
            }
            finally
            {
                changing = false;
            }
            if (removed.Count > 0 || added.Count > 0)
            {
                SelectionChangedEventArgs e = new SelectionChangedEventArgs(removed, added) { OriginalSource = this };
                OnSelectionChanged(e);
                SelectionChanged?.Invoke(this, e);
            }
        }

        internal virtual void OnSelectedItemsChanged(List<object> removed, List<object> added) { }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e) { }

        internal void OnContainerSelectionChanged(SelectorItem container, bool value)
        {
            if (changing) return;
            object item = ItemForContainer(container);
            if (value != selected.Contains(item)) Select(item, value, Multiple);
        }

        internal override void OnItemsChanged()
        {
            base.OnItemsChanged();
            List<object> removed = selected.Where(s => IndexOfItem(s) < 0).ToList();
            foreach (object r in removed) selected.Remove(r);
            if (pendingIndex >= 0 && pendingIndex < ItemsList.Count)
            {
                int index = pendingIndex;
                pendingIndex = -1;
                Select(ItemsList[index], true, false);
                return;
            }
            if (removed.Count > 0) Commit(removed, new List<object>());
            else if (!changing && SelectedItem != null) SetValueCore(SelectedIndexProperty, IndexOfItem(SelectedItem));
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            if (element is SelectorItem container)
            {
                container.owner = this;
                if (selected.Contains(item)) container.IsSelected = true;
                else if (container.IsSelected && !selected.Contains(item)) Select(item, true, Multiple);
            }
        }
    }

    [ContentProperty("Child")]
    public sealed class Popup : FrameworkElement
    {
        public static readonly DependencyProperty IsOpenProperty = Dp.R<Popup, bool>("IsOpen", false, (d, e) => ((Popup)d).OnIsOpenChanged((bool)e.NewValue));
        public static readonly DependencyProperty ChildProperty = Dp.R<Popup, UIElement>("Child", null, (d, e) =>
        {
            Orphan(d, e.OldValue);
            Adopt(d, e.NewValue);
        });

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public bool IsOpen { get { return (bool)GetValue(IsOpenProperty); } set { SetValue(IsOpenProperty, value); } }
        public double HorizontalOffset { get; set; }
        public double VerticalOffset { get; set; }

        public event EventHandler Closed;

        private void OnIsOpenChanged(bool open)
        {
            if (open)
            {
                OpenWindows.Add(this);
                RaiseLoaded();
            }
            else
            {
                OpenWindows.Remove(this);
                if (parent == null) RaiseUnloaded();
                Closed?.Invoke(this, EventArgs.Empty);
            }
        }

        internal override IEnumerable<DependencyObject> VisualChildren()
        {
            if (Child != null) yield return Child;
        }
    }
}

namespace System.Windows.Controls
{
    /// <summary>The host's list of open windows and popups, in the order they were opened.</summary>
    public static class OpenWindows
    {
        private static readonly List<FrameworkElement> open = new List<FrameworkElement>();

        public static IReadOnlyList<FrameworkElement> All { get { lock (open) return open.ToList(); } }

        internal static void Add(FrameworkElement window) { lock (open) { open.Remove(window); open.Add(window); } }
        internal static void Remove(FrameworkElement window) { lock (open) open.Remove(window); }
        public static void Clear() { lock (open) open.Clear(); }
    }

    public class Button : ButtonBase { }
    public class HyperlinkButton : ButtonBase { }
    public class CheckBox : ToggleButton { }

    public class RadioButton : ToggleButton
    {
        public string GroupName { get; set; }

        internal override void OnIsCheckedChanged(bool? value)
        {
            if (value == true)
            {
                DependencyObject scope = parent;
                while (scope != null && GroupName != null && VisualTreeHelper.GetParent(scope) != null) scope = VisualTreeHelper.GetParent(scope);
                foreach (RadioButton other in VisualTreeHelper.Descendants(scope).OfType<RadioButton>())
                {
                    if (other != this && other.GroupName == GroupName && (GroupName != null || other.parent == parent)) other.IsChecked = false;
                }
            }
            base.OnIsCheckedChanged(value);
        }

        protected override void OnToggle() { IsChecked = true; }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// removedItems is ignored here and there is no RemovedItems property, so handlers only see
        /// what was added. Silverlight's SelectionChangedEventArgs exposes both the removed and the
        /// added items.
        /// </summary>
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { AddedItems = addedItems; }
        public IList AddedItems { get; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>Items set in XAML or code; ItemsControl follows its changes.</summary>
    public class ItemCollection : ObservableCollection<object> { }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = Dp.R<ItemsControl, IEnumerable>("ItemsSource", null, (d, e) => ((ItemsControl)d).OnItemsSourceChanged((IEnumerable)e.OldValue, (IEnumerable)e.NewValue));
        public static readonly DependencyProperty ItemTemplateProperty = Dp.R<ItemsControl, DataTemplate>("ItemTemplate", null, (d, e) => ((ItemsControl)d).Regenerate());

        private readonly Dictionary<object, DependencyObject> containers = new Dictionary<object, DependencyObject>(ReferenceEqualityComparer.Instance);
        private readonly List<DependencyObject> containerList = new List<DependencyObject>();

        public ItemsControl()
        {
            Items = new ItemCollection();
            // While ItemsSource is set, changes to Items are silently ignored here and do not
            // rebuild the containers. Silverlight's ItemsControl throws InvalidOperationException
            // when Items is modified while ItemsSource is in use.
            Items.CollectionChanged += (s, e) => { if (ItemsSource == null) OnItemsChanged(); };
            ItemContainerGenerator = new ItemContainerGenerator(this);
        }

        public ItemCollection Items { get; }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public DataTemplate ItemTemplate { get { return (DataTemplate)GetValue(ItemTemplateProperty); } set { SetValue(ItemTemplateProperty, value); } }
        public Style ItemContainerStyle { get; set; }
        public ItemContainerGenerator ItemContainerGenerator { get; }

        /// <summary>The items, from ItemsSource when set, else Items.</summary>
        internal List<object> ItemsList { get { return ItemsSource != null ? ItemsSource.Cast<object>().ToList() : Items.ToList(); } }
        internal List<DependencyObject> ContainersList { get { return containerList.ToList(); } }

        internal int IndexOfItem(object item)
        {
            List<object> list = ItemsList;
            for (int i = 0; i < list.Count; i++)
            {
                if (Equals(list[i], item)) return i;
            }
            return -1;
        }

        internal DependencyObject ContainerForItem(object item) { return containers.TryGetValue(item, out DependencyObject c) ? c : null; }

        internal object ItemForContainer(DependencyObject container)
        {
            foreach (KeyValuePair<object, DependencyObject> pair in containers)
            {
                if (pair.Value == container) return pair.Key;
            }
            return null;
        }

        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldNotify) oldNotify.CollectionChanged -= OnSourceCollectionChanged;
            if (newValue is INotifyCollectionChanged newNotify) newNotify.CollectionChanged += OnSourceCollectionChanged;
            OnItemsChanged();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { OnItemsChanged(); }

        private void Regenerate()
        {
            foreach (DependencyObject c in containerList) Orphan(this, c);
            containers.Clear();
            containerList.Clear();
            OnItemsChanged();
        }

        /// <summary>Brings the containers in line with the items.</summary>
        internal virtual void OnItemsChanged()
        {
            List<object> items = ItemsList;
            HashSet<object> keep = new HashSet<object>(items, ReferenceEqualityComparer.Instance);
            foreach (object gone in containers.Keys.Where(k => !keep.Contains(k)).ToList())
            {
                DependencyObject container = containers[gone];
                containers.Remove(gone);
                containerList.Remove(container);
                Orphan(this, container);
            }
            containerList.Clear();
            foreach (object item in items)
            {
                if (!containers.TryGetValue(item, out DependencyObject container))
                {
                    container = IsItemItsOwnContainerOverride(item) ? (DependencyObject)item : GetContainerForItemOverride();
                    containers[item] = container;
                    if (container is FrameworkElement fe && ItemContainerStyle != null) fe.Style = ItemContainerStyle;
                    PrepareContainerForItemOverride(container, item);
                    Adopt(this, container);
                }
                containerList.Add(container);
            }
            OnItemsChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }

        protected virtual bool IsItemItsOwnContainerOverride(object item) { return item is UIElement; }

        protected virtual DependencyObject GetContainerForItemOverride() { return new ContentPresenter(); }

        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element == item) return;
            if (element is ContentControl cc)
            {
                cc.ContentTemplate = ItemTemplate;
                cc.Content = item;
                if (!(item is UIElement)) cc.DataContext = item;
            }
            else if (element is ContentPresenter cp)
            {
                cp.ContentTemplate = ItemTemplate;
                cp.Content = item;
                if (!(item is UIElement)) cp.DataContext = item;
            }
        }

        internal override IEnumerable<DependencyObject> VisualChildren()
        {
            if (templateRoot != null) return new[] { templateRoot };
            return containerList.ToList();
        }

        public static ItemsControl ItemsControlFromItemContainer(DependencyObject container)
        {
            return VisualTreeHelper.GetParent(container) as ItemsControl;
        }
    }

    public class ItemContainerGenerator
    {
        private readonly ItemsControl owner;

        internal ItemContainerGenerator(ItemsControl owner) { this.owner = owner; }

        public DependencyObject ContainerFromItem(object item) { return item == null ? null : owner.ContainerForItem(item); }
        public DependencyObject ContainerFromIndex(int index)
        {
            List<object> items = owner.ItemsList;
            return index >= 0 && index < items.Count ? owner.ContainerForItem(items[index]) : null;
        }
    }

    public class ListBoxItem : SelectorItem
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Here Control must be held to toggle an item in both Multiple and Extended mode. In
            // Silverlight's ListBox, a click in Multiple mode toggles the item with no modifier
            // key, and Control only matters in Extended mode.
            if (owner is ListBox list && list.SelectionMode != SelectionMode.Single && (Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                IsSelected = !IsSelected;
            }
            else if (owner != null)
            {
                owner.Select(owner.ItemForContainer(this), true, false);
            }
            Focus();
        }
    }

    public class ListBox : Selector
    {
        public static readonly DependencyProperty SelectionModeProperty = Dp.R<ListBox, SelectionMode>("SelectionMode");

        private readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();

        public SelectionMode SelectionMode { get { return (SelectionMode)GetValue(SelectionModeProperty); } set { SetValue(SelectionModeProperty, value); } }
        public IList SelectedItems { get { return selectedItems; } }

        internal override bool Multiple { get { return SelectionMode != SelectionMode.Single; } }

        internal override void OnSelectedItemsChanged(List<object> removed, List<object> added)
        {
            foreach (object r in removed) selectedItems.Remove(r);
            foreach (object a in added) if (!selectedItems.Contains(a)) selectedItems.Add(a);
        }

        public void SelectAll()
        {
            foreach (object item in ItemsList) Select(item, true, true);
        }

        /// <summary>
        /// Empty body: the call has no effect here, unlike Silverlight's ListBox, which scrolls the
        /// item's container into view.
        /// </summary>
        public void ScrollIntoView(object item) { }

        protected override DependencyObject GetContainerForItemOverride() { return new ListBoxItem(); }
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is ListBoxItem; }
    }

    public class ComboBoxItem : ListBoxItem
    {
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (owner is ComboBox box) box.IsDropDownOpen = false;
        }
    }

    public class ComboBox : Selector
    {
        public static readonly DependencyProperty IsDropDownOpenProperty = Dp.R<ComboBox, bool>("IsDropDownOpen", false, (d, e) => ((ComboBox)d).OnIsDropDownOpenChanged((bool)e.NewValue));

        public bool IsDropDownOpen { get { return (bool)GetValue(IsDropDownOpenProperty); } set { SetValue(IsDropDownOpenProperty, value); } }

        public event EventHandler DropDownOpened;
        public event EventHandler DropDownClosed;

        private void OnIsDropDownOpenChanged(bool open)
        {
            if (open) { OnDropDownOpened(EventArgs.Empty); DropDownOpened?.Invoke(this, EventArgs.Empty); }
            else { OnDropDownClosed(EventArgs.Empty); DropDownClosed?.Invoke(this, EventArgs.Empty); }
        }

        protected virtual void OnDropDownOpened(EventArgs e) { }
        protected virtual void OnDropDownClosed(EventArgs e) { }

        protected override DependencyObject GetContainerForItemOverride() { return new ComboBoxItem(); }
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is ComboBoxItem; }
    }

    public class TreeViewItem : ItemsControl
    {
        public static readonly DependencyProperty IsSelectedProperty = Dp.R<TreeViewItem, bool>("IsSelected", false, (d, e) => ((TreeViewItem)d).OnIsSelectedChanged((bool)e.NewValue));
        public static readonly DependencyProperty IsExpandedProperty = Dp.R<TreeViewItem, bool>("IsExpanded");
        public static readonly DependencyProperty HeaderProperty = Dp.R<TreeViewItem, object>("Header", null, (d, e) =>
        {
            if (e.OldValue is UIElement) Orphan(d, e.OldValue);
            if (e.NewValue is UIElement) Adopt(d, e.NewValue);
        });

        internal TreeView tree;

        public bool IsSelected { get { return (bool)GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }
        public bool IsExpanded { get { return (bool)GetValue(IsExpandedProperty); } set { SetValue(IsExpandedProperty, value); } }
        public object Header { get { return GetValue(HeaderProperty); } set { SetValue(HeaderProperty, value); } }

        public event RoutedEventHandler Selected;

        private void OnIsSelectedChanged(bool value)
        {
            if (value) { tree?.OnItemSelected(this); Selected?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }
            else tree?.OnItemUnselected(this);
        }

        protected override DependencyObject GetContainerForItemOverride() { return new TreeViewItem(); }
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is TreeViewItem; }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            TreeView.Prepare(tree, (TreeViewItem)element, item, ItemTemplate);
        }

        /// <summary>As in the Toolkit, removing the selected item selects the item it was removed from.</summary>
        internal override void OnItemsChanged()
        {
            TreeViewItem selected = tree?.selectedContainer;
            bool held = selected != null && ContainersList.Contains(selected);
            base.OnItemsChanged();
            if (held && !ContainersList.Contains(selected)) IsSelected = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            IsSelected = true;
            e.Handled = true;
        }

        internal override IEnumerable<DependencyObject> VisualChildren()
        {
            if (templateRoot != null) return new[] { templateRoot };
            List<DependencyObject> children = new List<DependencyObject>();
            if (Header is DependencyObject header) children.Add(header);
            children.AddRange(ContainersList);
            return children;
        }
    }

    public class TreeView : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = Dp.R<TreeView, object>("SelectedItem");

        internal TreeViewItem selectedContainer;

        public object SelectedItem { get { return GetValue(SelectedItemProperty); } private set { SetValueCore(SelectedItemProperty, value); } }
        /// <summary>
        /// Always the selected item itself, with no SelectedValuePath. The Toolkit's TreeView reads
        /// SelectedValue from the selected item through SelectedValuePath.
        /// </summary>
        public object SelectedValue { get { return SelectedItem; } }

        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged;

        protected override DependencyObject GetContainerForItemOverride() { return new TreeViewItem(); }
        protected override bool IsItemItsOwnContainerOverride(object item) { return item is TreeViewItem; }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            Prepare(this, (TreeViewItem)element, item, ItemTemplate);
        }

        internal static void Prepare(TreeView tree, TreeViewItem container, object item, DataTemplate template)
        {
            container.tree = tree;
            if (container == item) return;
            Style style = (template as HierarchicalDataTemplate)?.ItemContainerStyle ?? tree?.ItemContainerStyle;
            if (style != null)
            {
                container.ItemContainerStyle = style;
                if (container.Style == null) container.Style = style;
            }
            container.DataContext = item;
            if (template != null)
            {
                container.Header = template.Build(null, item, true);
                if (template is HierarchicalDataTemplate h)
                {
                    container.ItemTemplate = h.ItemTemplate ?? h;
                    if (h.ItemsSource != null) container.SetBinding(ItemsSourceProperty, h.ItemsSource);
                }
            }
            else
            {
                container.Header = item;
            }
        }

        protected virtual void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            SelectedItemChanged?.Invoke(this, e);
        }

        internal void OnItemSelected(TreeViewItem container)
        {
            TreeViewItem previous = selectedContainer;
            object old = SelectedItem;
            selectedContainer = container;
            if (previous != null && previous != container) previous.IsSelected = false;
            object item = ItemFor(container);
            SelectedItem = item;
            OnSelectedItemChanged(new RoutedPropertyChangedEventArgs<object>(old, item) { OriginalSource = this });
        }

        /// <summary>As in the Toolkit, removing the selected item from the root selects the first item, or nothing when none is left.</summary>
        internal override void OnItemsChanged()
        {
            TreeViewItem selected = selectedContainer;
            bool held = selected != null && ContainersList.Contains(selected);
            base.OnItemsChanged();
            if (!held || ContainersList.Contains(selected)) return;
            if (ContainersList.Count > 0) ((TreeViewItem)ContainersList[0]).IsSelected = true;
            else OnItemUnselected(selected);
        }

        internal void OnItemUnselected(TreeViewItem container)
        {
            if (selectedContainer != container) return;
            object old = SelectedItem;
            selectedContainer = null;
            SelectedItem = null;
            OnSelectedItemChanged(new RoutedPropertyChangedEventArgs<object>(old, null) { OriginalSource = this });
        }

        private static object ItemFor(TreeViewItem container)
        {
            ItemsControl owner = VisualTreeHelper.GetParent(container) as ItemsControl;
            object item = owner?.ItemForContainer(container);
            return item ?? container;
        }
    }

    /// <summary>The Toolkit's TreeView extensions src/ calls.</summary>
    public static class TreeViewExtensions
    {
        public static TreeViewItem GetContainerFromItem(this TreeView view, object item)
        {
            return Find(view, item);
        }

        private static TreeViewItem Find(ItemsControl parent, object item)
        {
            if (item == null) return null;
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is TreeViewItem found) return found;
            foreach (TreeViewItem child in parent.ContainersList.OfType<TreeViewItem>())
            {
                TreeViewItem inner = Find(child, item);
                if (inner != null) return inner;
            }
            return null;
        }
    }

    public class DataGridColumn : DependencyObject
    {
        public object Header { get; set; }
        public bool IsReadOnly { get; set; }
    }

    public class DataGridBoundColumn : DataGridColumn
    {
        public Binding Binding { get; set; }
    }

    public class DataGridTextColumn : DataGridBoundColumn { }

    public class DataGridRow : Control { }

    public class DataGridRowEventArgs : EventArgs
    {
        public DataGridRowEventArgs(DataGridRow row) { Row = row; }
        public DataGridRow Row { get; }
    }

    /// <summary>The SDK's DataGrid: each item is a row (its container), selection as in a ListBox.</summary>
    public class DataGrid : Selector
    {
        private readonly ObservableCollection<object> selectedItems = new ObservableCollection<object>();

        public ObservableCollection<DataGridColumn> Columns { get; } = new ObservableCollection<DataGridColumn>();
        /// <summary>
        /// No columns are ever generated here, whatever this is set to, so RowText only sees
        /// columns added to Columns by hand. The SDK's DataGrid adds a column for each public
        /// property of the items when this is true.
        /// </summary>
        public bool AutoGenerateColumns { get; set; } = true;
        public bool IsReadOnly { get; set; }
        public IList SelectedItems { get { return selectedItems; } }

        public event EventHandler<DataGridRowEventArgs> LoadingRow;

        internal override void OnSelectedItemsChanged(List<object> removed, List<object> added)
        {
            foreach (object r in removed) selectedItems.Remove(r);
            foreach (object a in added) if (!selectedItems.Contains(a)) selectedItems.Add(a);
        }

        /// <summary>
        /// Empty body: nothing scrolls here, unlike the SDK's DataGrid, which brings the row (and
        /// the column, when given) into view.
        /// </summary>
        public void ScrollIntoView(object item, DataGridColumn column) { }

        protected override DependencyObject GetContainerForItemOverride() { return new DataGridRow(); }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            DataGridRow row = (DataGridRow)element;
            row.DataContext = item;
            row.MouseLeftButtonDown += (s, e) => Select(item, true, false);
            LoadingRow?.Invoke(this, new DataGridRowEventArgs(row));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) { }

        /// <summary>What a row shows: each column's bound text.</summary>
        internal string RowText(object item)
        {
            return string.Join(" | ", Columns.OfType<DataGridBoundColumn>().Select(c => c.Binding?.Path == null ? item?.ToString() : Data.BindingExpression.GetMember(item, c.Binding.Path.Path)?.ToString()));
        }
    }

    public class PopulatingEventArgs : RoutedEventArgs
    {
        public PopulatingEventArgs(string parameter) { Parameter = parameter; }
        public string Parameter { get; }
        public bool Cancel { get; set; }
    }

    public delegate void PopulatingEventHandler(object sender, PopulatingEventArgs e);

    /// <summary>The Toolkit's AutoCompleteBox: a text box whose suggestions come from ItemsSource.</summary>
    public class AutoCompleteBox : Control
    {
        public static readonly DependencyProperty TextProperty = Dp.R<AutoCompleteBox, string>("Text", "", (d, e) => ((AutoCompleteBox)d).OnTextChanged());
        public static readonly DependencyProperty ItemsSourceProperty = Dp.R<AutoCompleteBox, IEnumerable>("ItemsSource");

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        public IEnumerable ItemsSource { get { return (IEnumerable)GetValue(ItemsSourceProperty); } set { SetValue(ItemsSourceProperty, value); } }
        public object SelectedItem { get; set; }
        public bool IsDropDownOpen { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        public event RoutedEventHandler TextChanged;
        public event PopulatingEventHandler Populating;
        /// <summary>
        /// Never raised here, and SelectedItem and IsDropDownOpen are plain properties that no code
        /// in this class changes. The Toolkit's AutoCompleteBox raises SelectionChanged when its
        /// selected item changes.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;

        private void OnTextChanged()
        {
            TextChanged?.Invoke(this, new RoutedEventArgs { OriginalSource = this });
            // Text changes only raise these two events. ItemsSource is never filtered and no
            // suggestions are offered here. The Toolkit's AutoCompleteBox filters ItemsSource
            // against the text itself unless a Populating handler sets Cancel.
            if (!string.IsNullOrEmpty(Text)) Populating?.Invoke(this, new PopulatingEventArgs(Text) { OriginalSource = this });
        }
    }
}
