/*
 * Drives the mass action that moves a set of assets to another owner and location, or only to
 * another location. Load must run first: it reads a ChangeOwnerLocationMessage, keeps the asset
 * ids and job context, and fills Owners with the tenant's customers. When all assets share one
 * owner, it also preselects that owner and loads its locations. Picking another owner clears the
 * location and reloads Locations. ConfirmCommand checks IsValid, marks a view for refresh and
 * sends one property edit for all ids.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views.MassActions
{
    /// <summary>
    /// Moves every chosen asset to one owner and location (or, in location-only mode, to another
    /// location of the owner they already share).
    /// </summary>
    public class ChangeOwnerLocationViewModel : DomainObject, IViewModel
    {
        private readonly IAssetDomainService _assetDomainService;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;
        private readonly ILocationDomainService _locationDomainService;
        private readonly ITenantDomainService _tenantDomainService;

        /// <summary>
        /// When true, only the location is edited and the owner picker is not required.
        /// </summary>
        private bool _changeLocationOnlyMode;
        private ObservableCollection<IdNameValueObject> _locations = new ObservableCollection<IdNameValueObject>();
        private string _message;
        private ObservableCollection<IdNameValueObject> _owners = new ObservableCollection<IdNameValueObject>();
        private IdNameValueObject _selectedLocation;
        private IdNameValueObject _selectedOwner;

        public ChangeOwnerLocationViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _backgroundProcessingService = backgroundProcessingService;
            _currentUser = currentUser;
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices(), null);
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>(currentSessionService.GetUseConnectedServices(), null);
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(currentSessionService.GetUseConnectedServices(), null);

            CancelCommand = new AsyncCommand(OnCancel);
            ConfirmCommand = new AsyncCommand(OnConfirm);
        }

        public string[] AssetIds { get; set; }

        public IAsyncCommand CancelCommand { get; set; }

        public bool ChangeLocationOnlyMode
        {
            get => _changeLocationOnlyMode;
            set => SetProperty(ref _changeLocationOnlyMode, value);
        }

        public IAsyncCommand ConfirmCommand { get; set; }

        /// <summary>
        /// A location is always required, and an owner is required too unless in location-only
        /// mode. A picked location with no owner is therefore valid only in that mode.
        /// </summary>
        public bool IsValid => SelectedLocation?.Id != null && (ChangeLocationOnlyMode || SelectedOwner?.Id != null);

        public ObservableCollection<IdNameValueObject> Locations
        {
            get => _locations;
            set => SetProperty(ref _locations, value);
        }

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public MyJob MyJob { get; set; }

        public MyJobTask MyJobTask { get; set; }

        public ObservableCollection<IdNameValueObject> Owners
        {
            get => _owners;
            set => SetProperty(ref _owners, value);
        }

        public IdNameValueObject SelectedLocation
        {
            get => _selectedLocation;
            set => SetProperty(ref _selectedLocation, value);
        }

        public IdNameValueObject SelectedOwner
        {
            get => _selectedOwner;
            set
            {
                SetProperty(ref _selectedOwner, value);
                // A location belongs to one owner, so picking an owner reloads the locations.
                SelectedLocation = null;
                // This call is not awaited: the setter returns at once, and Locations is replaced
                // whenever the search ends.
                Task.Run(LoadLocations);
            }
        }

        public async Task Load(params object[] values)
        {
            // Any first value other than a ChangeOwnerLocationMessage leaves the view model
            // untouched.
            if (values == null || !values.Any() || !(values[0] is ChangeOwnerLocationMessage message))
            {
                return;
            }

            // Only AssetProjection items are kept, and a null asset list yields none.
            var assets = (message.Assets ?? Enumerable.Empty<IAssetProjection>()).OfType<AssetProjection>().ToArray();
            AssetIds = assets.Select(n => n.Id).ToArray();
            MyJob = message.MyJob;
            MyJobTask = message.MyJobTask;
            ChangeLocationOnlyMode = message.ChangeLocationOnlyMode;
            // The lead text of the prompt follows the mode; for four assets in location-only mode
            // it reads ChangeLocationOf, then 4, then the translated Asset text.
            Message = $"{App.TranslationService.Translate(ChangeLocationOnlyMode ? "ChangeLocationOf" : "ChangeOwnerAndLocationOf")} {AssetIds.Length} {App.TranslationService.Translate("Asset")}(s)";

            // The owners offered are the customers of the current user's tenant, each shown by its
            // corporate contact's name.
            var owners = await _tenantDomainService.ProjectCustomers(_currentUser.TenantId, SearchCriteria<TenantProjection>.CreateNew(), true, false);
            Owners = new ObservableCollection<IdNameValueObject>((owners ?? new ITenantProjection[0]).Select(x => IdNameValueObject.CreateNew(x.Id, x.CorporateContact.Name)));

            // Location-only mode keeps the owner the assets share; mixed owners cannot share a
            // location, so the owner is then left to pick.
            var ownerIds = assets.Select(n => n.OwnerId).Distinct().ToArray();
            // This checks for exactly one distinct owner id: assets owned by A, A and A pass,
            // while A and B, or no assets at all, do not.
            if (ownerIds.Length == 1)
            {
                // This writes the field directly, not through the setter, so the location is not
                // cleared and no second unawaited load starts. An owner missing from the customer
                // list still shows, using the first asset's owner name.
                _selectedOwner = Owners.FirstOrDefault(n => n.Id == ownerIds[0]) ?? IdNameValueObject.CreateNew(ownerIds[0], assets[0].Owner?.Name);
                OnPropertyChanged(nameof(SelectedOwner));
                // This load is awaited, so Load ends with the shared owner's locations in place.
                await LoadLocations();
            }
            else if (ChangeLocationOnlyMode)
            {
                // Without a shared owner the owner must be picked, so the mode falls back to a
                // full owner-and-location change.
                ChangeLocationOnlyMode = false;
            }
        }

        private async Task LoadLocations()
        {
            // With no owner, or an empty id, the list is emptied without a search.
            if (string.IsNullOrEmpty(SelectedOwner?.Id))
            {
                Locations = new ObservableCollection<IdNameValueObject>();
                return;
            }

            var locations = await _locationDomainService.Search(SelectedOwner.Id, SearchCriteria<Location>.CreateNew(), false);
            // A null search result becomes an empty list, and each hit is cast to Location to read
            // its Id.
            Locations = new ObservableCollection<IdNameValueObject>((locations ?? new ILocation[0]).Select(n => IdNameValueObject.CreateNew(((Location)n).Id, n.Name)));
        }

        private async Task OnCancel()
        {
            await _backgroundProcessingService.GoBack();
        }

        private async Task OnConfirm()
        {
            // The warning text follows the mode.
            if (!IsValid)
            {
                await App.AlertService.ShowMessage("Warning", ChangeLocationOnlyMode ? "Please select a location." : "Please select an owner and a location.");
                return;
            }

            // Null or empty ids stop here, after validation, so nothing is marked or sent.
            if (AssetIds == null || !AssetIds.Any())
            {
                return;
            }

            var properties = new BasicAssetProperties { LocationId = SelectedLocation.Id };
            if (!ChangeLocationOnlyMode)
            {
                properties.OwnerId = SelectedOwner.Id;
            }

            // If the message carried a job task, the registry view is marked for refresh on
            // appear; otherwise the asset list is.
            if (MyJobTask != null)
            {
                _backgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetRegistryView>();
            }
            else
            {
                _backgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetListView>();
            }

            // The loading view goes back to the list once the edit is done (as the other mass actions do); going back
            // from a work's follow-up would only take the loading view away.
            await _backgroundProcessingService.Run(async () =>
            {
                // The last argument is true exactly when the owner is part of the edit.
                await _assetDomainService.EditProperties(_currentUser.TenantId, properties, AssetIds, !ChangeLocationOnlyMode);
            }, true);
        }
    }
}
