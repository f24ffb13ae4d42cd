// Stands in for Syncfusion.XForms.TabView.SfTabView, SfTabItem, TabItemCollection, TabWidthMode and the tab events of the Syncfusion.Xamarin.SfTabView package.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public enum TabWidthMode
    {
        Default,
        Item
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(int oldIndex, int newIndex, string name)
        {
            OldIndex = oldIndex;
            NewIndex = newIndex;
            Name = name;
        }

        /// <summary>
        /// The index of the tab now selected.
        /// </summary>
        public int Index => NewIndex;

        public int OldIndex { get; }

        public int NewIndex { get; }

        public string Name { get; }
    }

    public class TabTappedEventArgs : EventArgs
    {
        public TabTappedEventArgs(int oldIndex, int newIndex)
        {
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public int OldIndex { get; }

        public int NewIndex { get; }
    }

    /// <summary>
    /// One tab: its header title and the content shown while it is selected.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class SfTabItem : BindableObject
    {
        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(nameof(Title), typeof(string), typeof(SfTabItem), string.Empty);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(SfTabItem), null);

        public static readonly BindableProperty SelectionColorProperty =
            BindableProperty.Create(nameof(SelectionColor), typeof(Color), typeof(SfTabItem), Color.Default);

        public static readonly BindableProperty TitleFontColorProperty =
            BindableProperty.Create(nameof(TitleFontColor), typeof(Color), typeof(SfTabItem), Color.Default);

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public Color SelectionColor { get => (Color)GetValue(SelectionColorProperty); set => SetValue(SelectionColorProperty, value); }

        public Color TitleFontColor { get => (Color)GetValue(TitleFontColorProperty); set => SetValue(TitleFontColorProperty, value); }
    }

    public class TabItemCollection : ObservableCollection<SfTabItem>
    {
    }

    /// <summary>
    /// Tabs: a header row with a button per tab and, below it, the selected tab's content.
    /// Tapping a header raises <see cref="TabItemTapped"/> and selects the tab; each change of
    /// <see cref="SelectedIndex"/> raises <see cref="SelectionChanged"/>. The tab items take the
    /// tab view's binding context.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class SfTabView : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfTabView)b).OnSelectedIndexChanged((int)o, (int)n));

        /// <summary>
        /// VisibleHeaderCount is only stored in this stub and the header layout never reads it,
        /// unlike Syncfusion's SfTabView, where it sets how many headers share the visible width of
        /// the header row.
        /// </summary>
        public static readonly BindableProperty VisibleHeaderCountProperty =
            BindableProperty.Create(nameof(VisibleHeaderCount), typeof(int), typeof(SfTabView), -1);

        /// <summary>
        /// TabWidthMode is also only stored here and every header button takes the width of its
        /// title, whereas in Syncfusion's SfTabView the mode decides how the header widths are laid
        /// out.
        /// </summary>
        public static readonly BindableProperty TabWidthModeProperty =
            BindableProperty.Create(nameof(TabWidthMode), typeof(TabWidthMode), typeof(SfTabView), TabWidthMode.Default);

        private readonly StackLayout _headers = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
        private readonly ContentView _body = new ContentView();

        public SfTabView()
        {
            Items = new TabItemCollection();
            Items.CollectionChanged += OnItemsChanged;
            Content = new StackLayout
            {
                Spacing = 0,
                Children = { new ScrollView { Orientation = ScrollOrientation.Horizontal, Content = _headers }, _body }
            };
        }

        public event EventHandler<TabTappedEventArgs> TabItemTapped;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public TabItemCollection Items { get; }

        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        /// <summary>
        /// How many headers share the width; -1 fits them to their titles.
        /// </summary>
        public int VisibleHeaderCount { get => (int)GetValue(VisibleHeaderCountProperty); set => SetValue(VisibleHeaderCountProperty, value); }

        public TabWidthMode TabWidthMode { get => (TabWidthMode)GetValue(TabWidthModeProperty); set => SetValue(TabWidthModeProperty, value); }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var item in Items)
                SetInheritedBindingContext(item, BindingContext);
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (SfTabItem item in e.OldItems)
                    item.PropertyChanged -= OnItemPropertyChanged;
            if (e.NewItems != null)
                foreach (SfTabItem item in e.NewItems)
                {
                    item.PropertyChanged += OnItemPropertyChanged;
                    SetInheritedBindingContext(item, BindingContext);
                }
            BuildHeaders();
            ShowSelected();
        }

        private void OnItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == SfTabItem.ContentProperty.PropertyName)
                ShowSelected();
            else
                BuildHeaders();
        }

        private void BuildHeaders()
        {
            _headers.Children.Clear();
            for (var i = 0; i < Items.Count; i++)
            {
                var index = i;
                var header = new Button { BindingContext = Items[i] };
                header.SetBinding(Button.TextProperty, nameof(SfTabItem.Title));
                header.Clicked += (s, e) =>
                {
                    TabItemTapped?.Invoke(this, new TabTappedEventArgs(SelectedIndex, index));
                    SelectedIndex = index;
                };
                _headers.Children.Add(header);
            }
            StyleHeaders();
        }

        private void StyleHeaders()
        {
            var headers = _headers.Children.OfType<Button>().ToList();
            for (var i = 0; i < headers.Count && i < Items.Count; i++)
            {
                var selected = i == SelectedIndex;
                headers[i].TextColor = selected ? Items[i].SelectionColor : Items[i].TitleFontColor;
                headers[i].FontAttributes = selected ? FontAttributes.Bold : FontAttributes.None;
            }
        }

        private void ShowSelected()
        {
            var index = SelectedIndex;
            if (index < 0 || index >= Items.Count || Items[index].Content == null)
            {
                _body.Content = null;
                return;
            }

            // The content takes its tab item's binding context, which follows the tab view's
            // unless the item is given its own.
            var item = Items[index];
            var page = new ContentView { Content = item.Content };
            page.SetBinding(BindingContextProperty, new Binding(nameof(BindingContext), source: item));
            _body.Content = page;
        }

        private void OnSelectedIndexChanged(int oldIndex, int newIndex)
        {
            StyleHeaders();
            ShowSelected();
            var name = newIndex >= 0 && newIndex < Items.Count ? Items[newIndex].Title : null;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(oldIndex, newIndex, name));
        }
    }
}
