/*
 * Shows an asset's attributes as a selectable list and lets the user filter, sort, add, remove and
 * open them. Load supplies the Asset and the enabled flag. Items is a separate wrapper list built
 * from Model.Attributes, so add and remove change both the list and the model, while filter and
 * sort only rebuild Items. The search criteria object is shared with the search screen, which
 * edits it and then calls FilterAttributes. Going back strips from the model any attribute rows
 * that still have no Attribute.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using PribeVio.Ignite;
    using PribeVio.TESSALink.Mobile.Services;
    using PribeVio.TESSALink.Mobile.ViewModels;
    using PribeVio.TESSALink.Model.Assets;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class AssetAttributeListViewModel : DomainObject, IViewModel
    {
        private IBackgroundProcessingService _backgroundProcessingService;
        /// <summary>
        /// This class never replaces this instance, so the search view model, which receives this
        /// whole view model, edits the same object that FilterAttributes reads.
        /// </summary>
        private AttributeSearchCriteria _attributeSearchCriteria = new AttributeSearchCriteria();
        private bool _isEnabled;
        private ObservableCollection<SelectableItem<AssetAttribute>> _items;
        private Asset _model;
        /// <summary>
        /// Starts false, so the first sort is descending; OnSort flips it after each sort.
        /// </summary>
        private bool sortAscending;

        public AssetAttributeListViewModel(IBackgroundProcessingService backgroundProcessingService)
        {
            _backgroundProcessingService = backgroundProcessingService;
            AddNewCommand = new AsyncCommand(OnAddNew);
            FilterCommand = new Command(OnFilter);
            RemoveCommand = new Command(OnRemove);
            SortCommand = new Command(OnSort);
            ViewDetailsCommand = new Command<AssetAttribute>(OnViewDetails);
            GoBackCommand = new AsyncCommand(OnGoBack);
        }

        public ICommand AddNewCommand { get; set; }

        public AttributeSearchCriteria AttributeSearchCriteria
        {
            get
            {
                return _attributeSearchCriteria;
            }

            set
            {
                SetProperty(ref _attributeSearchCriteria, value);
            }
        }

        public ICommand FilterCommand { get; set; }

        public IAsyncCommand GoBackCommand { get; set; }

        /// <summary>
        /// Only Load sets it. While it is false, add and remove do nothing, and the value is also
        /// passed on to the details screen.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }

            private set
            {
                SetProperty(ref _isEnabled, value);
            }
        }

        public bool IsValid { get; set; }

        public ObservableCollection<SelectableItem<AssetAttribute>> Items
        {
            get
            {
                return _items;
            }

            set
            {
                SetProperty(ref _items, value);
            }
        }

        public Asset Model
        {
            get
            {
                return _model;
            }

            set
            {
                SetProperty(ref _model, value);
            }
        }

        public ICommand RemoveCommand { get; set; }

        public ICommand SortCommand { get; set; }

        public ICommand ViewDetailsCommand { get; set; }

        /// <summary>
        /// Rebuilds Items from the whole Model.Attributes list and, when SearchText is not empty,
        /// replaces it with the matching rows. Both sides are trimmed and lower-cased with the
        /// invariant culture, so SearchText " Col " against the name "Color" compares "col" with
        /// "color": starts-with and contains match, exact does not. Model must already be set.
        /// </summary>
        public void FilterAttributes()
        {
            // The unfiltered list is assigned first, so empty text, or criteria with none of the
            // three match flags set, leaves every attribute showing.
            Items = new ObservableCollection<SelectableItem<AssetAttribute>>(this.Model.Attributes.Select(
                x => new SelectableItem<AssetAttribute>(x)));

            if (!String.IsNullOrEmpty(AttributeSearchCriteria.SearchText))
            {
                if (AttributeSearchCriteria.IsNameFilter)
                {
                    // The match flags are checked in the order starts-with, contains, exact, and
                    // only the first true one is used, even if several are set.
                    if (AttributeSearchCriteria.IsStartsWithSearchType)
                    {
                        // The name filter drops rows with no Attribute rather than comparing them.
                        Items = new ObservableCollection<SelectableItem<AssetAttribute>>(this.Model.Attributes.Where(n =>
                            n.Attribute != null && n.Attribute.Name.Trim().ToLowerInvariant().StartsWith(AttributeSearchCriteria.SearchText.Trim().ToLowerInvariant())).Select(
                                x => new SelectableItem<AssetAttribute>(x)));
                    }
                    else if (AttributeSearchCriteria.IsIncludeSearchType)
                    {
                        Items = new ObservableCollection<SelectableItem<AssetAttribute>>(this.Model.Attributes.Where(n =>
                            n.Attribute != null && n.Attribute.Name.Trim().ToLowerInvariant().Contains(AttributeSearchCriteria.SearchText.Trim().ToLowerInvariant())).Select(
                                x => new SelectableItem<AssetAttribute>(x)));
                    }
                    else if (AttributeSearchCriteria.IsExactMathSearchType)
                    {
                        Items = new ObservableCollection<SelectableItem<AssetAttribute>>(this.Model.Attributes.Where(n =>
                            n.Attribute != null && n.Attribute.Name.Trim().ToLowerInvariant().Equals(AttributeSearchCriteria.SearchText.Trim().ToLowerInvariant())).Select(
                                x => new SelectableItem<AssetAttribute>(x)));
                    }
                }
                else
                {
                    // The value filter compares the value's ToString text, and rows with a null
                    // Value never match.
                    if (AttributeSearchCriteria.IsStartsWithSearchType)
                    {
                        Items = new ObservableCollection<SelectableItem<AssetAttribute>>(this.Model.Attributes.Where(n =>
                            n.Value != null && n.Value.ToString().Trim().ToLowerInvariant().StartsWith(AttributeSearchCriteria.SearchText.Trim().ToLowerInvariant())).Select(
                                x => new SelectableItem<AssetAttribute>(x)));
                    }
                    else if (AttributeSearchCriteria.IsIncludeSearchType)
                    {
                        Items = new ObservableCollection<SelectableItem<AssetAttribute>>(this.Model.Attributes.Where(n =>
                            n.Value != null && n.Value.ToString().Trim().ToLowerInvariant().Contains(AttributeSearchCriteria.SearchText.Trim().ToLowerInvariant())).Select(
                                x => new SelectableItem<AssetAttribute>(x)));
                    }
                    else if (AttributeSearchCriteria.IsExactMathSearchType)
                    {
                        Items = new ObservableCollection<SelectableItem<AssetAttribute>>(this.Model.Attributes.Where(n =>
                            n.Value != null && n.Value.ToString().Trim().ToLowerInvariant().Equals(AttributeSearchCriteria.SearchText.Trim().ToLowerInvariant())).Select(
                                x => new SelectableItem<AssetAttribute>(x)));
                    }
                }
            }
        }

        /// <summary>
        /// With no values, nothing changes. values[0] is cast to Asset, so any other type throws.
        /// An optional second value sets IsEnabled only when it is a bool; otherwise IsEnabled
        /// keeps its previous value.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null && values.Any())
            {
                this.Model = (Asset)values[0];
                Items = new ObservableCollection<SelectableItem<AssetAttribute>>(this.Model.Attributes.Select(
                    x => new SelectableItem<AssetAttribute>(x)));
                if (values.Length >= 2)
                {
                    if (values[1] is bool input)
                    {
                        IsEnabled = input;
                    }
                }
            }
        }

        private async Task OnAddNew()
        {
            if (!IsEnabled)
            {
                return;
            }
            var item = new AssetAttribute();
            // The new attribute is marked dirty and added to the model and to the visible list,
            // then opened in the details screen.
            item.SetIsDirty(true);
            this.Model.AddAttribute(item);
            Items.Add(new SelectableItem<AssetAttribute>(item));
            await _backgroundProcessingService.Navigate<AssetAttributeDetailsView>(item, IsEnabled);
        }

        private async void OnFilter()
        {
            // Passes this view model itself; the search view model's Load keeps it and later
            // writes the criteria and calls FilterAttributes on it.
            await _backgroundProcessingService.Navigate<AssetAttributeSearchView>(this);
        }

        private async Task OnGoBack()
        {
            if (this.Model == null)
            {
                await App.BackgroundProcessingService.GoBack();
                return;
            }

            // Rows with a null Attribute are removed from the model before leaving; the array is
            // only rebuilt when there is at least one.
            if (this.Model.Attributes.Any(n => n.Attribute == null))
            {
                this.Model.Attributes = this.Model.Attributes.Where(n => n.Attribute != null).ToArray();
            }
            await App.BackgroundProcessingService.GoBack();
        }

        private async void OnRemove()
        {
            if (Items == null || !Items.Any() || !IsEnabled)
            {
                return;
            }

            // Selected rows are copied to a list first, because they are later removed from Items.
            var selectedItems = Items.Where(x => { return x.IsSelected; }).ToList();
            if (selectedItems == null || !selectedItems.Any())
            {
                return;
            }

            // Nothing is removed unless ShowQuestion returns true; rows leave the visible list
            // first, then the model.
            if (await App.AlertService.ShowQuestion("You are requesting to delete one or more Attributes. To continue with the delete click CONFIRM.", "CANCEL", "CONFIRM"))
            {
                selectedItems.ForEach(x =>
                {
                    Items.Remove(x);
                });
                selectedItems.ForEach(x =>
                {
                    this.Model.RemoveAttribute(x.Item);
                });
            }
        }

        /// <summary>
        /// Sorts by attribute name, alternating direction on each call: with names B, A, C the
        /// first call gives C, B, A and the second gives A, B, C. Items is replaced with a new
        /// collection rather than reordered in place.
        /// </summary>
        private void OnSort()
        {
            if (Items == null || !Items.Any())
            {
                return;
            }
            // Sorting reads Attribute.Name on every row; rows without an Attribute sort by a null
            // name.
            IOrderedEnumerable<SelectableItem<AssetAttribute>> sortedItems = sortAscending ? Items.OrderBy(x => x.Item.Attribute?.Name) : Items.OrderByDescending(x => x.Item.Attribute?.Name);
            sortAscending = !sortAscending;
            Items = new ObservableCollection<SelectableItem<AssetAttribute>>(sortedItems);
        }

        private async void OnViewDetails(AssetAttribute assetAttribute)
        {
            // Opens the tapped attribute with the current IsEnabled, the same arguments OnAddNew
            // passes.
            await _backgroundProcessingService.Navigate<AssetAttributeDetailsView>(assetAttribute, IsEnabled);
        }
    }
}
