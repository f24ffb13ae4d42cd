// Stands in for Syncfusion.XForms.Accordion.SfAccordion, AccordionItem, ExpandMode and Syncfusion.XForms.Expander.IconPosition of the Syncfusion.Xamarin.Expander package.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Expander
{
    public enum IconPosition
    {
        Leading,
        Trailing
    }
}

namespace Syncfusion.XForms.Accordion
{
    using Syncfusion.XForms.Expander;

    public enum ExpandMode
    {
        Single,
        Multiple,
        SingleOrNone,
        MultipleOrNone
    }

    /// <summary>
    /// One section of an accordion: a header button that expands or collapses it, and the
    /// content shown while expanded.
    /// </summary>
    public class AccordionItem : StackLayout
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(AccordionItem), null, propertyChanged: Rebuild);

        public static readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(AccordionItem), null, propertyChanged: Rebuild);

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(AccordionItem), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((AccordionItem)b).OnIsExpandedChanged());

        private readonly Button _toggle = new Button();

        public AccordionItem()
        {
            Spacing = 0;
            _toggle.Clicked += (s, e) => IsExpanded = !IsExpanded;
            Rebuild(this, null, null);
        }

        public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

        internal IconPosition IconPosition { get; set; }

        internal SfAccordion Accordion { get; set; }

        internal static void Rebuild(BindableObject bindable, object oldValue, object newValue)
        {
            var item = (AccordionItem)bindable;
            item.Children.Clear();
            var header = new StackLayout { Orientation = StackOrientation.Horizontal };
            if (item.IconPosition == IconPosition.Leading)
                header.Children.Add(item._toggle);
            if (item.Header != null)
            {
                item.Header.HorizontalOptions = LayoutOptions.FillAndExpand;
                header.Children.Add(item.Header);
            }
            if (item.IconPosition == IconPosition.Trailing)
                header.Children.Add(item._toggle);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => item.IsExpanded = !item.IsExpanded;
            header.GestureRecognizers.Add(tap);
            item.Children.Add(header);
            if (item.Content != null)
                item.Children.Add(item.Content);
            item.ShowExpanded();
        }

        private void OnIsExpandedChanged()
        {
            ShowExpanded();
            Accordion?.OnItemExpandedChanged(this);
        }

        private void ShowExpanded()
        {
            _toggle.Text = IsExpanded ? "-" : "+";
            if (Content != null)
                Content.IsVisible = IsExpanded;
        }
    }

    /// <summary>
    /// Sections stacked one under another, each expanding on its own; with a single expand mode,
    /// expanding one collapses the others.
    /// </summary>
    public class SfAccordion : ContentView
    {
        public static readonly BindableProperty ExpandModeProperty =
            BindableProperty.Create(nameof(ExpandMode), typeof(ExpandMode), typeof(SfAccordion), ExpandMode.Single);

        public static readonly BindableProperty HeaderIconPositionProperty =
            BindableProperty.Create(nameof(HeaderIconPosition), typeof(IconPosition), typeof(SfAccordion), IconPosition.Trailing,
                propertyChanged: (b, o, n) =>
                {
                    foreach (var item in ((SfAccordion)b).Items)
                    {
                        item.IconPosition = (IconPosition)n;
                        AccordionItem.Rebuild(item, null, null);
                    }
                });

        private readonly StackLayout _panel = new StackLayout { Spacing = 0 };

        public SfAccordion()
        {
            Items = new ObservableCollection<AccordionItem>();
            Items.CollectionChanged += OnItemsChanged;
            Content = new ScrollView { Content = _panel };
        }

        public ObservableCollection<AccordionItem> Items { get; }

        public ExpandMode ExpandMode { get => (ExpandMode)GetValue(ExpandModeProperty); set => SetValue(ExpandModeProperty, value); }

        public IconPosition HeaderIconPosition { get => (IconPosition)GetValue(HeaderIconPositionProperty); set => SetValue(HeaderIconPositionProperty, value); }

        internal void OnItemExpandedChanged(AccordionItem changed)
        {
            // Single and SingleOrNone are handled alike here, and so are Multiple and
            // MultipleOrNone. An expanded item can always be collapsed by tapping it, and no item
            // starts expanded. In Syncfusion's accordion, by contrast, the Single and Multiple
            // modes keep at least one item expanded.
            if (!changed.IsExpanded || (ExpandMode != ExpandMode.Single && ExpandMode != ExpandMode.SingleOrNone))
                return;
            foreach (var other in Items.Where(x => x != changed && x.IsExpanded))
                other.IsExpanded = false;
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (AccordionItem item in e.OldItems)
                    item.Accordion = null;
            _panel.Children.Clear();
            foreach (var item in Items)
            {
                item.Accordion = this;
                if (item.IconPosition != HeaderIconPosition)
                {
                    item.IconPosition = HeaderIconPosition;
                    AccordionItem.Rebuild(item, null, null);
                }
                _panel.Children.Add(item);
            }
        }
    }
}
