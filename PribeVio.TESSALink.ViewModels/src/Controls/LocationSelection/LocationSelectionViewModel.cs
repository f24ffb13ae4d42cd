using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Controls.LocationSelection
{
    /// <summary>
    /// This ViewModel renders and controls location selection when embedded in a FlyoutPage.
    /// </summary>
    public class LocationSelectionViewModel : ViewModel, ILocationSelectionViewModel
    {
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly INavigationService _navigationService;
        private bool _allExpanded;
        private bool _canSelectLocation;
        private bool _hasLastSelected;
        private IdNameValueObject _lastSelected;
        private ObservableCollection<ILocation> _locations;
        private object _selectedItem;
        private Location _selectedLocation;
        private string _selectedLocationId;
        private string _selectedOwnerId;
        private bool _showLastSelected;
        private ObservableCollection<ITreeViewLocationModel> _treeViewLocationModels;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="currentUser">CurrentUser</param>
        /// <param name="domainServiceProxy">DomainServiceProxy</param>
        /// <param name="navigationService">NavigationService</param>
        /// <param name="currentSessionService">CurrentSessionService</param>
        public LocationSelectionViewModel(ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, INavigationService navigationService,
            ICurrentSessionService currentSessionService) : base(currentUser)
        {
            _currentSessionService = currentSessionService ?? throw new ArgumentNullException(nameof(currentSessionService));
            _domainServiceProxy = domainServiceProxy ?? throw new ArgumentNullException(nameof(domainServiceProxy));
            // The cached location is read once at construction, so a selection cached by a later
            // OnSelect shows up as LastSelected only in a new instance.
            LastSelected = _currentSessionService.GetCachedLocation();
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            LastSelectedCommand = new RelayCommand(OnLastSelected);
            CancelCommand = new RelayCommand(OnCancel);
            SelectCommand = new RelayCommand(OnSelect, () => CanSelectLocation);
            ExpandAllCommand = new RelayCommand(OnExpandAll);
            CollapseAllCommand = new RelayCommand(OnCollapseAll);
        }

        /// <summary>
        /// If true, all nodes are expanded.
        /// </summary>
        public bool AllExpanded
        {
            get { return _allExpanded; }
            set { SetProperty(ref _allExpanded, value); }
        }

        /// <summary>
        /// TCancel command.
        /// </summary>
        public RelayCommand CancelCommand { get; set; }

        /// <summary>
        /// If true, an asset location selection can be made.
        /// </summary>
        public bool CanSelectLocation
        {
            get { return _canSelectLocation; }
            set { SetProperty(ref _canSelectLocation, value); }
        }

        /// <summary>
        /// Collapse all command.
        /// </summary>
        public RelayCommand CollapseAllCommand { get; set; }

        /// <summary>
        /// Expand all command.
        /// </summary>
        public RelayCommand ExpandAllCommand { get; set; }

        /// <summary>
        /// If true, the last selected id is in cache.
        /// </summary>
        public bool HasLastSelected
        {
            get { return _hasLastSelected; }
            set { SetProperty(ref _hasLastSelected, value); }
        }

        /// <summary>
        /// The last locatoin that was selected.
        /// </summary>
        public IdNameValueObject LastSelected
        {
            get { return _lastSelected; }
            set
            {
                SetProperty(ref _lastSelected, value);
                // HasLastSelected is kept in step with LastSelected so the view can hide the reuse
                // option when nothing is cached.
                HasLastSelected = _lastSelected != null;
            }
        }

        /// <summary>
        /// Last selected command.
        /// </summary>
        public RelayCommand LastSelectedCommand { get; set; }

        /// <summary>
        /// List of locations.
        /// </summary>
        public ObservableCollection<ILocation> Locations
        {
            get { return _locations; }
            set { SetProperty(ref _locations, value); }
        }

        /// <summary>
        /// Select command.
        /// </summary>
        public RelayCommand SelectCommand { get; set; }

        /// <summary>
        /// The selected item.
        /// </summary>
        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                SetProperty(ref _selectedItem, value);
                // Selection availability follows the tree selection; the command re-queries
                // CanSelectLocation so the select button enables or disables at once.
                CanSelectLocation = (value != null);
                SelectCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// The selected location finally selected.
        /// </summary>
        public Location SelectedLocation { get { return _selectedLocation; } set { SetProperty(ref _selectedLocation, value); } }

        /// <summary>
        /// The selected location id as currently known by the asset.
        /// </summary>
        public string SelectedLocationId { get { return _selectedLocationId; } set { SetProperty(ref _selectedLocationId, value); } }

        /// <summary>
        /// The owner id context for this selection.
        /// </summary>
        public string SelectedOwnerId { get { return _selectedOwnerId; } set { SetProperty(ref _selectedOwnerId, value); } }

        /// <summary>
        /// If true, indicates that the last location selected exists in cache.
        /// </summary>
        public bool ShowLastSelected
        {
            get { return _showLastSelected; }
            set { SetProperty(ref _showLastSelected, value); }
        }

        /// <summary>
        /// Tree view model.
        /// </summary>
        public ObservableCollection<ITreeViewLocationModel> TreeViewLocationModels
        {
            get { return _treeViewLocationModels; }
            set { SetProperty(ref _treeViewLocationModels, value); }
        }

        /// <summary>
        /// Loads data into this ViewModel.
        /// </summary>
        /// <returns>Task.</returns>
        public async Task Load()
        {
            // Reset first so a previous selection does not survive a reload when
            // SelectedLocationId is empty or not found.
            SelectedLocation = null;
            await LoadLocations();
            if (!string.IsNullOrEmpty(SelectedLocationId))
            {
                // Locations that are not Location instances become null here; the predicate
                // dereferences x without a null check.
                SelectedLocation = (Locations.Select(x => x as Location)).FirstOrDefault(x => x.Id == SelectedLocationId);
            }
            // The tree is built after Locations is loaded because GetTreeViewLocationModels reads
            // Locations for children.
            LoadTreeViewLocationModels();
        }

        /// <summary>
        /// Converts the list <see cref="ILocation"/> in to tree view locations.
        /// </summary>
        /// <param name="location">Location to work with.</param>
        /// <returns><see cref="ITreeViewLocationModel"/>.</returns>
        private ITreeViewLocationModel GetTreeViewLocationModels(ILocation location)
        {
            // Builds the node and recurses over locations whose ParentLocationId equals this id. A
            // parent cycle would recurse without end. Children keep the service order; only roots
            // are sorted by name.
            TreeViewLocationModel item = new TreeViewLocationModel { Id = location.Id, Name = location.Name, };
            item.ChildLocations = new ObservableCollection<TreeViewLocationModel>();
            foreach (var child in Locations.Where(x => x.ParentLocationId == location.Id))
            {
                item.ChildLocations.Add((TreeViewLocationModel)GetTreeViewLocationModels(child));
            }
            return item;
        }

        /// <summary>
        /// Loads all locations into list.
        /// </summary>
        /// <returns>Task.</returns>
        private async Task LoadLocations()
        {
            var criteria = new SearchCriteria<Location>();
            // An empty criteria object is passed, so the search is limited only by
            // SelectedOwnerId.
            var locations = await _domainServiceProxy.GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices()).Search(SelectedOwnerId, criteria);
            Locations = new ObservableCollection<ILocation>(locations);
        }

        /// <summary>
        /// Load the tree view locations for display.
        /// </summary>
        private void LoadTreeViewLocationModels()
        {
            ObservableCollection<ITreeViewLocationModel> model = new ObservableCollection<ITreeViewLocationModel>();

            // Only locations with a null or empty ParentLocationId become roots, sorted by name; a
            // location whose parent id is missing from the list appears nowhere in the tree.
            foreach (var location in Locations.OrderBy(x => x.Name))
            {
                if (string.IsNullOrEmpty(location.ParentLocationId))
                {
                    model.Add(GetTreeViewLocationModels(location));
                }
            }
            TreeViewLocationModels = model;
        }

        /// <summary>
        /// Cancel handler.
        /// </summary>
        private async void OnCancel()
        {
            await _navigationService.GoBack();
        }

        /// <summary>
        /// Collpase all handler.
        /// </summary>
        private void OnCollapseAll()
        {
            AllExpanded = false;
        }

        /// <summary>
        /// Expand all handler.
        /// </summary>
        private void OnExpandAll()
        {
            AllExpanded = true;
        }

        /// <summary>
        /// Last selected handler.
        /// </summary>
        private async void OnLastSelected()
        {
            if (LastSelected != null)
            {
                // Looks the cached id up in the freshly loaded list; if it is not there
                // SelectedLocation becomes null yet navigation still goes back.
                SelectedLocation = (Location)_locations.FirstOrDefault(x => x.Id == LastSelected.Id);
                await _navigationService.GoBack();
            }
        }

        /// <summary>
        /// On select handler.
        /// </summary>
        private async void OnSelect()
        {
            // SelectedItem is expected to be a TreeViewLocationModel from the tree; any other
            // object type throws on the cast.
            SelectedLocation = (Locations.Select(x => x as Location)).FirstOrDefault(x => x?.Id == ((TreeViewLocationModel)SelectedItem).Id);
            // Caching here is what feeds LastSelected in later instances; the cache is not updated
            // by OnLastSelected.
            _currentSessionService.SetLocationCache(IdNameValueObject.CreateNew(SelectedLocation.Id, SelectedLocation.Name));
            await _navigationService.GoBack();
        }
    }

    /// <summary>
    /// A tree view location model.
    /// </summary>
    public class TreeViewLocationModel : ITreeViewLocationModel
    {
        /// <summary>
        /// Child locations.
        /// </summary>
        public ObservableCollection<TreeViewLocationModel> ChildLocations { get; set; }

        /// <summary>
        /// Location id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Location name.
        /// </summary>
        public string Name { get; set; }
    }
}
