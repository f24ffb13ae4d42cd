// Stands in for Xamarin.Forms.Maps.Map and MapType of the Xamarin.Forms.Maps package.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms.Maps
{
    public enum MapType
    {
        Street,
        Satellite,
        Hybrid
    }

    /// <summary>
    /// A map showing pins. <see cref="Pins"/> holds the pins; with <see cref="ItemsSource"/> and
    /// <see cref="ItemTemplate"/> set, one pin is made from the template for each item, bound to
    /// it, and the pins follow the items. The map draws no tiles here: its face lists the region in
    /// view and each pin's label, address and position.
    /// </summary>
    public class Map : ContentView
    {
        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), default(MapType));

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map), null,
                propertyChanged: (b, o, n) => ((Map)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(Map), null,
                propertyChanged: (b, o, n) => ((Map)b).CreatePinsFromItems());

        private readonly ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();
        private readonly StackLayout _face = new StackLayout();

        public Map()
        {
            _pins.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                    foreach (Pin pin in e.OldItems)
                        pin.Parent = null;
                if (e.NewItems != null)
                    foreach (Pin pin in e.NewItems)
                        pin.Parent = this;
                UpdateFace();
            };
            Content = _face;
            UpdateFace();
        }

        public MapType MapType
        {
            get { return (MapType)GetValue(MapTypeProperty); }
            set { SetValue(MapTypeProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public IList<Pin> Pins => _pins;

        public MapSpan VisibleRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new System.ArgumentNullException(nameof(mapSpan));
            OnPropertyChanged(nameof(VisibleRegion));
            UpdateFace();
        }

        private void OnItemsSourceChanged(IEnumerable oldItems, IEnumerable newItems)
        {
            if (oldItems is INotifyCollectionChanged oldObservable)
                oldObservable.CollectionChanged -= OnItemsSourceCollectionChanged;
            if (newItems is INotifyCollectionChanged newObservable)
                newObservable.CollectionChanged += OnItemsSourceCollectionChanged;
            CreatePinsFromItems();
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CreatePinsFromItems();
        }

        private void CreatePinsFromItems()
        {
            if (ItemsSource == null || ItemTemplate == null)
                return;

            foreach (var pin in _pins.Where(x => x.BindingContext != null).ToList())
                _pins.Remove(pin);

            foreach (var item in ItemsSource)
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                if (template.CreateContent() is Pin pin)
                {
                    pin.BindingContext = item;
                    _pins.Add(pin);
                }
            }
        }

        private void UpdateFace()
        {
            _face.Children.Clear();
            var region = VisibleRegion == null
                ? "Map"
                : string.Format(CultureInfo.InvariantCulture, "Map around {0} ({1:0.####} x {2:0.####} degrees)",
                    VisibleRegion.Center, VisibleRegion.LatitudeDegrees, VisibleRegion.LongitudeDegrees);
            _face.Children.Add(new Label { Text = region });
            foreach (var pin in _pins)
            {
                var label = new Label { BindingContext = pin };
                label.SetBinding(Label.TextProperty, new MultiBinding
                {
                    StringFormat = "Pin: {0} {1} ({2})",
                    Bindings =
                    {
                        new Binding(nameof(Pin.Label)),
                        new Binding(nameof(Pin.Address)),
                        new Binding(nameof(Pin.Position))
                    }
                });
                _face.Children.Add(label);
            }
        }
    }
}
