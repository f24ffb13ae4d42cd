/*
 * Backs the detail screen for a single Asset on top of DetailsViewModel<Asset>, gathering the
 * services, state and commands that screen binds to. The constructor checks every injected service
 * except the current user, which goes to the base class, and throws TESSALinkException naming any
 * that is null. It then sets the edit, delete and create permission lists, gets the check-in/out
 * service from the domain service proxy, wires each RelayCommand to its handler and restores the
 * last owner cached in the session. Capability properties such as CanCheckIn or CanUpdateAsset
 * combine HasPermission checks, backing flags and the login type. Events start with default
 * handlers, so the view model can raise them before any view subscribes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.Ignite.Measurements;
using PribeVio.Ignite.Services;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.ViewModels.Assets.Modals.SaveAndFillForm;
using PribeVio.TESSALink.ViewModels.MainContents;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using PribeVio.TESSALink.ViewModels.Assets.Modals.CreateMultiple;
using Microsoft.Extensions.Options;
using Attribute = PribeVio.TESSALink.Model.Attributes.Attribute;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.AssetLocationHistories;
using PribeVio.TESSALink.ViewModels.Login;

namespace PribeVio.TESSALink.ViewModels.Assets.AssetDetails
{
    public partial class AssetDetailViewModel : DetailsViewModel<Asset>, IAssetDetailViewModel
    {
        /// <summary>
        /// Each readonly service below is set once in the constructor, which throws if the matching
        /// argument is null.
        /// </summary>
        private readonly IAlertService _alertService;
        private readonly IApplicationManager _applicationManager;
        /// <summary>
        /// Not taken from the constructor arguments; it is requested from _domainServiceProxy once
        /// the session service is available.
        /// </summary>
        private readonly IAssetCheckInOutDomainService _assetCheckInOutDomainService;
        private readonly IBarcodeReaderService _barcodeReaderService;
        private readonly ClientAppOptions _clientAppOptions;
        private readonly IHttpRepository _httpRepository;
        private readonly ILoginService _loginService;
        private readonly IUserProfileService _userProfileService;
        private readonly ICloneViewModel _cloneViewModel;
        private readonly ICreateMultipleViewModel _createMultipleViewModel;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly IGeolocationService _geolocationService;
        private readonly IImageEditorService _imageEditorService;
        private readonly INavigationService _navigationService;
        private readonly INotificationService _notificationService;
        private readonly IPhotoCaptureService _photoCaptureService;
        private readonly IReorderViewModel _reorderViewModel;
        private readonly ISaveAndFillFormViewModel _saveAndFillFormViewModel;
        private readonly ITransferAssetViewModel _transferAssetViewModel;
        private readonly ITranslationService _translationService;
        private readonly IUnscheduledFormsViewModel _unscheduledFormsViewModel;

        #region Fields

        /// <summary>
        /// Starts true, so until something sets it false CanUpdateAsset depends only on the user's
        /// permissions and whether the asset is new.
        /// </summary>
        private bool _canUpdateAsset = true;
        private bool _isLoading = true;
        private byte[]? _assetDiagram;
        private byte[]? _assetImage;
        private string? _assetTemplateId;
        private ObservableCollection<IdNameValueObject>? _assetTemplates;
        private ObservableCollection<IdNameValueObject>? _attachmentLabels;
        /// <summary>
        /// Not readonly, unlike the services above, although the constructor sets it from a
        /// required argument.
        /// </summary>
        private IAttachmentService _attachmentService;
        private bool _canChangeOwner;
        private bool _canCheckIn;
        private bool _canCheckOut;
        private bool _canSelectLocation;
        private ObservableCollection<IAssetCheckInOut>? _checkInOutList;
        private ObservableCollection<Asset>? _childAssets;
        private bool _cloneDestinationIsDirty;
        private string? _cloneOriginAssetId;
        private ObservableCollection<PribeVio.TESSALink.Model.Forms.Form>? _completedForms;
        private IdNameValueObject? _context;
        private AssetDetailsActions _currentAction;
        private string? _currentAssetTemplateId;
        private string? _currentChipId;
        private ObservableCollection<IdNameValueObject>? _ecoCircles;
        private bool _hasDiagram;
        private bool _hasSavePermissions;
        private bool _isCheckedOut;
        /// <summary>
        /// Seeded in the constructor from the owner cached in the current session, so a new screen
        /// starts from the last owner chosen.
        /// </summary>
        private IdNameValueObject? _lastSelectedOwner;
        private bool _loadingAfterAttachmentAdded;
        /// <summary>
        /// Declared nullable, but the constructor rejects a null loadingService, so it holds a
        /// value after construction.
        /// </summary>
        private ILoadingService? _loadingService;
        private ObservableCollection<IAssetLocationHistory>? _locationHistory;
        private ObservableCollection<ILocation>? _locations;
        private ObservableCollection<MeasurementUnitGroup>? _measurementUnitGroups;
        private string? _originalLocationId;
        private string? _originalOwnerId;
        private ObservableCollection<IdNameValueObject>? _owners;
        private IdNameValueObject? _selectedLocation;
        private IdNameValueObject? _selectedPartNumber;
        private CustomStatus? _selectedStatus;
        private ObservableCollection<TenantIdNameValueObject>? _selectedTags;
        private ObservableCollection<Template>? _templates;
        private bool _showAttachmentDoneButton;
        private bool _showSaveAndFillForm;
        private bool _showSaveMultiple;
        private AssetStatusType _status;
        private string? _title;

        /// <summary>
        /// Each event gets a default handler, so raising it with no subscribers runs that handler
        /// rather than failing on a null delegate.
        /// </summary>
        public event Action AssetSaved = () => { };
        /// <summary>
        /// With no subscriber this returns null instead of a task, so the caller receives null
        /// rather than a collection of created assets.
        /// </summary>
        public event Func<Asset, Task<ObservableCollection<Asset>>> CreateMultipleAssets = model => null;
        public event Action<string, string, string, string> CreateNewWorkflow = (e, n, s, x) => { };
        public event Action<Asset> DataLoaded = e => { };
        public event Action<string, string, string> FillNewForm = (e, n, s) => { };
        public event Action<string> Navigate = e => { };
        public event Action<string> NavigateToWorkflowDetails = e => { };
        /// <summary>
        /// Receives a tenant id and an array of asset ids; OpenGenerateLabelModalCommand passes the
        /// current asset's tenant and a one-element array holding its id.
        /// </summary>
        public event Action<string, string[]> OpenGenerateLabel = (e, n) => { };
        public event Action RefreshRequested = () => { };
        public event Action ScanBarcode = () => { };
        public event Action ScanChip = () => { };
        /// <summary>
        /// With no subscriber this returns a task whose result is null, which the select handler
        /// treats as "nothing chosen"; subscribers supply the picker.
        /// </summary>
        public event Func<Task<Tag[]>> SelectCategory = () => { return Task.FromResult<Tag[]>(null); };
        /// <summary>
        /// Same as SelectCategory: the default handler returns a task whose result is null.
        /// </summary>
        public event Func<string, string, Task<Location>> SelectLocation = (location, s) => { return Task.FromResult<Location>(null); };
        /// <summary>
        /// Unlike SelectCategory and SelectLocation, the default handler returns null itself rather
        /// than a completed task whose result is null.
        /// </summary>
        public event Func<string, string, string, string, Action<IdNameValueObject>, Task<IdNameValueObject>> SelectUser =
            delegate (string titleText, string labelText, string cancelButtonText, string selectButtonText, Action<IdNameValueObject> onItemSelected)
            {
                return null;
            };

        public event Action ShowMenu = () => { };
        public event Action UpdateList = () => { };
        public event Action<string> ViewChildAsset = (e) => { };
        public event Action<Asset> ViewDetails = e => { };
        public event Action<PribeVio.TESSALink.Model.Forms.Form> ViewFormDetails = e => { };
        public event Action<string> ViewParentAsset = (e) => { };

        public RelayCommand AddAttachmentCommand { get; set; }

        public RelayCommand AddAttributeCommand { get; set; }

        public RelayCommand<string> AddChipCommand { get; set; }

        public RelayCommand AddDiagramCommand { get; set; }

        public RelayCommand AddImageCommand { get; set; }

        public RelayCommand AddMultiAttachmentCommand { get; set; }

        public RelayCommand AddScheduleCommand { get; set; }

        public RelayCommand AddUnscheduledFormCommand { get; set; }

        public bool AllRequired { get; set; }

        /// <summary>
        /// Always returns null; this view model keeps no asset list of its own.
        /// </summary>
        public ObservableCollection<Asset> Assets => null;
        public byte[]? AssetDiagram
        {
            get { return _assetDiagram; }
            set { SetProperty(ref _assetDiagram, value, nameof(AssetDiagram)); }
        }

        public byte[]? AssetImage
        {
            get { return _assetImage; }
            set { SetProperty(ref _assetImage, value, nameof(AssetImage)); }
        }

        public string? AssetTemplateId
        {
            get { return _assetTemplateId; }
            set { SetProperty(ref _assetTemplateId, value, nameof(AssetTemplateId)); }
        }

        public ObservableCollection<IdNameValueObject> AssetTemplates
        {
            get { return _assetTemplates; }
            set { SetProperty(ref _assetTemplates, value, nameof(AssetTemplates)); }
        }

        public ObservableCollection<IdNameValueObject> AttachmentLabels
        {
            get { return _attachmentLabels; }
            set { SetProperty(ref _attachmentLabels, value, nameof(AttachmentLabels)); }
        }

        /// <summary>
        /// Builds a new collection on every read, sorted by Name and then by DataType, so changes
        /// made to the returned collection are not kept.
        /// </summary>
        public ObservableCollection<Attribute> Attributes =>
            new ObservableCollection<Attribute>(MainContentsViewModel.Attributes.OrderBy(n => n.Name).ThenBy(n => n.DataType));

        public RelayCommand BackCommand { get; set; }

        /// <summary>
        /// Exposes MainContentsViewModel.Context directly rather than a copy.
        /// </summary>
        public ObservableCollection<IdNameValueObject> Branches => MainContentsViewModel.Context;
        /// <summary>
        /// True only for an online login; offline sessions cannot browse check-in/out records.
        /// </summary>
        public bool CanBrowseCheckInOut => _applicationManager.LoginType == LoginType.Online;
        public bool CanChangeOwner
        {
            get { return _canChangeOwner; }
            set { SetProperty(ref _canChangeOwner, value, nameof(CanChangeOwner)); }
        }
        /// <summary>
        /// True only when the user holds "check-in:asset", the stored flag is set and the login is
        /// online; for example, with the flag set and an online login but no such permission, it
        /// stays false.
        /// </summary>
        public bool CanCheckIn
        {
            get 
            {
                return HasPermission("check-in:asset") && _canCheckIn && _applicationManager.LoginType == LoginType.Online;
            }
            set 
            { 
                // The setter also raises the notification directly, so bindings re-read the
                // computed getter after every set.
                SetProperty(ref _canCheckIn, value, nameof(CanCheckIn)); 
                OnPropertyChanged(nameof(CanCheckIn));
            }
        }

        /// <summary>
        /// Same rule as CanCheckIn, using the "check-out:asset" permission and its own flag.
        /// </summary>
        public bool CanCheckOut
        {
            get 
            {
                return HasPermission("check-out:asset") && _canCheckOut && _applicationManager.LoginType == LoginType.Online;
            }
            set 
            { 
                SetProperty(ref _canCheckOut, value, nameof(CanCheckOut)); 
                OnPropertyChanged(nameof(CanCheckOut));
            }
        }
        /// <summary>
        /// Needs both form permissions; having only one of them is not enough.
        /// </summary>
        public bool CanFillForm => HasPermission("create:form") && HasPermission("update:form");
        public bool CanSelectLocation
        {
            get { return _canSelectLocation; }
            set { SetProperty(ref _canSelectLocation, value, nameof(CanSelectLocation)); }
        }

        /// <summary>
        /// A new asset needs "create:asset" and an existing one needs "update:asset"; for example,
        /// a user with only "create:asset" can edit a new asset but not a saved one. Setting the
        /// flag to false turns it off whatever the permissions.
        /// </summary>
        public bool CanUpdateAsset
        {
            get { return _canUpdateAsset && ((HasPermission("update:asset") && !IsNew) || (HasPermission("create:asset") && IsNew)); }
            set { SetProperty(ref _canUpdateAsset, value, nameof(CanUpdateAsset)); }
        }

        /// <summary>
        /// These field checks use OR, so the specific permission alone is enough; for example,
        /// "update:asset-status" on an existing asset without "update:asset" still makes
        /// CanUpdateStatus true.
        /// </summary>
        public bool CanUpdateDateOfManufacture => HasPermission("update:asset-date-of-manufacture") || CanUpdateAsset;

        public bool CanUpdateExpirationDate => HasPermission("update:asset-expiration-date") || CanUpdateAsset;

        public bool CanUpdateInServiceDate => HasPermission("update:asset-in-service-date") || CanUpdateAsset;

        public bool CanUpdateLocation => HasPermission("update:asset-location") || CanUpdateAsset;

        /// <summary>
        /// Unlike the other field checks this uses AND, so both the min-max permission and
        /// CanUpdateAsset are needed.
        /// </summary>
        public bool CanUpdateMinMax => HasPermission("update:asset-min-max") && CanUpdateAsset;

        public bool CanUpdateStatus => HasPermission("update:asset-status") || CanUpdateAsset;

        public RelayCommand CaptureAttachmentImageCommand { get; set; }

        public RelayCommand CaptureImageCommand { get; set; }

        public RelayCommand<string> CategorySelectionCommand { get; set; }

        public RelayCommand CheckInCommand { get; set; }

        public ObservableCollection<IAssetCheckInOut> CheckInOutList
        {
            get { return _checkInOutList; }
            set { SetProperty(ref _checkInOutList, value, nameof(CheckInOutList)); }
        }

        public RelayCommand CheckOutCommand { get; set; }

        #endregion Fields

        #region Constructors

        public AssetDetailViewModel(
            IApplicationManager applicationManager,
            ICurrentUser currentUser,
            ICurrentSessionService currentSessionService,
            IDomainServiceProxy domainServiceProxy,
            IExceptionHandlerService exceptionHandlerService,
            IGeolocationService geolocationService,
            INavigationService navigationService,
            INotificationService notificationService,
            IAlertService alertService,
            IBarcodeReaderService barcodeReaderService,
            IReorderViewModel reorderViewModel,
            IUnscheduledFormsViewModel unscheduledFormsViewModel,
            ICloneViewModel cloneViewModel,
            IPhotoCaptureService photoCaptureService,
            ITransferAssetViewModel transferAssetViewModel,
            ILoadingService loadingService,
            ITranslationService translationService,
            ICreateMultipleViewModel createMultipleViewModel,
            IImageEditorService imageEditorService,
            ISaveAndFillFormViewModel saveAndFillFormViewModel,
            IAttachmentService attachmentService,
            IHttpRepository httpRepository,
            IOptions<ClientAppOptions> options,
            ILoginService loginService,
            IUserProfileService userProfileService) : base(currentUser)
        {
            // The null-conditional throws both when options is null and when its Value is null;
            // the exception carries the parameter's name.
            _clientAppOptions = options?.Value ?? throw new TESSALinkException(nameof(options));
            _httpRepository = httpRepository ?? throw new TESSALinkException(nameof(httpRepository));
            _loginService = loginService ?? throw new TESSALinkException(nameof(loginService));
            _userProfileService = userProfileService ?? throw new TESSALinkException(nameof(userProfileService));
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));
            _attachmentService = attachmentService ?? throw new TESSALinkException(nameof(attachmentService));
            _barcodeReaderService = barcodeReaderService ?? throw new TESSALinkException(nameof(barcodeReaderService));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _imageEditorService = imageEditorService ?? throw new TESSALinkException(nameof(imageEditorService));
            _photoCaptureService = photoCaptureService ?? throw new TESSALinkException(nameof(photoCaptureService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _notificationService = notificationService ?? throw new TESSALinkException(nameof(notificationService));
            _geolocationService = geolocationService ?? throw new TESSALinkException(nameof(geolocationService));
            _createMultipleViewModel = createMultipleViewModel ?? throw new TESSALinkException(nameof(createMultipleViewModel));
            _saveAndFillFormViewModel = saveAndFillFormViewModel ?? throw new TESSALinkException(nameof(saveAndFillFormViewModel));
            _reorderViewModel = reorderViewModel ?? throw new TESSALinkException(nameof(reorderViewModel));
            _unscheduledFormsViewModel = unscheduledFormsViewModel ?? throw new TESSALinkException(nameof(unscheduledFormsViewModel));
            _cloneViewModel = cloneViewModel ?? throw new TESSALinkException(nameof(cloneViewModel));
            _transferAssetViewModel = transferAssetViewModel ?? throw new TESSALinkException(nameof(transferAssetViewModel));
            // Covers "update:asset" plus each field-level update permission that the CanUpdate
            // properties check.
            this.EditPermissions = new string[]{"update:asset", "update:asset-location", "update:asset-date-of-manufacture", "update:asset-expiration-date", "update:asset-in-service-date", "update:asset-status"};
            this.DeletePermissions = new string[] {"delete:asset"};
            this.CreatePermissions = new string[] {"create:asset"};

            // These two must be assigned before the next step, which calls through both; moving
            // that call above them would dereference null fields.
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            // The session's connected-services setting is read once here and passed to the proxy
            // with a null second argument; a later change to that setting is not picked up by this
            // instance.
            _assetCheckInOutDomainService = _domainServiceProxy.GetServiceProxy<IAssetCheckInOutDomainService>(_currentSessionService.GetUseConnectedServices(), null);

            // Each command below only forwards to its handler; none except the two save commands
            // has a can-execute predicate.
            AddAttributeCommand = new RelayCommand(AddAttribute);

            DeleteAttributeCommand = new RelayCommand<AssetAttribute>(DeleteAttribute);

            AddScheduleCommand = new RelayCommand(AddSchedule);

            AddUnscheduledFormCommand = new RelayCommand(AddUnscheduledForm);

            DeleteScheduleCommand = new RelayCommand<AssetSchedule>(DeleteSchedule);

            DeleteAttachmentCommand = new RelayCommand<Attachment>(DeleteAttachment);

            DownloadAttachmentCommand = new RelayCommand<Attachment>(DownloadAttachment);

            LoadLocationsCommand = new RelayCommand(LoadLocations);

            NewFormCommand = new RelayCommand<AssetSchedule>(NewForm);
            NewFormWithTemplateCommand = new RelayCommand<Template>(NewFormWithTemplate);

            AddChipCommand = new RelayCommand<string>(AddChip);

            DeleteChipCommand = new RelayCommand<string>(DeleteChip);

            ViewDetailsCommand = new RelayCommand<Asset>(OnViewDetails);
            ViewFormDetailsCommand = new RelayCommand<PribeVio.TESSALink.Model.Forms.Form>(OnViewFormDetails);
            WorkflowDetailsCommand = new RelayCommand<PribeVio.TESSALink.Model.Forms.Form>(OnWorkflowDetails);

            SelectCategoryCommand = new RelayCommand(OnSelectCategoryCommand);

            ClearTagsCommand = new RelayCommand(OnClearTags);

            SelectLocationCommand = new RelayCommand(OnSelectLocationCommand);

            NavigateCommand = new RelayCommand<string>(OnNavigate);

            // Data is read when the command runs, not when it is created, so the asset must be
            // loaded before the command is executed.
            OpenGenerateLabelModalCommand = new RelayCommand(() =>
            {
                OpenGenerateLabel.Invoke(Data.TenantId, new[] { Data.Id });
            });

            ShowMenuCommand = new RelayCommand(OnShowMenu);

            CaptureImageCommand = new RelayCommand(OnCaptureImage);

            PickImageCommand = new RelayCommand(OnPickImage);

            CaptureAttachmentImageCommand = new RelayCommand(OnCaptureAttachmentImage);

            PickAttachmentImageCommand = new RelayCommand(OnPickAttachmentImage);

            LoadAssetTemplateCommand = new RelayCommand<string>(OnLoadAssetTemplate);

            // Gated by HasSavePermissions, as is SaveCommand below; SaveAndFillFormCommand has no
            // such predicate.
            SaveMultipleCommand = new RelayCommand(OnSaveMultiple, () => HasSavePermissions);

            SaveCommand = new RelayCommand(OnSave, () => HasSavePermissions);

            SaveAndFillFormCommand = new RelayCommand(OnSaveAndFillForm);

            GetCurrentLocationCommand = new RelayCommand(OnGetCurrentLocation);

            // These commands carry no predicate, so CanCheckIn and CanCheckOut limit them only
            // where the view binds to those properties.
            CheckInCommand = new RelayCommand(CheckIn);

            CheckOutCommand = new RelayCommand(CheckOut);

            ReorderCommand = new RelayCommand(OnReorder);

            CloneCommand = new RelayCommand(OnClone);

            TransferCommand = new RelayCommand(OnTransfer);

            ClearLocationCommand = new RelayCommand(OnClearLocation);

            ClearManufacturerCommand = new RelayCommand(OnClearManufacturer);

            ClearOwnerCommand = new RelayCommand(OnClearOwner);

            ClearStatusCommand = new RelayCommand(OnClearStatus);

            ScanBarcodeCommand = new RelayCommand(OnScanBarcode);

            ScanChipCommand = new RelayCommand(OnScanChip);

            AddAttachmentCommand = new RelayCommand(OnAddAttachment);

            AddMultiAttachmentCommand = new RelayCommand(OnAddMultiAttachment);

            AddImageCommand = new RelayCommand(OnAddImage);

            AddDiagramCommand = new RelayCommand(OnAddDiagram);

            OpenDiagramCommand = new RelayCommand(OnOpenDiagram);

            OpenImageCommand = new RelayCommand(OnOpenImage);

            ClearImageCommand = new RelayCommand(OnClearImage);

            ClearDiagramCommand = new RelayCommand(OnClearDiagram);

            LoadCompletedWorkCommand = new RelayCommand(OnLoadCompletedWork);

            LoadChildAssetsCommand = new RelayCommand(OnLoadChildAssets);

            LoadLocationHistoryCommand = new RelayCommand(OnLoadLocationHistory);

            LoadCheckInOutCommand = new RelayCommand(OnLoadCheckInOut);

            LoadAssetScheduleCommand = new RelayCommand(OnLoadAssetSchedule);

            DeleteTagCommand = new RelayCommand<TenantIdNameValueObject>(OnDeleteTag);

            BackCommand = new RelayCommand(OnBack);

            ClearAttributeValueCommand = new RelayCommand<AssetAttribute>(OnClearAttributeValue);

            RefreshCommand = new RelayCommand(OnRefresh);

            ClearEcoCircleCommand = new RelayCommand(OnClearEcoCircle);

            ClearParentCommand = new RelayCommand(OnClearParent);

            ViewParentCommand = new RelayCommand(OnViewParent);

            ViewChildAssetDetailsCommand = new RelayCommand<Asset>(OnViewChildAssetDetails);

            GetLatestCertCommand = new RelayCommand(OnGetLatestCertCommand);

            NavigateToGpsCoordinateCommand = new RelayCommand(OnNavigateToGpsCoordinate);

            OnStatusChangeCommand = new RelayCommand(OnStatusChange);

            // Restores the owner last cached in the session; it may be null if none was cached.
            _lastSelectedOwner = _currentSessionService.GetCachedOwner();
        }

        #endregion Constructors
    }
}
