/*
 * Acts as the shell view model that holds the menu state, the user's "My List" of assets and the
 * routing from one page to the next. A menu command or a page name passed to Navigate picks a
 * target. Each NavigateTo method resolves a page view model from the service provider, wires that
 * page's outgoing events back to handlers here, sets its Id, IsNew and CurrentAction, and shows it
 * through the navigation service, either as a page or as a modal. LoadDependentRecords fills
 * static lookup collections that every page reads, then loads the tenant theme and the user's
 * preferences. Guarded navigations first call CanNavigateAway, which asks before unsaved edits are
 * discarded. MyAssetList is the selection that the mass-action modals and the latest-certificate
 * report work on.
 */
using IdentityModel.OidcClient;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.ViewModels.About;
using PribeVio.TESSALink.ViewModels.AssetLists;
using PribeVio.TESSALink.ViewModels.Assets;
using PribeVio.TESSALink.ViewModels.Assets.AssetDetails;
using PribeVio.TESSALink.ViewModels.Assets.AssetList;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using PribeVio.TESSALink.ViewModels.Assets.Modals.CreateMultiple;
using PribeVio.TESSALink.ViewModels.Assets.MyAssetList;
using PribeVio.TESSALink.ViewModels.CertMap;
using PribeVio.TESSALink.ViewModels.Controls.AttachmentPopup;
using PribeVio.TESSALink.ViewModels.Controls.AttachmentSelection;
using PribeVio.TESSALink.ViewModels.Controls.CategorySelection;
using PribeVio.TESSALink.ViewModels.Controls.LocationSelection;
using PribeVio.TESSALink.ViewModels.Controls.UserSelection;
using PribeVio.TESSALink.ViewModels.Forms;
using PribeVio.TESSALink.ViewModels.Forms.FormDetails;
using PribeVio.TESSALink.ViewModels.Forms.FormList;
using PribeVio.TESSALink.ViewModels.Forms.Modals;
using PribeVio.TESSALink.ViewModels.FracLog;
using PribeVio.TESSALink.ViewModels.Home;
using PribeVio.TESSALink.ViewModels.Import;
using PribeVio.TESSALink.ViewModels.Locations.LocationDetails;
using PribeVio.TESSALink.ViewModels.Locations.LocationList;
using PribeVio.TESSALink.ViewModels.Login;
using PribeVio.TESSALink.ViewModels.Readers;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using PribeVio.TESSALink.ViewModels.Settings;
using PribeVio.TESSALink.ViewModels.Workflows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Attribute = PribeVio.TESSALink.Model.Attributes.Attribute;

namespace PribeVio.TESSALink.ViewModels.MainContents
{
    /// <summary>
    /// CurrentUser and HasPermission come from the ViewModel base, which receives the ICurrentUser
    /// passed to the constructor. Every permission-based Can property below reads them on each
    /// access, so the values follow the signed-in user without a cached copy.
    /// </summary>
    public class MainContentsViewModel : ViewModel, IMainContentsViewModel
    {
        #region Fields

        /// <summary>
        /// Injected services. The constructor throws TESSALinkException, carrying the parameter
        /// name, for a null in each one it assigns. The fields are readonly, so they are fixed for
        /// the life of the instance.
        /// </summary>
        private readonly IAlertService _alertService;
        private readonly IApplicationManager _applicationManager;
        private readonly ClientAppOptions _clientAppOptions;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly IHttpRepository _httpRepository;
        private readonly ILoadingService _loadingService;
        private readonly ILoginService _loginService;
        private readonly INavigationService _navigationService;
        private readonly IServiceProvider _serviceProvider;
        private readonly ITestBenchService _testBenchService;
        private readonly ITranslationService _translationService;
        private readonly IUserProfileService _userProfileService;
        private readonly ISynchronizeViewModel synchronizeViewModel;

        /// <summary>
        /// Static backing fields, so every instance and every reader of CurrentViewModel and
        /// PreviousViewModel shares one value. CanNavigateAway uses CurrentViewModel to find the
        /// page whose unsaved edits may need confirming.
        /// </summary>
        private static ViewModel _currentViewModel;
        private static ViewModel _previousViewModel;
        private byte[] _bannerLogo;
        /// <summary>
        /// Only half of CanLaunchTestBench. The getter also requires the add-on:testbench
        /// permission, so setting this to true never grants the launch on its own.
        /// </summary>
        private bool _canLaunchTestBench = true;
        private bool _canViewTasks;
        private IdNameValueObject _currentTenant;
        /// <summary>
        /// Both flags start true and are recomputed only when an asset is added or removed by the
        /// handlers below, or when MyAssetList is assigned through its setter.
        /// </summary>
        private bool _hasAssetsNotCreatedByMe = true;
        private bool _hasEverSynced;
        private bool _hasItemsOnMyList;
        private bool _hasProtectedAssets = true;
        private int _itemsOnMyList;
        /// <summary>
        /// Created with the instance. The constructor subscribes to its CollectionChanged event, so
        /// ItemsOnMyList, and through it HasItemsOnMyList, follow every Add, Remove and Clear on
        /// this collection.
        /// </summary>
        private ObservableCollection<IAssetProjection> _myAssetList = new ObservableCollection<IAssetProjection>();
        private bool _showMassActions;
        private bool _showMenu;
        private bool _showMyListMenu = true;
        private int _tasksCount;
        private ITheme _theme;

        #endregion Fields

        #region Public Event Handlers

        /// <summary>
        /// Both events start with an empty handler, so Logout and Navigate can raise them without a
        /// null check even when nothing else has subscribed.
        /// </summary>
        public event Action LogoutRequested = () => { };

        public event Action OnNavigationRequested = () => { };

        #endregion Public Event Handlers

        #region Public Constructors

        /// <summary>
        /// Checks and stores every dependency, creates the menu commands and subscribes to the
        /// long-lived modal view models. The my-list, create-multiple, clone and synchronize
        /// arguments must be the concrete classes named in the casts. An `as` cast of any other
        /// implementation gives null, and the constructor then throws TESSALinkException just as it
        /// does for a null argument.
        /// </summary>
        public MainContentsViewModel(IServiceProvider serviceProvider,
                                     IApplicationManager applicationManager,
                                     ICurrentUser currentUser,
                                     IDomainServiceProxy domainServiceProxy,
                                     IExceptionHandlerService exceptionHandlerService,
                                     ILoadingService loadingService,
                                     INavigationService navigationService,
                                     IAlertService alertService,
                                     ICurrentSessionService currentSessionService,
                                     IMyAssetListViewModel myAssetListViewModel,
                                     IAssetListsViewModel assetListsViewModel,
                                     ISynchronizeViewModel synchronizeViewModel,
                                     ITranslationService translationService,
                                     ILoginService loginService,
                                     IHttpRepository httpRepository,
                                     ITestBenchService testBenchService,
                                     ICloneViewModel cloneViewModel,
                                     ICreateMultipleViewModel createMultipleViewModel,
                                     IOptions<ClientAppOptions> options,
                                     IUserProfileService userProfileService) : base(currentUser)
        {
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));

            // Hooked up before any argument check can throw, so from the first item added the
            // count on My List drives ItemsOnMyList and HasItemsOnMyList.
            _myAssetList.CollectionChanged += _myAssetList_CollectionChanged;

