/*
 * Wraps a value of any type with two flags, selected and showing actions, and routes every setter
 * through the inherited SetProperty.
 */
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class SelectableItem<T> : DomainObject
    {
        private bool _isSelected;
        private bool _isShowingActions;
        private T _item;

        public SelectableItem(T item)
        {
            // Assigns through the property rather than the field, so the first value also passes
            // through SetProperty.
            Item = item;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsShowingActions
        {
            get => _isShowingActions;
            set => SetProperty(ref _isShowingActions, value);
        }

        public T Item
        {
            get => _item;
            set => SetProperty(ref _item, value);
        }
    }
}
