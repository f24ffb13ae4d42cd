/*
 * Backs the asset details screen. Load resolves the opened item to a tenant and an id, fetches the
 * full asset, and stores it in Model, whose setter also refreshes IsPinned. Permission flags are
 * read once from the user's scopes; each command then checks that Model is set, and checks its
 * flag, before navigating through the background processing service. GoBack reads the asset's
 * dirty flag to ask before discarding edits. Save replaces Model with the asset the service
 * returns. Locations and owners load on demand into the collections the pickers bind to.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Mobile.Views.Shared;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// Details of one asset in the new layout. Load takes the row the user opened (an asset
    /// projection from a list, or an asset just created or cloned), fetches the full asset and
    /// shows it; the fields open FieldDetails to edit, and Save writes the asset back. The asset's
    /// attributes, tags, chips, forms, clone, reorder and check-in/out have their own screens.
    /// </summary>
    public class AssetDetailsViewModel : DomainObject, IViewModel
    {
        /// <summary>
        /// The three domain service proxies are picked once, in the constructor, from the session's
        /// connected-services setting.
        /// </summary>
        private readonly IAssetDomainService _assetDomainService;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly ICurrentUser _currentUser;
        private readonly ILocationDomainService _locationDomainService;
        private readonly ITenantDomainService _tenantDomainService;

        private bool _isEnabled;
        private object _listItem;
        /// <summary>
        /// These collections start empty rather than null, so the pickers can bind before the load
        /// commands run.
        /// </summary>
        private ObservableCollection<IdNameValueObject> _locations = new ObservableCollection<IdNameValueObject>();
        private Asset _model;
        private ObservableCollection<IdNameValueObject> _owners = new ObservableCollection<IdNameValueObject>();

        public AssetDetailsViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _backgroundProcessingService = backgroundProcessingService;
            _currentSessionService = currentSessionService;
            _currentUser = currentUser;
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices());
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>(currentSessionService.GetUseConnectedServices());
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(currentSessionService.GetUseConnectedServices());

            // Scopes are read only here, so a scope change is seen only by a newly built view
            // model.
            CanCreateReorder = currentUser.HasScope("create:reorder");
            CanCheckIn = currentUser.HasScope("check-in:asset");
            CanCheckOut = currentUser.HasScope("check-out:asset");
            CanCreateAsset = currentUser.HasScope("create:asset");
            // IsEnabled doubles as the update permission: Save checks it, and the child screens
            // receive it.
            IsEnabled = currentUser.HasScope("update:asset");

            CheckInOutCommand = new AsyncCommand(OnCheckInOut);
            CloneCommand = new AsyncCommand(OnClone);
            GoBackCommand = new AsyncCommand(OnGoBack);
            InspectCommand = new AsyncCommand(OnInspect);
            LoadLocationsCommand = new AsyncCommand(OnLoadLocations);
            LoadOwnersCommand = new AsyncCommand(OnLoadOwners);
            PinUnpinCommand = new RelayCommand(OnPinUnpin);
            ReorderCommand = new AsyncCommand(OnReorder);
            SaveCommand = new AsyncCommand(OnSave);
            // The three child lists share Navigate, which passes them the asset and IsEnabled.
            ViewAttributesCommand = new AsyncCommand(() => Navigate<AssetAttributeListView>());
            ViewChipIdsCommand = new AsyncCommand(() => Navigate<AssetChipIdListView>());
            ViewTagsCommand = new AsyncCommand(() => Navigate<AssetTagListView>());
        }

        public bool CanCheckIn { get; }

        public bool CanCheckOut { get; }

        public bool CanCreateAsset { get; }

        public bool CanCreateReorder { get; }

        public ICommand CheckInOutCommand { get; set; }

        public ICommand CloneCommand { get; set; }

        public ICommand GoBackCommand { get; set; }

        public ICommand InspectCommand { get; set; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        /// <summary>
        /// Computed from the session's pinned ids on every read. Nothing notifies about it by
        /// itself, so the Model setter and OnPinUnpin raise its change.
        /// </summary>
        public bool IsPinned => Model != null && _currentSessionService.PinnedAssets.Any(n => n == Model.Id);

        /// <summary>
        /// False until an asset has loaded; a load that returns nothing keeps it false.
        /// </summary>
        public bool IsValid => Model != null;

        /// <summary>
        /// The item the screen was opened with; a refresh loads it again.
        /// </summary>
        public object ListItem
        {
            get => _listItem;
            set => SetProperty(ref _listItem, value);
        }

        public IAsyncCommand LoadLocationsCommand { get; set; }

        public IAsyncCommand LoadOwnersCommand { get; set; }

        public ObservableCollection<IdNameValueObject> Locations
        {
            get => _locations;
            set => SetProperty(ref _locations, value);
        }

        public Asset Model
        {
            get => _model;
            set
            {
                SetProperty(ref _model, value);
                // IsPinned depends on Model, so its change is raised on every assignment,
                // including one that SetProperty treats as no change.
                OnPropertyChanged(nameof(IsPinned));
            }
        }

        public ObservableCollection<IdNameValueObject> Owners
        {
            get => _owners;
            set => SetProperty(ref _owners, value);
        }

        public ICommand PinUnpinCommand { get; set; }

        public ICommand ReorderCommand { get; set; }

        public ICommand SaveCommand { get; set; }

        public ICommand ViewAttributesCommand { get; set; }

        public ICommand ViewChipIdsCommand { get; set; }

        public ICommand ViewTagsCommand { get; set; }

        /// <summary>
        /// values[0] is an asset or an asset projection; the full asset (with its children) is
        /// fetched by tenant and id.
        /// </summary>
        public async Task Load(params object[] values)
        {
            // A null or empty array, or a null first value, leaves ListItem and Model as they
            // were.
            if (values == null || !values.Any() || values[0] == null)
            {
                return;
            }

            // Stored before the type check, so even an item of an unsupported type becomes the
            // item a refresh uses.
            ListItem = values[0];

            string tenantId;
            string id;

            switch (values[0])
            {
                case AssetProjection projection:
                    // An Asset is an AssetProjection too; both are reloaded by tenant and id.
                    tenantId = projection.TenantId;
                    id = projection.Id;
                    break;
                case IAggregateRoot root:
                    // An aggregate root that is not a projection carries no tenant here, so the
                    // current user's tenant is used.
                    tenantId = _currentUser.TenantId;
                    id = root.Id;
                    break;
                default:
                    // Any other type ends the load with Model unchanged.
                    return;
            }

            // A missing result, or one that is not an Asset, leaves Model null and IsValid false.
            var loaded = await _assetDomainService.GetById(tenantId, id, true) as Asset;
            // Freshly loaded data starts clean, so GoBack does not ask about edits the user never
            // made.
            loaded?.SetIsDirty(false);
            Model = loaded;
        }

        private async Task Navigate<TPage>() where TPage : Xamarin.Forms.Page
        {
            if (Model == null)
            {
                return;
            }

            // Child screens receive IsEnabled along with the asset.
            await _backgroundProcessingService.Navigate<TPage>(Model, IsEnabled);
        }

        private async Task OnCheckInOut()
        {
            if (Model == null)
            {
                return;
            }

            // The permission needed depends on the current state: a checked-out asset needs
            // check-in, any other asset needs check-out. For example, IsCheckedOut true with
            // CanCheckIn false shows the warning.
            if (Model.IsCheckedOut ? !CanCheckIn : !CanCheckOut)
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }

            await _backgroundProcessingService.Navigate<AssetCheckInOutView>(Model);
        }

        private async Task OnClone()
        {
            if (Model == null)
            {
                return;
            }

            if (!CanCreateAsset)
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }

            await _backgroundProcessingService.Navigate<AssetCloneView>(Model);
        }

        private async Task OnGoBack()
        {
            // Only an asset with unsaved edits asks the question; answering no keeps the user on
            // this screen.
            if (Model != null && Model.GetIsDirty())
            {
                if (!await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
                {
                    return;
                }
            }

            await _backgroundProcessingService.GoBack();
        }

        private async Task OnInspect()
        {
            if (Model == null)
            {
                return;
            }

            await _backgroundProcessingService.Navigate<AssetFormListView>(Model);
        }

        /// <summary>
        /// Locations of the asset's owner, as the tree the location picker shows.
        /// </summary>
        private async Task OnLoadLocations()
        {
            // Without an owner nothing loads, and Locations keeps whatever it held before.
            if (!string.IsNullOrEmpty(Model?.OwnerId))
            {
                // Empty criteria search all of the owner's locations.
                var locations = await _locationDomainService.Search(Model.OwnerId, SearchCriteria<Location>.CreateNew(), false);
                if (locations != null && locations.Any())
                {
                    // LocationNode turns the flat result into the tree nodes the picker binds to.
                    Locations = LocationNode.BuildTreeNodes(new ObservableCollection<ILocation>(locations));
                }
                else
                {
                    // An owner with no locations clears the list, so the picker does not keep
                    // showing another owner's locations.
                    Locations = new ObservableCollection<IdNameValueObject>();
                }
            }
        }

        /// <summary>
        /// Owners are the customers of the user's branch.
        /// </summary>
        private async Task OnLoadOwners()
        {
            // Empty criteria fetch every customer of the user's tenant.
            ITenantProjection[] items = await _tenantDomainService.ProjectCustomers(_currentUser.TenantId, SearchCriteria<TenantProjection>.CreateNew(), true, false);
            if (items != null && items.Any())
            {
                // Each owner is named by its corporate contact. An empty result leaves Owners
                // unchanged.
                Owners = new ObservableCollection<IdNameValueObject>(items.Select(x => IdNameValueObject.CreateNew(x.Id, x.CorporateContact.Name)));
            }
        }

        private void OnPinUnpin()
        {
            if (Model == null)
            {
                return;
            }

            if (IsPinned)
            {
                // Changes the session's list in place, so other screens that read PinnedAssets see
                // the change.
                _currentSessionService.PinnedAssets.Remove(Model.Id);
            }
            else
            {
                _currentSessionService.PinnedAssets.Add(Model.Id);
            }

            // IsPinned is computed, so its change has to be raised here by hand.
            OnPropertyChanged(nameof(IsPinned));
        }

        private async Task OnReorder()
        {
            if (Model == null)
            {
                return;
            }

            if (!CanCreateReorder)
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }

            // The reorder screen opens for this one asset's id.
            await _backgroundProcessingService.Navigate<CreateReorderView>(new CreateReorderViewMessage(new string[] { Model.Id }, false));
        }

        private async Task OnSave()
        {
            if (Model == null)
            {
                return;
            }

            if (!IsEnabled)
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }

            Asset saved = null;
            // The first delegate sets saved and the second one reads it, so the second must run
            // only after the update has finished.
            await _backgroundProcessingService.Run(async () =>
            {
                saved = await _assetDomainService.Update(Model.TenantId, Model.Id, Model) as Asset;
            }, async () =>
            {
                // A null result, or a result that is not an Asset, keeps the edited Model and
                // shows no success message.
                if (saved != null)
                {
                    saved.SetIsDirty(false);
                    // An asset equals any other with its id, so the saved one replaces the edited one
                    // only after a clear (as the refresh on appearing does).
                    Model = null;
                    Model = saved;
                    // The asset list reloads when it is shown again, so it shows the saved values.
                    _backgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetListView>();
                    await App.AlertService.ShowSuccess("The asset was saved.");
                }
            });
        }
    }
}
