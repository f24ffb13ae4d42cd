using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.ViewModels.MainContents;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;

namespace PribeVio.TESSALink.ViewModels.Locations.LocationDetails
{
    /// <summary>
    /// Represents the view model for the location detail page.
    /// </summary>
    /// <seealso cref="PribeVio.Ignite.ViewModels.DetailsViewModel{PribeVio.TESSALink.Model.Locations.Location}" />
    /// <seealso cref="ILocationDetailViewModel" />
    public class LocationDetailViewModel : DetailsViewModel<Location>, ILocationDetailViewModel
    {
        /// <summary>
        /// Occurs when the data has been loaded.
        /// </summary>
        public event Action<Location> DataLoaded = location => { };

        /// <summary>
        /// Occurs when a location is saved.
        /// </summary>
        public event Action LocationSaved = () => { };

        /// <summary>
        /// The alert service
        /// </summary>
        private readonly IAlertService _alertService;
        
        /// <summary>
        /// The current session service
        /// </summary>
        private readonly ICurrentSessionService _currentSessionService;

        /// <summary>
        /// The domain services service
        /// </summary>
        private readonly IDomainServiceProxy _domainServiceProxy;

        /// <summary>
        /// The exception handler service
        /// </summary>
        private readonly IExceptionHandlerService _exceptionHandlerService;

        /// <summary>
        /// The loading service
        /// </summary>
        private readonly ILoadingService _loadingService;

        /// <summary>
        /// The navigation service
        /// </summary>
        private readonly INavigationService _navigationService;
        
        /// <summary>
        /// The translation service
        /// </summary>
        private readonly ITranslationService _translationService;

        /// <summary>
        /// The context
        /// </summary>
        private IdNameValueObject _context;

        /// <summary>
        /// The currently selected action
        /// </summary>
        private LocationDetailsActions _currentAction;

        /// <summary>
        /// The has save permissions
        /// </summary>
        private bool _hasSavePermissions;

        /// <summary>
        /// The selected parent location
        /// </summary>
        private IdNameValueObject _selectedParentLocation;

        /// <summary>
        /// The title
        /// </summary>
        private string _title;

        /// <summary>
        /// Determines whether this instance can update this location.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can update this location; otherwise, <c>false</c>.
        /// </value>
        private bool _canUpdateLocation = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationDetailViewModel" /> class.
        /// </summary>
        /// <param name="alertService">The alert service.</param>
        /// <param name="currentSessionService">The current session service.</param>
        /// <param name="currentUser">The current user.</param>
        /// <param name="domainServiceProxy">The domain service proxy.</param>
        /// <param name="exceptionHandlerService">The exception handler service.</param>
        /// <param name="loadingService">The loading service.</param>
        /// <param name="navigationService">The navigation service.</param>
        /// <param name="translationService">The translation service.</param>
        /// <exception cref="TESSALinkException">alertService</exception>
        public LocationDetailViewModel(
            IAlertService alertService,
            ICurrentSessionService currentSessionService,
            ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy,
            IExceptionHandlerService exceptionHandlerService,
            ILoadingService loadingService,
            INavigationService navigationService,
            ITranslationService translationService) : base(currentUser)
        {
            // Every dependency is required; a missing one fails construction at once with the
            // parameter name.
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));

            // Save stays disabled until HasSavePermissions is set during loading, since the flag
            // starts out false.
            SaveCommand = new RelayCommand(OnSave, () => HasSavePermissions);
            BackCommand = new RelayCommand(OnBack);
            RefreshCommand = new RelayCommand(OnRefresh);
            CancelCommand = new RelayCommand(OnCancel);
            SelectParentLocationCommand = new RelayCommand(OnSelectParentLocation);

