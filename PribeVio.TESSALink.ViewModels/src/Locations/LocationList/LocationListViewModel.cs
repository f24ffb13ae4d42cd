/*
 * Drives a searchable list of locations for one tenant, using either the selected Context or, when
 * none is set, the current user's tenant. Load fills the owner list, defaults Context to the
 * user's own tenant entry, raises DataLoaded and enables searching. Search, refresh, clear and
 * delete all go through InternalSearch, which rebuilds the criteria from the name and
 * parent-location fields and replaces Data with the results sorted by name. The parent-location
 * picker and create-new flow are handed to subscribers of the SelectParentLocation and CreateNew
 * events. Viewing the tree builds a parent/child node hierarchy from the loaded Data and opens it
 * in a modal.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.ViewModels.MainContents;
using PribeVio.TESSALink.ViewModels.Locations.Modals;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;

namespace PribeVio.TESSALink.ViewModels.Locations.LocationList
{
	public class LocationListViewModel : ListViewModel<Location>, ILocationListViewModel
	{
		readonly IAlertService _alertService;
		readonly ICurrentSessionService _currentSessionService;
		readonly IDomainServiceProxy _domainServiceProxy;
		readonly IExceptionHandlerService _exceptionHandlerService;
		readonly ILocationTreeViewModel _locationTreeViewModel;
		readonly INavigationService _navigationService;
		readonly ITranslationService _translationService;
		/// <summary>
		/// Tenant the list is scoped to; while null, every service call falls back to
		/// CurrentUser.TenantId.
		/// </summary>
		IdNameValueObject _context;
		ISearchCriteria<Location> _currentSearchCriteria;
		bool _hasSelectedItems;
		ILoadingService _loadingService;
		string _nameSearchCriteria;
		ObservableCollection<IdNameValueObject> _owners;
		IdNameValueObject _parentLocationSearchCriteria;
		Location _selectedItem;
		ObservableCollection<Location> _selectedItems;
		bool _isSearching;
		/// <summary>
		/// Sent as the page size of each search, which always asks for page 1, so at most this many
		/// locations are loaded.
		/// </summary>
		int _pageSize;
		bool _togglePanelOnSearch;

		public LocationListViewModel(IAlertService alertService, ICurrentUser currentUser,
			ICurrentSessionService currentSessionService, INavigationService navigationService,
			IDomainServiceProxy domainServiceProxy, IExceptionHandlerService exceptionHandlerService,
			ILoadingService loadingService, ITranslationService translationService,
			ILocationTreeViewModel locationTreeViewModel) :
			base(currentUser)
		{
			_isSearching = true;
			_pageSize = 5000;
			_togglePanelOnSearch = true;
			// The events start with empty handlers so they can be raised with no subscriber
			// without a null check; SelectParentLocation's default yields null, which leaves the
			// parent criterion unchanged.
			CreateNew = e => { };
			DataLoaded = () => { };
			SelectParentLocation = (location, s) => Task.FromResult<Location>(null);
			// Each dependency is required; a null argument throws TESSALinkException carrying the
			// parameter name.
			_alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
			_currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
			_domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
			_exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
			_loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
			_translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
			_locationTreeViewModel = locationTreeViewModel ?? throw new TESSALinkException(nameof(locationTreeViewModel));
			_navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));

			SearchCommand = new RelayCommand(OnSearch);
			SelectParentLocationCommand = new RelayCommand(OnSelectParentLocation);
			RefreshCommand = new RelayCommand(OnRefresh);
			// The create command is enabled only while the current user holds the
			// "create:location" permission.
			CreateNewCommand = new RelayCommand(OnCreateNew, () =>CanCreateNew);
			DeleteCommand = new RelayCommand<Location>(OnDelete);
			ViewLocationTreeCommand = new RelayCommand(ViewLocationTree);

			// This must run after SearchCommand is created, because the criteria setters call
			// SearchCommand.RaiseCanExecuteChanged.
			ClearSearchCriteria();
		}

		public event Action<IdNameValueObject> CreateNew;
		public event Action DataLoaded;
		public event Action RefreshRequested;
		public event Func<string, string, Task<Location>> SelectParentLocation;

		public bool CanCreateNew => HasPermission("create:location");

		public IdNameValueObject Context
		{
			get => _context;
			set => SetProperty(ref _context, value);
		}

		public ObservableCollection<IdNameValueObject> ContextTenants => MainContentsViewModel.ContextWithCustomers;

		public bool HasSelectedItems
		{
			get => _hasSelectedItems;
			set => SetProperty(ref _hasSelectedItems, value);
		}

		public string NameSearchCriteria
		{
			get => _nameSearchCriteria;

			set
			{
				SetProperty(ref _nameSearchCriteria, value);
				SearchCommand.RaiseCanExecuteChanged();
			}
		}


		public ObservableCollection<IdNameValueObject> Owners
		{
			get => _owners;
			set => SetProperty(ref _owners, value);
		}

		public IdNameValueObject ParentLocationSearchCriteria
		{
			get => _parentLocationSearchCriteria;

			set
			{
				SetProperty(ref _parentLocationSearchCriteria, value);
				SearchCommand.RaiseCanExecuteChanged();
			}
		}

		public Location SelectedItem
		{
			get => _selectedItem;
			set => SetProperty(ref _selectedItem, value);
		}

		public ObservableCollection<Location> SelectedItems
		{
			// Created on first read, so callers never get null, even after OnClear resets the
			// field.
			get => _selectedItems ?? (_selectedItems = new ObservableCollection<Location>());
			set => SetProperty(ref _selectedItems, value);
		}

		public RelayCommand SelectParentLocationCommand { get; set; }

		/// <summary>
		/// True only with two or more context tenants; a null ContextTenants makes the lifted
		/// comparison false.
		/// </summary>
		public bool ShowContext => ContextTenants?.Count > 1;
		
		public bool TogglePanelOnSearch
		{
			get => _togglePanelOnSearch;

			set => SetProperty(ref _togglePanelOnSearch, value);
		}

		public RelayCommand ViewLocationTreeCommand { get; set; }
		RelayCommand ILocationListViewModel.SearchCommand => SearchCommand;

		public async void Load()
		{
			// LoadOwners catches and reports its own errors, so a failure there does not stop the
			// rest of Load.
			await LoadOwners();

			try
			{
				await BuildSearchCriteria();
				await _loadingService.ShowLoadingPopup(_translationService.Translate("Locations"));
				if (ContextTenants != null && ContextTenants.Any())
				{
					// An existing Context is kept; otherwise the tenant entry whose Id matches the
					// user's tenant becomes the Context. If none matches, Context stays null and
					// searches use the user's tenant id.
					if (Context == null)
					{
						var context = ContextTenants.FirstOrDefault(x => x.Id == CurrentUser.TenantId);
						if (context != null)
						{
							Context = IdNameValueObject.CreateNew(CurrentUser.TenantId, context.Name);
						}
					}
				}

				await _loadingService.HideLoadingPopup();
				DataLoaded();

				// Searching is enabled only after loading finished without an exception.
				CanSearch = true;
			}
			catch (Exception ex)
			{
				await _exceptionHandlerService.HandleError(ex);
			}
		}

		public async Task LoadOwners()
		{
			try
			{
				await _loadingService.ShowLoadingPopup();

				// Owners are the customers of the context tenant, or of the user's own tenant when
				// no context is chosen.
				string tenantId = Context != null ? Context.Id : CurrentUser.TenantId;
				ITenant[] customers = await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices())
					.SearchCustomers(tenantId, new SearchCriteria<Tenant>(), true, false);

				// Each customer becomes an Id/name pair taken from its corporate contact name,
				// sorted by that name.
				Owners = new ObservableCollection<IdNameValueObject>(customers
					.Select(x => IdNameValueObject.CreateNew(x.Id, x.CorporateContact.Name)).OrderBy(x => x.Name).ToArray());

				await _loadingService.HideLoadingPopup();
			}
			catch (Exception ex)
			{
				// The popup is hidden in the failure path too, so an error does not leave the
				// loading indicator showing.
				await _loadingService.HideLoadingPopup();
				await _exceptionHandlerService.HandleError(ex);
			}
		}

		public void OnCreateNew()
		{
			// Applies the same Context defaulting as Load before raising CreateNew, so the handler
			// receives the user's tenant when it appears in ContextTenants, and null otherwise.
			if (ContextTenants != null && ContextTenants.Any())
			{
				if (Context == null)
				{
					var context = ContextTenants.FirstOrDefault(x => x.Id == CurrentUser.TenantId);
					if (context != null)
					{
						Context = IdNameValueObject.CreateNew(CurrentUser.TenantId, context.Name);
					}
				}
			}

			CreateNew(Context);
		}

		#region Private methods.

		protected override async void OnClear()
		{
			await _loadingService.ShowLoadingPopup(_translationService.Translate("Locations"));
			ClearSearchCriteria();
			SelectedItem = null;
			HasSelectedItems = false;
			// Setting the field directly skips the change notification; the next read of
			// SelectedItems creates a fresh empty collection.
			_selectedItems = null;

			OnSearch();
			_isSearching = true;
			await _loadingService.HideLoadingPopup();
		}

		protected override async void OnDelete(Location location)
		{
			// Nothing happens unless the user confirms the deletion.
			if (!await _alertService.ShowYesNoQuestion(_translationService.Translate("Areyousureyouwanttodeletethisentry")))
			{
				return;
			}

			await _loadingService.ShowLoadingPopup(_translationService.Translate("Locations"));

			try
			{
				await _domainServiceProxy.GetServiceProxy<ILocationDomainService>
						(_currentSessionService.GetUseConnectedServices())
					.RemoveById(location.TenantId, location.Id);

				// The search is re-run with the current criteria so the removed location leaves
				// Data before the success message is shown.
				await InternalSearch();

				await _loadingService.HideLoadingPopup();
				await _alertService.ShowSuccess(_translationService.Translate("Entrydeletedsuccessfully"));
			}
			catch (Exception ex)
			{
				await _loadingService.HideLoadingPopup();
				await _exceptionHandlerService.HandleError(ex);
			}
		}

		protected override async void OnRefresh()
		{
			await InternalSearch();
		}

		protected override async void OnSearch()
		{
			await InternalSearch();
			// With TogglePanelOnSearch at its default of true, CanSearch becomes false after a
			// search; otherwise it becomes true.
			CanSearch = !TogglePanelOnSearch;
		}

		/// <summary>
		/// Builds the hierarchy by linking the same node instances together. Example: A (no
		/// parent), B (parent A) and C (parent B) give roots [A], A.SubLocations [B] and
		/// B.SubLocations [C]. A location whose parent is not in the list is neither a root nor
		/// anyone's child, so it does not appear in the tree.
		/// </summary>
		async Task<ObservableCollection<LocationNode>> BuildLocationTreeAsync(List<Location> tenantLocations)
		{
			var parentNodes = new ObservableCollection<LocationNode>();
			var locationNodes = new List<LocationNode>();

			foreach (var location in tenantLocations)
			{
				locationNodes.Add(new LocationNode { Location = location });
			}

			foreach (var locationNode in locationNodes)
			{
				var children = tenantLocations.Where(x => x.ParentLocationId == locationNode.Location.Id );
				if (children != null)
				{
					// The join maps each child location back to its already created node, so a
					// node's subtree is shared rather than copied.
					var subLocations = locationNodes.Join(children,
							node => node.Location.Id,
							childLocation => childLocation.Id,
							(node, childLocation) => node
					);
					locationNode.SubLocations = new ObservableCollection<LocationNode>(subLocations);
				}

				// Only locations with no parent become top-level nodes.
				if (locationNode.Location.ParentLocationId == null)
				{
					parentNodes.Add(locationNode);
				}
			}
			return parentNodes;
		}

		async Task<ISearchCriteria<Location>> BuildSearchCriteria()
		{
			var sc = new SearchCriteria<Location>();

			// A null or empty name adds no filter. When the name and parent criteria are both
			// unset, the criteria are empty.
			if (!string.IsNullOrEmpty(NameSearchCriteria))
			{
				// Name matches by containment, while the parent filter below requires an exact id
				// match.
				sc.AddItem("name", SearchCriteriaOperation.Contains, NameSearchCriteria);
			}

			if (ParentLocationSearchCriteria != null)
			{
				sc.AddItem("parentLocationId", SearchCriteriaOperation.Equal, ParentLocationSearchCriteria.Id);
			}

			return sc;
		}

		// Sets screen default values.
		void ClearSearchCriteria()
		{
			NameSearchCriteria = null;
			ParentLocationSearchCriteria = null;
		}

		async Task InternalSearch()
		{
			#region try/catch

			try
			{
				await _loadingService.ShowLoadingPopup(_translationService.Translate("Assets"));

				_isSearching = true;

				_currentSearchCriteria = await BuildSearchCriteria();
				_currentSearchCriteria.PageSize = _pageSize;
				_currentSearchCriteria.PageNumber = 1;

				var locations = await _domainServiceProxy.GetServiceProxy<ILocationDomainService>
						(_currentSessionService.GetUseConnectedServices())
					.Search(Context != null ? Context.Id : CurrentUser.TenantId,
						_currentSearchCriteria, false);

				// Results replace Data as a new collection ordered by name. On an exception the
				// previous Data is kept.
				Data = new ObservableCollection<Location>(locations.OrderBy(x => x.Name).Cast<Location>().ToArray());

				await _loadingService.HideLoadingPopup();
			}
			catch (Exception ex)
			{
				await _loadingService.HideLoadingPopup();
				await _exceptionHandlerService.HandleError(ex);
			}

			#endregion
		}

		async void OnSelectParentLocation()
		{
			// The picker receives the currently chosen parent id (null if none) and the tenant in
			// scope, and returns the chosen location or null.
			var location = await SelectParentLocation(ParentLocationSearchCriteria?.Id, Context != null ? Context.Id : CurrentUser.TenantId);

			// A null result, such as a cancel or no subscriber, keeps the existing parent
			// criterion.
			if (location != null)
			{
				ParentLocationSearchCriteria = IdNameValueObject.CreateNew(location.Id, location.Name);
			}
		}

		async void ViewLocationTree()
		{
			// Removing the handler before adding it keeps repeated tree views from subscribing
			// OnViewDetails more than once.
			_locationTreeViewModel.ViewLocationDetails -= OnViewDetails;
			_locationTreeViewModel.ViewLocationDetails += OnViewDetails;

			// The tree is built only from the locations already loaded; with no Data nothing is
			// shown.
			if (Data != null)
			{
				_locationTreeViewModel.Data = await BuildLocationTreeAsync(Data.ToList());
				await _navigationService.NavigateModalAsync("LocationTreeView",
					_locationTreeViewModel as LocationTreeViewModel, true);
			}

		}
		#endregion



	}
}
