// Stands in for Syncfusion.ListView.XForms.SfListView of the Syncfusion.Xamarin.SfListView package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    /// <summary>
    /// A list built from Xamarin.Forms views: a header from <see cref="HeaderTemplate"/>, one row
    /// per item of <see cref="ItemsSource"/> (as filtered and sorted by <see cref="DataSource"/>)
    /// made from <see cref="ItemTemplate"/> and bound to its item, the <see cref="EmptyView"/> when
    /// there are none, and a Load More button when more can be loaded. Rows are tapped to select;
    /// with swiping allowed, each row sits in a <see cref="SwipeView"/> that reveals the swipe
    /// template. Pull to refresh wraps the list in a <see cref="RefreshView"/>.
    /// </summary>
    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(SfListView), null,
                propertyChanged: (b, o, n) => ((SfListView)b).DataSource.Source = (IEnumerable)n);

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: Rebuild);

        public static readonly BindableProperty HeaderTemplateProperty =
            BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: Rebuild);

        public static readonly BindableProperty EmptyViewProperty =
            BindableProperty.Create(nameof(EmptyView), typeof(object), typeof(SfListView), null, propertyChanged: Rebuild);

        public static readonly BindableProperty RightSwipeTemplateProperty =
            BindableProperty.Create(nameof(RightSwipeTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: Rebuild);

        public static readonly BindableProperty SwipeContentTemplateProperty =
            BindableProperty.Create(nameof(SwipeContentTemplate), typeof(DataTemplate), typeof(SfListView), null, propertyChanged: Rebuild);

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfListView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfListView)b).OnSelectedItemChanged(n));

        public static readonly BindableProperty SelectedItemsProperty =
            BindableProperty.Create(nameof(SelectedItems), typeof(ObservableCollection<object>), typeof(SfListView), null, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfListView)b).OnSelectedItemsChanged((ObservableCollection<object>)o, (ObservableCollection<object>)n),
                defaultValueCreator: b => new ObservableCollection<object>());

        public static readonly BindableProperty SelectionModeProperty =
            BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(SfListView), SelectionMode.Single);

        public static readonly BindableProperty SelectionBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectionBackgroundColor), typeof(Color), typeof(SfListView), Color.FromHex("#E4E4E4"),
                propertyChanged: (b, o, n) => ((SfListView)b).UpdateSelectionVisuals());

        public static readonly BindableProperty SelectionChangedCommandProperty =
            BindableProperty.Create(nameof(SelectionChangedCommand), typeof(ICommand), typeof(SfListView), null);

        public static readonly BindableProperty SelectionChangedCommandParameterProperty =
            BindableProperty.Create(nameof(SelectionChangedCommandParameter), typeof(object), typeof(SfListView), null);

        public static readonly BindableProperty AutoFitModeProperty =
            BindableProperty.Create(nameof(AutoFitMode), typeof(AutoFitMode), typeof(SfListView), AutoFitMode.None, propertyChanged: Rebuild);

        public static readonly BindableProperty ItemSizeProperty =
            BindableProperty.Create(nameof(ItemSize), typeof(double), typeof(SfListView), 40d, propertyChanged: Rebuild);

        public static readonly BindableProperty AllowSwipingProperty =
            BindableProperty.Create(nameof(AllowSwiping), typeof(bool), typeof(SfListView), false, propertyChanged: Rebuild);

        public static readonly BindableProperty AllowSwipeProperty =
            BindableProperty.Create(nameof(AllowSwipe), typeof(bool), typeof(SfListView), false, propertyChanged: Rebuild);

        public static readonly BindableProperty SwipeOffsetProperty =
            BindableProperty.Create(nameof(SwipeOffset), typeof(double), typeof(SfListView), 100d, propertyChanged: Rebuild);

        public static readonly BindableProperty SwipeThresholdProperty =
            BindableProperty.Create(nameof(SwipeThreshold), typeof(double), typeof(SfListView), 0d, propertyChanged: Rebuild);

        public static readonly BindableProperty ItemStartSwipeCommandProperty =
            BindableProperty.Create(nameof(ItemStartSwipeCommand), typeof(ICommand), typeof(SfListView), null);

        public static readonly BindableProperty ItemEndSwipeCommandProperty =
            BindableProperty.Create(nameof(ItemEndSwipeCommand), typeof(ICommand), typeof(SfListView), null);

        public static readonly BindableProperty IsPullToRefreshEnabledProperty =
            BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(SfListView), false,
                propertyChanged: (b, o, n) => ((SfListView)b).UpdateContent());

        public static readonly BindableProperty PullToRefreshCommandProperty =
            BindableProperty.Create(nameof(PullToRefreshCommand), typeof(ICommand), typeof(SfListView), null);

        public static readonly BindableProperty LoadMoreOptionProperty =
            BindableProperty.Create(nameof(LoadMoreOption), typeof(LoadMoreOption), typeof(SfListView), LoadMoreOption.None, propertyChanged: Rebuild);

        public static readonly BindableProperty LoadMoreCommandProperty =
            BindableProperty.Create(nameof(LoadMoreCommand), typeof(ICommand), typeof(SfListView), null, propertyChanged: Rebuild);

        public static readonly BindableProperty IsScrollBarVisibleProperty =
            BindableProperty.Create(nameof(IsScrollBarVisible), typeof(bool), typeof(SfListView), true,
                propertyChanged: (b, o, n) => ((SfListView)b)._scrollView.VerticalScrollBarVisibility = (bool)n ? ScrollBarVisibility.Default : ScrollBarVisibility.Never);

        public static readonly BindableProperty ScrollBarThicknessProperty =
            BindableProperty.Create(nameof(ScrollBarThickness), typeof(double), typeof(SfListView), 0d);

        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(nameof(Color), typeof(Color), typeof(SfListView), Color.Default,
                propertyChanged: (b, o, n) => ((SfListView)b).VisualContainer.BackgroundColor = (Color)n);

        private readonly ExtendedScrollView _scrollView;
        private readonly RefreshView _refreshView;
        private readonly List<View> _rows = new List<View>();
        private bool _updatingSelection;

        public SfListView()
        {
            _scrollView = new ExtendedScrollView();
            VisualContainer = new VisualContainer(_scrollView);
            _scrollView.Content = VisualContainer;
            _refreshView = new RefreshView();
            _refreshView.Command = new Command(OnPullToRefresh);

            DataSource = new Syncfusion.DataSource.DataSource();
            DataSource.DisplayItemsChanged += (s, e) => RefreshView();

            UpdateContent();
            OnSelectedItemsChanged(null, SelectedItems);
        }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public event EventHandler<ItemAppearingEventArgs> ItemAppearing;

        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;

        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        /// <summary>
        /// The filtered and sorted view of <see cref="ItemsSource"/> that the rows show.
        /// </summary>
        public Syncfusion.DataSource.DataSource DataSource { get; }

        /// <summary>
        /// The panel of rows, inside the list's scroll viewer.
        /// </summary>
        public VisualContainer VisualContainer { get; }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }

        public object EmptyView { get => GetValue(EmptyViewProperty); set => SetValue(EmptyViewProperty, value); }

        /// <summary>
        /// Shown beside a row swiped to the left.
        /// </summary>
        public DataTemplate RightSwipeTemplate { get => (DataTemplate)GetValue(RightSwipeTemplateProperty); set => SetValue(RightSwipeTemplateProperty, value); }

        /// <summary>
        /// The swipe actions of a row, used when no <see cref="RightSwipeTemplate"/> is given.
        /// </summary>
        public DataTemplate SwipeContentTemplate { get => (DataTemplate)GetValue(SwipeContentTemplateProperty); set => SetValue(SwipeContentTemplateProperty, value); }

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public ObservableCollection<object> SelectedItems { get => (ObservableCollection<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

        public Color SelectionBackgroundColor { get => (Color)GetValue(SelectionBackgroundColorProperty); set => SetValue(SelectionBackgroundColorProperty, value); }

        /// <summary>
        /// Run after each selection change, with <see cref="SelectionChangedCommandParameter"/>
        /// when one is set and the change's <see cref="ItemSelectionChangedEventArgs"/> otherwise.
        /// </summary>
        public ICommand SelectionChangedCommand { get => (ICommand)GetValue(SelectionChangedCommandProperty); set => SetValue(SelectionChangedCommandProperty, value); }

        public object SelectionChangedCommandParameter { get => GetValue(SelectionChangedCommandParameterProperty); set => SetValue(SelectionChangedCommandParameterProperty, value); }

        /// <summary>
        /// None gives every row the height <see cref="ItemSize"/>; the other modes size rows to
        /// their content.
        /// </summary>
        public AutoFitMode AutoFitMode { get => (AutoFitMode)GetValue(AutoFitModeProperty); set => SetValue(AutoFitModeProperty, value); }

        public double ItemSize { get => (double)GetValue(ItemSizeProperty); set => SetValue(ItemSizeProperty, value); }

        public bool AllowSwiping { get => (bool)GetValue(AllowSwipingProperty); set => SetValue(AllowSwipingProperty, value); }

        /// <summary>
        /// Allows swiping, as <see cref="AllowSwiping"/> does.
        /// </summary>
        public bool AllowSwipe { get => (bool)GetValue(AllowSwipeProperty); set => SetValue(AllowSwipeProperty, value); }

        /// <summary>
        /// Width of the swipe actions revealed beside a row.
        /// </summary>
        public double SwipeOffset { get => (double)GetValue(SwipeOffsetProperty); set => SetValue(SwipeOffsetProperty, value); }

        /// <summary>
        /// How far a row must be swiped before its actions stay open; 0 leaves it to the swipe view.
        /// </summary>
        public double SwipeThreshold { get => (double)GetValue(SwipeThresholdProperty); set => SetValue(SwipeThresholdProperty, value); }

        /// <summary>
        /// Run with the item when a swipe of its row starts and is not cancelled.
        /// </summary>
        public ICommand ItemStartSwipeCommand { get => (ICommand)GetValue(ItemStartSwipeCommandProperty); set => SetValue(ItemStartSwipeCommandProperty, value); }

        /// <summary>
        /// Run with the item when a swipe of its row ends.
        /// </summary>
        public ICommand ItemEndSwipeCommand { get => (ICommand)GetValue(ItemEndSwipeCommandProperty); set => SetValue(ItemEndSwipeCommandProperty, value); }

        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }

        public ICommand PullToRefreshCommand { get => (ICommand)GetValue(PullToRefreshCommandProperty); set => SetValue(PullToRefreshCommandProperty, value); }

        /// <summary>
        /// Any option but None shows a Load More button after the last row while
        /// <see cref="LoadMoreCommand"/> can run; the command gets the list as its parameter.
        /// </summary>
        public LoadMoreOption LoadMoreOption { get => (LoadMoreOption)GetValue(LoadMoreOptionProperty); set => SetValue(LoadMoreOptionProperty, value); }

        public ICommand LoadMoreCommand { get => (ICommand)GetValue(LoadMoreCommandProperty); set => SetValue(LoadMoreCommandProperty, value); }

        public bool IsScrollBarVisible { get => (bool)GetValue(IsScrollBarVisibleProperty); set => SetValue(IsScrollBarVisibleProperty, value); }

        public double ScrollBarThickness { get => (double)GetValue(ScrollBarThicknessProperty); set => SetValue(ScrollBarThicknessProperty, value); }

        /// <summary>
        /// Colour behind the rows.
        /// </summary>
        public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

        /// <summary>
        /// Closes every open swipe.
        /// </summary>
        public void ResetSwipe(bool animate = true)
        {
            // The animate argument is ignored here: each open swipe view is closed and marked shut
            // at once, whereas the package animates the swipe back when animate is true.
            foreach (var swipeView in _rows.OfType<SwipeView>())
            {
                swipeView.Close();
                ((ISwipeViewController)swipeView).IsOpen = false;
            }
        }

        /// <summary>
        /// Scrolls the rows to the given vertical offset.
        /// </summary>
        public void ScrollTo(double scrollY, bool animate)
        {
            ((IScrollViewController)_scrollView).SetScrolledPosition(0, Math.Max(0, scrollY));
        }

        /// <summary>
        /// Rebuilds the rows from index <paramref name="startIndex"/> to <paramref name="endIndex"/>;
        /// -1 for both rebuilds every row.
        /// </summary>
        public void RefreshListViewItem(int startIndex = -1, int endIndex = -1, bool canReload = false)
        {
            var items = DataSource.DisplayItems;
            if (startIndex < 0 || endIndex < 0 || _rows.Count != items.Count)
            {
                RefreshView();
                return;
            }

            for (var i = Math.Max(0, startIndex); i <= Math.Min(endIndex, items.Count - 1); i++)
            {
                var position = VisualContainer.Children.IndexOf(_rows[i]);
                var row = CreateRow(items[i], i);
                _rows[i] = row;
                VisualContainer.Children[position] = row;
                // Each rebuilt row raises ItemAppearing right away, whether or not it is in view,
                // unlike the package, which raises it only as a row comes on screen.
                ItemAppearing?.Invoke(this, new ItemAppearingEventArgs(items[i], i));
            }
        }

        /// <summary>
        /// Rebuilds the whole list from its items.
        /// </summary>
        public void RefreshView()
        {
            // Unlike the package, which creates only the rows in view and reuses them while
            // scrolling, this stub builds a view for every item at once and stacks them all in one
            // panel.
            VisualContainer.Children.Clear();
            _rows.Clear();

            if (HeaderTemplate != null)
            {
                var header = CreateFromTemplate(HeaderTemplate, null);
                if (header != null)
                    VisualContainer.Children.Add(header);
            }

            var items = DataSource.DisplayItems;
            for (var i = 0; i < items.Count; i++)
            {
                var row = CreateRow(items[i], i);
                _rows.Add(row);
                VisualContainer.Children.Add(row);
            }

            if (items.Count == 0 && EmptyView != null)
            {
                VisualContainer.Children.Add(EmptyView as View ?? new Label { Text = EmptyView.ToString() });
            }

            // Every option other than None adds the same tappable Load More button here, so Auto
            // and AutoOnScroll act as Manual does; in the package those two load more items
            // without a tap once the list is scrolled to its end.
            if (LoadMoreOption != LoadMoreOption.None && LoadMoreCommand != null)
            {
                VisualContainer.Children.Add(new Button { Text = "Load More", Command = LoadMoreCommand, CommandParameter = this });
            }

            // ItemAppearing is raised for every item each time the list is rebuilt, not when a row
            // scrolls into view as the package raises it.
            for (var i = 0; i < items.Count; i++)
                ItemAppearing?.Invoke(this, new ItemAppearingEventArgs(items[i], i));
        }

        private static void Rebuild(BindableObject bindable, object oldValue, object newValue)
        {
            ((SfListView)bindable).RefreshView();
        }

        private void UpdateContent()
        {
            if (IsPullToRefreshEnabled)
            {
                _refreshView.Content = _scrollView;
                Content = _refreshView;
            }
            else
            {
                _refreshView.Content = null;
                Content = _scrollView;
            }
        }

        private void OnPullToRefresh()
        {
            try
            {
                var command = PullToRefreshCommand;
                if (command != null && command.CanExecute(null))
                    command.Execute(null);
            }
            finally
            {
                _refreshView.IsRefreshing = false;
            }
        }

        private View CreateFromTemplate(DataTemplate template, object item)
        {
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            var content = template?.CreateContent();
            var view = content is ViewCell cell ? cell.View : content as View;
            if (view != null && item != null)
                view.BindingContext = item;
            return view;
        }

        private View CreateRow(object item, int index)
        {
            var content = CreateFromTemplate(ItemTemplate, item) ?? new Label { Text = item?.ToString() };
            var row = new ListViewItem(item, index) { Content = content, BindingContext = item };
            if (AutoFitMode == AutoFitMode.None && ItemSize > 0)
                row.HeightRequest = ItemSize;

            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => OnItemTapped(item);
            row.GestureRecognizers.Add(tap);
            ApplySelectionVisual(row);

            var swipeTemplate = RightSwipeTemplate ?? SwipeContentTemplate;
            if (!(AllowSwiping || AllowSwipe) || swipeTemplate == null)
                return row;

            var actions = CreateFromTemplate(swipeTemplate, item);
            if (actions == null)
                return row;

            var swipeItem = new SwipeItemView { Content = actions, WidthRequest = SwipeOffset, BindingContext = item };
            var swipeItems = new SwipeItems { Mode = SwipeMode.Reveal, SwipeBehaviorOnInvoked = SwipeBehaviorOnInvoked.Close };
            swipeItems.Add(swipeItem);
            var swipeView = new SwipeView { Content = row, RightItems = swipeItems, BindingContext = item };
            if (SwipeThreshold > 0)
                swipeView.Threshold = SwipeThreshold;

            swipeView.SwipeStarted += (s, e) =>
            {
                var direction = e.SwipeDirection == Xamarin.Forms.SwipeDirection.Right ? SwipeDirection.Right : SwipeDirection.Left;
                var args = new SwipeStartedEventArgs(item, index, direction);
                SwipeStarted?.Invoke(this, args);
                if (args.Cancel)
                {
                    swipeView.Close();
                    ((ISwipeViewController)swipeView).IsOpen = false;
                    return;
                }
                if (ItemStartSwipeCommand != null && ItemStartSwipeCommand.CanExecute(item))
                    ItemStartSwipeCommand.Execute(item);
            };
            swipeView.SwipeEnded += (s, e) =>
            {
                var direction = e.SwipeDirection == Xamarin.Forms.SwipeDirection.Right ? SwipeDirection.Right : SwipeDirection.Left;
                SwipeEnded?.Invoke(this, new SwipeEndedEventArgs(item, index, direction));
                if (ItemEndSwipeCommand != null && ItemEndSwipeCommand.CanExecute(item))
                    ItemEndSwipeCommand.Execute(item);
            };
            return swipeView;
        }

        private void OnItemTapped(object item)
        {
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(item));

            var selected = SelectedItems ?? new ObservableCollection<object>();
            var isSelected = selected.Any(x => Equals(x, item));
            switch (SelectionMode)
            {
                case SelectionMode.Single:
                    if (!isSelected)
                        ChangeSelection(new List<object> { item }, selected.ToList());
                    break;
                case SelectionMode.SingleDeselect:
                    if (isSelected)
                        ChangeSelection(new List<object>(), selected.ToList());
                    else
                        ChangeSelection(new List<object> { item }, selected.ToList());
                    break;
                case SelectionMode.Multiple:
                    if (isSelected)
                        ChangeSelection(new List<object>(), selected.Where(x => Equals(x, item)).ToList());
                    else
                        ChangeSelection(new List<object> { item }, new List<object>());
                    break;
            }
        }

        private void ChangeSelection(List<object> added, List<object> removed)
        {
            _updatingSelection = true;
            try
            {
                if (SelectedItems == null)
                    SelectedItems = new ObservableCollection<object>();
                foreach (var item in removed)
                    SelectedItems.Remove(item);
                foreach (var item in added)
                    SelectedItems.Add(item);
                SelectedItem = added.Count > 0 ? added.Last() : SelectedItems.LastOrDefault();
            }
            finally
            {
                _updatingSelection = false;
            }
            UpdateSelectionVisuals();

            var args = new ItemSelectionChangedEventArgs(added, removed);
            SelectionChanged?.Invoke(this, args);
            var command = SelectionChangedCommand;
            if (command != null)
            {
                var parameter = IsSet(SelectionChangedCommandParameterProperty) ? SelectionChangedCommandParameter : args;
                if (command.CanExecute(parameter))
                    command.Execute(parameter);
            }
        }

        private void OnSelectedItemChanged(object item)
        {
            if (_updatingSelection)
                return;
            _updatingSelection = true;
            try
            {
                // Set from outside (a binding): the item becomes the only selection.
                var selected = SelectedItems;
                if (selected != null)
                {
                    selected.Clear();
                    if (item != null)
                        selected.Add(item);
                }
            }
            finally
            {
                _updatingSelection = false;
            }
            UpdateSelectionVisuals();
        }

        private void OnSelectedItemsChanged(ObservableCollection<object> oldItems, ObservableCollection<object> newItems)
        {
            if (oldItems != null)
                oldItems.CollectionChanged -= OnSelectedItemsCollectionChanged;
            if (newItems != null)
                newItems.CollectionChanged += OnSelectedItemsCollectionChanged;
            UpdateSelectionVisuals();
        }

        private void OnSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateSelectionVisuals();
        }

        private void UpdateSelectionVisuals()
        {
            foreach (var row in _rows)
            {
                var item = row is SwipeView swipeView ? swipeView.Content as ListViewItem : row as ListViewItem;
                if (item != null)
                    ApplySelectionVisual(item);
            }
        }

        private void ApplySelectionVisual(ListViewItem row)
        {
            var selected = SelectedItems;
            var isSelected = selected != null && selected.Any(x => Equals(x, row.ItemData));
            row.BackgroundColor = isSelected ? SelectionBackgroundColor : Color.Default;
        }
    }
}
