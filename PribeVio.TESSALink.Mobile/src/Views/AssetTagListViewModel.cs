/*
 * Lets a user edit an asset's tags as a list of selectable rows. Load copies the asset's Tags into
 * Items and sets whether editing is allowed. The add, remove and sort commands change only Items,
 * while LoadTagsCommand fills Tags with lookup choices not already on the asset. Nothing reaches
 * the asset until GoBackCommand runs: it validates Items and, if they differ from the asset's
 * TagIds in order or content, replaces both Tags and TagIds. Otherwise it can discard the edits by
 * rebuilding Items from the asset.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.ViewModels.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// Edits an asset's tag list as selectable rows and writes the result back to the asset's
    /// Tags and TagIds only when leaving with a valid list.
    /// </summary>
    public class AssetTagListViewModel : DomainObject, IViewModel
    {
        private readonly ITagDomainService _tagDomainService;
        private ICurrentUser _currentUser;
        private bool _isEnabled;
        private ObservableCollection<SelectableItem<TenantIdNameValueObject>> _items;
        private Asset _model;
        private ObservableCollection<TenantIdNameValueObject> _tags;
        /// <summary>
        /// Starts false, so the first sort is descending by name, the next ascending, and so on.
        /// </summary>
        private bool sortAscending;

        public AssetTagListViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _currentUser = currentUser;
            // The proxy type depends on the session's connected-services setting, read once here
            // at construction.
            _tagDomainService = domainServiceProxy.GetServiceProxy<ITagDomainService>(currentSessionService.GetUseConnectedServices());

            AddNewCommand = new AsyncCommand(OnAddNew);
            FilterCommand = new Command(OnFilter);
            RemoveCommand = new Command(OnRemove);
            SortCommand = new Command(OnSort);
            ViewDetailsCommand = new Command<TenantIdNameValueObject>(OnViewDetails);

            LoadTagsCommand = new AsyncCommand(OnLoadTags);
            GoBackCommand = new AsyncCommand(OnGoBack);
        }

        public ICommand AddNewCommand { get; set; }

        public ICommand FilterCommand { get; set; }

        public IAsyncCommand GoBackCommand { get; set; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        /// <summary>
        /// Set only by Validate, so it holds the outcome of the latest check rather than a live
        /// state.
        /// </summary>
        public bool IsValid { get; set; }

        public ObservableCollection<SelectableItem<TenantIdNameValueObject>> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public IAsyncCommand LoadTagsCommand { get; set; }

        public Asset Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        public ICommand RemoveCommand { get; set; }

        public ICommand SortCommand { get; set; }

        /// <summary>
        /// Gets or sets the list of Tags for the combobox lookup.
        /// </summary>
        public ObservableCollection<TenantIdNameValueObject> Tags
        {
            get => _tags;
            set => SetProperty(ref _tags, value);
        }

        private ObservableCollection<IdNameValueObject> _validationErrors = new ObservableCollection<IdNameValueObject>();

        public ObservableCollection<IdNameValueObject> ValidationErrors
        {
            get => _validationErrors;
            set => SetProperty(ref _validationErrors, value);
        }

        public ICommand ViewDetailsCommand { get; set; }

        public async Task Load(params object[] values)
        {
            // Expects the Asset first and an optional bool second, and with no arguments nothing
            // changes. values[0] is cast directly, so any other type throws.
            if (values is not null && values.Any())
            {
                Model = (Asset)values[0];

                // Items is a new collection of wrappers around the asset's tag objects. Adding,
                // removing or reordering rows leaves Model.Tags as it is until GoBack writes back.
                Items = new ObservableCollection<SelectableItem<TenantIdNameValueObject>>(Model.Tags.Select(x => new SelectableItem<TenantIdNameValueObject>(x)));

                // Without a bool second argument IsEnabled keeps its current value, which is false
                // for a new instance, so the list stays read-only.
                if (values.Length >= 2 && values[1] is bool isEnabled)
                {
                    IsEnabled = isEnabled;
                }
            }
        }

        public bool Validate()
        {
            ObservableCollection<IdNameValueObject> validationErrors = new ObservableCollection<IdNameValueObject>();

            // A row counts as missing when it has no item or a null or empty Id.
            if (Items.Any(n => n.Item is null || string.IsNullOrEmpty(n.Item.Id)))
            {
                validationErrors.Add(IdNameValueObject.CreateNew("Tag", "The Tag field is required."));
            }

            // Rows are grouped by Id. For example, Ids A, B, A give a group of two for A and add
            // the duplicate error. Rows without an item are left out here because the check above
            // already reports them.
            if(Items
                .Where(n=> n.Item is not null)
                .GroupBy(n=> n.Item.Id)
                .Any(x=> x.Count() > 1))
            {
                validationErrors.Add(IdNameValueObject.CreateNew("Tag", "There are duplicated Tags."));
            }

            // Replacing the collection raises one property change, so the bound error list
            // refreshes in a single step.
            ValidationErrors = validationErrors;

            return IsValid = !validationErrors.Any();
        }

        private async Task OnAddNew()
        {
            if (!IsEnabled)
                return;

            // The new row gets only the current user's TenantId. Id and Name are left for the user
            // to choose.
            TenantIdNameValueObject item = new TenantIdNameValueObject();
            item.TenantId = _currentUser.TenantId;

            Items.Add(new SelectableItem<TenantIdNameValueObject>(item));
        }

        private async void OnFilter()
        {
            await App.AlertService.ShowMessage("Information", "Coming soon.");
        }

        private async Task OnGoBack()
        {
            // In read-only mode nothing is validated or written back.
            if (!IsEnabled)
            {
                await App.BackgroundProcessingService.GoBack();
                return;
            }

            if (Validate())
            {
                // SequenceEqual is order-sensitive. Reordering with Sort therefore also counts as
                // a change and rewrites Tags and TagIds.
                var foundItems = Items.Select(n => n.Item?.Id);
                // For example, TagIds A, B against rows B, A differ, so both arrays are rebuilt in
                // row order. TagIds A, B against rows A, B leave the asset untouched.
                var sourceItems = Model.TagIds.Select(n => n.TagId);

                //check if there are any changes:
                if (!sourceItems.SequenceEqual(foundItems))
                {
                    // Tags and TagIds are rebuilt from the same rows, so their entries keep the
                    // same order and count.
                    Model.Tags = Items.Select(x => x.Item).ToArray();
                    Model.TagIds = Items.Select(x => new TagAssociation { TagId = x.Item.Id, TenantId = x.Item.TenantId })?.ToArray();
                }

                await App.BackgroundProcessingService.GoBack();
            }
            else if (await App.AlertService.ShowYesNoQuestion("There is one or more missing or invalid required fields. Do you want discard the changes?"))
            {
                // Answering yes drops the edits by rebuilding Items from Model.Tags, which this
                // path has not changed. Answering no stays on the page with the errors shown.
                Items = new ObservableCollection<SelectableItem<TenantIdNameValueObject>>(Model.Tags.Select(x => new SelectableItem<TenantIdNameValueObject>(x)));
                await App.BackgroundProcessingService.GoBack();
            }
        }

        private async Task OnLoadTags()
        {
            var tags =  await _tagDomainService.GetAll(true);
            // With a null or empty result, Tags keeps its previous value.
            if(tags is not null && tags.Any())
            {
                // The lookup excludes tags already on Model.Tags rather than on Items, so rows
                // added or removed since the last write-back do not change what is offered. Each
                // choice gets the current user's TenantId.
                var lookupItems = tags.Where(x=> !Model.Tags.Any(y=> y.Id == x.Id)).Select(x => new TenantIdNameValueObject { Id = x.Id, Name = x.Name, TenantId = _currentUser.TenantId });
                Tags = new ObservableCollection<TenantIdNameValueObject>(lookupItems);
            }
        }

        private async void OnRemove()
        {
            if (!IsEnabled || Items == null || !Items.Any())
                return;

            // ToList takes a snapshot, so rows can be removed from Items while walking the
            // selected ones.
            var selectedItems = Items.Where(x => x.IsSelected).ToList();
            if (selectedItems == null || !selectedItems.Any())
                return;

            bool confirmation = await App.AlertService.ShowQuestion("You are requesting to delete one or more Tags. To continue with the delete click CONFIRM.", rejectButtonText: "CANCEL", confirmButtonText: "CONFIRM");
            if (confirmation)
            {
                selectedItems.ForEach(x =>
                {
                    Items.Remove(x);
                });
            }
        }

        private void OnSort()
        {
            if (Items == null || !Items.Any())
                return;

            // The direction is chosen before the flag flips, so each call sorts opposite to the
            // previous one.
            var sortedItems = sortAscending ? Items.OrderBy(x => x.Item.Name) : Items.OrderByDescending(x => x.Item.Name);

            sortAscending = !sortAscending;

            // Assigning a new collection, rather than moving rows, raises one property change for
            // the whole list.
            Items = new ObservableCollection<SelectableItem<TenantIdNameValueObject>>(sortedItems);
        }

        private async void OnViewDetails(TenantIdNameValueObject tag)
        {
        }
    }
}
