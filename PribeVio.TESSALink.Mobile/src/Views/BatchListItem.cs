/*
 * Wraps one item of any type T with per-row flags for a batch list: which search kind applies,
 * whether the row is new or selected, and whether its actions are shown. Every property, the
 * wrapped item included, stores its value through the inherited SetProperty instead of assigning
 * its field directly, so all changes share one update path.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class BatchListItem<T> : DomainObject
    {
        private bool _isBarcodeSearch;
        private bool _isChipIdSearch;
        private bool _isNew;
        private bool _isNumberSerialSearch;
        private bool _isSelected;
        private bool _isShowingActions;

        private T _item;

        /// <summary>
        /// The item is assigned through the Item property, not the field, so even the first value
        /// goes through SetProperty. All flags start false.
        /// </summary>
        public BatchListItem(T item)
        {
            Item = item;
        }

        public bool IsBarcodeSearch
        {
            get { return _isBarcodeSearch; }
            set { SetProperty(ref _isBarcodeSearch, value); }
        }

        public bool IsChipIdSearch
        {
            get { return _isChipIdSearch; }
            set { SetProperty(ref _isChipIdSearch, value); }
        }

        public bool IsNew
        {
            get { return _isNew; }
            set { SetProperty(ref _isNew, value); }
        }

        public bool IsNumberSerialSearch
        {
            get { return _isNumberSerialSearch; }
            set { SetProperty(ref _isNumberSerialSearch, value); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public bool IsShowingActions
        {
            get { return _isShowingActions; }
            set { SetProperty(ref _isShowingActions, value); }
        }

        /// <summary>
        /// No null check is made, so the wrapper can hold a null item when T is a reference type.
        /// </summary>
        public T Item
        {
            get { return _item; }
            set { SetProperty(ref _item, value); }
        }
    }
}
