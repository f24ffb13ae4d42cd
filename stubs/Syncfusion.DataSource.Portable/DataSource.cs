// Stands in for Syncfusion.DataSource.DataSource and SortDescriptor of the Syncfusion.Xamarin.DataSource package.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Syncfusion.DataSource
{
    public enum ListSortDirection
    {
        Ascending,
        Descending
    }

    public class SortDescriptor
    {
        public string PropertyName { get; set; }

        public ListSortDirection Direction { get; set; }
    }

    /// <summary>
    /// A view of a source collection: the items that pass <see cref="Filter"/>, in the order of
    /// <see cref="SortDescriptors"/>. The view follows additions and removals in the source;
    /// changes inside items are applied when <see cref="RefreshFilter"/> or
    /// <see cref="RefreshSorting"/> is called, as in the package.
    /// </summary>
    public class DataSource : INotifyPropertyChanged
    {
        private IEnumerable _source;
        private Predicate<object> _filter;
        private List<object> _displayItems = new List<object>();

        public DataSource()
        {
            SortDescriptors = new ObservableCollection<SortDescriptor>();
            SortDescriptors.CollectionChanged += (s, e) => Refresh();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised whenever the displayed items change.
        /// </summary>
        public event EventHandler DisplayItemsChanged;

        public IEnumerable Source
        {
            get { return _source; }
            set
            {
                if (_source is INotifyCollectionChanged oldObservable)
                    oldObservable.CollectionChanged -= OnSourceCollectionChanged;
                _source = value;
                if (_source is INotifyCollectionChanged newObservable)
                    newObservable.CollectionChanged += OnSourceCollectionChanged;
                Refresh();
            }
        }

        public Predicate<object> Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                Refresh();
            }
        }

        public ObservableCollection<SortDescriptor> SortDescriptors { get; }

        public IReadOnlyList<object> DisplayItems => _displayItems;

        public void RefreshFilter() => Refresh();

        public void RefreshSorting() => Refresh();

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        private void Refresh()
        {
            IEnumerable<object> items = _source == null ? Enumerable.Empty<object>() : _source.Cast<object>().ToList();
            if (_filter != null)
                items = items.Where(x => _filter(x));

            IOrderedEnumerable<object> ordered = null;
            foreach (var descriptor in SortDescriptors.Where(x => !string.IsNullOrEmpty(x.PropertyName)))
            {
                Func<object, object> key = x => ReadProperty(x, descriptor.PropertyName);
                var comparer = Comparer<object>.Create(CompareValues);
                if (ordered == null)
                    ordered = descriptor.Direction == ListSortDirection.Ascending ? items.OrderBy(key, comparer) : items.OrderByDescending(key, comparer);
                else
                    ordered = descriptor.Direction == ListSortDirection.Ascending ? ordered.ThenBy(key, comparer) : ordered.ThenByDescending(key, comparer);
            }

            _displayItems = (ordered ?? items).ToList();
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DisplayItems)));
            DisplayItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        private static object ReadProperty(object item, string path)
        {
            object value = item;
            foreach (var part in path.Split('.'))
            {
                if (value == null)
                    return null;
                var property = value.GetType().GetRuntimeProperty(part);
                value = property?.GetValue(value);
            }
            return value;
        }

        private static int CompareValues(object a, object b)
        {
            if (a == null && b == null)
                return 0;
            if (a == null)
                return -1;
            if (b == null)
                return 1;
            if (a is IComparable comparable && a.GetType() == b.GetType())
                return comparable.CompareTo(b);
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
        }
    }
}