            EditPermissions = new[] { "update:location" };
            DeletePermissions = new[] { "delete:location" };
            CreatePermissions = new[] { "create:location" };
        }

        /// <summary>
        /// Occurs when a refresh is requested.
        /// </summary>
        public event Action RefreshRequested;

        /// <summary>
        /// Occurs when [select parent location].
        /// </summary>
        public event Func<string, string, Task<Location>> SelectParentLocation = (location, tenantId) => Task.FromResult<Location>(null);

        /// <summary>
        /// Gets or sets a value indicating whether all required fields have been filled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if all required fields have been filled; otherwise, <c>false</c>.
        /// </value>
        public bool AllRequired
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the back command.
        /// </summary>
        /// <value>
        /// The back command.
        /// </value>
        public RelayCommand BackCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can update this location.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can update this location; otherwise, <c>false</c>.
        /// </value>
        public bool CanUpdateLocation
        {
            // Both the backing flag and a permission must hold, and the permission checked follows
            // the mode: update for an existing location, create for a new one.
            get => _canUpdateLocation && ((HasPermission("update:location") && !IsNew) || (HasPermission("create:location") && IsNew));
            set => SetProperty(ref _canUpdateLocation, value);
        }

        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        /// <value>
        /// The context.
        /// </value>
        public IdNameValueObject Context
        {
            get => _context;
            set => SetProperty(ref _context, value);
        }

        /// <summary>
        /// Gets or sets the create permissions.
        /// </summary>
        /// <value>
        /// The create permissions.
        /// </value>
        public string[] CreatePermissions
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the currently selected action.
        /// </summary>
        /// <value>
        /// The currently selected action.
        /// </value>
        public LocationDetailsActions CurrentAction
        {
            get => _currentAction;
            set => SetProperty(ref _currentAction, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has save permissions.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has save permissions; otherwise, <c>false</c>.
        /// </value>
        public bool HasSavePermissions
        {
            get => _hasSavePermissions;
            set
            {
                SetProperty(ref _hasSavePermissions, value);
                // The command's enabled state depends on this flag, so the command is told to
                // re-query it on every assignment.
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the refresh command.
        /// </summary>
        /// <value>
        /// The refresh command.
        /// </value>
        public RelayCommand RefreshCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the selected parent location.
        /// </summary>
        /// <value>
        /// The selected parent location.
        /// </value>
        public IdNameValueObject SelectedParentLocation
        {
            get => _selectedParentLocation;
            set
            {
                SetProperty(ref _selectedParentLocation, value);

                // Data is null after Unload and during a reload in GetById, so the model is only
                // touched when one exists; clearing the selection also clears the parent on the
                // model, not just the id.
                if (Data != null && value != null)
                {
                    Data.ParentLocationId = value?.Id;
                }
                else if (Data != null)
                {
                    Data.SetParentLocation(null);
                }
            }
        }

        /// <summary>
        /// Gets or sets the select parent location command.
        /// </summary>
        /// <value>
        /// The select parent location command.
        /// </value>
        public RelayCommand SelectParentLocationCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance should show context.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance should show context; otherwise, <c>false</c>.
        /// </value>
        public bool ShowContext => MainContentsViewModel.Context?.Count > 1;

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Loads this instance.
        /// </summary>
        public override async void Load()
        {
            await InternalLoad();
        }

        /// <summary>
        /// Unloads this instance.
        /// </summary>
        public void Unload()
        {
            // The selection is cleared while Data still exists, so the parent is also cleared on
            // the outgoing location before it is released.
            SelectedParentLocation = null;
            Data = null;
        }

        /// <summary>
        /// Called when the user clicks cancel on the UI. Changes will not be saved and the page won't be exited.
        /// </summary>
        protected override async void OnCancel()
        {
            await _loadingService.ShowLoadingPopup(_translationService.Translate("Location"));
            // Editing is switched off before the reload so the discarded values are not treated as
            // edits while the stored copy is fetched.
            IsEditing = false;
            if (IsNew)
            {
                // A new location is built again from scratch; the one being edited is released
                // first, as Unload does, because an unsaved location has no id to tell it apart.
                SelectedParentLocation = null;
                Data = null;
                CurrentAction = LocationDetailsActions.CreateNew;
                await InternalLoad();
            }
            else
            {
                await GetById();
            }
            await _loadingService.HideLoadingPopup();
        }

        /// <summary>
        /// Called when the user presses the delete button on the UI.
        /// </summary>
        protected override async void OnDelete()
        {
            // Nothing is removed unless the user answers yes.
            if (await _alertService.ShowYesNoQuestion(_translationService.Translate("Areyousureyouwanttodeletethisentry")))
            {
                try
                {
                    await _loadingService.ShowLoadingPopup(_translationService.Translate("Location"));
                    var domainService = _domainServiceProxy.GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices());
                    // The tenant is taken from the loaded location, so Data must be present when
                    // delete is invoked.
                    await domainService.RemoveById(Data.TenantId, Id);
                    await _loadingService.HideLoadingPopup();
                    await _alertService.ShowSuccess(_translationService.Translate("Entrydeletedsuccessfully"));
                    OnBackToList();
                }
                catch (Exception ex)
                {
                    await _loadingService.HideLoadingPopup();
                    await _exceptionHandlerService.HandleError(ex);
                }
            }
        }

        /// <summary>
        /// Called when the user presses the save button on the UI. The data will be saved after this method executes.
        /// </summary>
        protected override async void OnSave()
        {
            try
            {
                await InternalOnSave();
            }
            catch (Exception ex)
            {
                // Any error during validation, create, update or reload closes the popup first so
                // the error handler is not hidden behind it.
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// Checks the required fields.
        /// </summary>
        private void CheckRequiredFields()
        {
            AllRequired = true;

            // A name of only spaces counts as missing, as does a null name.
            if (string.IsNullOrEmpty(Data.Name?.Trim()))
            {
                AllRequired = false;
                return;
            }
        }

        /// <summary>
        /// Gets the by identifier.
        /// </summary>
        /// <returns></returns>
        private async Task GetById()
        {
            if (Data != null)
            {
                // The handler is detached before Data is replaced so the old location stops
                // raising save re-evaluation; without it, each reload would leave one more
                // subscription on a discarded object.
                Data.ErrorsChanged -= RaiseCanExecuteChanged;
            }

            Data = null;
            // Context must already hold the tenant, because its id is passed as the tenant for the
            // lookup.
            var current = await _domainServiceProxy.GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(Context.Id, Id);
            Data = (Location)current;

            // The selection is rebuilt from the loaded parent so the picker shows the stored
            // parent, or nothing when there is none.
            SelectedParentLocation = Data.ParentLocation != null ? IdNameValueObject.CreateNew(Data.ParentLocation.Id, Data.ParentLocation.Name) : null;

            // The handler is attached again only after Data and the parent are in place, so
            // exactly one subscription exists per loaded location.
            Data.ErrorsChanged += RaiseCanExecuteChanged;
        }

        /// <summary>
        /// Performs the actual loading functionality.
        /// </summary>
        private async Task InternalLoad()
        {
            try
            {
                switch (CurrentAction)
                {
                    case LocationDetailsActions.CreateNew:
                        await _loadingService.ShowLoadingPopup(_translationService.Translate("Location"));

                        Title = _translationService.Translate("CreateANewLocation");

                        // The new location is built locally with an empty name under the current
                        // tenant; nothing is stored until save, and its id is copied so the base
                        // class holds the same id.
                        Data = Location.CreateNew(Context.Id, string.Empty);
                        Id = Data.Id;

                        // LoadContext replaces Context with the tenant's corporate contact name
                        // only when that contact exists; otherwise the Context passed in is kept.
                        await LoadContext();

                        IsNew = true;
                        IsEditing = true;
                        HasSavePermissions = CreatePermissions.Any(HasPermission);

                        // A new location is marked dirty from the start so it counts as having
                        // unsaved changes even before any edit.
                        Data.IsDirty = true;

                        await _loadingService.HideLoadingPopup();
                        break;
                    case LocationDetailsActions.ViewExisting:
                        await _loadingService.ShowLoadingPopup(_translationService.Translate("Location"));

                        // Without an id there is nothing to fetch, so the popup is closed and the
                        // switch is left with the current data.
                        if (string.IsNullOrEmpty(Id))
                        {
                            await _loadingService.HideLoadingPopup();
                            break;
                        }

                        Title = _translationService.Translate("Location");
                        await GetById();
                        await LoadContext();

                        IsNew = false;
                        IsEditing = true;
                        HasSavePermissions = EditPermissions.Any(HasPermission);

                        // A freshly loaded location is marked clean so that loading by itself does
                        // not count as a change.
                        Data.SetIsDirty(false);

                        await _loadingService.HideLoadingPopup();
                        break;
                }

                ShowSave = HasSavePermissions;
                // The action is reset so a later load that has not been given a new action does
                // neither create nor fetch, only the shared steps below the switch.
                CurrentAction = LocationDetailsActions.None;
                DataLoaded(Data);
            }
            catch (Exception ex)
            {
                // The popup is closed before navigating back so it does not stay over the previous
                // page while the error is shown.
                await _loadingService.HideLoadingPopup();
                await _navigationService.GoBack();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// Internals the on save.
        /// </summary>
        private async Task InternalOnSave()
        {
            await _loadingService.ShowLoadingPopup(_translationService.Translate("Location"));

            CheckRequiredFields();

            if (!AllRequired)
            {
                await _loadingService.HideLoadingPopup();
                await _alertService.ShowError(_translationService.Translate("AllrequiredfieldsneedtofilledoutbeforetheLocationcanbesaved"));
                return;
            }

            // After a create the returned id replaces the temporary one and the page switches to
            // edit mode, so a second save updates instead of creating again.
            if (IsNew)
            {
                var createdLocation = (Location)await _domainServiceProxy.GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices()).CreateNew(Context.Id, Data);
                Id = createdLocation.Id;
                IsNew = false;
            }
            else
            {
                var updatedLocation = (Location)await _domainServiceProxy.GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices()).Update(Data.TenantId, Data.Id, Data);
                Id = updatedLocation.Id;
            }

            // Listeners are told of the save before the reload, so they run while Data is still
            // the saved instance.
            LocationSaved();

            // The page is reloaded from storage as an existing location so it shows the stored
            // state and the edit permissions.
            CurrentAction = LocationDetailsActions.ViewExisting;
            await InternalLoad();

            // InternalLoad already hides the popup it opened; this second hide closes the popup
            // shown at the start of the save.
            await _loadingService.HideLoadingPopup();
            await _alertService.ShowSuccess(_translationService.Translate("Entrysavedsuccessfully"));
        }

        /// <summary>
        /// Loads the context.
        /// </summary>
        private async Task LoadContext()
        {
            if (Data != null)
            {
                var tenant = await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(Data.TenantId);

                if (tenant != null && tenant.CorporateContact != null)
                {
                    Context = IdNameValueObject.CreateNew(Data.TenantId, tenant.CorporateContact?.Name);
                }
            }
        }

        /// <summary>
        /// Called when [back].
        /// </summary>
        private async void OnBack()
        {
            await _navigationService.GoBack();
        }

        /// <summary>
        /// Called when [refresh].
        /// </summary>
        private void OnRefresh()
        {
            // The reload is started without awaiting; its errors are handled inside InternalLoad.
            CurrentAction = IsNew ? LocationDetailsActions.CreateNew : LocationDetailsActions.ViewExisting;
            _ = InternalLoad();
        }

        /// <summary>
        /// Called when [select parent location].
        /// </summary>
        private async void OnSelectParentLocation()
        {
            // The handler is given the current parent id (null when none is picked) and the tenant
            // of this location; a null result means the user made no choice, so the current parent
            // is left unchanged.
            var location = await SelectParentLocation(SelectedParentLocation?.Id, Data.TenantId);

            if (location == null)
            {
                return;
            }

            // The shown name carries one level of ancestry, so picking "Room 2" under "Floor 1"
            // displays "Floor 1 / Room 2"; a location without a parent shows only its own name.
            var selected = location.ParentLocation == null ? location.Name : location.ParentLocation.Name + " / " + location.Name;
            SelectedParentLocation = IdNameValueObject.CreateNew(location.Id, selected);
        }

        Location ILocationDetailViewModel.Data => Data;
        string ILocationDetailViewModel.Id { get => Id; set => Id = value; }
        bool ILocationDetailViewModel.IsNew => IsNew;
    }
}
