// Stands in for Syncfusion.XForms.TreeView.SfTreeView, SelectionMode and ItemSelectionChangedEventArgs of the Syncfusion.Xamarin.SfTreeView package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;

namespace Syncfusion.XForms.TreeView
{
    public enum SelectionMode
    {
        None,
        Single,
        SingleDeselect,
        Multiple
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public ItemSelectionChangedEventArgs(IList<object> addedItems, IList<object> removedItems)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }

        public IList<object> RemovedItems { get; }
    }

    /// <summary>
    /// A tree of the items of <see cref="ItemsSource"/>, whose children are read from the property
    /// named <see cref="ChildPropertyName"/>. Each node is its item shown through
    /// <see cref="ItemTemplate"/>, with a +/- button when it has children; tapping a node selects
    /// it. Nodes start collapsed.
    /// </summary>
    public class SfTreeView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfTreeView), null,
                propertyChanged: (b, o, n) => ((SfTreeView)b).OnItemsSourceChanged(o, n));

        public static readonly BindableProperty ChildPropertyNameProperty =
            BindableProperty.Create(nameof(ChildPropertyName), typeof(string), typeof(SfTreeView), null, propertyChanged: Rebuild);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfTreeView), null, propertyChanged: Rebuild);

        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfTreeView), SelectionMode.Single);

        public static readonly BindableProperty SelectionBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfTreeView), Color.FromHex("#E4E4E4"), propertyChanged: Rebuild);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfTreeView), null, BindingMode.TwoWay, propertyChanged: Rebuild);

        private readonly StackLayout _nodes = new StackLayout { Spacing = 0 };
        private readonly HashSet<object> _expanded = new HashSet<object>();

        public SfTreeView()
        {
            Content = new ScrollView { Content = _nodes };
        }

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// The top-level items: a collection, or a single item shown as the one root.
        /// </summary>
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public string ChildPropertyName { get => (string)GetValue(ChildPropertyNameProperty); set => SetValue(ChildPropertyNameProperty, value); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

        public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        /// <summary>
        /// Rebuilds the nodes from the items, keeping which are expanded.
        /// </summary>
        public void RefreshView()
        {
            _nodes.Children.Clear();
            switch (ItemsSource)
            {
                case null:
                    return;
                case IEnumerable items when !(items is string):
                    foreach (var item in items)
                        AddNode(item, 0);
                    return;
                default:
                    AddNode(ItemsSource, 0);
                    return;
            }
        }

        private static void Rebuild(BindableObject bindable, object oldValue, object newValue) => ((SfTreeView)bindable).RefreshView();

        private void OnItemsSourceChanged(object oldItems, object newItems)
        {
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnItemsCollectionChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnItemsCollectionChanged;
            RefreshView();
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => RefreshView();

        private IEnumerable Children(object item)
        {
            if (item == null || string.IsNullOrEmpty(ChildPropertyName))
                return null;
            return item.GetType().GetRuntimeProperty(ChildPropertyName)?.GetValue(item) as IEnumerable;
        }

        private void AddNode(object item, int level)
        {
            var children = Children(item)?.Cast<object>().ToList();
            var hasChildren = children != null && children.Count > 0;
            var expanded = _expanded.Contains(item);

            var row = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(level * 20, 0, 0, 0), BindingContext = item };
            if (hasChildren)
            {
                var expander = new Button { Text = expanded ? "-" : "+", WidthRequest = 40 };
                expander.Clicked += (s, e) =>
                {
                    if (!_expanded.Remove(item))
                        _expanded.Add(item);
                    RefreshView();
                };
                row.Children.Add(expander);
            }

            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var content = template?.CreateContent();
            var view = (content is ViewCell cell ? cell.View : content as View) ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            view.HorizontalOptions = LayoutOptions.FillAndExpand;
            row.Children.Add(view);

            if (Equals(SelectedItem, item))
                row.BackgroundColor = SelectionBackgroundColor;

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => OnNodeTapped(item);
            row.GestureRecognizers.Add(tap);
            _nodes.Children.Add(row);

            if (hasChildren && expanded)
                foreach (var child in children)
                    AddNode(child, level + 1);
        }

        private void OnNodeTapped(object item)
        {
            var previous = SelectedItem;
            switch (SelectionMode)
            {
                case SelectionMode.None:
                    return;
                case SelectionMode.SingleDeselect when Equals(previous, item):
                    SelectedItem = null;
                    SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs(new List<object>(), new List<object> { item }));
                    return;
                // Multiple also lands in this branch, so this stub keeps one SelectedItem and each
                // tap replaces it, unlike Syncfusion's SfTreeView, where Multiple adds each tapped
                // node to SelectedItems beside those already selected.
                default:
                    if (Equals(previous, item))
                        return;
                    SelectedItem = item;
                    SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs(
                        new List<object> { item },
                        previous == null ? new List<object>() : new List<object> { previous }));
                    return;
            }
        }
    }
}
