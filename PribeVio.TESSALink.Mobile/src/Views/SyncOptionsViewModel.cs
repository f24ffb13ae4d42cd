/*
 * Loads the current user's preferences and builds a two-level selection tree. Owners (tenants) are
 * the roots, with their locations nested below them by parent ID, and saved selection is restored
 * from the preferences. OriginalNodes always keeps the full tree, while Nodes is what the page
 * shows; filtering swaps Nodes for name matches that share the same node objects. On confirm, the
 * tree is walked for selected location IDs and selected root owner IDs. These are written with the
 * start date into the preferences, which are created or updated before navigation to the
 * confirmation page. Load must complete before Confirm, because the commands rely on the
 * preferences it fetches.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Settings;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class SyncOptionsViewModel : ValidatableBindableObject, IViewModel
    {
        private readonly IAuth0Service _auth0Service;
        private readonly ICurrentUser _currentUser;
        private readonly ILocationDomainService _locationDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        private readonly IUserProfileService _userProfileService;
        private string _filterCriteria;
        private bool _isResetMode;
        private UserPreferences _userPreferences;
        /// <summary>
        /// Bound for editing the start date. LoadData makes it the same instance as the
        /// preferences' options, OnClear replaces it with a fresh one, and OnConfirm copies only
        /// StartDate out of it.
        /// </summary>
        private ApplicationSpecificSelectiveSynchronizationOptions applicationSpecificSelectiveSynchronizationOptions;
        private ObservableCollection<ILocation> locations;
        private ObservableCollection<OwnerAndLocationNode> nodes;
        /// <summary>
        /// Full unfiltered tree; Nodes is reassigned by filtering and confirming, but this is only
        /// set while the tree is built.
        /// </summary>
        private ObservableCollection<OwnerAndLocationNode> originalNodes;
        private ObservableCollection<IdNameValueObject> owners;

        public SyncOptionsViewModel(IAuth0Service auth0Service, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, IUserProfileService userProfileService)
        {
            _auth0Service = auth0Service;
            _currentUser = currentUser;
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>(true);
            _userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>(true);
            _userProfileService = userProfileService;
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(true);
            CancelCommand = new RelayCommandAsync(OnCancel);
            ConfirmCommand = new RelayCommandAsync(OnConfirm);
            ClearCommand = new RelayCommand(OnClear);
            FilterCommand = new RelayCommand(OnFilter);
        }

        public ApplicationSpecificSelectiveSynchronizationOptions ApplicationSpecificSelectiveSynchronizationOptions
        {
            get
            {
                return applicationSpecificSelectiveSynchronizationOptions;
            }
            set
            {
                SetProperty(ref applicationSpecificSelectiveSynchronizationOptions, value);
            }
        }

        public ICommand CancelCommand { get; set; }

        public ICommand ClearCommand { get; set; }

        public ICommand ConfirmCommand { get; set; }

        public ICommand FilterCommand { get; set; }

        public string FilterCriteria
        {
            get
            {
                return _filterCriteria;
            }
            set
            {
                SetProperty(ref _filterCriteria, value);
            }
        }

        public bool IsResetMode
        {
            get
            {
                return _isResetMode;
            }
            set
            {
                SetProperty(ref _isResetMode, value);
            }
        }

        public bool IsValid { get; set; }

        public ObservableCollection<ILocation> Locations
        {
            get
            {
                return locations;
            }
            set
            {
                SetProperty(ref locations, value);
            }
        }

        public ObservableCollection<OwnerAndLocationNode> Nodes
        {
            get
            {
                return nodes;
            }
            set
            {
                SetProperty(ref nodes, value);
            }
        }

        public ObservableCollection<OwnerAndLocationNode> OriginalNodes
        {
            get
            {
                return originalNodes;
            }
            set
            {
                SetProperty(ref originalNodes, value);
            }
        }

        public ObservableCollection<IdNameValueObject> Owners
        {
            get
            {
                return owners;
            }
            set
            {
                SetProperty(ref owners, value);
            }
        }

        /// <summary>
        /// Only a single boolean argument sets reset mode. For example, Load(true) turns it on,
        /// while Load(true, "x") or Load() leave IsResetMode unchanged. Any failure while fetching
        /// or building is shown as an error alert rather than rethrown.
        /// </summary>
        public async Task Load(params object[] values)
        {
            try
            {
                if (values != null)
                {
                    if (values.Length == 1)
                    {
                        if (values[0] is bool)
                        {
                            bool isResetMode = (bool)values[0];
                            IsResetMode = isResetMode;
                        }
                    }
                }
                var userPreferences = await _userPreferencesDomainService.GetPreferences();
                // The cast to the concrete UserPreferences type throws if the service returns
                // another implementation; the catch below turns that into an alert.
                _userPreferences = (UserPreferences)userPreferences;
                await LoadData();
            }
            catch (System.Exception ex)
            {
                await App.AlertService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Pre-order walk collecting the IDs of selected nodes at every depth, so a selected parent
        /// and its selected child both appear. Example: A (selected) with children B and C
        /// (selected) gives [A, C]. An empty input gives an empty collection.
        /// </summary>
        private ObservableCollection<string> GetSelectedLocations(IEnumerable<OwnerAndLocationNode> locations)
        {
            List<string> selectedLocationIds = new List<string>();
            foreach (var loc in locations)
            {
                if (loc.IsSelected)
                {
                    selectedLocationIds.Add(loc.Id);
                }
                ObservableCollection<string> locationIds = GetSelectedLocations(loc.Children);
                if (locationIds != null && locationIds.Any())
                {
                    selectedLocationIds.AddRange(locationIds);
                }
            }
            return new ObservableCollection<string>(selectedLocationIds);
        }

        private async Task LoadData()
        {
            // Owners and Locations must be filled before LoadOwnerAndLocationNodes, which reads
            // both backing fields and builds nothing if either is empty.
            var tenants = await _tenantDomainService.GetCustomersBranchesAndEcoCircleParticipants(_currentUser.TenantId);
            Owners = new ObservableCollection<IdNameValueObject>(tenants.Select(x => IdNameValueObject.CreateNew(((Tenant)x).Id, x.CorporateContact.Name)));
            var allLocations = await _locationDomainService.GetCustomerBranchAndEcoCircleParticipantLocations(_currentUser.TenantId);
            this.Locations = new ObservableCollection<ILocation>(allLocations);
            // The saved options may still be null here; the tree is built first, and only then is
            // an empty options object created for a first-time user, which OnConfirm later writes
            // into.
            this.LoadOwnerAndLocationNodes(_userPreferences.SynchronizationOptions);
            if (_userPreferences.SynchronizationOptions == null)
            {
                _userPreferences.SynchronizationOptions = new ApplicationSpecificSelectiveSynchronizationOptions();
            }
            this.ApplicationSpecificSelectiveSynchronizationOptions = _userPreferences.SynchronizationOptions;
        }

        /// <summary>
        /// Builds a node's subtree by matching each location's ParentLocationId to the node's Id,
        /// recursing before attaching each child. Every level rescans the whole Locations list.
        /// Child locations are matched by parent only, not by tenant.
        /// </summary>
        private void LoadLocationNodes(OwnerAndLocationNode locationNode)
        {
            // Where is lazy, so the query runs again for Any and for the foreach.
            var children = Locations.Where(x => x.ParentLocationId == locationNode.Id);
            if (children != null && children.Any())
            {
                foreach (var child in children)
                {
                    var childNode = new OwnerAndLocationNode
                    {
                        Id = ((Location)child).Id,
                        Name = child.Name,
                        Type = "location"
                    };
                    if (_userPreferences?.SynchronizationOptions?.LocationIds != null && _userPreferences.SynchronizationOptions.LocationIds.Contains(childNode.Id))
                    {
                        childNode.IsSelected = true;
                    }
                    LoadLocationNodes(childNode);
                    locationNode.Children.Add(childNode);
                }
            }
        }

        /// <summary>
        /// Roots are owners, and each owner's children are its locations that have no parent.
        /// Selection is restored for owners and for locations at any depth whose ID was saved.
        /// </summary>
        private void LoadOwnerAndLocationNodes(ApplicationSpecificSelectiveSynchronizationOptions applicationSpecificSelectiveSynchronizationOptions)
        {
            ObservableCollection<OwnerAndLocationNode> ownerAndLocationNodes = new ObservableCollection<OwnerAndLocationNode>();
            if (owners != null && owners.Any() && locations != null && locations.Any())
            {
                foreach (var owner in owners)
                {
                    var ownerNode = new OwnerAndLocationNode
                    {
                        Id = owner.Id,
                        Name = owner.Name,
                        Type = "owner"
                    };
                    // Root locations of an owner are those with its TenantId and a null or empty
                    // ParentLocationId; deeper locations are reached through LoadLocationNodes.
                    var ownerLocations = Locations.Where(x => ((Location)x).TenantId == owner.Id && string.IsNullOrEmpty(x.ParentLocationId));
                    if (ownerLocations != null && ownerLocations.Any())
                    {
                        foreach (var ownerLocation in ownerLocations)
                        {
                            var locationNode = new OwnerAndLocationNode
                            {
                                Id = ((Location)ownerLocation).Id,
                                Name = ownerLocation.Name,
                                Type = "location"
                            };
                            LoadLocationNodes(locationNode);
                            if (applicationSpecificSelectiveSynchronizationOptions != null && applicationSpecificSelectiveSynchronizationOptions.LocationIds != null && applicationSpecificSelectiveSynchronizationOptions.LocationIds.Any() && applicationSpecificSelectiveSynchronizationOptions.LocationIds.Contains(locationNode.Id))
                            {
                                locationNode.IsSelected = true;
                            }
                            ownerNode.Children.Add(locationNode);
                        }
                    }
                    if (applicationSpecificSelectiveSynchronizationOptions != null && applicationSpecificSelectiveSynchronizationOptions.OwnerIds != null && applicationSpecificSelectiveSynchronizationOptions.OwnerIds.Any() && applicationSpecificSelectiveSynchronizationOptions.OwnerIds.Contains(ownerNode.Id))
                    {
                        ownerNode.IsSelected = true;
                    }
                    ownerAndLocationNodes.Add(ownerNode);
                }
            }
            // Only the roots are sorted, selected owners first and then by name. For example, Beta
            // (selected), Alpha and Gamma become Beta, Alpha, Gamma. Children keep the order of
            // Locations.
            this.Nodes = new ObservableCollection<OwnerAndLocationNode>(ownerAndLocationNodes.OrderByDescending(r => r.IsSelected).ThenBy(x => x.Name));
            // Both properties point at the same collection here; later assignments to Nodes create
            // new collections and leave this one intact.
            this.OriginalNodes = this.Nodes;
        }

        /// <summary>
        /// Case-insensitive substring match on Name. A matching node is returned whole with all its
        /// children, and its descendants are not searched further. A non-matching node is replaced
        /// by its matching descendants, which flattens the result. Example: filter "north" on owner
        /// Acme &gt; North Yard &gt; Bay 1 gives [North Yard], with Bay 1 still under it. Union
        /// drops items already present under the type's default equality.
        /// </summary>
        private OwnerAndLocationNode[] MatchByName(IEnumerable<OwnerAndLocationNode> items, string filterCriteria)
        {
            IEnumerable<OwnerAndLocationNode> filteredItems = new List<OwnerAndLocationNode>();
            foreach (var item in items)
            {
                if (item.Name.ToLowerInvariant().Contains(_filterCriteria.ToLowerInvariant()))
                {
                    filteredItems = filteredItems.Append(item);
                }
                else if (item.Children.Count() > 0)
                {
                    filteredItems = filteredItems.Union(MatchByName(item.Children, filterCriteria));
                }
            }
            return filteredItems.ToArray();
        }

        /// <summary>
        /// Leaves without saving; selection changes already made on the node objects stay in this
        /// view model.
        /// </summary>
        private async Task OnCancel()
        {
            await App.BackgroundProcessingService.GoBack();
        }

        /// <summary>
        /// This resets the start date as well, and clears the selection of every node at any
        /// depth.
        /// </summary>
        private void OnClear()
        {
            // A fresh options object also resets the bound start date; the saved preferences are
            // not touched until Confirm.
            ApplicationSpecificSelectiveSynchronizationOptions = new ApplicationSpecificSelectiveSynchronizationOptions();
            ClearSelection(this.OriginalNodes);
        }

        private void ClearSelection(IEnumerable<OwnerAndLocationNode> items)
        {
            if (items == null)
            {
                return;
            }
            foreach (var item in items)
            {
                item.IsSelected = false;
                ClearSelection(item.Children);
            }
        }

        /// <summary>
        /// The first delegate passed to Run saves the preferences; the second navigates to the
        /// confirmation page with the preferences and the reset-mode flag. Errors that reach this
        /// method are shown as an alert.
        /// </summary>
        private async Task OnConfirm()
        {
            try
            {
                await App.BackgroundProcessingService.Run(async () =>
                {
                    FilterCriteria = string.Empty;
                    // Restoring the full root list before the walk below matters: a filtered Nodes
                    // would hold only a flattened subset, and selected nodes outside it would be
                    // lost.
                    Nodes = new ObservableCollection<OwnerAndLocationNode>(this.OriginalNodes.Select(x => x).ToArray());

                    // Only the roots' children are walked, so owner IDs never enter LocationIds;
                    // owners are taken separately from the roots just below.
                    _userPreferences.SynchronizationOptions.LocationIds = GetSelectedLocations(nodes.SelectMany(x => x.Children));
                    var selectedOwnerIds = nodes.Where(x => x.IsSelected && x.Type == "owner").Select(x => x.Id);
                    if (selectedOwnerIds != null && selectedOwnerIds.Any())
                    {
                        _userPreferences.SynchronizationOptions.OwnerIds = new ObservableCollection<string>(selectedOwnerIds);
                    }
                    else
                    {
                        _userPreferences.SynchronizationOptions.OwnerIds = new ObservableCollection<string>();
                    }

                    // The tree, not the bound options object, supplies the IDs; only the start
                    // date comes from the bound object.
                    _userPreferences.SynchronizationOptions.StartDate = this.ApplicationSpecificSelectiveSynchronizationOptions.StartDate;

                    // A null or empty Id means the preferences were never stored, so they are
                    // created; otherwise they are updated by Id.
                    if (string.IsNullOrEmpty(_userPreferences.Id))
                    {
                        await _userPreferencesDomainService.CreateNew(_userPreferences);
                    }
                    else
                    {
                        await _userPreferencesDomainService.Update(_userPreferences.Id, _userPreferences);
                    }
                },
                async () =>
                {
                    await App.BackgroundProcessingService.Navigate<SyncConfirmationView>(_userPreferences, IsResetMode);
                });
            }
            catch (System.Exception ex)
            {
                await App.AlertService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// A null or empty filter restores every root in a new collection. Either way, the
        /// displayed nodes are the same objects as in OriginalNodes, so selection made while
        /// filtered carries over to Confirm.
        /// </summary>
        private void OnFilter()
        {
            if (string.IsNullOrEmpty(_filterCriteria))
            {
                Nodes = new ObservableCollection<OwnerAndLocationNode>(this.OriginalNodes.Select(x => x).ToArray());
            }
            else
            {
                Nodes = new ObservableCollection<OwnerAndLocationNode>(MatchByName(this.OriginalNodes, this._filterCriteria));
            }
        }
    }
}
