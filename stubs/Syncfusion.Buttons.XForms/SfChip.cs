// Stands in for Syncfusion.XForms.Buttons.SfChip, SfChipGroup and SfChipsType of the Syncfusion.Xamarin.Buttons package.
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum SfChipsType
    {
        Input,
        Choice,
        Filter,
        Action
    }

    /// <summary>
    /// A small rounded button that can show a selection indicator.
    /// </summary>
    public class SfChip : Button
    {
        public static readonly BindableProperty ShowSelectionIndicatorProperty =
            BindableProperty.Create(nameof(ShowSelectionIndicator), typeof(bool), typeof(SfChip), false);

        public static readonly BindableProperty SelectionIndicatorColorProperty =
            BindableProperty.Create(nameof(SelectionIndicatorColor), typeof(Color), typeof(SfChip), Color.Default);

        public bool ShowSelectionIndicator
        {
            get { return (bool)GetValue(ShowSelectionIndicatorProperty); }
            set { SetValue(ShowSelectionIndicatorProperty, value); }
        }

        public Color SelectionIndicatorColor
        {
            get { return (Color)GetValue(SelectionIndicatorColorProperty); }
            set { SetValue(SelectionIndicatorColorProperty, value); }
        }
    }

    /// <summary>
    /// A group of chips laid out by <see cref="ChipLayout"/>. Chips given in <see cref="Items"/>
    /// are placed in the layout as they are; other items become chips showing their text.
    /// </summary>
    public class SfChipGroup : ContentView
    {
        public static readonly BindableProperty ItemsProperty =
            BindableProperty.Create(nameof(Items), typeof(IEnumerable), typeof(SfChipGroup), null,
                propertyChanged: (b, o, n) => ((SfChipGroup)b).OnItemsChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty TypeProperty =
            BindableProperty.Create(nameof(Type), typeof(SfChipsType), typeof(SfChipGroup), SfChipsType.Input);

        public static readonly BindableProperty ChipBorderWidthProperty =
            BindableProperty.Create(nameof(ChipBorderWidth), typeof(double), typeof(SfChipGroup), 0d, propertyChanged: (b, o, n) => ((SfChipGroup)b).BuildChips());

        public static readonly BindableProperty ChipLayoutProperty =
            BindableProperty.Create(nameof(ChipLayout), typeof(Layout<View>), typeof(SfChipGroup), null,
                propertyChanged: (b, o, n) => ((SfChipGroup)b).OnChipLayoutChanged((Layout<View>)o),
                defaultValueCreator: b => new FlexLayout { Wrap = FlexWrap.Wrap });

        public SfChipGroup()
        {
            Content = ChipLayout;
        }

        public IEnumerable Items { get => (IEnumerable)GetValue(ItemsProperty); set => SetValue(ItemsProperty, value); }

        public SfChipsType Type { get => (SfChipsType)GetValue(TypeProperty); set => SetValue(TypeProperty, value); }

        public double ChipBorderWidth { get => (double)GetValue(ChipBorderWidthProperty); set => SetValue(ChipBorderWidthProperty, value); }

        public Layout<View> ChipLayout { get => (Layout<View>)GetValue(ChipLayoutProperty); set => SetValue(ChipLayoutProperty, value); }

        private void OnChipLayoutChanged(Layout<View> oldLayout)
        {
            oldLayout?.Children.Clear();
            Content = ChipLayout;
            BuildChips();
        }

        private void OnItemsChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnItemsCollectionChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnItemsCollectionChanged;
            BuildChips();
        }

        private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => BuildChips();

        private void BuildChips()
        {
            var layout = ChipLayout;
            if (layout == null)
                return;
            layout.Children.Clear();
            if (Items == null)
                return;
            foreach (var item in Items)
            {
                var chip = item as SfChip ?? new SfChip { Text = item?.ToString(), BorderWidth = ChipBorderWidth };
                layout.Children.Add(chip);
            }
        }
    }
}
