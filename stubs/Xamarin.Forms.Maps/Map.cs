// Stands in for Xamarin.Forms.Maps.Map and MapType of the Xamarin.Forms.Maps package.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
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
    /// A map showing pins; the platform's map renderer draws it. <see cref="Pins"/> holds the
    /// pins; with <see cref="ItemsSource"/> and <see cref="ItemTemplate"/> set, one pin is made from
    /// the template for each item, bound to it, and the pins follow the items.
    /// </summary>
    public class Map : View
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

        public Map()
        {
            // Pins with no Label are accepted here. The real Map throws an ArgumentException when
            // such a pin is added.
            _pins.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                    foreach (Pin pin in e.OldItems)
                        pin.Parent = null;
                if (e.NewItems != null)
                    foreach (Pin pin in e.NewItems)
                        pin.Parent = this;
            };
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

        /// <summary>
        /// In this stub, VisibleRegion is set at once and its change is raised. In the real Map,
        /// MoveToRegion only asks the renderer to move, and VisibleRegion follows the camera.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new System.ArgumentNullException(nameof(mapSpan));
            OnPropertyChanged(nameof(VisibleRegion));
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
    }
}