            _serviceProvider = serviceProvider ?? throw new TESSALinkException(nameof(serviceProvider));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _loginService = loginService ?? throw new TESSALinkException(nameof(loginService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            // A null options object and a null options.Value both end in the same exception,
            // because `?.` passes the null on to `??`.
            _clientAppOptions = options?.Value ?? throw new TESSALinkException(nameof(options));
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _loginService = loginService ?? throw new TESSALinkException(nameof(loginService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _testBenchService = testBenchService ?? throw new TESSALinkException(nameof(testBenchService));
            _userProfileService = userProfileService ?? throw new TESSALinkException(nameof(userProfileService));

            // Each `as` cast both checks the type and narrows the instance. The concrete
            // properties it sets are what the rest of the class subscribes to and passes into
            // navigation.
            MyAssetListViewModel = myAssetListViewModel as MyAssetListViewModel ?? throw new TESSALinkException(nameof(myAssetListViewModel));
            CreateMultipleViewModel = createMultipleViewModel as CreateMultipleViewModel ?? throw new TESSALinkException(nameof(createMultipleViewModel));
            CloneViewModel = cloneViewModel as CloneViewModel ?? throw new TESSALinkException(nameof(cloneViewModel));
            SynchronizeViewModel = synchronizeViewModel as SynchronizeViewModel ?? throw new TESSALinkException(nameof(synchronizeViewModel));
            // A replication stop and a successful sync both reload the theme and banner. A sync
            // that reports failure (success false) leaves the current Theme and BannerLogo as they
            // are.
            SynchronizeViewModel.OnReplicationStopped += SynchronizeViewModel_OnReplicationStopped;
            SynchronizeViewModel.SyncCompleted += async (success) =>
            {
                if (success)
                {
                    await SetTheme();
                }
            };
            // Binds the menu commands. NavigationCommand routes a page name through Navigate. The
            // other commands each call a single handler.
            LogoutCommand = new RelayCommand(Logout);
            NavigationCommand = new RelayCommand<string>(Navigate);
            OpenFracLogCommand = new RelayCommand(OnOpenFracLog);
            OpenSynchronizationCommand = new RelayCommand(OnOpenSynchronization);
            OpenTasksCommand = new RelayCommand(OnOpenTasks);
            OpenSettingsCommand = new RelayCommand(OnOpenSettings);
            OpenTestbenchSettingsCommand = new RelayCommand(OnOpenTestbenchSettings);
            OpenAboutCommand = new RelayCommand(NavigateToAbout);
            // These calls come last because they dereference MyAssetListViewModel,
            // CreateMultipleViewModel and CloneViewModel, which are only assigned above. Placed
            // earlier, they would meet null properties. Only the My List overload removes each
            // handler before adding it. The create-multiple and clone overloads used here only
            // add.
            SubscribeToMyAssetListEvents();
            SubscribeToCreateMultipleModalEvents();
            SubscribeToCloneViewModalEvents();
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// The static lookup collections start null and are replaced wholesale by
        /// LoadDependentRecords. Because they are static, every page reading them sees the set from
        /// the latest load, whichever instance loaded it.
        /// </summary>
        public static ObservableCollection<IdNameValueObject> AllTenants { get; set; }

        public static ObservableCollection<Attribute> Attributes { get; set; }

        public byte[] BannerLogo
        {
            get => _bannerLogo;
            set => SetProperty(ref _bannerLogo, value);
        }

        /// <summary>
        /// Tests the same browse:asset permission as CanBrowseAsset, so the two values are always
        /// equal.
        /// </summary>
        public bool CanBrowseAsset => HasPermission("browse:asset");

        public bool CanBrowseAssetManagement => HasPermission("browse:asset");

        public bool CanBrowseCertMap => false;

        public bool CanBrowseForm => HasPermission("browse:form");

        /// <summary>
        /// Two ways to qualify. Either connected services are in use and the user has the
        /// browse:pallet scope, or the user has admin-frac-log on its own. For example,
        /// browse:pallet without connected services gives false unless admin-frac-log is also
        /// present.
        /// </summary>
        public bool CanBrowseFracLog => (_currentSessionService.UseConnectedServices && CurrentUser.HasScope("browse:pallet")) || CurrentUser.HasScope("admin-frac-log");

        /// <summary>
        /// Needs at least one of check-in:asset or check-out:asset, and an Online login. A user
        /// holding only check-out:asset gets true when logged in Online and false for any other
        /// LoginType.
        /// </summary>
        public bool CanCheckInOut => (HasPermission("check-in:asset") || HasPermission("check-out:asset")) && (_applicationManager.LoginType == LoginType.Online);

        public bool CanCreateAsset => HasPermission("create:asset");

        public bool CanCreateForm => HasPermission("create:form");

        /// <summary>
        /// Any stops at the first of the seven permissions the user holds, so a single import
        /// permission is enough to show the import entry.
        /// </summary>
        public bool CanImport => new[] { "import:asset", "import:asset-template", "import:form", "import:attribute", "import:customer", "import:form-template", "import:location" }.Any(HasPermission);

        public bool CanLaunchTestBench
        {
            // Both parts must be true. After Load sets the flag to true, the result still depends
            // on the add-on:testbench permission.
            get => _canLaunchTestBench && HasPermission("add-on:testbench");
            set => SetProperty(ref _canLaunchTestBench, value);
        }

        /// <summary>
        /// The reverse of the Online test in CanCheckInOut: sync is offered for every LoginType
        /// except Online.
        /// </summary>
        public bool CanSync => !(_applicationManager.LoginType == LoginType.Online);

        public bool CanUpdateAsset => HasPermission("update:asset");

        public bool CanUpdateForm => HasPermission("update:form");

        public bool CanUpdateLocation => HasPermission("update:asset") || HasPermission("update:location");

        public bool CanViewTasks
        {
            get => _canViewTasks;
            set => SetProperty(ref _canViewTasks, value);
        }

        public CloneViewModel CloneViewModel { get; private set; }

        public static ObservableCollection<IdNameValueObject> Context { get; set; }

        public static ObservableCollection<IdNameValueObject> ContextWithCustomers { get; set; }

        public CreateMultipleViewModel CreateMultipleViewModel { get; private set; }

        /// <summary>
        /// Within this class only NavigateToAssetDetails assigns it. From then on, every guarded
        /// navigation checks that asset page for unsaved edits until something else replaces the
        /// value.
        /// </summary>
        public static ViewModel CurrentViewModel
        {
            get => _currentViewModel;
            set => _currentViewModel = value;
        }

        public ITagReader CurrentTagReader { get; private set; }

        public IdNameValueObject CurrentTenant
        {
            get => _currentTenant;
            set => SetProperty(ref _currentTenant, value);
        }

        public bool HasAssetsNotCreatedByMe
        {
            get => _hasAssetsNotCreatedByMe;
            set => SetProperty(ref _hasAssetsNotCreatedByMe, value);
        }

        public bool HasEverSynced
        {
            get => _hasEverSynced;
            set => SetProperty(ref _hasEverSynced, value);
        }

        public bool HasItemsOnMyList
        {
            get => _hasItemsOnMyList;
            set => SetProperty(ref _hasItemsOnMyList, value);
        }

        public bool HasProtectedAssets
        {
            get => _hasProtectedAssets;
            set => SetProperty(ref _hasProtectedAssets, value);
        }

        public int ItemsOnMyList
        {
            get => _itemsOnMyList;
            // Each assignment also recomputes HasItemsOnMyList. For example, adding three assets
            // gives 3 and true, and a Clear gives 0 and false.
            set
            {
                SetProperty(ref _itemsOnMyList, value);
                HasItemsOnMyList = _itemsOnMyList > 0;
            }
        }

        public static ObservableCollection<IdNameValueObject> Manufacturers { get; set; }

        public RelayCommand LogoutCommand { get; set; }

        public ObservableCollection<IAssetProjection> MyAssetList
        {
            get => _myAssetList;
            // Assigning a collection recomputes the count and both flags from that collection. The
            // tenant check here casts each item to Asset, so every item passed in this way must be
            // an Asset.
            private set
            {
                SetProperty(ref _myAssetList, value);
                ItemsOnMyList = _myAssetList.Count;
                HasProtectedAssets = MyAssetList.Any(x => x.IsShownByEcoCircle && !x.HasPublicAccess);
                HasAssetsNotCreatedByMe = MyAssetList.Any(x => ((Asset)x).TenantId != CurrentUser.TenantId);
            }
        }

        public MyAssetListViewModel MyAssetListViewModel { get; private set; }

        public RelayCommand<string> NavigationCommand { get; set; }

        public RelayCommand OpenAboutCommand { get; set; }

        public RelayCommand OpenFracLogCommand { get; set; }

        public RelayCommand OpenSettingsCommand { get; set; }

        public RelayCommand OpenSynchronizationCommand { get; set; }

        public RelayCommand OpenTasksCommand { get; set; }

        public RelayCommand OpenTestbenchSettingsCommand { get; set; }

        public static ViewModel PreviousViewModel
        {
            get => _previousViewModel;
            set => _previousViewModel = value;
        }

        public bool ShowMassActions
        {
            get => _showMassActions;
            set => SetProperty(ref _showMassActions, value);
        }

        public bool ShowMenu
        {
            get => _showMenu;
            set => SetProperty(ref _showMenu, value);
        }

        public bool ShowMyListMenu
        {
            get => _showMyListMenu;
            set => SetProperty(ref _showMyListMenu, value);
        }

        public static List<CustomStatus> Statuses { get; set; }

        public static ObservableCollection<TenantIdNameValueObject> Tags { get; set; }

        /// <summary>
        /// Set in LoadDependentRecords with an `as` cast, so it is null when the service returns
        /// something other than TenantPreferences.
        /// </summary>
        public static TenantPreferences TenantPreferences { get; private set; }

        public SynchronizeViewModel SynchronizeViewModel { get; private set; }

        public static List<string> SynchronizeTenans { get; set; } = new List<string>();

        public int TasksCount
        {
            get => _tasksCount;
            set => SetProperty(ref _tasksCount, value);
        }

        public ITheme Theme
        {
            get => _theme;
            set => SetProperty(ref _theme, value);
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Re-enables the test bench flag. It stops there when the user profile service has no
        /// profile for this tenant and authentication provider. Otherwise it shows mass actions
        /// when My List holds at least one asset.
        /// </summary>
        public async void Load()
        {
            CanLaunchTestBench = true;

            if (_userProfileService.GetProfile(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId) == null)
            {
                return;
            }

            ShowMassActions = _itemsOnMyList > 0;
        }

        /// <summary>
        /// Sets ShowMassActions from the My List count, so mass actions show only when at least one
        /// asset is on the list.
        /// </summary>
        public async void LoadAndOpenAssetListPage()
        {
            ShowMassActions = _itemsOnMyList > 0;
        }

        /// <summary>
        /// Refreshes the static lookups in a fixed order: tenant, attributes, tags, manufacturers,
        /// statuses, tenant lists, then tenant preferences. After that, if the user has tenants, it
        /// loads the theme and copies the user preferences into the session. Any exception hides
        /// the popup and goes to the exception handler. Lookups assigned before the failure keep
        /// their new values, and later ones keep their old values.
        /// </summary>
        public async Task LoadDependentRecords(bool redirect = true)
        {
            try
            {
                // Shown with no message. Both the success path and the catch hide it again, so the
                // popup never stays open after the method ends.
                await _loadingService.ShowLoadingPopup(null);
                // Clears the caches of the attribute, manufacturer, tag, tenant and theme proxies
                // before they are read below. The custom status and preference proxies are not
                // cleared.
                _domainServiceProxy.GetServiceProxy<IAttributeDomainService>(_currentSessionService.GetUseConnectedServices()).ClearCache();
                _domainServiceProxy.GetServiceProxy<IManufacturerDomainService>(_currentSessionService.GetUseConnectedServices()).ClearCache();
                _domainServiceProxy.GetServiceProxy<ITagDomainService>(_currentSessionService.GetUseConnectedServices()).ClearCache();
                _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).ClearCache();
                _domainServiceProxy.GetServiceProxy<IThemeDomainService>(_currentSessionService.GetUseConnectedServices()).ClearCache();

                // Reads the tenant through CurrentApplicationMode.Mode, while the other reads pick
                // their proxy with GetUseConnectedServices().
                var currentTenant = (Tenant)await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.CurrentApplicationMode.Mode).GetById(CurrentUser.TenantId);

                if (currentTenant != null)
                    CurrentTenant = IdNameValueObject.CreateNew(currentTenant.Id, currentTenant.CorporateContact?.Name ?? currentTenant.Id);

                // Attributes are cast to the concrete Attribute type and sorted by Name for
                // pickers.
                Attributes = new ObservableCollection<Attribute>((await _domainServiceProxy.GetServiceProxy<IAttributeDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(true)).Cast<Attribute>().OrderBy(x => x.Name));

                // Each tag is paired with the signed-in user's tenant id, whichever tenant it was
                // read for.
                Tags = new ObservableCollection<TenantIdNameValueObject>((await _domainServiceProxy.GetServiceProxy<ITagDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(true)).Select(x => TenantIdNameValueObject.CreateNew(((DomainEntity)x).Id, x.Name, CurrentUser.TenantId)).OrderBy(x => x.Name));

                Manufacturers = new ObservableCollection<IdNameValueObject>((await _domainServiceProxy.GetServiceProxy<IManufacturerDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(true)).Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.Name)).OrderBy(x => x.Name));

                // Every AssetStatusType value becomes a built-in status made from the value's
                // name, its EnumMember attribute value and the value itself. Union keeps the first
                // of any items that CustomStatus equality treats as equal, so built-ins are kept
                // ahead of stored statuses. The merged list is then sorted by Name.
                var statuses = ((AssetStatusType[])Enum.GetValues(typeof(AssetStatusType))).Select(n =>
                         CustomStatus.CreateNew(n.ToString(), n.GetEnumMemberAttrValue(), n)).ToList();
                var dbStatuses = await _domainServiceProxy.GetServiceProxy<ICustomStatusDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(true);
                Statuses = statuses.Union(dbStatuses.Cast<CustomStatus>()).OrderBy(n => n.Name).ToList();

                // AllTenants and ContextWithCustomers come from the same GetCustomersAndBranches
                // call, while Context holds branches only. These projections read
                // CorporateContact.Name with no null check, so a tenant without a contact throws
                // and the catch below runs.
                var allTenants = await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).GetCustomersAndBranches(CurrentUser.TenantId);
                AllTenants = new ObservableCollection<IdNameValueObject>(allTenants.Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.CorporateContact.Name)).OrderBy(x => x.Name));

