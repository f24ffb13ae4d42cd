/*
 * Builds a selectable tree of owners and their locations for the current user's tenant, fetching
 * both lists through domain service proxies while a loading popup is shown. Load drives
 * LoadOwnerAndLocationNodes, which caches owners and locations in fields, attaches each owner's
 * top-level locations, and fills deeper levels through recursive LoadLocationNodes calls that read
 * the cached locations. A node whose id appears in SelectedOwners or SelectedLocations comes out
 * marked as selected, so those collections must be set before Load. The finished tree replaces
 * Nodes in one assignment, and CloseCommand navigates back.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.CertMap
{
    public class OwnerAndLocationSelectionViewModel : ViewModel, IOwnerAndLocationSelectionViewModel
    {
        #region Field
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;

        /// <summary>
        /// Starts as an empty collection, so Nodes is not null before the first Load replaces it.
        /// </summary>
        private ObservableCollection<OwnerAndLocationNode> _nodes = new ObservableCollection<OwnerAndLocationNode>();
        private ObservableCollection<OwnerAndLocationNode> _selectedOwners;
        private ObservableCollection<OwnerAndLocationNode> _selectedLocations;

        /// <summary>
        /// Cached by LoadOwnerAndLocationNodes so LoadLocationNodes can search the full location
        /// list without passing it along; both keep the last loaded values between Load calls.
        /// </summary>
        private ITenant[] owners;
        private ILocation[] locations;
        #endregion

        #region Constructor
        public OwnerAndLocationSelectionViewModel(
            ICurrentSessionService currentSessionService,
            ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy,
            ILoadingService loadingService,
            INavigationService navigationService
            ) : base(currentUser)
        {
            // Each service is required; a null argument throws TESSALinkException carrying the
            // parameter name.
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));

            CloseCommand = new RelayCommandAsync(OnClose);
        }
        #endregion

        #region Methods
        public async Task Load()
        {
            await _loadingService.ShowLoadingPopup();

            try
            {
                await LoadOwnerAndLocationNodes();
            }
            finally
            {
                // The popup is hidden whether loading succeeds or either service call throws.
                await _loadingService.HideLoadingPopup();
            }
        }

        /// <summary>
        /// Collects id and name pairs for every selected node at any depth, descending through
        /// unselected nodes as well. Results list selected nodes at one level, then their selected
        /// descendants, then selected descendants of unselected nodes. For example, A (selected)
        /// with child B (selected), and C (unselected) with child D (selected), gives A, B, D. Type
        /// is not checked, so selected owner nodes in the input are included too.
        /// </summary>
        private IEnumerable<IdNameValueObject> GetSelectedLocationsRecursively(IEnumerable<OwnerAndLocationNode> enumerable)
        {
            List<IdNameValueObject> output = new List<IdNameValueObject>();
            // A null or empty level ends the recursion and adds nothing.
            if (enumerable != null && enumerable.Any())
            {
                var ids = enumerable.Where(x => x.IsSelected).Select(x => IdNameValueObject.CreateNew(x.Id, x.Name));
                output.AddRange(ids);
                output.AddRange(GetSelectedLocationsRecursively(enumerable.Where(x => x.IsSelected).SelectMany(x => x.Children)));
                var unselectedEnumerable = enumerable.Where(x => !x.IsSelected).SelectMany(x => x.Children);
                output.AddRange(GetSelectedLocationsRecursively(unselectedEnumerable));
            }

            return output;
        }
        #endregion

        #region Properties
        public RelayCommandAsync CloseCommand { get; set; }

        public ObservableCollection<OwnerAndLocationNode> Nodes
        {
            get => _nodes;
            set => SetProperty(ref _nodes, value);
        }

        public ObservableCollection<OwnerAndLocationNode> SelectedOwners 
        {
            get => _selectedOwners;
            set => SetProperty(ref _selectedOwners, value);
        }

        public ObservableCollection<OwnerAndLocationNode> SelectedLocations 
        {
            get => _selectedLocations;
            set => SetProperty(ref _selectedLocations, value);
        }
        #endregion

        #region Helpers
        private async Task OnClose()
        {
            await _navigationService.GoBack();
        }

        private async Task LoadOwnerAndLocationNodes()
        {
            // The connected-services flag from the session picks which proxy serves each call, and
            // both lists are fetched for CurrentUser.TenantId.
            ITenantDomainService serviceProxy = this._domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices());
            this.owners = await serviceProxy.GetCustomersBranchesAndEcoCircleParticipants(CurrentUser.TenantId);

            var locationProxy = _domainServiceProxy.GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices());
            this.locations = await locationProxy.GetCustomerBranchAndEcoCircleParticipantLocations(CurrentUser.TenantId);

            var output = new ObservableCollection<OwnerAndLocationNode>();

            // When either list is null or empty the tree stays empty; otherwise every owner gets a
            // node, even one with no top-level locations.
            if (this.owners != null && this.owners.Any() && this.locations != null && this.locations.Any())
            {
                foreach (var owner in this.owners)
                {
                    var ownerNode = new OwnerAndLocationNode { Id = owner.Id, Name = owner.CorporateContact.Name, Type = "owner" };

                    // Only locations of this owner with a null or empty parent id sit directly
                    // under the owner node; deeper levels come from LoadLocationNodes.
                    var chilren = this.locations.Where(x => x.TenantId == owner.Id && String.IsNullOrEmpty(x.ParentLocationId));
                    if (chilren != null && chilren.Any())
                    {
                        foreach (var child in chilren)
                        {
                            var locationNode = new OwnerAndLocationNode { Id = child.Id, Name = child.Name, Type = "location" };
                            LoadLocationNodes(locationNode);
                            
                            // Top-level locations are pre-marked here; nested locations are
                            // pre-marked by LoadLocationNodes.
                            // SingleOrDefault throws if the same id appears twice in
                            // SelectedLocations.
                            if (this.SelectedLocations != null && this.SelectedLocations.Any() && this.SelectedLocations.SingleOrDefault(x => x.Id == locationNode.Id) != null)
                            {
                                locationNode.IsSelected = true;
                            }
                            
                            ownerNode.Children.Add(locationNode);
                        }
                    }

                    // Owner selection uses the same id match as locations, and SingleOrDefault
                    // throws on a duplicate id in SelectedOwners.
                    if (this.SelectedOwners != null && this.SelectedOwners.Any() && this.SelectedOwners.SingleOrDefault(x => x.Id == ownerNode.Id) != null)
                    {
                        ownerNode.IsSelected = true;
                    }

                    output.Add(ownerNode);
                }
            }
            
            // Assigned only after the whole tree is built, so Nodes never holds a partly built
            // tree.
            this.Nodes = output;
        }

        /// <summary>
        /// Adds every location whose parent id equals this node's id as a child, recursing one call
        /// per nesting level.
        /// </summary>
        private void LoadLocationNodes(OwnerAndLocationNode locationNode)
        {
            // Children are matched by parent id across all cached locations, regardless of tenant.
            // The parent links must not form a cycle, or the recursion never ends.
            var children = this.locations.Where(x => x.ParentLocationId == locationNode.Id);
            if (children != null && children.Any())
            {
                foreach (var child in children)
                {
                    var childNode = new OwnerAndLocationNode { Id = child.Id, Name = child.Name, Type = "location" };
                    // The child's own subtree is filled before its selection is set and before it
                    // joins the parent.
                    LoadLocationNodes(childNode);
                    // SingleOrDefault throws if SelectedLocations holds the same id more than
                    // once.
                    if (this.SelectedLocations != null && this.SelectedLocations.Any() && this.SelectedLocations.SingleOrDefault(x => x.Id == childNode.Id) != null)
                    {
                        childNode.IsSelected = true;
                    }
                    locationNode.Children.Add(childNode);
                }
            }
        }
        #endregion
    }
}
