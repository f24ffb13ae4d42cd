using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Locations;
using static PribeVio.TESSALink.Mobile.App;
using PribeVio.TESSALink.ViewModels.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PribeVio.TESSALink.Mobile.Popups
{
    /// <summary>Class LocationPopupViewModel.</summary>
    /// <seealso cref="PribeVio.Ignite.ViewModels.ViewModel" />
    public class LocationPopupViewModel : ViewModel
    {
        #region TreeNode

        /// <summary>Class TreeNode.</summary>
        public class TreeNode
        {
            /// <summary>Gets or sets the children.</summary>
            /// <value>The children.</value>
            public ObservableCollection<TreeNode> Children { get; set; } = new ObservableCollection<TreeNode>();
            /// <summary>Gets or sets the identifier.</summary>
            /// <value>The identifier.</value>
            public string Id { get; set; }
            /// <summary>Gets or sets the location.</summary>
            /// <value>The location.</value>
            public ILocation Location { get; set; }

            /// <summary>Gets or sets the name.</summary>
            /// <value>The name.</value>
            public string Name { get; set; }

            /// <summary>Returns a string that represents the current object.</summary>
            /// <returns>A string that represents the current object.</returns>
            public override string ToString()
            {
                return Name;
            }
        }

        #endregion TreeNode

        #region Attributes

        private readonly ICurrentSessionService _currentSessionService;
        private bool _canConfirm;
        private bool _hasLastSelected;
        private bool _isNewLocation;
        private IdNameValueObject _lastSelected;
        private ObservableCollection<ILocation> _locations;
        private string _newLocationName;
        private TreeNode _selectedLocation;
        private bool _showLastSelected;
        private ObservableCollection<TreeNode> _treeNodes;

        #endregion Attributes

        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="LocationPopupViewModel"/> class.</summary>
        /// <param name="currentUser">The current user.</param>
        /// <param name="currentSessionService">The current session service.</param>
        /// <exception cref="System.ArgumentNullException">currentSessionService</exception>
        public LocationPopupViewModel(ICurrentUser currentUser, ICurrentSessionService currentSessionService) : base(currentUser)
        {
            // The session service is read right below for the cached location, so a null is
            // rejected before that call.
            _currentSessionService = currentSessionService ?? throw new ArgumentNullException(nameof(currentSessionService));

            // A non-null cached location also sets HasLastSelected through the LastSelected
            // setter.
            LastSelected = _currentSessionService.GetCachedLocation();

            LastSelectedCommand = new RelayCommand(OnLastSelected);
            // ConfirmCommand is created with a CanConfirm predicate, but the CanConfirm setter is
            // never shown raising CanExecuteChanged.
            ConfirmCommand = new RelayCommand(OnConfirm, () => CanConfirm);
            CancelCommand = new RelayCommand(OnCancel);
            ClearParentLocationCommand = new RelayCommand(OnClearParentLocation);
        }

        #endregion Constructors

        #region Properties

        /// <summary>Gets or sets the cancel command.</summary>
        /// <value>The cancel command.</value>
        public RelayCommand CancelCommand { get; set; }

        /// <summary>Gets or sets a value indicating whether this instance can confirm.</summary>
        /// <value><c>true</c> if this instance can confirm; otherwise, <c>false</c>.</value>
        public bool CanConfirm
        {
            get => _canConfirm;
            set => SetProperty(ref _canConfirm, value);
        }

        /// <summary>Gets a value indicating whether this instance can create location.</summary>
        /// <value><c>true</c> if this instance can create location; otherwise, <c>false</c>.</value>
        public bool CanCreateLocation => this.HasPermission("create:location");

        /// <summary>Gets or sets the clear parent location command.</summary>
        /// <value>The clear parent location command.</value>
        public RelayCommand ClearParentLocationCommand { get; set; }

        /// <summary>Gets or sets the confirm command.</summary>
        /// <value>The confirm command.</value>
        public RelayCommand ConfirmCommand { get; set; }

        /// <summary>Gets or sets a value indicating whether this instance has last selected.</summary>
        /// <value><c>true</c> if this instance has last selected; otherwise, <c>false</c>.</value>
        public bool HasLastSelected
        {
            get => _hasLastSelected;
            set => SetProperty(ref _hasLastSelected, value);
        }

        /// <summary>Gets or sets a value indicating whether this instance is new location.</summary>
        /// <value><c>true</c> if this instance is new location; otherwise, <c>false</c>.</value>
        public bool IsNewLocation
        {
            get => _isNewLocation;
            set
            {
                SetProperty(ref _isNewLocation, value);
                // IsNewLocation, NewLocationName and SelectedLocation each recompute CanConfirm
                // after their own change, so the three expressions must stay equivalent.
                CanConfirm = ((!string.IsNullOrEmpty(NewLocationName) && IsNewLocation) || SelectedLocation != null && !IsNewLocation);
            }
        }

        /// <summary>Gets or sets the last selected.</summary>
        /// <value>The last selected.</value>
        public IdNameValueObject LastSelected
        {
            get => _lastSelected;
            set
            {
                SetProperty(ref _lastSelected, value);
                // HasLastSelected follows LastSelected, so bindings need only watch the flag.
                HasLastSelected = _lastSelected != null;
            }
        }

        /// <summary>Gets or sets the last selected command.</summary>
        /// <value>The last selected command.</value>
        public RelayCommand LastSelectedCommand { get; set; }

        /// <summary>Gets or sets the locations.</summary>
        /// <value>The locations.</value>
        public ObservableCollection<ILocation> Locations
        {
            get => _locations;
            set
            {
                // The backing field is set without SetProperty, so no change notification is
                // raised for Locations itself.
                _locations = value;
                // Assigning Locations rebuilds the whole tree; later Add calls on the same
                // collection do not rebuild TreeNodes.
                TreeNodes = BuildTreeNodes(value);
            }
        }

        /// <summary>Gets or sets the name of the new location.</summary>
        /// <value>The name of the new location.</value>
        public string NewLocationName
        {
            get => _newLocationName;
            set
            {
                SetProperty(ref _newLocationName, value);
                CanConfirm = (!string.IsNullOrEmpty(value) && IsNewLocation || SelectedLocation != null && !IsNewLocation);
            }
        }

        /// <summary>Gets a value indicating whether [parent location selected].</summary>
        /// <value><c>true</c> if [parent location selected]; otherwise, <c>false</c>.</value>
        public bool ParentLocationSelected => IsNewLocation && SelectedLocation != null;

        /// <summary>Gets or sets the selected location.</summary>
        /// <value>The selected location.</value>
        public TreeNode SelectedLocation
        {
            get => _selectedLocation;
            set
            {
                SetProperty(ref _selectedLocation, value);
                // Existing mode needs a selected node; new mode needs a non-empty name, and the
                // selected node is then only an optional parent.
                CanConfirm = value != null && !IsNewLocation || (IsNewLocation && !string.IsNullOrEmpty(NewLocationName));
            }
        }

        /// <summary>Gets or sets a value indicating whether [show last selected].</summary>
        /// <value><c>true</c> if [show last selected]; otherwise, <c>false</c>.</value>
        public bool ShowLastSelected
        {
            get => _showLastSelected;
            set => SetProperty(ref _showLastSelected, value);
        }

        /// <summary>Gets or sets the tree nodes.</summary>
        /// <value>The tree nodes.</value>
        public ObservableCollection<TreeNode> TreeNodes
        {
            get => _treeNodes;
            set => SetProperty(ref _treeNodes, value);
        }

        #endregion Properties

        #region Events

        /// <summary>Occurs when [location selected].</summary>
        public event Action<ILocation> LocationSelected = ((a) => { });

        #endregion Events

        #region Helper methods

        /// <summary>Builds the tree node.</summary>
        /// <param name="rootNode">The root node.</param>
        /// <param name="locations">The locations.</param>
        /// <returns>TreeNode.</returns>
        private TreeNode BuildTreeNode(ILocation rootNode, ObservableCollection<ILocation> locations)
        {
            // Children come from a linear scan of the whole list at each node, so a tree of n
            // locations costs about n squared comparisons.
            TreeNode treeNode = new TreeNode { Id = rootNode.Id, Name = rootNode.Name, Location = rootNode };

            // A location whose ParentLocationId names itself, or a parent cycle, would recurse
            // without end.
            foreach (var l in locations.Where(x => x.ParentLocationId == rootNode.Id))
            {
                treeNode.Children.Add(BuildTreeNode(l, locations));
            }

            return treeNode;
        }

        /// <summary>Builds the tree nodes.</summary>
        /// <param name="locations">The locations.</param>
        /// <returns>ObservableCollection&lt;TreeNode&gt;.</returns>
        private ObservableCollection<TreeNode> BuildTreeNodes(ObservableCollection<ILocation> locations)
        {
            // A null or empty list gives an empty tree rather than null, so bindings never receive
            // null here.
            if (locations == null || !locations.Any())
            {
                return new ObservableCollection<TreeNode>();
            }

            ObservableCollection<TreeNode> rootNodes = new ObservableCollection<TreeNode>();

            // Only locations with a null or empty ParentLocationId become roots, so a location
            // whose parent id matches no location never appears in the tree.
            foreach (var l in locations.Where(x => string.IsNullOrEmpty(x.ParentLocationId)))
            {
                rootNodes.Add(BuildTreeNode(l, locations));
            }

            return rootNodes;
        }

        /// <summary>Called when [cancel].</summary>
        private async void OnCancel()
        {
            try
            {
                // Pop only when a popup is open, since PopAsync on an empty stack would fail; any
                // remaining exception is swallowed.
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync(false);
                }
            }
            catch
            {
            }
        }

        /// <summary>Called when [clear parent location].</summary>
        private void OnClearParentLocation()
        {
            // Clearing the selection in new-location mode removes the parent, so the new location
            // is created at the root.
            SelectedLocation = null;
        }

        /// <summary>Called when [confirm].</summary>
        private async void OnConfirm()
        {
            // Without create permission this whole block is skipped, so confirmation falls through
            // to the existing SelectedLocation.
            if (CanCreateLocation && IsNewLocation && !string.IsNullOrEmpty(NewLocationName))
            {
                // Names are compared after ToLower and Trim, so "Depot " and "depot" count as
                // duplicates across the whole list, whatever their parents.
                if (Locations.Any(x => !string.IsNullOrEmpty(x.Name) && x.Name.ToLower().Trim() == NewLocationName.ToLower().Trim()))
                {
                    await App.AlertService.ShowError(TranslationService.Translate("LocationAlreadyExists"));
                    return;
                }
                else
                {
                    // The tenant comes from the first location when it is a concrete Location,
                    // otherwise from the current user.
                    string tenantId = (Locations.FirstOrDefault() as Location)?.TenantId ?? CurrentUser.TenantId;

                    // In offline mode a local branch for the tenant is ensured before the location
                    // is created.
                    if (!_currentSessionService.GetUseConnectedServices())
                        await App.BranchService.GetOrCreateLocalBranch(tenantId);

                    Location location = Location.CreateNew(tenantId: tenantId, name: NewLocationName, parentLocationId: SelectedLocation?.Id);
                    ILocation loc = await DomainServiceProxy.GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices()).CreateNew(tenantId, location);

                    // The created location replaces the selection so the cache write and the event
                    // below report it rather than the parent.
                    SelectedLocation = new TreeNode { Id = loc.Id, Location = loc, Name = loc.Name };
                    // Adding to Locations does not rebuild TreeNodes, so the new node is not shown
                    // in the tree.
                    Locations.Add(loc);
                }
            }

            if (ShowLastSelected)
            {
                // SelectedLocation is dereferenced here and below; it is null when confirming is
                // triggered outside CanConfirm.
                _currentSessionService.SetLocationCache(IdNameValueObject.CreateNew(SelectedLocation.Id, SelectedLocation.Name));
            }

            // Listeners receive the selection before the popup is closed.
            LocationSelected?.Invoke(SelectedLocation.Location);

            try
            {
                if (PopupNavigation.Instance.PopupStack.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync(false);
                }
            }
            catch
            {
            }
        }

        /// <summary>Called when [last selected].</summary>
        private async void OnLastSelected()
        {
            if (LastSelected != null)
            {
                // If the cached id no longer matches any location, listeners receive null.
                LocationSelected?.Invoke((from l in _locations
                                          where l.Id == LastSelected.Id
                                          select l).FirstOrDefault());

                try
                {
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync(false);
                    }
                }
                catch
                {
                }
            }
        }

        #endregion Helper methods
    }
}
