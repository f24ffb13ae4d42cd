/*
 * Backs a modal that applies one set of property changes to every asset in Assets at once. Each
 * tracked setter writes its value into the shared CurrentBasicAssetProperties payload and then
 * reruns DirtyForm, whose result enables or disables the edit command. Load must run after Assets
 * is set and before schedules are added. It resets the form, works out the ownership flags,
 * preselects a common owner (which fetches that owner's locations), and reads templates and user
 * preferences. Submitting checks schedules, asks for confirmation, copies the untracked selections
 * into the payload, and sends it with all asset ids in one EditProperties call. Cancel asks before
 * dropping a dirty form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using PribeVio.Ignite.Measurements;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.ViewModels.MainContents;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    public class EditAssetPropertiesViewModel : ViewModel, IEditAssetPropertiesViewModel
    {
        private readonly IAlertService _alertService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;
        private readonly ITranslationService _translationService;
        private AssetAttribute[] _assetAttributes;
        private ObservableCollection<IAssetProjection> _assets;
        private AssetSchedule[] _assetSchedules;
        private bool _canEditAssetProperties;
        private bool _canEditLocation;
        private bool _canUpdateOwner;
        /// <summary>
        /// Payload sent to EditProperties. The constructor and Load each replace it with a new
        /// instance, and most setters below dereference it without a null check, so it must exist
        /// before any of them runs.
        /// </summary>
        private BasicAssetProperties _currentBasicAssetProperties;
        private bool _hasSingleOwner;
        private bool _isCompleted;
        private ObservableCollection<IdNameValueObject> _locations;
        private ObservableCollection<MeasurementUnitGroup> _measurementUnitGroups;
        private bool _moveAllRelationship;
        private DateTime? _selectedDateOfManufacture;
        private string _selectedDescription;
        private DateTime? _selectedExpirationDate;
        private DateTime? _selectedInServiceDate;
        private IdNameValueObject _selectedLocation;
        private IdNameValueObject _selectedManufacturer;
        private IdNameValueObject _selectedOwner;
        private ObservableCollection<TenantIdNameValueObject> _selectedTags;
        private CustomStatus _status;
        private ObservableCollection<Template> _templates;
        private UserPreferences _userPreferences;
        /// <summary>
        /// Backs HasOnlyAssetsCreatedByMe and starts true until Load computes it from the assets'
        /// tenant ids.
        /// </summary>
        private bool _hasAssetsNotCreatedByMe = true;

        /// <summary>
        /// Initialized to an empty handler so it can be raised after a successful edit without
        /// checking for subscribers.
        /// </summary>
        public event Action MassActionCompleted = () => { };
        /// <summary>
        /// Asks the view to pick a location, given the current location id and the owner id. With
        /// several subscribers, awaiting the invocation yields only the last handler's task.
        /// </summary>
        public event Func<string, string, Task<Location>> SelectLocation = (location, ownerId) => Task.FromResult<Location>(null);

        public EditAssetPropertiesViewModel(
            ICurrentUser currentUser,
            IAlertService alertService,
            ICurrentSessionService currentSessionService,
            IDomainServiceProxy domainServiceProxy,
            IExceptionHandlerService exceptionHandlerService,
            INavigationService navigationService,
            ILoadingService loadingService,
            ITranslationService translationService) : base(currentUser)
        {
            // Each missing dependency throws TESSALinkException carrying the parameter name, so
            // construction stops at the first null.
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            // Created before the commands, because the property setters reached through them
            // dereference this payload.
            CurrentBasicAssetProperties = new BasicAssetProperties();
            CancelCommand = new RelayCommand(OnCancel);
            // Enabled only while CanEditAssetProperties is true. That setter calls
            // RaiseCanExecuteChanged, so the button follows each DirtyForm result.
            EditAssetPropertiesCommand = new RelayCommand(OnEditAssetPropertiesCommand, () => CanEditAssetProperties);
            OwnerSelectedCommand = new RelayCommand(OnOwnerSelectedCommand);
            AddScheduleCommand = new RelayCommand(OnAddScheduleCommand);
            DeleteScheduleCommand = new RelayCommand<AssetSchedule>(OnDeleteScheduleCommand);
            AddAttributeCommand = new RelayCommand(OnAddAttributeCommand);
            DeleteAttributeCommand = new RelayCommand<AssetAttribute>(OnDeleteAttributeCommand);
            SelectLocationCommand = new RelayCommand(OnSelectLocationCommand);
            ClearLocationCommand = new RelayCommand(OnClearLocation);
            ClearStatusCommand = new RelayCommand(OnClearStatus);
            ClearCategoryDetailCommand = new RelayCommand(OnClearCategoryDetail);
            ClearManufacturerCommand = new RelayCommand(OnClearManufacturer);
            ClearTagsCommand = new RelayCommand(OnClearTagsCommand);
            DeleteTagCommand = new RelayCommand<TenantIdNameValueObject>(OnDeleteTag);
        }

        public RelayCommand AddAttributeCommand { get; set; }

        public RelayCommand AddScheduleCommand { get; set; }

        public AssetAttribute[] AssetAttributes
        {
            get => _assetAttributes;
            set
            {
                // The array is mirrored into the payload and the dirty state recomputed. The add
                // and delete commands in this class replace the whole array rather than mutating
                // it, so this setter runs.
                SetProperty(ref _assetAttributes, value, nameof(AssetAttributes));
                CurrentBasicAssetProperties.Attributes = value;
                CanEditAssetProperties = DirtyForm();
            }
        }

        public ObservableCollection<IAssetProjection> Assets
        {
            get => _assets;
            set => SetProperty(ref _assets, value, nameof(Assets));
        }

        public AssetSchedule[] AssetSchedules
        {
            get => _assetSchedules;
            set
            {
                SetProperty(ref _assetSchedules, value, nameof(AssetSchedules));
                CurrentBasicAssetProperties.Schedules = value;
                CanEditAssetProperties = DirtyForm();
            }
        }

        /// <summary>
        /// Shared lists such as this one, Manufacturers, Owners, StatusTypes and Tags come from
        /// MainContentsViewModel rather than being loaded by this view model.
        /// </summary>
        public ObservableCollection<PribeVio.TESSALink.Model.Attributes.Attribute> Attributes => MainContentsViewModel.Attributes;

        public RelayCommand CancelCommand { get; protected set; }

        public bool CanEditAssetProperties
        {
            get => _canEditAssetProperties;
            set
            {
                SetProperty(ref _canEditAssetProperties, value, nameof(CanEditAssetProperties));
                EditAssetPropertiesCommand.RaiseCanExecuteChanged();
            }
        }

        public bool CanEditLocation
        {
            get => _canEditLocation;
            set => SetProperty(ref _canEditLocation, value, nameof(CanEditLocation));
        }

        /// <summary>
        /// Full asset rights hinge on the create:asset permission. Each of the narrower update
        /// permissions below falls back to it.
        /// </summary>
        public bool CanUpdateAsset => HasPermission("create:asset");

        public bool CanUpdateExpirationDate => HasPermission("update:asset-expiration-date") || CanUpdateAsset;

        /// <summary>
        /// Location can change only when all selected assets share one owner, since the location
        /// list is fetched for a single owner id.
        /// </summary>
        public bool CanUpdateLocation => (HasPermission("update:asset-location") || CanUpdateAsset) && HasSingleOwner;

        public bool CanUpdateOwner
        {
            get => _canUpdateOwner;
            set => SetProperty(ref _canUpdateOwner, value, nameof(CanUpdateOwner));
        }

        public bool CanUpdateStatus => HasPermission("update:asset-status") || CanUpdateAsset;

        public RelayCommand ClearCategoryDetailCommand { get; set; }

        public RelayCommand ClearLocationCommand { get; set; }

        public RelayCommand ClearManufacturerCommand { get; set; }

        public RelayCommand ClearStatusCommand { get; set; }

        public RelayCommand ClearTagsCommand { get; set; }

        public BasicAssetProperties CurrentBasicAssetProperties
        {
            get => _currentBasicAssetProperties;
            set => SetProperty(ref _currentBasicAssetProperties, value, nameof(CurrentBasicAssetProperties));
        }

        public CustomStatus CurrentStatus
        {
            get => _status;
            set
            {
                // A null status clears the payload status. Otherwise a new AssetStatus is stamped
                // with the current UTC time and the user's name. CustomStatus keeps the id only
                // when it differs from the text of BasedOn, so a status whose Id equals its
                // BasedOn name is sent as the base status alone.
                SetProperty(ref _status, value, nameof(CurrentStatus));
                if (CurrentBasicAssetProperties != null)
                {
                    AssetStatus assetStatus = null;
                    if (value != null)
                    {
                        assetStatus = new AssetStatus
                        {
                            Date = DateTime.UtcNow,
                            Status = value.BasedOn,
                            CustomStatus = value.Id != value.BasedOn.ToString() ? value.Id : null,
                            UpdatedBy = CurrentUser.Name
                        };
                    }
                    CurrentBasicAssetProperties.Status = assetStatus;
                    CanEditAssetProperties = DirtyForm();
                }
            }
        }

        public RelayCommand<AssetAttribute> DeleteAttributeCommand { get; set; }

        public RelayCommand<AssetSchedule> DeleteScheduleCommand { get; set; }

        public RelayCommand<TenantIdNameValueObject> DeleteTagCommand { get; set; }

        public RelayCommand EditAssetPropertiesCommand { get; protected set; }

        /// <summary>
        /// Load sets this to true when no asset in Assets has a TenantId other than the current
        /// user's tenant. Together with CanUpdateAsset, it decides CanUpdateOwner.
        /// </summary>
        public bool HasOnlyAssetsCreatedByMe
        {
            get => _hasAssetsNotCreatedByMe;
            set => SetProperty(ref _hasAssetsNotCreatedByMe, value, nameof(HasOnlyAssetsCreatedByMe));
        }

        public bool HasSingleOwner
        {
            get => _hasSingleOwner;
            set => SetProperty(ref _hasSingleOwner, value, nameof(HasSingleOwner));
        }

        public IEnumerable<IntervalType> IntervalTypes => Enum.GetValues(typeof(IntervalType)).Cast<IntervalType>();

        public bool IsCompleted
        {
            get => _isCompleted;
            set => SetProperty(ref _isCompleted, value, nameof(IsCompleted));
        }

        public bool IsMobile { get; set; }

        /// <summary>
        /// True when the payload has no owner id; an id of only whitespace counts as none.
        /// </summary>
        public bool IsOwnerSelected => string.IsNullOrEmpty(CurrentBasicAssetProperties?.OwnerId?.Trim());

        public ObservableCollection<IdNameValueObject> Locations
        {
            get => _locations;
            set => SetProperty(ref _locations, value, nameof(Locations));
        }

        public ObservableCollection<IdNameValueObject> Manufacturers => MainContentsViewModel.Manufacturers;

        /// <summary>
        /// Built from Measurement.GetAll on first read, then cached for the life of the instance.
        /// </summary>
        public ObservableCollection<MeasurementUnitGroup> MeasurementUnitGroups =>
            _measurementUnitGroups ?? (_measurementUnitGroups = new ObservableCollection<MeasurementUnitGroup>(Measurement.GetAll()));

        public bool MoveAllRelationship
        {
            get => _moveAllRelationship;
            set => SetProperty(ref _moveAllRelationship, value, nameof(MoveAllRelationship));
        }

        public ObservableCollection<IdNameValueObject> Owners => MainContentsViewModel.AllTenants;

        public RelayCommand OwnerSelectedCommand { get; set; }

        /// <summary>
        /// Like SelectedInServiceDate and SelectedManufacturer, this value reaches the payload only
        /// on submit and does not count toward DirtyForm.
        /// </summary>
        public DateTime? SelectedDateOfManufacture
        {
            get => _selectedDateOfManufacture;
            set => SetProperty(ref _selectedDateOfManufacture, value, nameof(SelectedDateOfManufacture));
        }

        public string SelectedDescription
        {
            get => _selectedDescription;
            set
            {
                SetProperty(ref _selectedDescription, value, nameof(SelectedDescription));
                // Clearing the description writes null to the payload, so DirtyForm stops counting
                // it.
                CurrentBasicAssetProperties.Description = value;
                CanEditAssetProperties = DirtyForm();
            }
        }

        public DateTime? SelectedExpirationDate
        {
            get => _selectedExpirationDate;
            set
            {
                SetProperty(ref _selectedExpirationDate, value, nameof(SelectedExpirationDate));
                // Unlike the other two dates, the expiration date is written to the payload live
                // and makes the form dirty as soon as it is set.
                CurrentBasicAssetProperties.ExpiryDate = value;
                CanEditAssetProperties = DirtyForm();
            }
        }

        public DateTime? SelectedInServiceDate
        {
            get => _selectedInServiceDate;
            set => SetProperty(ref _selectedInServiceDate, value, nameof(SelectedInServiceDate));
        }

        public IdNameValueObject SelectedLocation
        {
            get => _selectedLocation;
            set
            {
                SetProperty(ref _selectedLocation, value, nameof(SelectedLocation));
                // Only the id is kept in the payload; a null selection clears LocationId.
                CurrentBasicAssetProperties.LocationId = value?.Id;
                CanEditAssetProperties = DirtyForm();
            }
        }

        public IdNameValueObject SelectedManufacturer
        {
            get => _selectedManufacturer;
            set => SetProperty(ref _selectedManufacturer, value, nameof(SelectedManufacturer));
        }

        public IdNameValueObject SelectedOwner
        {
            get => _selectedOwner;
            set
            {
                SetProperty(ref _selectedOwner, value, nameof(SelectedOwner));
                // Location picking is enabled only while an owner is chosen. A null owner leaves
                // the payload's OwnerId as it was, so OnOwnerSelectedCommand may still refresh
                // locations for that earlier id.
                CanEditLocation = value != null;
                if (value != null)
                {
                    CurrentBasicAssetProperties.OwnerId = value.Id;
                }
                // Not awaited: the location list and any re-resolved SelectedLocation arrive after
                // this setter returns, so DirtyForm below sees the location as it was before.
                OnOwnerSelectedCommand();
                CanEditAssetProperties = DirtyForm();
            }
        }

        public ObservableCollection<TenantIdNameValueObject> SelectedTags
        {
            get => _selectedTags;
            // Setting tags does not recompute the dirty state. Callers that need it, such as
            // OnClearTagsCommand, call DirtyForm themselves.
            set => SetProperty(ref _selectedTags, value, nameof(SelectedTags));
        }

        public RelayCommand SelectLocationCommand { get; set; }

        public List<CustomStatus> StatusTypes => MainContentsViewModel.Statuses;

        public ObservableCollection<TenantIdNameValueObject> Tags => MainContentsViewModel.Tags;

        public ObservableCollection<Template> Templates
        {
            get => _templates;
            set => SetProperty(ref _templates, value, nameof(Templates));
        }

        public IEnumerable<MeasurementUnit> UnitOfMeasurements => Enum.GetValues(typeof(MeasurementUnit)).Cast<MeasurementUnit>().ToList();

        /// <summary>
        /// Set by CheckRequiredFields and read right after it by OnEditAssetPropertiesCommand.
        /// </summary>
        private bool missingFormTemplate { get; set; }

        public void OnClearTagsCommand()
        {
            // An empty collection, which DirtyForm treats the same as no tags.
            SelectedTags = new ObservableCollection<TenantIdNameValueObject>();
            CanEditAssetProperties = DirtyForm();
        }

        public async Task Load()
        {
            // The popup is hidden in finally, so a failed service call does not leave it showing.
            await _loadingService.ShowLoadingPopup();
            try
            {
                // A fresh payload comes first, because the clearing setters below write into it
                // and DirtyForm reads it.
                CurrentBasicAssetProperties = new BasicAssetProperties();
                // Clear and ClearProperties overlap. Between them, every tracked selection, the
                // attributes and the schedules are reset, with each setter rerunning DirtyForm.
                Clear();
                ClearProperties();
                await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).GetCustomers(CurrentUser.TenantId);
                await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(CurrentUser.TenantId);
                // Each asset is cast to AssetProjection to read its TenantId. Example: assets from
                // tenants T, T and U, with the user in tenant T, give false.
                HasOnlyAssetsCreatedByMe = !Assets.Any(x => (((AssetProjection)x).TenantId != CurrentUser.TenantId));
                // Counts distinct owner ids. Owners A, A, A give 1 and true; A, A, B give 2 and
                // false; an empty list gives 0 and false.
                HasSingleOwner = Assets.Select(x => x.OwnerId).Distinct().Count() == 1;
                CanUpdateOwner = CanUpdateAsset && HasOnlyAssetsCreatedByMe;
                // With one shared owner, that owner is preselected and its locations load through
                // the SelectedOwner setter. DirtyForm does not count it as a change, because it
                // equals the first asset's owner. SingleOrDefault yields null when Owners lacks
                // the id and throws when two entries share it.
                if (HasSingleOwner && Assets.Count > 0)
                {
                    CurrentBasicAssetProperties.OwnerId = Assets.FirstOrDefault().OwnerId;
                    SelectedOwner = Owners.SingleOrDefault(x => x.Id == Assets.Select(n => n.OwnerId).FirstOrDefault());
                }
                // Templates are fetched only on the first Load of this instance.
                await LoadTemplates();
                IUserPreferences userPreferences = await _domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>(_currentSessionService.GetUseConnectedServices()).GetPreferences();
                // Kept for OnAddScheduleCommand, which reads the date format from it. Until Load
                // completes, this field is unset.
                _userPreferences = (UserPreferences)userPreferences;
            }
            finally
            {
                await _loadingService.HideLoadingPopup();
            }
        }

        public async void OnCancel()
        {
            // Clear runs only once the page is about to close, so every tracked field can cause
            // the prompt.
            if (!DirtyForm())
            {
                Clear();
                await _navigationService.GoBack();
                return;
            }
            // The page stays open when the user declines, with the edits kept.
            if (await _alertService.ShowYesNoQuestion(_translationService.Translate("Changeswillbelostwouldyouliketocontinue")))
            {
                Clear();
                await _navigationService.GoBack();
            }
        }

        public async void OnEditAssetPropertiesCommand()
        {          
            // The command state is checked again here, so a direct call with a clean form does
            // nothing.
            if (!CanEditAssetProperties)
            {
                return;
            }
            // Blocks submit when any schedule lacks a TemplateId; OnAddScheduleCommand does not
            // set one.
            CheckRequiredFields();
            if (missingFormTemplate)
            {
                await _loadingService.HideLoadingPopup();
                await _alertService.ShowError(_translationService.Translate("AFormWorkflowTemplateIsRequiredForEachSchedule"));
                return;
            }

            // Declining the prompt leaves the form and the payload unchanged.
            if (await _alertService.ShowYesNoQuestion(_translationService.Translate("AreyousureyouwanttoedittheseAssetPropertiestoallassetsfromMyList")))
            {
                await _loadingService.ShowLoadingPopup();
                // On mobile, owner and location are cleared from the payload, whatever was picked.
                if (IsMobile)
                {
                    CurrentBasicAssetProperties.OwnerId = null;
                    CurrentBasicAssetProperties.LocationId = null;
                }
                // Null lists become empty arrays, so the payload carries arrays rather than nulls
                // for attributes and schedules.
                CurrentBasicAssetProperties.Attributes = AssetAttributes ?? Array.Empty<AssetAttribute>();
                CurrentBasicAssetProperties.Schedules = AssetSchedules ?? Array.Empty<AssetSchedule>();

                // Description, manufacturer, tags and the three dates are copied only when set, so
                // unset ones keep whatever the payload already holds.
                if (!string.IsNullOrEmpty(SelectedDescription))
                {
                    CurrentBasicAssetProperties.Description = SelectedDescription;
                }
                if (SelectedManufacturer != null)
                {
                    CurrentBasicAssetProperties.ManufacturerId = SelectedManufacturer.Id;
                }
                if (SelectedTags != null)
                {
                    // Each selected tag becomes an association under the current user's tenant. An
                    // empty selection yields an empty array.
                    CurrentBasicAssetProperties.TagIds = SelectedTags.Select(x => new TagAssociation
                    {
                        TagId = x.Id,
                        TenantId = CurrentUser.TenantId,
                    }).ToArray();
                }

                if (SelectedInServiceDate != null)
                {
                    if (SelectedInServiceDate.HasValue)
                    {
                        CurrentBasicAssetProperties.InServiceDate = SelectedInServiceDate.Value;
                    }
                }
                if (SelectedExpirationDate != null)
                {
                    if (SelectedExpirationDate.HasValue)
                    {
                        CurrentBasicAssetProperties.ExpiryDate = SelectedExpirationDate.Value;
                    }
                }
                if (SelectedDateOfManufacture != null)
                {
                    if (SelectedDateOfManufacture.HasValue)
                    {
                        CurrentBasicAssetProperties.DateOfManufacture = SelectedDateOfManufacture.Value;
                    }
                }
                // Without create:asset, the owner id is replaced by an empty string, whatever was
                // chosen or cleared above.
                if (!CanUpdateAsset)
                {
                    CurrentBasicAssetProperties.OwnerId = string.Empty;
                }
                try
                {
                    // Every asset is cast to DomainEntity for its id, and the one payload goes to
                    // all of them in a single call, along with MoveAllRelationship.
                    await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).EditProperties(CurrentUser.TenantId, this.CurrentBasicAssetProperties, this.Assets.Select(x => ((DomainEntity)x).Id).ToArray(), MoveAllRelationship);
                    // Subscribers are notified before the success alert and navigation.
                    MassActionCompleted();
                    await _loadingService.HideLoadingPopup();
                    await _alertService.ShowSuccess(_translationService.Translate("Assetseditedsuccessfully"));
                    Clear();
                    await _navigationService.GoBack();
                }
                catch (Exception ex)
                {
                    // On failure there is no Clear and no navigation, so the page stays open with
                    // its edits.
                    await _loadingService.HideLoadingPopup();
                    await _exceptionHandlerService.HandleError(ex);
                }
            }              
        }

        /// <summary>
        /// Public entry point to DirtyForm that also refreshes the command state as a side effect.
        /// </summary>
        public bool IsDirty()
        {
            CanEditAssetProperties = DirtyForm();
            return CanEditAssetProperties;
        }

        private void CheckRequiredFields()
        {
            // Reset first, so an earlier missing template does not block a later submit. A single
            // schedule without TemplateId is enough to set it.
            missingFormTemplate = false;
            if (AssetSchedules != null && AssetSchedules.Any())
            {
                foreach (AssetSchedule schedule in AssetSchedules)
                {
                    if (string.IsNullOrEmpty(schedule.TemplateId))
                    {
                        missingFormTemplate = true;
                    }
                }
            }
        }

        /// <summary>
        /// Resets status, tags, dates, description and manufacturer. Owner, location, attributes
        /// and schedules are left for ClearProperties.
        /// </summary>
        private void Clear()
        {
            CurrentStatus = null;
            SelectedTags = new ObservableCollection<TenantIdNameValueObject>();
            SelectedDateOfManufacture = null;
            SelectedInServiceDate = null;
            SelectedExpirationDate = null;
            SelectedDescription = null;
            SelectedManufacturer = null;
        }

        /// <summary>
        /// Resets owner, location, attributes and schedules, and repeats some of Clear's resets.
        /// Load runs it after Clear.
        /// </summary>
        private void ClearProperties()
        {
            AssetAttributes = null;
            AssetSchedules = null;
            SelectedLocation = null;
            SelectedDescription = null;
            SelectedOwner = null;
            CurrentStatus = null;
            SelectedExpirationDate = null;
        }

        /// <summary>
        /// Returns true at the first field found holding a change, in the order below. Tags are
        /// read from SelectedTags and the rest from the payload. Manufacturer, in-service date and
        /// date of manufacture are not checked.
        /// </summary>
        private bool DirtyForm()
        {
            if (SelectedTags != null && SelectedTags.Any())
            {
                return true;
            }
            if (CurrentBasicAssetProperties.Status != null)
            {
                return true;
            }
            if (!string.IsNullOrEmpty(CurrentBasicAssetProperties.Description))
            {
                return true;
            }
            if (CurrentBasicAssetProperties.ExpiryDate != null)
            {
                return true;
            }
            if (!string.IsNullOrEmpty(CurrentBasicAssetProperties?.LocationId))
            {
                return true;
            }
            // An owner counts as a change unless it equals the shared owner. Example: with all
            // assets owned by X, owner X gives false here; choosing Y, or choosing any owner when
            // owners differ, gives true.
            if (!string.IsNullOrEmpty(CurrentBasicAssetProperties?.OwnerId)
                && !(HasSingleOwner && CurrentBasicAssetProperties.OwnerId == Assets?.FirstOrDefault()?.OwnerId))
            {
                return true;
            }
            if (CurrentBasicAssetProperties.Attributes != null && CurrentBasicAssetProperties.Attributes.Any())
            {
                return true;
            }
            if (CurrentBasicAssetProperties.Schedules != null && CurrentBasicAssetProperties.Schedules.Any())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Lists the current tenant's customers by id and corporate contact name. The collection
        /// initializer then appends the current tenant itself last, since it runs after the list is
        /// filled.
        /// </summary>
        private async Task<ObservableCollection<IdNameValueObject>> GetTenants()
        {
            ITenant currentTenant = await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(CurrentUser.TenantId);
            return new ObservableCollection<IdNameValueObject>(new List<IdNameValueObject>(
                (await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).GetCustomers(CurrentUser.TenantId))
                .Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.CorporateContact.Name))
                .ToArray())
            {
                IdNameValueObject.CreateNew(((DomainEntity)currentTenant).Id, currentTenant.CorporateContact.Name)
            });
        }

        private async Task LoadTemplates()
        {
            // Runs only while _templates is null, so templates are fetched once per instance and
            // later Load calls reuse them.
            if (_templates is null)
            {
                _templates = new ObservableCollection<Template>();
                IWorkflowTemplate[] workFlowTemplates = await _domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(CurrentUser.TenantId);
                IFormTemplate[] formTemplates = await _domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(CurrentUser.TenantId);
                // Workflow templates are added first, then form templates, and the whole list is
                // sorted by Name afterwards.
                if (workFlowTemplates.Any())
                {
                    foreach (var item in workFlowTemplates)
                    {
                        _templates.Add(new Template
                        {
                            Id = (item as WorkflowTemplate).Id,
                            Name = item.Name,
                            Type = TemplateType.Workflow
                        });
                    }
                }
                if (formTemplates.Any())
                {
                    foreach (var formTemplate in formTemplates)
                    {
                        _templates.Add(new Template
                        {
                            Id = (formTemplate as FormTemplate).Id,
                            Name = formTemplate.Name,
                            Type = formTemplate.IsTestBenchForm ? TemplateType.Testbench : TemplateType.Form,
                        });
                    }
                }
                // The sorted copy is stored in the field directly, not through the Templates
                // setter.
                _templates = new ObservableCollection<Template>(_templates.OrderBy(x => x.Name));
            }
        }

        /// <summary>
        /// Appends a blank attribute by building a new array and assigning it through the setter,
        /// which updates the payload and the dirty state.
        /// </summary>
        private void OnAddAttributeCommand()
        {
            if (AssetAttributes == null)
            {
                AssetAttributes = new AssetAttribute[] { new AssetAttribute() };
                return;
            }
            var attributeList = AssetAttributes.ToList();
            attributeList.Add(new AssetAttribute());
            AssetAttributes = attributeList.ToArray();
        }

        private void OnAddScheduleCommand()
        {
            // The start date goes through the user's date format and back. With a date-only
            // format, the time of day is dropped. The text is read back with the same format and
            // the current culture.
            DateTime startDate = DateTime.UtcNow;
            // Comes from the preferences read in Load, so Load must have finished before this
            // runs.
            var dateFormatPreference = _userPreferences.DateFormatPreference;
            if (!string.IsNullOrEmpty(dateFormatPreference?.GeneralDateFormat))
            {
                startDate = DateTime.ParseExact(startDate.ToString(dateFormatPreference.GeneralDateFormat, CultureInfo.CurrentCulture), dateFormatPreference.GeneralDateFormat, CultureInfo.CurrentCulture);
            }
            // Defaults: repeat every 1 week, warn 30 days ahead, due one year from now in UTC,
            // with a new GUID as id. TemplateId is not set here, so CheckRequiredFields blocks
            // submit while it stays empty.
            AssetSchedule newSchedule = new AssetSchedule
            {
                Id = Guid.NewGuid().ToString(),
                DueStatus = DueStatus.Current,
                Frequency = new Ignite.Intervals.Interval
                {
                    Type = Ignite.Intervals.IntervalType.Week,
                    Unit = 1,
                },
                Warning = new Ignite.Intervals.Interval
                {
                    Type = Ignite.Intervals.IntervalType.Day,
                    Unit = 30
                },
                StartDate = startDate,
                DueDate = DateTime.UtcNow.AddYears(1),
            };
            if (AssetSchedules == null)
            {
                AssetSchedules = new AssetSchedule[] { newSchedule };
                return;
            }
            var schedules = AssetSchedules.ToList();
            schedules.Add(newSchedule);
            AssetSchedules = schedules.ToArray();
        }

        private void OnClearCategoryDetail()
        {
            // Sets tags to null rather than to an empty collection, and does not recompute the
            // dirty state as OnClearTagsCommand does.
            SelectedTags = null;
        }

        private void OnClearLocation()
        {
            SelectedLocation = null;
        }

        private void OnClearManufacturer()
        {
            SelectedManufacturer = null;
        }

        private void OnClearStatus()
        {
            CurrentStatus = null;
        }

        private void OnDeleteAttributeCommand(AssetAttribute attribute)
        {
            // Removes every entry equal to the given one on Id, Value and UnitOfMeasurement, so
            // identical entries go together. The array is then reassigned to refresh the payload
            // and the dirty state.
            var attributeList = AssetAttributes.ToList();
            attributeList.RemoveAll(x => 
            x.Id == attribute.Id
            && x.Value == attribute.Value
            && x.UnitOfMeasurement == attribute.UnitOfMeasurement);
            AssetAttributes = attributeList.ToArray();
        }

        private void OnDeleteScheduleCommand(AssetSchedule obj)
        {
            var scheduleList = AssetSchedules.ToList();
            // Removes every schedule matching the given one on TemplateId, Frequency unit count
            // and Warning, then reassigns the array through the setter.
            scheduleList.RemoveAll(x => (x.TemplateId == obj.TemplateId
            && x.Frequency.Unit == obj.Frequency.Unit 
            && x.Warning == obj.Warning));
            AssetSchedules = scheduleList.ToArray();
        }

        private void OnDeleteTag(TenantIdNameValueObject tag)
        {
            // Contains and Remove use the tag's equality. Remove drops only the first match, and
            // the rebuilt collection goes through the setter.
            if (SelectedTags != null && SelectedTags.Any() && SelectedTags.Contains(tag))
            {
                var tags = SelectedTags.ToList();
                tags.Remove(tag);
                SelectedTags = new ObservableCollection<TenantIdNameValueObject>(tags);
            }
        }

        private async void OnOwnerSelectedCommand()
        {
            // There is nothing to fetch without an owner id.
            if (string.IsNullOrEmpty(CurrentBasicAssetProperties?.OwnerId))
            {
                return;
            }

            try
            {
                var locations = await _domainServiceProxy.GetServiceProxy<ILocationDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(CurrentBasicAssetProperties?.OwnerId);
                // A previously picked location is looked up again by id in the new owner's list.
                // If it is not there, the selection becomes null and LocationId is cleared.
                if (SelectedLocation != null)
                {
                    SelectedLocation = locations.Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.Name)).FirstOrDefault(n => n.Id == SelectedLocation.Id);
                }
                // The list offered for picking is sorted by name.
                this.Locations = new ObservableCollection<IdNameValueObject>(locations.Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.Name)).ToArray().OrderBy(x => x.Name));
            }
            catch (Exception ex)
            {
                // Errors go to the handler instead of escaping this async void method.
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        private async void OnSelectLocationCommand()
        {
            // Picking needs an owner; an id of only whitespace counts as none.
            if (string.IsNullOrEmpty(CurrentBasicAssetProperties?.OwnerId?.Trim()))
            {
                return;
            }
            // The default handler returns a task whose result is null, as a cancelled picker does.
            Location locationModel = await SelectLocation(SelectedLocation?.Id, CurrentBasicAssetProperties.OwnerId);            
            if (locationModel == null)
            {
                return;
            }
            // Setting the selection stores the id in the payload and marks the form dirty.
            SelectedLocation = IdNameValueObject.CreateNew(locationModel.Id, locationModel.Name);
        }
    }
}