                var branches = await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).GetBranches(CurrentUser.TenantId, true);
                Context = new ObservableCollection<IdNameValueObject>(branches.Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.CorporateContact.Name)).OrderBy(x => x.Name));

                var customersAndBranches = await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).GetCustomersAndBranches(CurrentUser.TenantId);
                ContextWithCustomers = new ObservableCollection<IdNameValueObject>(customersAndBranches.Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.CorporateContact.Name)).OrderBy(x => x.Name));
                // Read by the current user's tenant id. Through the `as` cast above, a result of
                // another type becomes null.
                TenantPreferences = await _domainServiceProxy.GetServiceProxy<ITenantPreferencesDomainService>(_currentSessionService.GetUseConnectedServices()).GetByTenant(CurrentUser.TenantId) as TenantPreferences;

                // Having any customer or branch counts as having synced. With an empty list, the
                // theme and the user preferences below are skipped.
                HasEverSynced = AllTenants != null && AllTenants.Any();
                if (HasEverSynced)
                {
                    await SetTheme();
                    // Each stored preference is copied into the session service, so later pages
                    // read these settings from the session rather than from this object.
                    UserPreferences userPreferences = (UserPreferences)await _domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>(_currentSessionService.GetUseConnectedServices()).GetPreferences();
                    _currentSessionService.SetAutoCopyLastOrderNumberAndPONumber(userPreferences.AutoCopyLastOrderNumberAndPONumber);
                    _currentSessionService.SetRememberLastOwnerAndLocation(userPreferences.RememberLastOwnerAndLocation);
                    _currentSessionService.SetPreviewCertAsDefault(userPreferences.PreviewCertAsDefault);
                    // Null date preferences fall back to M/d/yyyy for both the general and the
                    // Kendo format.
                    _currentSessionService.SetDateFormatPreference(userPreferences.DateFormatPreference ?? new DateFormatPreference
                    {
                        GeneralDateFormat = "M/d/yyyy",
                        KendoDateFormat = "M/d/yyyy"
                    });
                    _currentSessionService.SetPhotoResolution(userPreferences.PhotoResolution);
                    // A null accuracy falls back to Medium. The photo resolution on the line
                    // before is passed through as stored.
                    _currentSessionService.SetGeolocationAccuracy(userPreferences.GeolocationAccuracy ?? IgniteGeolocationAccuracy.Medium);
                }

                await _loadingService.HideLoadingPopup();
            }
            catch (Exception ex)
            {
                // Hidden before handing off, so the error display is not covered by the loading
                // popup.
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// The My List mass-action modals share one shape. Each marks MyAssetListViewModel with the
        /// Load action, hides mass actions, passes MyAssetList as the modal's assets and opens the
        /// modal.
        /// </summary>
        public async void NavigateToApplyAssetTemplate()
        {
            MyAssetListViewModel.CurrentAction = MyAssetListActions.Load;
            var applyAssetTemplateViewModel = (ApplyAssetTemplateViewModel)_serviceProvider.GetService(typeof(IApplyAssetTemplateViewModel));
            ShowMassActions = false;
            applyAssetTemplateViewModel.Assets = MyAssetList;
            await _navigationService.NavigateModalAsync("ApplyAssetTemplateView", applyAssetTemplateViewModel);
        }
        public async void NavigateToApplyAttachment()
        {
            MyAssetListViewModel.CurrentAction = MyAssetListActions.Load;
            var model = (ApplyAttachmentsViewModel)_serviceProvider.GetService(typeof(IApplyAttachmentsViewModel));
            ShowMassActions = false;
            model.Assets = MyAssetList;

            await _navigationService.NavigateModalAsync("ApplyAttachmentView", model);
        }

        /// <summary>
        /// Guarded by CanNavigateAway. Subscriptions are redone on each resolved instance, and the
        /// LoadDependentRecords action is set before navigation so the list page starts with that
        /// action.
        /// </summary>
        public async void NavigateToAssetList()
        {
            if (await CanNavigateAway())
            {
                var assetListViewModel = (AssetListViewModel)_serviceProvider.GetService(typeof(IAssetListViewModel));
                SubscribeToAssetListEvents(assetListViewModel);
                assetListViewModel.CurrentAction = AssetListActions.LoadDependentRecords;
                ShowMassActions = false;
                await _navigationService.NavigateAsync("AssetListView", assetListViewModel);
            }
        }
        public async void NavigateToChangeOrderAndPoNumber()
        {
            MyAssetListViewModel.CurrentAction = MyAssetListActions.Load;
            var model = (ChangeOrderAndPoNumberViewModel)_serviceProvider.GetService(typeof(IChangeOrderAndPoNumberViewModel)); ;

            ShowMassActions = false;
            model.Assets = MyAssetList;
            await _navigationService.NavigateModalAsync("ChangeOrderAndPoNumberView", model);
        }

        /// <summary>
        /// Unlike the other My List modals, awaits Load before showing and leaves ShowMassActions
        /// and the My List action untouched. The user picker is wired so the modal can ask for a
        /// user.
        /// </summary>
        public async void NavigateToCheckInOut()
        {
            var checkInOutViewModel = (CheckInOutViewModel)_serviceProvider.GetService(typeof(ICheckInOutViewModel));
            SubscribeToCheckInOutEvents(checkInOutViewModel);
            checkInOutViewModel.Assets = MyAssetList;
            await checkInOutViewModel.Load();
            await _navigationService.NavigateModalAsync("CheckInOutView", checkInOutViewModel);
        }

        public async void NavigateToEditAssetProperties()
        {
            MyAssetListViewModel.CurrentAction = MyAssetListActions.Load;
            var model = (EditAssetPropertiesViewModel)_serviceProvider.GetService(typeof(IEditAssetPropertiesViewModel));
            SubscribeToEditAssetPropertiesEvents(model);
            ShowMassActions = false;
            model.Assets = MyAssetList;
            await _navigationService.NavigateModalAsync("EditAssetPropertiesView", model);
        }

        /// <summary>
        /// Guarded by CanNavigateAway. Wires the home page's create, list and navigate events back
        /// to this class before showing it.
        /// </summary>
        public async void NavigateToHome()
        {
            if (await CanNavigateAway())
            {
                var homeViewModel = (HomeViewModel)_serviceProvider.GetService(typeof(IHomeViewModel));
                SubscribeToHomeEvents(homeViewModel);
                ShowMassActions = false;
                await _navigationService.NavigateAsync("HomeView", homeViewModel);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Keeps ItemsOnMyList equal to the collection's count after every change event, whatever
        /// kind of change raised it.
        /// </summary>
        private void _myAssetList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            ItemsOnMyList = MyAssetList.Count;
        }

        /// <summary>
        /// Appends only assets whose Id is not already on the list. For example, with A on the
        /// list, adding [A, B] adds only B. Both flags are recomputed after each asset that is
        /// added.
        /// </summary>
        private void AddAssetsToMyList(IAsset[] assets)
        {

            foreach (var a in assets)
            {
                if (!IsAssetOnMyList(a))
                {

                    MyAssetList.Add(a as AssetProjection);
                    HasProtectedAssets = MyAssetList.Any(x => x.IsShownByEcoCircle && !x.HasPublicAccess);
                    HasAssetsNotCreatedByMe = MyAssetList.Any(x => ((AssetProjection)x).TenantId != CurrentUser.TenantId);
                }
            }

        }
        /// <summary>
        /// Adds one asset unless an item with the same Id is already listed, then recomputes both
        /// flags from the whole list.
        /// </summary>
        private void AssetListViewModel_AddAssetToMylist(IAssetProjection asset)
        {
            if (!IsAssetOnMyList(asset))
            {
                MyAssetList.Add(asset as AssetProjection);
                HasProtectedAssets = MyAssetList.Any(x => x.IsShownByEcoCircle && !x.HasPublicAccess);
                HasAssetsNotCreatedByMe = MyAssetList.Any(x => ((AssetProjection)x).TenantId != CurrentUser.TenantId);

            }
        }

        /// <summary>
        /// Handles the apply-attachments request from a list page. It applies the page's selected
        /// assets rather than My List, and awaits Load before opening the modal.
        /// </summary>
        private async void AssetListViewModel_ApplyAttachmentsModal(ObservableCollection<IAssetProjection> selectedAssets)
        {
            var applyAttachmentsViewModel = (ApplyAttachmentsViewModel)_serviceProvider.GetService(typeof(IApplyAttachmentsViewModel));
            applyAttachmentsViewModel.Assets = selectedAssets;
            await applyAttachmentsViewModel.Load();
            await _navigationService.NavigateModalAsync("ApplyAttachmentView", applyAttachmentsViewModel);
        }
        /// <summary>
        /// Resolves the workflow modal and wires its two mass-fill events to the form detail
        /// builders. It awaits GetData on the selected assets before the modal opens.
        /// </summary>
        private async void AssetListViewModel_BeginContinueWorkflowModal(ObservableCollection<IAssetProjection> selectedAssets)
        {
            var model = (BeginContinueWorkflowViewModel)_serviceProvider.GetService(typeof(IBeginContinueWorkflowViewModel));
            SubscribeToBeginContinueWorkflowModalEvents(model);
            model.Data = selectedAssets;
            await model.GetData();
            await _navigationService.NavigateModalAsync("BeginContinueWorkflowView", model);
        }

        /// <summary>
        /// Same as NavigateToCheckInOut, but for the assets selected on a list page instead of My
        /// List.
        /// </summary>
        private async void AssetListViewModel_CheckInOutModal(ObservableCollection<IAssetProjection> selectedAssets)
        {
            var checkInOutViewModel = (CheckInOutViewModel)_serviceProvider.GetService(typeof(ICheckInOutViewModel));
            SubscribeToCheckInOutEvents(checkInOutViewModel);
            checkInOutViewModel.Assets = selectedAssets;
            await checkInOutViewModel.Load();
            await _navigationService.NavigateModalAsync("CheckInOutView", checkInOutViewModel);
        }

        /// <summary>
        /// Builds a new collection from the selection, so the modal works on its own collection
        /// rather than the caller's. Items are cast with `as AssetProjection`, so an item of
        /// another type becomes a null entry.
        /// </summary>
        private async void AssetListViewModel_EditAssetPropertiesModal(ObservableCollection<IAssetProjection> selectedAssets)
        {
            var editAssetPropertiesViewModel = (EditAssetPropertiesViewModel)_serviceProvider.GetService(typeof(IEditAssetPropertiesViewModel));
            SubscribeToEditAssetPropertiesEvents(editAssetPropertiesViewModel);
            editAssetPropertiesViewModel.Assets = new ObservableCollection<IAssetProjection>(selectedAssets.Select(x => x as AssetProjection));
            await editAssetPropertiesViewModel.Load();
            await _navigationService.NavigateModalAsync("EditAssetPropertiesView", editAssetPropertiesViewModel);
        }

        /// <summary>
        /// Sends the selected assets to the fill-form modal. Its mass-fill event leads to
        /// CreateMassNewFormDetails, which opens a form detail page for all those assets.
        /// </summary>
        private async void AssetListViewModel_FillFormModal(ObservableCollection<IAssetProjection> SelectedAssets)
        {
            var fillFormViewModel = (FillFormViewModel)_serviceProvider.GetService(typeof(IFillFormViewModel));
            SubscribeToFillFormModalEvents(fillFormViewModel);
            fillFormViewModel.Data = SelectedAssets;

            await fillFormViewModel.Load();
            await _navigationService.NavigateModalAsync("FillFormView", fillFormViewModel);
        }

        private void AssetListViewModel_RemoveAssetFromMyList(IAssetProjection asset)
        {
            // Find the item by using the ID and remove it from the list.
            var assetFromList = MyAssetList.FirstOrDefault(n => (n as DomainEntity).Id == (asset as DomainEntity).Id);
            if (assetFromList != null)
            {
                // Removes the list's own instance found by Id, because the asset passed in may be
                // a different object with the same Id, and Remove would not find that one.
                MyAssetList.Remove(assetFromList as AssetProjection);
                HasProtectedAssets = MyAssetList.Any(x => x.IsShownByEcoCircle && !x.HasPublicAccess);
                HasAssetsNotCreatedByMe = MyAssetList.Any(x => ((AssetProjection)x).TenantId != CurrentUser.TenantId);
            }
        }

        /// <summary>
        /// Loads reorder data for the selected assets with GetData before the modal opens.
        /// </summary>
        private async void AssetListViewModel_ReorderModal(ObservableCollection<IAssetProjection> selectedAssets)
        {
            var model = (ReorderViewModel)_serviceProvider.GetService(typeof(IReorderViewModel));
            model.Data = selectedAssets;
            await model.GetData();
            await _navigationService.NavigateModalAsync("ReorderView", model);
        }

        /// <summary>
        /// Passes a new collection of the selected assets, each cast to AssetProjection, then opens
        /// the template modal.
        /// </summary>
        private async void AssetListViewModelOnApplyAssetTemplateModal(ObservableCollection<IAssetProjection> selectedAssets)
        {
            var applyAssetTemplateViewModel = (ApplyAssetTemplateViewModel)_serviceProvider.GetService(typeof(IApplyAssetTemplateViewModel));
            applyAssetTemplateViewModel.Assets = new ObservableCollection<IAssetProjection>(selectedAssets.Select(x => x as AssetProjection));
            applyAssetTemplateViewModel.Load();
            await _navigationService.NavigateModalAsync("ApplyAssetTemplateView", applyAssetTemplateViewModel);
        }

        private async void AssetTemplateListViewModel_CreateFromAssetTemplate(IdNameValueObject context, AssetTemplate assetTemplate)
        {
            // Forwards the chosen context and template to the shared create-from-template
            // navigation.
            await NavigateToAssetDetailsFromTemplate(context, assetTemplate);
        }

        /// <summary>
        /// Opens a blank new asset with no template, no context and no Id, after the
        /// unsaved-changes check.
        /// </summary>
        private async void AssetTemplateListViewModel_CreateNew()
        {
            if (await CanNavigateAway())
            {
                var viewModel = (AssetDetailViewModel)_serviceProvider.GetService(typeof(IAssetDetailViewModel));
                SubscribeToAssetDetailEvents(viewModel);
                viewModel.AssetTemplateId = null;
                viewModel.FromModal = false;
                viewModel.Id = null;
                viewModel.IsNew = true;
                viewModel.CurrentAction = AssetDetailsActions.CreateNew;
                await _navigationService.NavigateAsync("AssetDetailView", viewModel);
            }
        }

        /// <summary>
        /// Goes back without calling CanNavigateAway, unlike Close.
        /// </summary>
        private async void BackToList()
        {
            await _navigationService.GoBack();
        }

        /// <summary>
        /// Returns true unless CurrentViewModel is a DetailsViewModel whose Data is a dirty
        /// BindableObject. In that case, the user's yes or no to the discard question decides: yes
        /// allows leaving, no keeps the page.
        /// </summary>
        private async Task<bool> CanNavigateAway()
        {
            if (CurrentViewModel is DetailsViewModel model)
            {
                // Reads Data by reflection, so every DetailsViewModel reaching this check needs a
                // public Data property. Without one, GetProperty returns null and GetValue throws.
                var data = model.GetType().GetProperty("Data").GetValue(model);
                if (data is BindableObject bindableObject)
                {
                    if (bindableObject.GetIsDirty())
                        return await _alertService.ShowYesNoQuestion(_translationService.Translate("AreYouSureYouWantToDiscardYourChanges"));
                }
            }
            return true;
        }

        /// <summary>
        /// Raised by the clone modal. It goes back only if the unsaved-changes check allows it.
        /// </summary>
        private async void Close()
        {
            if (await CanNavigateAway())
                await _navigationService.GoBack();
        }

        /// <summary>
        /// Opens a new form from a template for several assets at once. Id is null, IsMassAction
        /// and IsNew are true, and every asset id is copied into AssetIds.
        /// </summary>
        private async void CreateMassNewFormDetails(string templateId, IEnumerable<string> assetIds)
        {
            if (await CanNavigateAway())
            {
                var formDetailViewModel = (FormDetailViewModel)_serviceProvider.GetService(typeof(IFormDetailViewModel));
                SubscribeToFormDetailEvents(formDetailViewModel);
                formDetailViewModel.Id = null;
                formDetailViewModel.IsMassAction = true;
                formDetailViewModel.TemplateId = templateId;
                formDetailViewModel.FromModal = false;
                formDetailViewModel.IsNew = true;
                formDetailViewModel.AssetIds = new ObservableCollection<string>(assetIds);
                formDetailViewModel.CurrentAction = FormDetailsActions.ViewExisting;
                await _navigationService.NavigateAsync("FormDetailView", formDetailViewModel);
            }
        }

        /// <summary>
        /// Like CreateMassNewFormDetails, but also carries the workflow template, so the new form
        /// is started inside a new workflow for each asset.
        /// </summary>
        private async void CreateMassNewWorkflowFormDetails(string workflowTemplateId, string formTemplateId, IEnumerable<string> assetIds)
        {
            if (await CanNavigateAway())
            {
                var formDetailViewModel = (FormDetailViewModel)_serviceProvider.GetService(typeof(IFormDetailViewModel));
                SubscribeToFormDetailEvents(formDetailViewModel);
                formDetailViewModel.Id = null;
                formDetailViewModel.IsMassAction = true;
                formDetailViewModel.TemplateId = formTemplateId;
                formDetailViewModel.WorkflowTemplateId = workflowTemplateId;
                formDetailViewModel.FromModal = false;
                formDetailViewModel.IsNew = true;
                formDetailViewModel.AssetIds = new ObservableCollection<string>(assetIds);
                formDetailViewModel.CurrentAction = FormDetailsActions.ViewExisting;
                await _navigationService.NavigateAsync("FormDetailView", formDetailViewModel);
            }
        }

        /// <summary>
        /// Fills a form on existing workflows. WorkflowIds is copied to an array, and IsNew is
        /// false, unlike the two mass variants above.
        /// </summary>
        private async void CreateMassWorkflowFormDetails(IEnumerable<string> workflowIds, IEnumerable<string> assetIds, string formTemplateId)
        {
            if (await CanNavigateAway())
            {
                var formDetailViewModel = (FormDetailViewModel)_serviceProvider.GetService(typeof(IFormDetailViewModel));
                SubscribeToFormDetailEvents(formDetailViewModel);
                formDetailViewModel.Id = null;
                formDetailViewModel.IsMassAction = true;
                formDetailViewModel.TemplateId = formTemplateId;
                formDetailViewModel.WorkflowIds = workflowIds.ToArray();
                formDetailViewModel.FromModal = false;
                formDetailViewModel.IsNew = false;
                formDetailViewModel.AssetIds = new ObservableCollection<string>(assetIds);
                formDetailViewModel.CurrentAction = FormDetailsActions.ViewExisting;
                await _navigationService.NavigateAsync("FormDetailView", formDetailViewModel);
            }
        }

        /// <summary>
        /// Single-asset form. The given formId is kept as Id, while IsNew stays true and AssetIds
        /// holds just the one asset.
        /// </summary>
        private async void CreateNewFormDetails(string templateId, string assetId, string formId)
        {
            if (await CanNavigateAway())
            {
                var formDetailViewModel = (FormDetailViewModel)_serviceProvider.GetService(typeof(IFormDetailViewModel));
                SubscribeToFormDetailEvents(formDetailViewModel);
                formDetailViewModel.Id = formId;
                formDetailViewModel.TemplateId = templateId;
                formDetailViewModel.IsMassAction = false;
                formDetailViewModel.IsNew = true;
                formDetailViewModel.FromModal = false;
                formDetailViewModel.AssetIds = new ObservableCollection<string>(new string[] { assetId });
                formDetailViewModel.CurrentAction = FormDetailsActions.ViewExisting;
                await _navigationService.NavigateAsync("FormDetailView", formDetailViewModel);
            }
        }

        /// <summary>
        /// Starts a new location in the given tenant context. Id is null and the CreateNew action
        /// is set.
        /// </summary>
        private async void CreateNewLocationDetails(IdNameValueObject context)
        {
            if (await CanNavigateAway())
            {
                var viewModel = (LocationDetailViewModel)_serviceProvider.GetService(typeof(ILocationDetailViewModel));
                SubscribeToLocationDetailEvents(viewModel);
                viewModel.Context = context;

                viewModel.Id = null;
                viewModel.IsNew = true;
                viewModel.CurrentAction = LocationDetailsActions.CreateNew;
                await _navigationService.NavigateAsync("LocationDetailView", viewModel);
            }
        }


        /// <summary>
        /// Opens the workflow page with all four ids passed through as given. No CurrentAction is
        /// set here.
        /// </summary>
        private async void CreateNewWorkflow(string templateId, string assetId, string scheduleId, string workflowId)
        {
            if (await CanNavigateAway())
            {
                var viewModel = (WorkflowDetailViewModel)_serviceProvider.GetService(typeof(IWorkflowDetailViewModel));
                SubscribeToWorkflowEvents(viewModel);
                viewModel.Id = workflowId;
                viewModel.TemplateId = templateId;
                viewModel.AssetId = assetId;
                viewModel.ScheduleId = scheduleId;
                await _navigationService.NavigateAsync("WorkflowDetailView", viewModel);
            }
        }
        /// <summary>
        /// Reuses the order and PO number modal for forms. Selected forms go into Data and Load is
        /// awaited, while the My List path sets Assets instead.
        /// </summary>
        private async void FormListViewModelOnShowMassActionModal(ObservableCollection<Form> selectedForms)
        {
            var model = (ChangeOrderAndPoNumberViewModel)_serviceProvider.GetService(typeof(IChangeOrderAndPoNumberViewModel)); ;
            model.Data = selectedForms;
            await model.Load();
            await _navigationService.NavigateModalAsync("ChangeOrderAndPoNumberView", model);
        }
        private void FracLogViewModel_AddAssetsToMylist(IAssetProjection[] assets)
        {
            // Clears first, so the frac log selection replaces My List rather than adding to it.
            // The Id check then only drops duplicates within the incoming array: [A, B, A] leaves
            // A and B.
            MyAssetList.Clear();

            foreach (var a in assets)
            {
                if (!IsAssetOnMyList(a))
                {
                    MyAssetList.Add(a as AssetProjection);
                }
            }

            HasProtectedAssets = MyAssetList.Any(x => x.IsShownByEcoCircle && !x.HasPublicAccess);
            HasAssetsNotCreatedByMe = MyAssetList.Any(x => ((AssetProjection)x).TenantId != CurrentUser.TenantId);

            // Opens My List straight after the replacement so the user sees the new selection.
            NavigateToMyList();
        }

        /// <summary>
        /// Posts the Id of every My List asset to the latest-cert API and opens the returned PDF.
        /// An "Unauthorized" failure triggers one interactive online login and one retry. Any other
        /// failure shows the server error text. A null report after errors ends quietly, and an
        /// empty one shows "Certificate not found."
        /// </summary>
        private async Task InternalViewLatestCertReport(string reportTemplateId)
        {
            await _loadingService.ShowLoadingPopup(_translationService.Translate("Asset"));

            string[] AssetIds = MyAssetList.Select(x => (x as DomainEntity).Id).ToArray();

            // The configured URL is a format string, and the current user's tenant id is
            // substituted into it.
            var getLatestCertApiURL = string.Format(_clientAppOptions.GetLatestCertApiURL, CurrentUser.TenantId);
            byte[] report = null;
            try
            {
                // Sends only the asset ids.
                report = await _httpRepository.Post<object>(getLatestCertApiURL, $"Bearer {CurrentUser.AccessToken}", AssetIds);
            }
            catch (Exception ex)
            {
                // Check if its a 401
                if (ex.Message == "Unauthorized")
                {
                    await _loadingService.HideLoadingPopup();
                    await _alertService.ShowError(_translationService.Translate("YourTokenIsEitherInvalidOrYourSessionHasExpiredPleaseLoginToContinue"));
                    // Asks the user to log in again online. A null or error result stops here with
                    // a message, and no report is requested.
                    LoginResult result = await _loginService.LoginOnline();

                    if (result == null || result.IsError)
                    {
                        await _loadingService.HideLoadingPopup();
                        await _alertService.ShowError(_translationService.Translate("YouMustLoginToViewTheReport"));
                        return;
                    }

                    // The retry happens only when the new login is saved to the profile. It reads
                    // the refreshed AccessToken through the CurrentUser cast. When saving fails,
                    // report stays null and nothing more is shown.
                    if (await _userProfileService.SaveUserProfile(CurrentUser, result))
                    {
                        try
                        {
                            report = await _httpRepository.Post<object>(getLatestCertApiURL, $"Bearer {((CurrentUser)CurrentUser).AccessToken}", AssetIds);
                        }
                        catch (Exception retryEx)
                        {
                            await _alertService.ShowError(_translationService.Translate("NotAbleToRetrieveReportFromTheServer") + retryEx.Message);
                        }
                    }
                }
                else
                {
                    await _alertService.ShowError(_translationService.Translate("NotAbleToRetrieveReportFromTheServer") + ex.Message);
                }
            }

            // Only a non-empty byte array counts as a report. A null report (after errors) and an
            // empty one both go to the else branch.
            if (report != null && report.Length > 0)
            {
                // A GUID file name gives each report its own file in the app temp folder, which is
                // created on first use before writing.
                string reportFileName = Path.Combine(_applicationManager.ApplicationTempDirectory, Guid.NewGuid().ToString() + ".pdf");
                if (!Directory.Exists(_applicationManager.ApplicationTempDirectory))
                {
                    Directory.CreateDirectory(_applicationManager.ApplicationTempDirectory);
                }

                System.IO.File.WriteAllBytes(reportFileName, report);

                await _loadingService.HideLoadingPopup();
                await _applicationManager.OpenFile(new Uri(reportFileName, UriKind.Absolute));

            }
            else
            {
                // Tells an empty reply apart from a failed request: only a non-null, empty report
                // shows the not-found message.
                await _loadingService.HideLoadingPopup();
                // An empty answer means none of the assets has a certificate.
                if (report != null)
                {
                    await _alertService.ShowMessage("Generate Latest Cert", "Certificate not found.");
                }
            }
        }

        private bool IsAssetOnMyList(IAssetProjection asset)
        {
            // Compares by the DomainEntity Id, not by reference. Both the listed items and the
            // asset checked must be DomainEntity, or the `as` cast gives null and reading Id
            // throws.
            return MyAssetList.Any(n => (n as DomainEntity).Id == (asset as DomainEntity).Id);
        }
        /// <summary>
        /// Only raises LogoutRequested. Whoever subscribes to that event carries out the logout.
        /// </summary>
        private void Logout()
        {
            LogoutRequested();
        }

        /// <summary>
        /// Routes a page name from the menu or a page's Navigate event to its handler. Most
        /// handlers are async void and are not awaited, so the code after the switch may run before
        /// the target page is shown.
        /// </summary>
        private async void Navigate(string pageName)
        {
            // Closes the menu before any target opens.
            ShowMenu = false;

            switch (pageName)
            {
                case "about":
                    NavigateToAbout();
                    break;

                case "assetLists":
                    NavigateToAssetLists();
                    break;

                case "applyAssetTemplate":
                    NavigateToApplyAssetTemplate();
                    break;

                case "applyAttachment":
                    NavigateToApplyAttachment();
                    break;

                case "assetTemplate":
                    NavigateToAssetTemplateList();
                    break;

                case "asset":
                    NavigateToAssetList();
                    break;

                case "certMap":
                    NavigateToCertMap();
                    break;
                case "changeOrderAndPoNumber":
                    NavigateToChangeOrderAndPoNumber();
                    break;
                case "fillForms":
                    NavigateToFillForm();
                    break;

                case "form":
                    NavigateToFormList();
                    break;

                case "assetDetails":
                    NavigateToAssetDetails(null);
                    break;

                case "editAssetProperties":
                    NavigateToEditAssetProperties();
                    break;

                case "home":
                    NavigateToHome();
                    break;

                case "myList":
                    NavigateToMyList();
                    break;

                case "myAssetLists":
                    NavigateToMyAssetLists();
                    break;

                case "readers":
                    NavigateToReaders();
                    break;

                case "reorder":
                    NavigateToReorders();
                    break;

                case "removeChips":
                    // Removing chip ids needs an explicit yes. It then sends the Id of every My
                    // List asset in one call for the user's tenant, and shows a success message or
                    // passes the error to the exception handler.
                    if (await _alertService.ShowYesNoQuestion(_translationService.Translate("ThiswillremoveallChipIDsfromallassetsonMyListContinue")))
                    {
                        try
                        {
                            await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).RemoveChipIds(CurrentUser.TenantId, MyAssetList.Select(x => ((DomainEntity)x).Id).ToArray());
                            await _alertService.ShowSuccess(_translationService.Translate("ChipIDsremovedsuccessfullyfromallassetsonMyList"));
                        }
                        catch (Exception ex)
                        {
                            await _exceptionHandlerService.HandleError(ex);
                        }
                    }
                    break;

                case "settings":
                    NavigateToSettings();
                    break;

                case "sync":
                    NavigateToSynchronization();
                    break;

                case "transfer":
                    NavigateToTransfer();
                    break;

                case "import":
                    NavigateToImport();
                    break;

                case "getlatestcert":
                    OnGetLatestCert();
                    break;

                case "location":
                    NavigateToLocationList();
                    break;

                case "beginContinueWorkflow":
                    NavigateToBeginContinueWorkflow();
                    break;

                case "assetCheckInOut":
                    NavigateToCheckInOut();
                    break;

                // Any name not listed above shows the feature-not-available error and does not
                // navigate.
                default:
                    NavigateToFeatureNotAvailable();
                    break;
            }

            // Raised after every case, including the default and a declined chip removal.
            OnNavigationRequested();

            // Hides the My List menu entry only while My List itself is the target.
            ShowMyListMenu = pageName != "myList";
        }

        /// <summary>
        /// Opens About as a modal after hiding mass actions. No unsaved-changes check is made.
        /// </summary>
        private async void NavigateToAbout()
        {
            var aboutViewModel = (AboutViewModel)_serviceProvider.GetService(typeof(IAboutViewModel));
            ShowMassActions = false;
            await _navigationService.NavigateModalAsync("AboutView", aboutViewModel);
        }

        /// <summary>
        /// A null asset means create. In that case the user's tenant becomes the context and the
        /// CreateNew action is used. Otherwise the asset's Id is opened with the ViewExisting
        /// action.
        /// </summary>
        private async void NavigateToAssetDetails(AssetProjection asset)
        {
            if (await CanNavigateAway())
            {
                // Sets the My List view model to None before leaving, unlike the mass-action
                // modals, which set Load.
                MyAssetListViewModel.CurrentAction = MyAssetListActions.None;

                ShowMassActions = false;
                var assetDetailViewModel = (AssetDetailViewModel)_serviceProvider.GetService(typeof(IAssetDetailViewModel));
                // Recorded as the current page before navigation, so later guarded navigations
                // check this page's Data for unsaved edits.
                CurrentViewModel = assetDetailViewModel;
                SubscribeToAssetDetailEvents(assetDetailViewModel);
                assetDetailViewModel.Context = null;
                assetDetailViewModel.Id = asset?.Id;
                assetDetailViewModel.AssetTemplateId = null;
                assetDetailViewModel.FromModal = false;
                if (asset != null)
                {
                    assetDetailViewModel.IsNew = false;
                    assetDetailViewModel.CurrentAction = AssetDetailsActions.ViewExisting;
                }
                else
                {
                    // A new asset is created in the signed-in tenant; its name is read with the tenant on load.
                    assetDetailViewModel.Context = IdNameValueObject.CreateNew(CurrentUser.TenantId, null);
                    assetDetailViewModel.IsNew = true;
                    assetDetailViewModel.CurrentAction = AssetDetailsActions.CreateNew;
                }
                await _navigationService.NavigateAsync("AssetDetailView", assetDetailViewModel);
            }
        }

        /// <summary>
        /// Creates an asset in the given context. A null template gives the CreateNew action, and a
        /// template gives CreateNewFromTemplate with that template's Id.
        /// </summary>
        private async Task NavigateToAssetDetailsFromTemplate(IdNameValueObject context, AssetTemplate assetTemplate)
        {
            if (await CanNavigateAway())
            {
                ShowMassActions = false;
                var viewModel = (AssetDetailViewModel)_serviceProvider.GetService(typeof(IAssetDetailViewModel));
                SubscribeToAssetDetailEvents(viewModel);
                viewModel.Context = context;
                viewModel.AssetTemplateId = assetTemplate?.Id;
                viewModel.Id = null;
                viewModel.IsNew = true;
                if (assetTemplate != null)
                    viewModel.CurrentAction = AssetDetailsActions.CreateNewFromTemplate;
                else
                    viewModel.CurrentAction = AssetDetailsActions.CreateNew;
                await _navigationService.NavigateAsync("AssetDetailView", viewModel);
            }
        }

        /// <summary>
        /// Removes the handler before adding it, so resolving the same instance again leaves one
        /// AddAssetToMyList handler, not several.
        /// </summary>
        private async void NavigateToAssetLists()
        {
            if (await CanNavigateAway())
            {
                var viewModel = (AssetListsViewModel)_serviceProvider.GetService(typeof(IAssetListsViewModel));
                viewModel.AddAssetToMyList -= AssetListViewModel_AddAssetToMylist;
                viewModel.AddAssetToMyList += AssetListViewModel_AddAssetToMylist;
                ShowMassActions = false;
                viewModel.CurrentAction = AssetListsActions.Load;
                await _navigationService.NavigateAsync("AssetListsView", viewModel);
            }
        }

        /// <summary>
        /// Opens the template picker as a modal without the unsaved-changes check. The create
        /// events are wired through SubscribeToAssetTemplateListEvents.
        /// </summary>
        private async void NavigateToAssetTemplateList()
        {
            ShowMassActions = false;
            var assetTemplateListViewModel = (AssetTemplateListViewModel)(_serviceProvider.GetService<IAssetTemplateListViewModel>());
            SubscribeToAssetTemplateListEvents(assetTemplateListViewModel);

            // Runs when the picker completes. Only when it asks to create an asset does it go on
            // to the asset detail page, with the chosen context and template.
            assetTemplateListViewModel.Completed += async () =>
            {
                if (assetTemplateListViewModel.NavigateToCreateAsset)
                {
                    // Actually navigate to create the new asset
                    await NavigateToAssetDetailsFromTemplate(assetTemplateListViewModel.Context, assetTemplateListViewModel.SelectedAssetTemplate);
                }
            };
            await _navigationService.NavigateModalAsync("AssetTemplateListView", assetTemplateListViewModel);
        }

        /// <summary>
        /// Passes My List to the workflow modal without awaiting GetData, unlike the list-page
        /// version above.
        /// </summary>
        private async void NavigateToBeginContinueWorkflow()
        {
            var model = (BeginContinueWorkflowViewModel)_serviceProvider.GetService(typeof(IBeginContinueWorkflowViewModel));
            SubscribeToBeginContinueWorkflowModalEvents(model);
            model.Data = MyAssetList;
            await _navigationService.NavigateModalAsync("BeginContinueWorkflowView", model);
        }

        /// <summary>
        /// Resolves the cert map through the interface and casts it to the concrete type for
        /// navigation.
        /// </summary>
        private async void NavigateToCertMap()
        {
            var viewModel = _serviceProvider.GetService<ICertMapViewModel>();
            await _navigationService.NavigateAsync("CertMapView", (CertMapViewModel)viewModel);
        }

        private async void NavigateToChildAssetDetails(string childAssetId)
        {
            // An empty or null id returns before the unsaved-changes prompt, so nothing is asked
            // and nothing opens.
            if (string.IsNullOrEmpty(childAssetId)) return;

            if (await CanNavigateAway())
            {
                var viewModel = (AssetDetailViewModel)(_serviceProvider.GetService(typeof(IAssetDetailViewModel)));
                SubscribeToAssetDetailEvents(viewModel);
                ShowMassActions = false;
                viewModel.Context = null;
                viewModel.Id = childAssetId;
                viewModel.AssetTemplateId = null;
                viewModel.FromModal = false;
                viewModel.IsNew = false;
                viewModel.CurrentAction = AssetDetailsActions.ViewExisting;
                await _navigationService.NavigateAsync("AssetDetailView", viewModel);
            }
        }

        /// <summary>
        /// Shows the same error message as the Navigate default. The overload taking an id ignores
        /// the id.
        /// </summary>
        private async void NavigateToFeatureNotAvailable()
        {
            await _alertService.ShowError(_translationService.Translate("FeatureNotAvailableYet"));
        }

        private async void NavigateToFeatureNotAvailable(string id)
        {
            await _alertService.ShowError(_translationService.Translate("FeatureNotAvailableYet"));
        }

        /// <summary>
        /// Hands My List to the fill-form modal. Its mass-fill event is wired to
        /// CreateMassNewFormDetails.
        /// </summary>
        private async void NavigateToFillForm()
        {
            MyAssetListViewModel.CurrentAction = MyAssetListActions.Load;
            var model = (FillFormViewModel)_serviceProvider.GetService(typeof(IFillFormViewModel));
            SubscribeToFillFormModalEvents(model);
            ShowMassActions = false;
            model.Data = MyAssetList;
            await _navigationService.NavigateModalAsync("FillFormView", model);
        }

        /// <summary>
        /// Opens an existing form by Id, so form must not be null. AssetIds and TemplateId are
        /// cleared so that values from creating a form do not carry over.
        /// </summary>
        private async void NavigateToFormDetails(FormProjection form)
        {
            if (await CanNavigateAway())
            {
                var viewModel = (FormDetailViewModel)(_serviceProvider.GetService(typeof(IFormDetailViewModel)));
                SubscribeToFormDetailEvents(viewModel);
                viewModel.Id = form.Id;
                viewModel.IsMassAction = false;
                viewModel.FromModal = false;
                viewModel.AssetIds = null;
                viewModel.TemplateId = null;
                viewModel.CurrentAction = FormDetailsActions.ViewExisting;
                await _navigationService.NavigateAsync("FormDetailView", viewModel);
            }
        }

        /// <summary>
        /// Guarded like the asset list. Its view-details, workflow, mass-action and picker events
        /// are wired here.
        /// </summary>
        private async void NavigateToFormList()
        {
            if (await CanNavigateAway())
            {
                var formListViewModel = (FormListViewModel)_serviceProvider.GetService(typeof(IFormListViewModel));
                SubscribeToFormListEvents(formListViewModel);
                formListViewModel.CurrentAction = FormListActions.LoadDependentRecords;
                ShowMassActions = false;
                await _navigationService.NavigateAsync("FormListView", formListViewModel);
            }
        }

        /// <summary>
        /// Guarded by CanNavigateAway. No events are wired for the import page.
        /// </summary>
        private async void NavigateToImport()
        {
            if (await CanNavigateAway())
            {
                var model = (ImportViewModel)_serviceProvider.GetService(typeof(IImportViewModel));
                await _navigationService.NavigateAsync("ImportView", model);
            }
        }

        /// <summary>
        /// The location's own tenant id and name become the page context, so a location is viewed
        /// within its owning tenant.
        /// </summary>
        private async void NavigateToLocationDetails(Location location)
        {
            if (await CanNavigateAway())
            {
                var viewModel = (LocationDetailViewModel)(_serviceProvider.GetService(typeof(ILocationDetailViewModel)));
                SubscribeToLocationDetailEvents(viewModel);
                viewModel.Context = IdNameValueObject.CreateNew(location.TenantId, location.TenantName);
                viewModel.Id = location.Id;
                viewModel.CurrentAction = LocationDetailsActions.ViewExisting;
                await _navigationService.NavigateAsync("LocationDetailView", viewModel);
            }
        }

        /// <summary>
        /// Wires the parent-location picker, view-details and create events before showing the
        /// list.
        /// </summary>
        private async void NavigateToLocationList()
        {
            if (await CanNavigateAway())
            {
                var locationListViewModel = (LocationListViewModel)_serviceProvider.GetService(typeof(ILocationListViewModel));
                SubscribeToLocationListEvents(locationListViewModel);

                await _navigationService.NavigateAsync("LocationListView", locationListViewModel);
            }
        }

        /// <summary>
        /// Mirrors NavigateToAssetLists for the user's own lists. AddAssetToMyList is removed
        /// before it is added, so at most one handler stays attached.
        /// </summary>
        private async void NavigateToMyAssetLists()
        {
            if (await CanNavigateAway())
            {
                var viewModel = (MyAssetListsViewModel)_serviceProvider.GetService(typeof(IMyAssetListsViewModel));
                viewModel.AddAssetToMyList -= AssetListViewModel_AddAssetToMylist;
                viewModel.AddAssetToMyList += AssetListViewModel_AddAssetToMylist;
                ShowMassActions = false;
                viewModel.CurrentAction = MyAssetListsActions.Load;
                await _navigationService.NavigateAsync("MyAssetListsView", viewModel);
            }
        }

        /// <summary>
        /// The only navigation here that turns mass actions on. It wires the modal events onto the
        /// shared My List view model and gives it MyAssetList as OriginalData before showing it.
        /// </summary>
        private async void NavigateToMyList()
        {
            if (await CanNavigateAway())
            {
                SubscribeToMyAssetListEvents(MyAssetListViewModel);
                ShowMassActions = true;
                MyAssetListViewModel.CurrentAction = MyAssetListActions.Load;
                MyAssetListViewModel.OriginalData = MyAssetList;
                await _navigationService.NavigateAsync("MyAssetListView", MyAssetListViewModel);
            }
        }

        /// <summary>
        /// Same flow as NavigateToChildAssetDetails, but for the parent asset id.
        /// </summary>
        private async void NavigateToParentAssetDetails(string parentAssetId)
        {
            if (string.IsNullOrEmpty(parentAssetId)) return;

            if (await CanNavigateAway())
            {
                var viewModel = (AssetDetailViewModel)(_serviceProvider.GetService(typeof(IAssetDetailViewModel)));
                SubscribeToAssetDetailEvents(viewModel);
                ShowMassActions = false;
                viewModel.Context = null;
                viewModel.Id = parentAssetId;
                viewModel.AssetTemplateId = null;
                viewModel.FromModal = false;
                viewModel.IsNew = false;
                viewModel.CurrentAction = AssetDetailsActions.ViewExisting;
                await _navigationService.NavigateAsync("AssetDetailView", viewModel);
            }
        }

        /// <summary>
        /// Passes the service provider to the navigation service as an extra argument when opening
        /// the readers modal.
        /// </summary>
        private async void NavigateToReaders()
        {
            var model = (ReadersViewModel)_serviceProvider.GetService(typeof(IReadersViewModel));
            await _navigationService.NavigateModalAsync("ReadersView", model, _serviceProvider);
        }

        /// <summary>
        /// Hands My List to the reorder modal without loading its data first.
        /// </summary>
        private async void NavigateToReorders()
        {
            var model = (ReorderViewModel)_serviceProvider.GetService(typeof(IReorderViewModel));
            model.Data = MyAssetList;
            await _navigationService.NavigateModalAsync("ReorderView", model);
        }

        /// <summary>
        /// Same flow as OnOpenSettings: resolve the settings view model and open it modally.
        /// </summary>
        private async void NavigateToSettings()
        {
            var settingsViewModel = (SettingsViewModel)_serviceProvider.GetService(typeof(ISettingsViewModel));
            await _navigationService.NavigateModalAsync("SettingsView", settingsViewModel);
        }

        /// <summary>
        /// Shows the instance injected through the constructor, so the sync page keeps the
        /// subscriptions made there.
        /// </summary>
        private async void NavigateToSynchronization()
        {
            await _navigationService.NavigateModalAsync("SynchronizeView", SynchronizeViewModel);
        }

        /// <summary>
        /// Opens the transfer modal in mass mode for every asset on My List.
        /// </summary>
        private async void NavigateToTransfer()
        {
            var model = (TransferAssetViewModel)_serviceProvider.GetService(typeof(ITransferAssetViewModel));

            model.IsMassAction = true;
            model.Data = MyAssetList;

            await _navigationService.NavigateModalAsync("TransferAssetView", model);
        }

        /// <summary>
        /// Opens a workflow by Id, with ScheduleId and AssetId cleared so values from creating a
        /// workflow do not carry over.
        /// </summary>
        private async void NavigateToWorkflowDetails(string workflowId)
        {
            if (await CanNavigateAway())
            {
                var viewModel = (WorkflowDetailViewModel)_serviceProvider.GetService(typeof(IWorkflowDetailViewModel));
                SubscribeToWorkflowEvents(viewModel);
                viewModel.Id = workflowId;
                viewModel.ScheduleId = null;
                viewModel.AssetId = null;

                await _navigationService.NavigateAsync("WorkflowDetailView", viewModel);
            }
        }

        private async void OnGetLatestCert()
        {
            string reportTemplateId = null;
            // Reads the tenant's current theme. The local named CurrentTenant hides the property
            // of that name within this method.
            var CurrentTenant = await _domainServiceProxy.GetServiceProxy<IThemeDomainService>(_currentSessionService.GetUseConnectedServices()).GetCurrent(CurrentUser.TenantId);
            // Exactly one report template opens the report directly. Zero or several templates, or
            // no theme, open the template picker instead.
            if (CurrentTenant != null && CurrentTenant.ReportTemplate.Count() == 1)
            {
                reportTemplateId = CurrentTenant.ReportTemplate.First().Id;
                await InternalViewLatestCertReport(reportTemplateId);
            }
            else
            {
                var viewModel = (ReportTemplateListViewModel)_serviceProvider.GetService(typeof(IReportTemplateListViewModel));

                // The report is produced when the user picks a template. Every pick raises this
                // handler and runs a new report request.
                viewModel.OnReportTemplateSelected += async (reportTemplate) =>
                {
                    reportTemplateId = reportTemplate.Id;

                    await InternalViewLatestCertReport(reportTemplateId);
                };

                await _navigationService.NavigateModalAsync("ReportTemplateListView", viewModel);
            }
        }

        /// <summary>
        /// Wires the frac log's add-to-list event, which replaces My List and then opens it.
        /// </summary>
        private async void OnOpenFracLog()
        {
            var model = (FracLogViewModel)_serviceProvider.GetService(typeof(IFracLogViewModel));
            SubscribeToFracLogEvents(model);
            await _navigationService.NavigateModalAsync("FracLogView", model);
        }

        private async void OnOpenSettings()
        {
            var settingsViewModel = (SettingsViewModel)_serviceProvider.GetService(typeof(ISettingsViewModel));
            await _navigationService.NavigateModalAsync("SettingsView", settingsViewModel);
        }

        /// <summary>
        /// Starts a sync directly through the shared synchronize view model without showing its
        /// page.
        /// </summary>
        private async void OnOpenSynchronization()
        {
            await SynchronizeViewModel.Synchronize();
        }

        private void OnOpenTasks()
        {
        }

        /// <summary>
        /// Hands off to the test bench service to show its options form.
        /// </summary>
        private void OnOpenTestbenchSettings()
        {
            _testBenchService.ShowOptionsForm();
        }

        /// <summary>
        /// Opens the template picker with no events wired, so choices there do not reach this
        /// class.
        /// </summary>
        private async void OpenAssetTemplateListModal()
        {
            var assetTemplateListViewModel = (AssetTemplateListViewModel)_serviceProvider.GetService(typeof(IAssetTemplateListViewModel));
            ShowMassActions = false;
            await _navigationService.NavigateModalAsync("AssetTemplateListView", assetTemplateListViewModel);
        }

        /// <summary>
        /// Guarded by CanNavigateAway. Passes the tenant and asset ids to the label modal.
        /// </summary>
        private async void OpenGenerateLabelModal(string TenantId, string[] assetIds)
        {
            if (await CanNavigateAway())
            {
                var viewModel = (GenerateLabelViewModel)_serviceProvider.GetService(typeof(IGenerateLabelViewModel));

                viewModel.TenantId = TenantId;
                viewModel.AssetIds = assetIds;
                await _navigationService.NavigateModalAsync("GenerateLabelView", viewModel);
            }
        }

        /// <summary>
        /// Returns Signature as soon as NavigateModalAsync completes, while the pickers below wait
        /// for their modal to close through NavigateModalUntilClosed.
        /// </summary>
        private async Task<Attachment> OpenSignatureModal()
        {
            var signatureViewModel = (SignatureViewModel)_serviceProvider.GetService(typeof(ISignatureViewModel));

            await _navigationService.NavigateModalAsync("SignatureView", signatureViewModel);

            return signatureViewModel.Signature;
        }

        /// <summary>
        /// Shows the attachments of any entity. The update event writes the changed list back into
        /// that entity. SelectedAttachments is read once NavigateModalAsync completes.
        /// </summary>
        private async Task<Attachment[]> PopupAttachment(object entity, string tenantId)
        {
            var attachmentPopupViewModel = (AttachmentPopupViewModel)_serviceProvider.GetService(typeof(IAttachmentPopupViewModel));

            attachmentPopupViewModel.Data = entity;
            attachmentPopupViewModel.TenantId = tenantId;

            attachmentPopupViewModel.UpdateAttachmentList -= PopupAttachment_UpdateAttachmentList;
            attachmentPopupViewModel.UpdateAttachmentList += PopupAttachment_UpdateAttachmentList;

            attachmentPopupViewModel.Load();

            await _navigationService.NavigateModalAsync("AttachmentPopup", attachmentPopupViewModel);

            return attachmentPopupViewModel.SelectedAttachments;
        }

        private void PopupAttachment_UpdateAttachmentList(object entity, Attachment[] updatedAttachments)
        {
            // Writes Attachments by reflection. The entity needs a public, writable Attachments
            // property that accepts Attachment[], or GetProperty returns null and SetValue throws.
            entity.GetType().GetProperty("Attachments").SetValue(entity, updatedAttachments);
        }

        private void ReadersViewModel_OnTagReaderSelected(ITagReader obj)
        {
        }
        /// <summary>
        /// Flags and refreshes the asset list view model resolved from the provider, then refreshes
        /// My List, so both show saved asset changes.
        /// </summary>
        private void RequestAssetRefresh()
        {
            // Request a refresh of the asset list.
            AssetListViewModel assetListViewModel = (AssetListViewModel)_serviceProvider.GetService(typeof(IAssetListViewModel));
            assetListViewModel.NeedsRefresh = true;
            assetListViewModel.RequestRefresh();
            MyAssetListViewModel.RequestRefresh();
        }

        private void RequestFormRefresh()
        {
        }

        /// <summary>
        /// Runs the asset refresh first, then the form refresh.
        /// </summary>
        private void RequestRefresh()
        {
            RequestAssetRefresh();
            RequestFormRefresh();
        }

        /// <summary>
        /// Preselects the given attachments, loads them, and waits until the picker closes before
        /// returning the final selection.
        /// </summary>
        private async Task<Attachment[]> SelectAttachment(Attachment[] attachments, string tenantId)
        {
            var viewModel = (AttachmentSelectionViewModel)_serviceProvider.GetService(typeof(IAttachmentSelectionViewModel));

            viewModel.SelectedAttachments = attachments;
            viewModel.TenantId = tenantId;
            viewModel.Load();

            await NavigateModalUntilClosed("AttachmentSelectionView", viewModel);

            return viewModel.SelectedAttachments;
        }

        /// <summary>
        /// Loads the categories before the modal opens, then returns the tags selected once it
        /// closes.
        /// </summary>
        private async Task<Tag[]> SelectCategory()
        {
            var viewModel = (CategorySelectionViewModel)_serviceProvider.GetService(typeof(ICategorySelectionViewModel));

            await viewModel.Load();
            await NavigateModalUntilClosed("CategorySelectionView", viewModel);

            return viewModel.SelectedTags;
        }

        /// <summary>
        /// Seeds the picker with the current location and owner ids, so it opens on them, and
        /// returns the choice after the picker closes.
        /// </summary>
        private async Task<Location> SelectLocation(string locationId, string ownerId)
        {
            var viewModel = (LocationSelectionViewModel)_serviceProvider.GetService(typeof(ILocationSelectionViewModel));

            viewModel.SelectedLocationId = locationId;
            viewModel.SelectedOwnerId = ownerId;
            await viewModel.Load();
            await NavigateModalUntilClosed("LocationSelectionView", viewModel);
            return viewModel.SelectedLocation;
        }

        /// <summary>
        /// Opens a picker modally and completes when GoBack closes it (ChangedViewModel names the
        /// closed page's view model), so its choice is read after the modal closes.
        /// </summary>
        private async Task NavigateModalUntilClosed(string pageKey, ViewModel viewModel)
        {
            // Completed by the handler below when this modal closes. TrySetResult ignores a second
            // call.
            var closed = new TaskCompletionSource<bool>();

            void HandleChangedViewModel(ViewModel closedViewModel)
            {
                // Other pages changing are ignored. Only this same instance ends the wait, and the
                // handler then removes itself so it runs once.
                if (closedViewModel != viewModel) return;
                _navigationService.ChangedViewModel -= HandleChangedViewModel;
                closed.TrySetResult(true);
            }

            // Subscribes before navigating, so a close raised while NavigateModalAsync is still
            // running is not missed.
            _navigationService.ChangedViewModel += HandleChangedViewModel;
            await _navigationService.NavigateModalAsync(pageKey, viewModel);
            await closed.Task;
        }

        /// <summary>
        /// Labels the user picker, clears any earlier selection handler, then attaches the caller's
        /// callback once by removing and re-adding it. SelectedUser is read once NavigateModalAsync
        /// completes.
        /// </summary>
        private async Task<IdNameValueObject> SelectUser(string titleText, string labelText, string cancelButtonText, string selectButtonText, Action<IdNameValueObject> onItemSelected)
        {
            var userSelectionViewModel = (UserSelectionViewModel)_serviceProvider.GetService(typeof(IUserSelectionViewModel));

            userSelectionViewModel.TitleText = titleText;
            userSelectionViewModel.LabelText = labelText;
            userSelectionViewModel.CancelButtonText = cancelButtonText;
            userSelectionViewModel.SelectButtonText = selectButtonText;
            await userSelectionViewModel.ClearSelectItemEvent();
            userSelectionViewModel.OnItemSelected -= onItemSelected;
            userSelectionViewModel.OnItemSelected += onItemSelected;

            await userSelectionViewModel.Load();
            await _navigationService.NavigateModalAsync("UserSelectionView", userSelectionViewModel);

            return userSelectionViewModel.SelectedUser;
        }

        /// <summary>
        /// Loads the tenant theme, then its banner file by internal name. When no file is found,
        /// BannerLogo keeps its old bytes. Any exception, including a null Theme, shows one fixed
        /// error alert instead of propagating.
        /// </summary>
        private async Task SetTheme()
        {
            try
            {
                //Get Tenant Theme
                Theme = await _domainServiceProxy.GetServiceProxy<IThemeDomainService>(_currentSessionService.GetUseConnectedServices()).GetCurrent(CurrentUser.TenantId);
                PribeVio.Ignite.Domain.Files.File file = await _domainServiceProxy.GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices()).GetFileByName(CurrentUser.TenantId, Theme.BannerLogo.InternalName);
                if (file != null)
                {
                    BannerLogo = file.Contents;
                }
            }
            catch
            {
                await _alertService.ShowError("Error getting Tenant Theme");
            }
        }

        /// <summary>
        /// Resolves a create-multiple view model, wires its mass-fill event, seeds it with the
        /// first asset, and returns AssetModels once NavigateModalAsync completes.
        /// </summary>
        private async Task<ObservableCollection<Asset>> ShowCreateMultipleAssets(Asset firstAssetModel)
        {
            var viewModel = (Assets.Modals.CreateMultiple.CreateMultipleViewModel)_serviceProvider.GetService(typeof(Assets.Modals.CreateMultiple.ICreateMultipleViewModel));
            SubscribeToCreateMultipleModalEvents(viewModel);
            viewModel.Load(firstAssetModel);
            await _navigationService.NavigateModalAsync("CreateMultipleView", viewModel);
            return viewModel.AssetModels;
        }

        /// <summary>
        /// Raised by detail pages to open the menu, which Navigate closes again on every
        /// navigation.
        /// </summary>
        private void ShowMenuHandler()
        {
            ShowMenu = true;
        }

        /// <summary>
        /// Removing each handler before adding it means calling this again on the same instance
        /// leaves exactly one subscription per event. Removing a handler that is not attached
        /// changes nothing. The same remove-then-add pattern is used by every Subscribe method that
        /// takes an instance.
        /// </summary>
        private void SubscribeToAssetDetailEvents(AssetDetailViewModel assetDetailViewModel)
        {
            assetDetailViewModel.BackToList -= BackToList;
            assetDetailViewModel.FillNewForm -= CreateNewFormDetails;
            assetDetailViewModel.ViewDetails -= NavigateToAssetDetails;
            assetDetailViewModel.ViewChildAsset -= NavigateToChildAssetDetails;
            assetDetailViewModel.ViewParentAsset -= NavigateToParentAssetDetails;
            assetDetailViewModel.ViewFormDetails -= NavigateToFormDetails;
            assetDetailViewModel.CreateNewWorkflow -= CreateNewWorkflow;
            assetDetailViewModel.SelectCategory -= SelectCategory;
            assetDetailViewModel.SelectLocation -= SelectLocation;
            assetDetailViewModel.ShowMenu -= ShowMenuHandler;
            assetDetailViewModel.Navigate -= Navigate;
            assetDetailViewModel.CreateMultipleAssets -= ShowCreateMultipleAssets;
            assetDetailViewModel.UpdateList -= RequestAssetRefresh;
            assetDetailViewModel.NavigateToWorkflowDetails -= NavigateToWorkflowDetails;
            assetDetailViewModel.OpenGenerateLabel -= OpenGenerateLabelModal;
            assetDetailViewModel.SelectUser -= SelectUser;

            assetDetailViewModel.BackToList += BackToList;
            assetDetailViewModel.FillNewForm += CreateNewFormDetails;
            assetDetailViewModel.ViewDetails += NavigateToAssetDetails;
            assetDetailViewModel.ViewChildAsset += NavigateToChildAssetDetails;
            assetDetailViewModel.ViewParentAsset += NavigateToParentAssetDetails;
            assetDetailViewModel.ViewFormDetails += NavigateToFormDetails;
            assetDetailViewModel.CreateNewWorkflow += CreateNewWorkflow;
            assetDetailViewModel.SelectCategory += SelectCategory;
            assetDetailViewModel.SelectLocation += SelectLocation;
            assetDetailViewModel.ShowMenu += ShowMenuHandler;
            assetDetailViewModel.Navigate += Navigate;
            assetDetailViewModel.CreateMultipleAssets += ShowCreateMultipleAssets;
            assetDetailViewModel.UpdateList += RequestAssetRefresh;
            assetDetailViewModel.NavigateToWorkflowDetails += NavigateToWorkflowDetails;
            assetDetailViewModel.OpenGenerateLabel += OpenGenerateLabelModal;
            assetDetailViewModel.SelectUser += SelectUser;
        }

        /// <summary>
        /// ViewDetails and OpenGenerateLabel are reached through a cast to AssetListViewModel, so
        /// the argument must be that class or the cast gives null and the subscription throws.
        /// </summary>
        private void SubscribeToAssetListEvents(IAssetListViewModel assetListViewModel)
        {
            assetListViewModel.AddAssetToMyList -= AssetListViewModel_AddAssetToMylist;
            (assetListViewModel as AssetListViewModel).ViewDetails -= NavigateToAssetDetails;
            assetListViewModel.ApplyAssetTemplateModal -= AssetListViewModelOnApplyAssetTemplateModal;
            assetListViewModel.EditAssetPropertiesModal -= AssetListViewModel_EditAssetPropertiesModal;
            assetListViewModel.FillFormModal -= AssetListViewModel_FillFormModal;
            assetListViewModel.CreateNew -= NavigateToAssetTemplateList;
            assetListViewModel.CheckInOutModal -= AssetListViewModel_CheckInOutModal;
            assetListViewModel.SelectCategory -= SelectCategory;
            assetListViewModel.SelectLocation -= SelectLocation;
            assetListViewModel.ApplyAttachmentsModal -= AssetListViewModel_ApplyAttachmentsModal;
            assetListViewModel.ApplyReorderModal -= AssetListViewModel_ReorderModal;
            assetListViewModel.BeginContinueWorkflowModal -= AssetListViewModel_BeginContinueWorkflowModal;
            (assetListViewModel as AssetListViewModel).OpenGenerateLabel -= OpenGenerateLabelModal;

            assetListViewModel.AddAssetToMyList += AssetListViewModel_AddAssetToMylist;
            (assetListViewModel as AssetListViewModel).ViewDetails += NavigateToAssetDetails;
            assetListViewModel.ApplyAssetTemplateModal += AssetListViewModelOnApplyAssetTemplateModal;
            assetListViewModel.EditAssetPropertiesModal += AssetListViewModel_EditAssetPropertiesModal;
            assetListViewModel.FillFormModal += AssetListViewModel_FillFormModal;
            assetListViewModel.CreateNew += NavigateToAssetTemplateList;
            assetListViewModel.CheckInOutModal += AssetListViewModel_CheckInOutModal;
            assetListViewModel.SelectCategory += SelectCategory;
            assetListViewModel.SelectLocation += SelectLocation;
            assetListViewModel.ApplyAttachmentsModal += AssetListViewModel_ApplyAttachmentsModal;
            assetListViewModel.ApplyReorderModal += AssetListViewModel_ReorderModal;
            assetListViewModel.BeginContinueWorkflowModal += AssetListViewModel_BeginContinueWorkflowModal;
            (assetListViewModel as AssetListViewModel).OpenGenerateLabel += OpenGenerateLabelModal;
        }

        /// <summary>
        /// Routes template-based creation, blank creation and category picking from the template
        /// list back to this class.
        /// </summary>
        private void SubscribeToAssetTemplateListEvents(AssetTemplateListViewModel assetTemplateListViewModel)
        {
            assetTemplateListViewModel.CreateFromAssetTemplate -= AssetTemplateListViewModel_CreateFromAssetTemplate;
            assetTemplateListViewModel.CreateNew -= AssetTemplateListViewModel_CreateNew;
            assetTemplateListViewModel.SelectCategory -= SelectCategory;
            assetTemplateListViewModel.CreateFromAssetTemplate += AssetTemplateListViewModel_CreateFromAssetTemplate;
            assetTemplateListViewModel.CreateNew += AssetTemplateListViewModel_CreateNew;
            assetTemplateListViewModel.SelectCategory += SelectCategory;
        }

        /// <summary>
        /// Wires both workflow mass-fill paths. A new workflow goes to
        /// CreateMassNewWorkflowFormDetails, and existing workflows go to
        /// CreateMassWorkflowFormDetails.
        /// </summary>
        private void SubscribeToBeginContinueWorkflowModalEvents(BeginContinueWorkflowViewModel beginContinueWorkflowViewModel)
        {
            beginContinueWorkflowViewModel.NavigateToMassFillNewWorkflowForm -= CreateMassNewWorkflowFormDetails;
            beginContinueWorkflowViewModel.NavigateToMassFillNewWorkflowForm += CreateMassNewWorkflowFormDetails;
            beginContinueWorkflowViewModel.NavigateToMassFillWorkflowForm -= CreateMassWorkflowFormDetails;
            beginContinueWorkflowViewModel.NavigateToMassFillWorkflowForm += CreateMassWorkflowFormDetails;
        }

        /// <summary>
        /// Lets the check-in and check-out modal ask for a user through SelectUser.
        /// </summary>
        private void SubscribeToCheckInOutEvents(CheckInOutViewModel checkInOutViewModel)
        {
            checkInOutViewModel.SelectUser -= SelectUser;
            checkInOutViewModel.SelectUser += SelectUser;
        }

        /// <summary>
        /// Only adds handlers, so it is meant for the constructor's single call on the injected
        /// clone view model.
        /// </summary>
        private void SubscribeToCloneViewModalEvents()
        {
            CloneViewModel.NavigateToAssetDetails += NavigateToAssetDetails;
            CloneViewModel.Close += Close;
        }

        /// <summary>
        /// Instance overload with removal first, so repeat calls keep one handler per event.
        /// </summary>
        private void SubscribeToCloneViewModalEvents(CloneViewModel cloneViewModel)
        {
            cloneViewModel.NavigateToAssetDetails -= NavigateToAssetDetails;
            cloneViewModel.Close -= Close;
            cloneViewModel.NavigateToAssetDetails += NavigateToAssetDetails;
            cloneViewModel.Close += Close;
        }

        /// <summary>
        /// Only adds, and is called once from the constructor for the injected create-multiple view
        /// model.
        /// </summary>
        private void SubscribeToCreateMultipleModalEvents()
        {
            CreateMultipleViewModel.NavigateToMassFillForm += CreateMassNewFormDetails;
        }

        /// <summary>
        /// Removes and re-adds the handler for a freshly resolved create-multiple view model, as
        /// ShowCreateMultipleAssets uses it.
        /// </summary>
        private void SubscribeToCreateMultipleModalEvents(CreateMultipleViewModel createMultipleViewModel)
        {
            createMultipleViewModel.NavigateToMassFillForm -= CreateMassNewFormDetails;
            createMultipleViewModel.NavigateToMassFillForm += CreateMassNewFormDetails;
        }

        /// <summary>
        /// Gives the edit-properties modal the location picker, so it can ask for a location.
        /// </summary>
        private void SubscribeToEditAssetPropertiesEvents(EditAssetPropertiesViewModel editAssetPropertiesViewModel)
        {
            editAssetPropertiesViewModel.SelectLocation -= SelectLocation;
            editAssetPropertiesViewModel.SelectLocation += SelectLocation;
        }

        /// <summary>
        /// Sends the fill-form modal's mass-fill request to CreateMassNewFormDetails.
        /// </summary>
        private void SubscribeToFillFormModalEvents(FillFormViewModel fillFormViewModel)
        {
            fillFormViewModel.NavigateToMassFillForm -= CreateMassNewFormDetails;
            fillFormViewModel.NavigateToMassFillForm += CreateMassNewFormDetails;
        }

        /// <summary>
        /// Connects a form page to back navigation, the menu, workflow and asset navigation, the
        /// signature modal, the attachment pickers and form refresh.
        /// </summary>
        private void SubscribeToFormDetailEvents(FormDetailViewModel formDetailViewModel)
        {
            formDetailViewModel.BackToList -= BackToList;
            formDetailViewModel.ShowMenu -= ShowMenuHandler;
            formDetailViewModel.Navigate -= Navigate;
            formDetailViewModel.NavigateToWorkflowDetails -= NavigateToWorkflowDetails;
            formDetailViewModel.OpenSignatureModal -= OpenSignatureModal;
            formDetailViewModel.UpdateList -= RequestFormRefresh;
            formDetailViewModel.NavigateToAssetDetails -= NavigateToAssetDetails;
            formDetailViewModel.SelectAttachment -= SelectAttachment;
            formDetailViewModel.PopupAttachment -= PopupAttachment;

            formDetailViewModel.BackToList += BackToList;
            formDetailViewModel.ShowMenu += ShowMenuHandler;
            formDetailViewModel.Navigate += Navigate;
            formDetailViewModel.NavigateToWorkflowDetails += NavigateToWorkflowDetails;
            formDetailViewModel.OpenSignatureModal += OpenSignatureModal;
            formDetailViewModel.UpdateList += RequestFormRefresh;
            formDetailViewModel.NavigateToAssetDetails += NavigateToAssetDetails;
            formDetailViewModel.SelectAttachment += SelectAttachment;
            formDetailViewModel.PopupAttachment += PopupAttachment;
        }

        /// <summary>
        /// Connects the form list to form and workflow details, the mass-action modal, and the
        /// category and location pickers.
        /// </summary>
        private void SubscribeToFormListEvents(FormListViewModel formListViewModel)
        {
            formListViewModel.ViewDetails -= NavigateToFormDetails;
            formListViewModel.NavigateToWorkflowDetails -= NavigateToWorkflowDetails;
            formListViewModel.ShowMassActionModal -= FormListViewModelOnShowMassActionModal;
            formListViewModel.SelectCategory -= SelectCategory;
            formListViewModel.SelectLocation -= SelectLocation;


            formListViewModel.ViewDetails += NavigateToFormDetails;
            formListViewModel.NavigateToWorkflowDetails += NavigateToWorkflowDetails;
            formListViewModel.ShowMassActionModal += FormListViewModelOnShowMassActionModal;
            formListViewModel.SelectCategory += SelectCategory;
            formListViewModel.SelectLocation += SelectLocation;
        }

        /// <summary>
        /// The frac log's add event replaces My List, then opens it.
        /// </summary>
        private void SubscribeToFracLogEvents(FracLogViewModel viewModel)
        {
            viewModel.AddAssetToMyList -= FracLogViewModel_AddAssetsToMylist;
            viewModel.AddAssetToMyList += FracLogViewModel_AddAssetsToMylist;
        }

        /// <summary>
        /// Home page shortcuts open the template picker, the asset lists or the user's lists, or go
        /// through Navigate by name.
        /// </summary>
        private void SubscribeToHomeEvents(HomeViewModel homeViewModel)
        {
            homeViewModel.CreateNewAsset -= NavigateToAssetTemplateList;
            homeViewModel.ViewMyAssetLists -= NavigateToMyAssetLists;
            homeViewModel.ViewAssetLists -= NavigateToAssetLists;
            homeViewModel.Navigate -= Navigate;

            homeViewModel.CreateNewAsset += NavigateToAssetTemplateList;
            homeViewModel.ViewMyAssetLists += NavigateToMyAssetLists;
            homeViewModel.ViewAssetLists += NavigateToAssetLists;
            homeViewModel.Navigate += Navigate;
        }

        /// <summary>
        /// A location page can go back and pick a parent location through SelectLocation.
        /// </summary>
        private void SubscribeToLocationDetailEvents(LocationDetailViewModel locationDetailViewModel)
        {
            locationDetailViewModel.BackToList -= BackToList;
            locationDetailViewModel.SelectParentLocation -= SelectLocation;

            locationDetailViewModel.BackToList += BackToList;
            locationDetailViewModel.SelectParentLocation += SelectLocation;
        }

        /// <summary>
        /// The location list can view a location, create one in a context, or pick a parent
        /// location.
        /// </summary>
        private void SubscribeToLocationListEvents(LocationListViewModel locationListViewModel)
        {
            locationListViewModel.SelectParentLocation -= SelectLocation;
            locationListViewModel.ViewDetails -= NavigateToLocationDetails;
            locationListViewModel.CreateNew -= CreateNewLocationDetails;

            locationListViewModel.SelectParentLocation += SelectLocation;
            locationListViewModel.ViewDetails += NavigateToLocationDetails;
            locationListViewModel.CreateNew += CreateNewLocationDetails;
        }

        /// <summary>
        /// This overload wires the mass-action modals raised from the My List page. The
        /// parameterless overload below wires adding, removing, details and labels.
        /// </summary>
        private void SubscribeToMyAssetListEvents(MyAssetListViewModel myAssetListViewModel)
        {
            myAssetListViewModel.ApplyAssetTemplateModal -= AssetListViewModelOnApplyAssetTemplateModal;
            myAssetListViewModel.EditAssetPropertiesModal -= AssetListViewModel_EditAssetPropertiesModal;
            myAssetListViewModel.FillFormModal -= AssetListViewModel_FillFormModal;
            myAssetListViewModel.ApplyAttachmentsModal -= AssetListViewModel_ApplyAttachmentsModal;
            myAssetListViewModel.ApplyReorderModal -= AssetListViewModel_ReorderModal;
            myAssetListViewModel.BeginContinueWorkflowModal -= AssetListViewModel_BeginContinueWorkflowModal;
            myAssetListViewModel.CheckInOutModal -= AssetListViewModel_CheckInOutModal;

            myAssetListViewModel.ApplyAssetTemplateModal += AssetListViewModelOnApplyAssetTemplateModal;
            myAssetListViewModel.EditAssetPropertiesModal += AssetListViewModel_EditAssetPropertiesModal;
            myAssetListViewModel.FillFormModal += AssetListViewModel_FillFormModal;
            myAssetListViewModel.ApplyAttachmentsModal += AssetListViewModel_ApplyAttachmentsModal;
            myAssetListViewModel.ApplyReorderModal += AssetListViewModel_ReorderModal;
            myAssetListViewModel.BeginContinueWorkflowModal += AssetListViewModel_BeginContinueWorkflowModal;
            myAssetListViewModel.CheckInOutModal += AssetListViewModel_CheckInOutModal;
        }

        /// <summary>
        /// Keeps My List membership changes made on the My List page in step with MyAssetList
        /// through the add and remove handlers.
        /// </summary>
        private void SubscribeToMyAssetListEvents()
        {
            MyAssetListViewModel.AddAssetToMyList -= AssetListViewModel_AddAssetToMylist;
            MyAssetListViewModel.RemoveAssetFromMyList -= AssetListViewModel_RemoveAssetFromMyList;
            MyAssetListViewModel.ViewDetails -= NavigateToAssetDetails;
            MyAssetListViewModel.OpenGenerateLabel -= OpenGenerateLabelModal;

            MyAssetListViewModel.AddAssetToMyList += AssetListViewModel_AddAssetToMylist;
            MyAssetListViewModel.RemoveAssetFromMyList += AssetListViewModel_RemoveAssetFromMyList;
            MyAssetListViewModel.ViewDetails += NavigateToAssetDetails;
            MyAssetListViewModel.OpenGenerateLabel += OpenGenerateLabelModal;
        }

        /// <summary>
        /// A workflow page can go back or open one of its forms.
        /// </summary>
        private void SubscribeToWorkflowEvents(WorkflowDetailViewModel workflowDetailViewModel)
        {
            workflowDetailViewModel.BackToList -= BackToList;
            workflowDetailViewModel.NavigateToFormDetails -= NavigateToFormDetails;
            workflowDetailViewModel.BackToList += BackToList;
            workflowDetailViewModel.NavigateToFormDetails += NavigateToFormDetails;
        }

        /// <summary>
        /// Reloads the theme, then updates the task count, each time replication stops.
        /// </summary>
        private async void SynchronizeViewModel_OnReplicationStopped()
        {
            await SetTheme();
            await UpdateTaskCount();
        }

        private async Task UpdateTaskCount()
        {
        }

        #endregion Private Methods
    }
}
