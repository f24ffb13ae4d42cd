/*
 * Drives the form details screen. InternalLoad picks the form's source by IsMassAction, IsNew and
 * Id, then sets the edit flags and loads the asset diagram, the licensed users and the attachment
 * labels. CurrentAction tells InternalLoad to keep the form on screen when the user returns from
 * the camera, signature or report viewer. Pass, Fail and Complete all go through ChangeStatus,
 * which checks permission and required fields, then stores one form or, in a mass action, fills
 * forms for every asset or workflow. Modals, navigation and list refresh are raised here as events
 * and handled by whoever subscribes.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Reports.Safety.TestbenchCertificate;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.Safety.TestbenchCertificate;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;

namespace PribeVio.TESSALink.ViewModels.Forms.FormDetails
{
    /// <summary>
    /// Details of one form (or of the form filled once for many assets or workflows in a mass
    /// action): fields, attachments and signatures, save, and the pass, fail and complete actions.
    /// </summary>
    public class FormDetailViewModel : DetailsViewModel<Form>, IFormDetailViewModel
    {
        #region Events

        /// <summary>
        /// Each event starts with a do-nothing handler, so raising it never fails on null. The Func
        /// defaults return null, except SelectAttachment, which hands back the list it was given.
        /// </summary>
        public event Action<Form> DataLoaded = form => { };
        public event Action<string> Navigate = page => { };
        public event Action<AssetProjection> NavigateToAssetDetails = asset => { };
        public event Action<string> NavigateToWorkflowDetails = workflowId => { };
        public event Func<Task<Attachment>> OpenSignatureModal = () => Task.FromResult<Attachment>(null);
        public event Func<object, string, Task<Attachment[]>> PopupAttachment = (entity, tenantId) => Task.FromResult<Attachment[]>(null);
        public event Action RefreshRequested = () => { };
        public event Func<Attachment[], string, Task<Attachment[]>> SelectAttachment = (attachments, tenantId) => Task.FromResult(attachments);
        public event Action ShowMenu = () => { };
        public event Action UpdateList = () => { };

        #endregion

        #region Instance Variables

        private readonly IAlertService _alertService;
        private readonly IApplicationManager _applicationManager;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly IImageEditorService _imageEditorService;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;
        private readonly IPhotoCaptureService _photoCaptureService;
        private readonly ITranslationService _translationService;

        private ObservableCollection<string> _assetIds;
        private Attachment _assetDiagram;
        private ObservableCollection<IdNameValueObject> _attachmentLabels;
        private bool _canUpdateForm;
        /// <summary>
        /// Tells InternalLoad whether the screen is returning from a modal and must keep the form,
        /// or must fetch it.
        /// </summary>
        private FormDetailsActions _currentAction;
        private bool _isMassAction;
        private ObservableCollection<IdNameValueObject> _licensedUsers;
        private string _title;

        #endregion

        #region Constructors

        public FormDetailViewModel(
            ICurrentUser currentUser,
            IAlertService alertService,
            IApplicationManager applicationManager,
            ICurrentSessionService currentSessionService,
            IDomainServiceProxy domainServiceProxy,
            IExceptionHandlerService exceptionHandlerService,
            IImageEditorService imageEditorService,
            ILoadingService loadingService,
            INavigationService navigationService,
            IPhotoCaptureService photoCaptureService,
            ITranslationService translationService) : base(currentUser)
        {
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _imageEditorService = imageEditorService ?? throw new TESSALinkException(nameof(imageEditorService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _photoCaptureService = photoCaptureService ?? throw new TESSALinkException(nameof(photoCaptureService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));

            // Save is enabled only while CanUpdateForm holds; the CanUpdateForm setter re-raises
            // CanExecuteChanged.
            SaveCommand = new RelayCommand(OnSave, () => CanUpdateForm);
            CaptureAttachmentImageCommand = new RelayCommand<FormField>(OnCaptureAttachmentImage);
            CaptureSignatureCommand = new RelayCommand<FormField>(OnCaptureSignature);
            CompleteCommand = new RelayCommand(async () => await Complete(true));
            FailCommand = new RelayCommand(async () => await Fail(true));
            // The section buttons write pass or fail values only while IsEnabled holds; see
            // SetSectionPassFailValues.
            FailSectionCommand = new RelayCommand<FormSection>(section => SetSectionPassFailValues(section, FormStatus.Fail));
            NavigateToGpsCoordinateCommand = new RelayCommand(async () => await NavigateToAssetCoordinates());
            OpenDiagramCommand = new RelayCommand<FormField>(OnOpenFieldDiagram);
            OpenFormDiagramCommand = new RelayCommand(OnOpenFormDiagram);
            PassCommand = new RelayCommand(async () => await Pass(true));
            PassSectionCommand = new RelayCommand<FormSection>(section => SetSectionPassFailValues(section, FormStatus.Pass));
            PickAttachmentImageCommand = new RelayCommand<FormField>(OnPickAttachmentImage);
            PopupAttachmentCommand = new RelayCommand<FormField>(OnPopupAttachment);
            RefreshCommand = new RelayCommand(() => RefreshRequested());
            SelectAttachmentCommand = new RelayCommand(OnSelectAttachment);
            ShowMenuCommand = new RelayCommand(() => ShowMenu());
            ViewAssetCommand = new RelayCommand(OnViewAsset);
            // Data may be null here, in which case a null workflow id is raised.
            ViewWorkflowCommand = new RelayCommand(() => NavigateToWorkflowDetails(Data?.WorkflowId));

            // InternalLoad checks EditPermissions and OnDelete checks DeletePermissions.
            EditPermissions = new[] { "update:form" };
            DeletePermissions = new[] { "delete:form" };
        }

        #endregion

        #region Properties

        /// <summary>
        /// The assets the form is filled for: one for a single form, many for a mass action.
        /// </summary>
        public ObservableCollection<string> AssetIds
        {
            get => _assetIds;
            set => SetProperty(ref _assetIds, value);
        }

        public Attachment AssetDiagram
        {
            get => _assetDiagram;
            set
            {
                // HasAssetDiagram and HasDiagram derive from this value, so their changes are
                // raised too.
                SetProperty(ref _assetDiagram, value);
                OnPropertyChanged(nameof(HasAssetDiagram));
                OnPropertyChanged(nameof(HasDiagram));
            }
        }

        public ObservableCollection<IdNameValueObject> AttachmentLabels
        {
            get => _attachmentLabels;
            set => SetProperty(ref _attachmentLabels, value);
        }

        /// <summary>
        /// Fields can be changed only on a form still in progress, by a user allowed to update forms.
        /// </summary>
        public bool CanUpdateForm
        {
            get => _canUpdateForm;
            set
            {
                // IsEnabled and ShowLoadLastFormValues both depend on CanUpdateForm.
                SetProperty(ref _canUpdateForm, value);
                OnPropertyChanged(nameof(IsEnabled));
                OnPropertyChanged(nameof(ShowLoadLastFormValues));
                SaveCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand<FormField> CaptureAttachmentImageCommand { get; set; }

        public RelayCommand<FormField> CaptureSignatureCommand { get; set; }

        public RelayCommand CompleteCommand { get; set; }

        public FormDetailsActions CurrentAction
        {
            get => _currentAction;
            set => SetProperty(ref _currentAction, value);
        }

        public RelayCommand FailCommand { get; set; }

        public RelayCommand<FormSection> FailSectionCommand { get; set; }

        public bool FromModal { get; set; }

        public bool HasAssetDiagram => !string.IsNullOrEmpty(AssetDiagram?.InternalName);

        /// <summary>
        /// True when either the form or the asset has a diagram; OnOpenFormDiagram prefers the
        /// form's.
        /// </summary>
        public bool HasDiagram => HasFormDiagram || HasAssetDiagram;

        public bool HasFormDiagram => !string.IsNullOrEmpty(Data?.Diagram?.InternalName);

        /// <summary>
        /// Fields are editable only while both IsEditing and CanUpdateForm hold; ChangeStatus
        /// clears both after closing the form.
        /// </summary>
        public bool IsEnabled => IsEditing && CanUpdateForm;

        public bool IsMassAction
        {
            get => _isMassAction;
            set
            {
                // ShowLoadLastFormValues depends on IsMassAction.
                SetProperty(ref _isMassAction, value);
                OnPropertyChanged(nameof(ShowLoadLastFormValues));
            }
        }

        public ObservableCollection<IdNameValueObject> LicensedUsers
        {
            get => _licensedUsers;
            set => SetProperty(ref _licensedUsers, value);
        }

        public RelayCommand NavigateToGpsCoordinateCommand { get; set; }

        public RelayCommand<FormField> OpenDiagramCommand { get; set; }

        public RelayCommand OpenFormDiagramCommand { get; set; }

        public RelayCommand PassCommand { get; set; }

        public RelayCommand<FormSection> PassSectionCommand { get; set; }

        public RelayCommand<FormField> PickAttachmentImageCommand { get; set; }

        public RelayCommand<FormField> PopupAttachmentCommand { get; set; }

        public RelayCommand RefreshCommand { get; set; }

        public RelayCommand SelectAttachmentCommand { get; set; }

        /// <summary>
        /// The last filled values can be copied into an in-progress form of one asset only.
        /// </summary>
        public bool ShowLoadLastFormValues => ShowSave && !IsMassAction && Data?.Status == FormStatus.InProgress;

        public RelayCommand ShowMenuCommand { get; set; }

        /// <summary>
        /// The form template used for a new form or a mass action.
        /// </summary>
        public string TemplateId { get; set; }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public RelayCommand ViewAssetCommand { get; set; }

        public RelayCommand ViewWorkflowCommand { get; set; }

        /// <summary>
        /// Existing workflows whose current form is filled by a mass action.
        /// </summary>
        public string[] WorkflowIds { get; set; }

        /// <summary>
        /// The workflow template a mass action starts new workflows from.
        /// </summary>
        public string WorkflowTemplateId { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Completes a form that is not pass/fail.
        /// </summary>
        public Task Complete(bool prompt)
        {
            // Always runs without a certificate, unlike Pass and Fail.
            return ChangeStatus(FormStatus.Completed, "complete:form", prompt, false);
        }

        public Task Fail(bool prompt, bool generateTestCertificate = false)
        {
            // Needs reject:form; a certificate is built only when asked for and never in a mass
            // action.
            return ChangeStatus(FormStatus.Fail, "reject:form", prompt, generateTestCertificate);
        }

        /// <summary>
        /// Re-evaluates the section states (failed, missing required fields) after a field changed.
        /// </summary>
        public void FieldCheck()
        {
            // A null Data or null sections means there is nothing to do.
            foreach (var section in Data?.FormSections ?? new FormSection[0])
            {
                section.UpdateFieldsBasedProperties();
            }
        }

        /// <summary>
        /// Builds the test bench certificate of each test bench form and opens it.
        /// </summary>
        public async Task GenerateTestbenchCert(params IForm[] forms)
        {
            // Read once, so every form in the loop uses the same online or offline choice.
            var useConnectedServices = _currentSessionService.GetUseConnectedServices();

            // Null forms and forms not marked as test bench are skipped.
            foreach (var form in (forms ?? new IForm[0]).Where(x => x != null && x.IsTestBenchForm))
            {
                try
                {
                    // The asset is fetched only when the form names one; otherwise the certificate
                    // is built with Asset null.
                    var asset = form.Asset?.Id != null
                        ? await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(useConnectedServices).GetById(CurrentUser.TenantId, form.Asset.Id)
                        : null;

                    var parameters = new TestbenchCertificateReportParameters
                    {
                        ApplicationBaseDirectory = _applicationManager.ApplicationBaseDirectory,
                        Asset = asset,
                        DateFormatPreference = _currentSessionService.DateFormatPreference,
                        Form = form,
                        IsConnected = useConnectedServices,
                        OutputFormat = ReportOutputFormat.pdf
                    };

                    var report = await _domainServiceProxy.GetServiceProxy<ITestbenchCertReportDomainService>(useConnectedServices).Generate(form.TenantId, parameters);
                    // A missing or empty report writes no file and opens nothing.
                    if (report == null || report.Length == 0)
                        continue;

                    if (!Directory.Exists(_applicationManager.ApplicationTempDirectory))
                        Directory.CreateDirectory(_applicationManager.ApplicationTempDirectory);

                    // A fresh GUID file name, so each report opens as its own PDF in the temp
                    // folder.
                    var reportFileName = Path.Combine(_applicationManager.ApplicationTempDirectory, Guid.NewGuid().ToString() + ".pdf");
                    System.IO.File.WriteAllBytes(reportFileName, report);
                    await _applicationManager.OpenFile(new Uri(reportFileName, UriKind.Absolute));
                }
                catch (Exception ex)
                {
                    // Handled per form: a failure is reported and the loop goes on with the next
                    // form.
                    await _exceptionHandlerService.HandleError(ex);
                }
            }
        }

        public override async void Load()
        {
            // Load only forwards; InternalLoad decides whether anything is fetched.
            await InternalLoad();
        }

        /// <summary>
        /// Opens the map at the asset's coordinates; an asset without them shows an error.
        /// </summary>
        public async Task NavigateToAssetCoordinates()
        {
            try
            {
                IAssetProjection asset = null;
                // Without an asset id no lookup happens, and the invalid-coordinates error is
                // shown.
                if (!string.IsNullOrEmpty(Data?.Asset?.Id))
                    asset = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(CurrentUser.TenantId, Data.Asset.Id);

                // Both latitude and longitude must be set; a latitude without a longitude counts
                // as missing.
                if (asset == null || !asset.Latitude.HasValue || !asset.Longitude.HasValue)
                {
                    await _alertService.ShowError(_translationService.Translate("InvalidCoordinates"));
                    return;
                }

                // The map pin is labelled with the form's asset number and opens in driving mode.
                await Xamarin.Essentials.Map.OpenAsync(new Xamarin.Essentials.Location(asset.Latitude.Value, asset.Longitude.Value),
                    new Xamarin.Essentials.MapLaunchOptions { Name = Data.Asset.Number, NavigationMode = Xamarin.Essentials.NavigationMode.Driving });
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// Copies the values and notes of the last filled form of this asset and template into this
        /// one: fields match by section and field name (trimmed, any case), and only
        /// non-empty values are copied and highlighted.
        /// </summary>
        public async Task OnLoadLastValues()
        {
            // Same rule as the button's visibility: the form must be editable, single and in
            // progress.
            if (!ShowLoadLastFormValues)
                return;

            try
            {
                // The last filled form is looked up from this form's tenant and id.
                var lastForm = await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).GetLastFilledForm(Data.TenantId, Data.Id);
                if (lastForm?.FormSections == null)
                    return;

                foreach (var section in lastForm.FormSections)
                {
                    // Names compare trimmed and lower-cased, so " Hoses " matches "hoses"; when
                    // names repeat, the first match wins.
                    var currentSection = Data.FormSections?.FirstOrDefault(n => n.Name?.Trim().ToLower() == section.Name?.Trim().ToLower());
                    if (currentSection == null)
                        continue;

                    foreach (var field in section.FormFields ?? new FormField[0])
                    {
                        var currentField = currentSection.FormFields?.FirstOrDefault(n => n.Name?.Trim().ToLower() == field.Name?.Trim().ToLower());
                        if (currentField == null)
                            continue;

                        // Values are tested through ToString, so a null or empty value leaves the
                        // current value untouched and unhighlighted.
                        if (!string.IsNullOrEmpty(field.Value?.ToString()))
                        {
                            currentField.IsValueHighlighted = true;
                            currentField.Value = field.Value;
                        }

                        if (!string.IsNullOrEmpty(field.Notes))
                        {
                            currentField.IsNotesHighlighted = true;
                            currentField.Notes = field.Notes;
                        }
                    }
                }

                // Section states are re-evaluated once, after all the copying.
                FieldCheck();
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        public Task Pass(bool prompt, bool generateTestCertificate = false)
        {
            // Needs approve:form.
            return ChangeStatus(FormStatus.Pass, "approve:form", prompt, generateTestCertificate);
        }

        public override async void Refresh()
        {
            // ViewExisting forces InternalLoad to fetch again even though Data is already set.
            CurrentAction = FormDetailsActions.ViewExisting;
            await InternalLoad();
        }

        public void Unload()
        {
            // With Data null and CurrentAction None, the next Load fetches afresh instead of
            // keeping the old form.
            Data = null;
            AssetDiagram = null;
            CurrentAction = FormDetailsActions.None;
        }

        /// <summary>
        /// True when no number field lies outside its minimum or maximum.
        /// </summary>
        public bool ValidateMinMax()
        {
            // A form with no sections or no fields passes.
            return !(Data?.FormSections ?? new FormSection[0])
                .SelectMany(n => n.FormFields ?? new FormField[0])
                .Any(n => n.IsOutOfMaxRange || n.IsOutOfMinRange);
        }

        protected override async void OnCancel()
        {
            // The discard question is asked only when there are unsaved changes; answering No
            // keeps editing.
            if (Data != null && Data.GetIsDirty() && !await _alertService.ShowYesNoQuestion(_translationService.Translate("AreYouSureYouWantToDiscardYourChanges")))
                return;

            // A new form or a mass action has no stored copy to reload, so the screen goes back to
            // the list.
            if (IsNew || IsMassAction)
            {
                OnBackToList();
                return;
            }

            // The stored form replaces the unsaved edits.
            CurrentAction = FormDetailsActions.ViewExisting;
            await InternalLoad();
        }

        protected override async void OnDelete()
        {
            // Nothing happens for a new form or for a user without delete permission.
            if (Data == null || IsNew || !DeletePermissions.Any(HasPermission))
                return;

            if (!await _alertService.ShowYesNoQuestion(_translationService.Translate("Areyousureyouwanttodeletethisentry")))
                return;

            try
            {
                await _loadingService.ShowLoadingPopup(_translationService.Translate("Form"));
                await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).RemoveById(Data.TenantId, Data.Id);
                // The popup is hidden before the list is refreshed and the screen goes back.
                await _loadingService.HideLoadingPopup();
                UpdateList();
                OnBackToList();
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        protected override async void OnSave()
        {
            // A mass action is stored only through ChangeStatus, never by a plain save.
            if (Data == null || !CanUpdateForm || IsMassAction)
                return;

            try
            {
                await _loadingService.ShowLoadingPopup(_translationService.Translate("Form"));
                // The order and PO are cached before the update, so they are kept for the next
                // form even when the save fails.
                CacheOrderAndPO();
                var form = (Form)await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).Update(Data.TenantId, Data.Id, Data);
                // A null result keeps the local Data.
                if (form != null)
                    Data = form;

                Data.SetIsDirty(false);
                IsNew = false;
                Id = Data.Id;
                await _loadingService.HideLoadingPopup();
                await _alertService.ShowSuccess(_translationService.Translate("Entrysavedsuccessfully"));
                UpdateList();
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        private void CacheOrderAndPO()
        {
            // Runs only with the session's auto-copy setting on; InternalLoad uses these caches to
            // fill empty values of the next open form.
            if (_currentSessionService.AutoCopyLastOrderNumberAndPONumber)
            {
                _currentSessionService.SetOrderNumberCache(Data.Order);
                _currentSessionService.SetPOCache(Data.CustPO);
            }
        }

        /// <summary>
        /// Closes the form with the given status: the permission is checked, the user confirms when
        /// asked to, every required field must be filled, empty pass/fail fields take the pass or
        /// fail value, and the form is stored (a mass action fills the form of every asset or
        /// workflow).
        /// </summary>
        private async Task ChangeStatus(FormStatus status, string permission, bool prompt, bool generateTestCertificate)
        {
            if (Data == null)
                return;

            // Checked before the prompt, so a user without the permission is never asked to
            // confirm.
            if (!HasPermission(permission))
            {
                await _alertService.ShowError(_translationService.Translate("YouDoNotHavePermissionToPerformThisAction"));
                return;
            }

            // The status appears by its enum name, so the question reads as the translated text
            // followed by "Pass?".
            if (prompt && !await _alertService.ShowYesNoQuestion(string.Format("{0} {1}?", _translationService.Translate("AreYouSureYouWantToChangeTheFormStatusTo"), status)))
                return;

            // Empty pass/fail fields take the value of the chosen status before the required
            // check, so they count as filled.
            Data.FillIncompeteFields(status);
            FieldCheck();

            // Stops before any status change, so the form stays in progress.
            if (!Data.IsAllRequiredFieldsFilled)
            {
                await _alertService.ShowError(_translationService.Translate("AllrequiredfieldsneedtofilledoutbeforetheFormcanbecompleted"));
                return;
            }

            try
            {
                await _loadingService.ShowLoadingPopup(_translationService.Translate("Form"));

                CacheOrderAndPO();
                // Status, completed date (UTC) and, when empty, the performer are set locally
                // before the call, so the stored form carries them.
                Data.SetStatus(status);
                Data.SetCompletedDate(DateTime.UtcNow);
                if (string.IsNullOrEmpty(Data.PerformedBy))
                    Data.SetPerformedBy(CurrentUser.Name);

                var formDomainService = _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices());
                // A null AssetIds becomes an empty array.
                var assetIds = AssetIds?.ToArray() ?? new string[0];

                if (IsMassAction)
                {
                    // A mass action chooses in this order: existing WorkflowIds first, then a
                    // WorkflowTemplateId for new workflows, otherwise one form per asset.
                    if (WorkflowIds != null && WorkflowIds.Any())
                        await formDomainService.FillWorkflowForms(Data.TenantId, status, WorkflowIds, Data);
                    else if (!string.IsNullOrEmpty(WorkflowTemplateId))
                        await formDomainService.FillNewWorkflowForms(Data.TenantId, status, assetIds, Data, WorkflowTemplateId);
                    else
                        await formDomainService.FillForms(Data.TenantId, status, assetIds, Data);
                }
                else
                {
                    // A single form is stored through ChangeStatus and replaced by the returned
                    // form when there is one.
                    var form = (Form)await formDomainService.ChangeStatus(Data.TenantId, Data.Id, Data);
                    if (form != null)
                        Data = form;
                }

                Data.SetIsDirty(false);
                // The closed form is locked: CanUpdateForm and IsEditing are cleared, which also
                // disables Save.
                CanUpdateForm = false;
                IsEditing = false;
                await _loadingService.HideLoadingPopup();
                await _alertService.ShowSuccess(_translationService.Translate("Entrysavedsuccessfully"));

                // Certificates are built only for a single form.
                if (generateTestCertificate && !IsMassAction)
                    await GenerateTestbenchCert(Data);

                UpdateList();

                // A single form inside a workflow opens that workflow; every other case goes back
                // to the list.
                if (!IsMassAction && Data.IsPartOfWorkflow && !string.IsNullOrEmpty(Data.WorkflowId))
                    NavigateToWorkflowDetails(Data.WorkflowId);
                else
                    OnBackToList();
            }
            catch (Exception ex)
            {
                // The form stays in progress on screen so it can be closed again.
                Data.SetStatus(FormStatus.InProgress);
                // The completed date is cleared too, matching the status reset above.
                Data.SetCompletedDate(null);
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// Loads the form for the current action: the in-progress form of the asset for a new form, a
        /// form built from the template for a mass action, or the stored form by Id. Coming back from
        /// the camera, signature or attachment modals keeps the form on screen as it is.
        /// </summary>
        private async Task InternalLoad()
        {
            // Returning from the camera, signature or report viewer only resets CurrentAction and
            // keeps the form with its edits.
            if (CurrentAction == FormDetailsActions.TakingPicture || CurrentAction == FormDetailsActions.Signing || CurrentAction == FormDetailsActions.ViewingReport)
            {
                CurrentAction = FormDetailsActions.None;
                return;
            }

            // An already loaded form is fetched again only for ViewExisting; any other action
            // keeps it.
            if (CurrentAction != FormDetailsActions.ViewExisting && Data != null)
                return;

            try
            {
                await _loadingService.ShowLoadingPopup(_translationService.Translate("Form"));
                var useConnectedServices = _currentSessionService.GetUseConnectedServices();
                var formDomainService = _domainServiceProxy.GetServiceProxy<IFormDomainService>(useConnectedServices);

                // The old form's handler is removed before Data is replaced.
                if (Data != null)
                    Data.ErrorsChanged -= RaiseCanExecuteChanged;

                Form form;
                // The source is chosen in order: a mass action builds from TemplateId, a new form
                // with no Id gets or creates the in-progress form of the first asset, and anything
                // else loads the stored form by Id.
                if (IsMassAction)
                {
                    form = (Form)await formDomainService.CreateFromTemplate(CurrentUser.TenantId, TemplateId);
                }
                else if (string.IsNullOrEmpty(Id) && IsNew)
                {
                    form = (Form)await formDomainService.GetOrCreateInProgress(CurrentUser.TenantId, AssetIds?.FirstOrDefault(), TemplateId, null);
                }
                else
                {
                    form = (Form)await formDomainService.GetById(CurrentUser.TenantId, Id);
                }

                Data = form;
                // When no form is found, the popup is hidden and nothing else is set.
                if (Data == null)
                {
                    await _loadingService.HideLoadingPopup();
                    return;
                }

                Id = Data.Id;
                Title = Data.Name;
                // A mass action skips the edit permission check. For example, a Completed form
                // gives false even for a user with update:form.
                CanUpdateForm = Data.Status == FormStatus.InProgress && (IsMassAction || EditPermissions.Any(HasPermission));
                IsEditing = CanUpdateForm;
                // Mass actions get no Save button; they are closed through ChangeStatus.
                ShowSave = CanUpdateForm && !IsMassAction;
                OnPropertyChanged(nameof(ShowLoadLastFormValues));
                OnPropertyChanged(nameof(IsEnabled));

                // The cached PO and order numbers only fill empty values of a form still open.
                if (CanUpdateForm && _currentSessionService.AutoCopyLastOrderNumberAndPONumber)
                {
                    if (string.IsNullOrEmpty(Data.CustPO))
                        Data.SetCustPO(_currentSessionService.GetCachedPO());
                    if (string.IsNullOrEmpty(Data.Order))
                        Data.SetOrder(_currentSessionService.GetCachedOrderNumber());
                }

                // Reset first, so a form whose asset has no diagram does not show the previous
                // one.
                AssetDiagram = null;
                if (!IsMassAction && !string.IsNullOrEmpty(Data.Asset?.Id))
                {
                    var asset = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(useConnectedServices).GetById(CurrentUser.TenantId, Data.Asset.Id);
                    // A result that is not an IAssetProjection gives no diagram.
                    AssetDiagram = (asset as IAssetProjection)?.Diagram;
                }
                OnPropertyChanged(nameof(HasFormDiagram));
                OnPropertyChanged(nameof(HasDiagram));

                // Only users licensed for add-on:safety are offered.
                var users = await _domainServiceProxy.GetServiceProxy<IUserDomainService>(useConnectedServices).GetLicensedUsers(Data.TenantId, "add-on:safety");
                // Each name is first and last name joined and trimmed, so an empty first name
                // gives "Doe", not " Doe".
                LicensedUsers = new ObservableCollection<IdNameValueObject>((users ?? new IUser[0])
                    .Select(x => IdNameValueObject.CreateNew(x.Id, (x.FirstName + " " + x.LastName).Trim()))
                    .OrderBy(x => x.Name).ToArray());

                var attachmentLabels = await _domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>(useConnectedServices).GetByForForm(Data.TenantId, true);
                AttachmentLabels = new ObservableCollection<IdNameValueObject>((attachmentLabels ?? new Model.AttachmentLabels.IAttachmentLabel[0])
                    .Select(x => IdNameValueObject.CreateNew(x.Id, x.Name))
                    .OrderBy(x => x.Name).ToArray());

                FieldCheck();
                // Cleared after the cached PO and order were written, so a freshly loaded form
                // counts as unchanged.
                Data.SetIsDirty(false);
                Data.ErrorsChanged += RaiseCanExecuteChanged;
                // Back to None, so a later Load keeps this form.
                CurrentAction = FormDetailsActions.None;
                await _loadingService.HideLoadingPopup();
                DataLoaded(Data);
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                // A failed load leaves the screen; the popup is hidden first.
                await _navigationService.GoBack();
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        private async void OnCaptureAttachmentImage(FormField formField)
        {
            // The upper-case GUID name ends in .PNG, which SetFieldAttachment turns into the MIME
            // type.
            var fileName = $"{Guid.NewGuid().ToString().ToUpper()}.PNG";
            // Set before the camera opens, so the Load fired on return keeps the form.
            CurrentAction = FormDetailsActions.TakingPicture;
            await SetFieldAttachment(formField, fileName, await _photoCaptureService.CaptureAndAnnotate(fileName, CurrentUser, _imageEditorService, _currentSessionService));
        }

        private async void OnCaptureSignature(FormField formField)
        {
            if (formField == null || Data == null)
                return;

            try
            {
                // Set before the modal opens, for the same reason.
                CurrentAction = FormDetailsActions.Signing;
                var signature = await OpenSignatureModal();
                // A cancelled signature leaves the field as it was.
                if (signature == null)
                    return;

                // Only new signature bytes without an InternalName are published, under a fresh
                // GUID name; a signature that already has a name is reused.
                if (signature.FileBytes != null && signature.FileBytes.Length > 0 && string.IsNullOrEmpty(signature.InternalName))
                {
                    signature.InternalName = $"{Guid.NewGuid().ToString().ToUpper()}.PNG";
                    await _domainServiceProxy.GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices()).PublishFile(Data.TenantId, signature.InternalName, signature.FileBytes);
                }

                formField.Signature = signature;
                FieldCheck();
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        private async void OnOpenFieldDiagram(FormField formField)
        {
            if (Data == null || string.IsNullOrEmpty(formField?.Diagram?.InternalName))
                return;

            CurrentAction = FormDetailsActions.ViewingReport;
            // The diagram's own tenant wins, with the form's tenant as fallback.
            await _applicationManager.OpenFile(formField.Diagram.TenantId ?? Data.TenantId, formField.Diagram.InternalName, formField.Diagram.Name);
        }

        /// <summary>
        /// Opens the form's diagram, or the asset's when the form has none.
        /// </summary>
        private async void OnOpenFormDiagram()
        {
            // The form's diagram wins over the asset's.
            var diagram = HasFormDiagram ? Data.Diagram : AssetDiagram;
            if (Data == null || string.IsNullOrEmpty(diagram?.InternalName))
                return;

            CurrentAction = FormDetailsActions.ViewingReport;
            await _applicationManager.OpenFile(diagram.TenantId ?? Data.TenantId, diagram.InternalName, diagram.Name);
        }

        private async void OnPickAttachmentImage(FormField formField)
        {
            var fileName = $"{Guid.NewGuid().ToString().ToUpper()}.PNG";
            CurrentAction = FormDetailsActions.TakingPicture;
            await SetFieldAttachment(formField, fileName, await _photoCaptureService.PickPhotoAndAnnotate(fileName, CurrentUser, _imageEditorService));
        }

        private async void OnPopupAttachment(FormField formField)
        {
            if (formField == null || Data == null)
                return;

            CurrentAction = FormDetailsActions.TakingPicture;
            // The modal edits the field; section states are rechecked once it returns.
            await PopupAttachment(formField, Data.TenantId);
            FieldCheck();
        }

        private async void OnSelectAttachment()
        {
            if (Data == null)
                return;

            CurrentAction = FormDetailsActions.TakingPicture;
            var attachments = await SelectAttachment(Data.Attachments, Data.TenantId);
            // A null result keeps the current attachments.
            if (attachments != null)
                Data.SetAttachments(attachments);
        }

        private async void OnViewAsset()
        {
            if (string.IsNullOrEmpty(Data?.Asset?.Id))
                return;

            try
            {
                var asset = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(CurrentUser.TenantId, Data.Asset.Id);
                // Only an AssetProjection result navigates; anything else does nothing.
                if (asset is AssetProjection assetProjection)
                    NavigateToAssetDetails(assetProjection);
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// Stores a captured or picked photo as the field's attachment; nothing happens when the
        /// capture was cancelled.
        /// </summary>
        private async Task SetFieldAttachment(FormField formField, string fileName, byte[] file)
        {
            // Null or empty bytes, as from a cancelled capture, are ignored.
            if (formField == null || Data == null || file == null || file.Length == 0)
                return;

            try
            {
                var attachment = new Attachment
                {
                    ContentType = Shared.MimeType.GetMimeType(Path.GetExtension(fileName)),
                    EffectiveDate = DateTime.UtcNow,
                    InternalName = fileName,
                    Name = fileName,
                    TenantId = Data.TenantId
                };

                // The file is published before the field changes, so a failed upload leaves the
                // field without the new attachment.
                await _domainServiceProxy.GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices()).PublishFile(Data.TenantId, attachment.InternalName, file);
                formField.Attachment = attachment;
                FieldCheck();
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// "Pass all" / "Fail all" of one section: every pass/fail field takes its pass value (first
        /// default value) or its fail value (second).
        /// </summary>
        private void SetSectionPassFailValues(FormSection formSection, FormStatus status)
        {
            if (formSection == null || !IsEnabled)
                return;

            // Pass takes index 0 and Fail index 1. For example, a field whose defaults are [Yes]
            // has length 1, so Fail skips it while Pass sets Yes.
            var valueIndex = status == FormStatus.Fail ? 1 : 0;
            foreach (var field in (formSection.FormFields ?? new FormField[0]).Where(n => n.IsPassFail && n.DefaultValues != null && n.DefaultValues.Length > valueIndex))
            {
                field.Value = field.DefaultValues[valueIndex];
            }

            // The section state is refreshed once, after all values are set.
            formSection.UpdateFieldsBasedProperties();
        }

        #endregion

        #region IFormDetailViewModel

        /// <summary>
        /// Explicit members expose the base class's state to users of IFormDetailViewModel without
        /// adding public members.
        /// </summary>
        Form IFormDetailViewModel.Data => Data;
        bool IFormDetailViewModel.IsEditing => IsEditing;
        bool IFormDetailViewModel.IsNew => IsNew;
        bool IFormDetailViewModel.ShowSave => ShowSave;

        #endregion
    }
}
