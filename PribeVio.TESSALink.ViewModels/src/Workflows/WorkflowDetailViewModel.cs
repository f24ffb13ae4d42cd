/*
 * Shows one workflow: it loads an existing one by Id, or creates and saves a new one from
 * TemplateId, AssetId and ScheduleId, and then loads the workflow's asset. Every domain call goes
 * through IDomainServiceProxy, which picks connected or local services from the current session on
 * each call. Save creates the workflow when Data has no Id and updates it otherwise, replacing
 * Data with what the service returns. From the detail screen the user can open a form's details
 * through NavigateToFormDetails, delete a form and reload, or open the asset's diagram. Errors go
 * to IExceptionHandlerService, and a loading popup covers the longer operations.
 */
namespace PribeVio.TESSALink.ViewModels.Workflows
{
    using PribeVio.TESSALink.Domain;
    using PribeVio.TESSALink.Model.Assets;
    using PribeVio.TESSALink.Model.Forms;
    using PribeVio.TESSALink.Model.WorkflowTemplates;
    using PribeVio.TESSALink.Model.Workflows;
    using PribeVio.TESSALink.ViewModels.Services;
    using PribeVio.TESSALink.ViewModels.Services.Translations;
    using Ignite;
    using Ignite.ViewModels;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    public partial class WorkflowDetailViewModel : DetailsViewModel<Workflow>, IWorkflowDetailViewModel
    {
        private readonly IAlertService _alertService;
        private readonly IApplicationManager _applicationManager;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;
        private readonly ITranslationService _translationService;
        private IAsset _asset;
        private bool _isRefreshing;
        private string _name;

        /// <summary>
        /// The empty default handler lets OnFillForm call the event without a null check.
        /// </summary>
        public event Action<Form> NavigateToFormDetails = (e) => { };

        public WorkflowDetailViewModel
        (
            IApplicationManager applicationManager,
            ICurrentSessionService currentSessionService,
            IDomainServiceProxy domainServiceProxy,
            IExceptionHandlerService exceptionHandlerService,
            IAlertService alertService,
            ICurrentUser currentUser,
            ILoadingService loadingService,
            INavigationService navigationService,
            ITranslationService translationService
        )
            :
            base(currentUser)
        {
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
            _applicationManager = applicationManager ?? throw new TESSALinkException(nameof(applicationManager));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
            _exceptionHandlerService = exceptionHandlerService ?? throw new TESSALinkException(nameof(exceptionHandlerService));
            _domainServiceProxy = domainServiceProxy ?? throw new TESSALinkException(nameof(domainServiceProxy));
            _currentSessionService = currentSessionService ?? throw new TESSALinkException(nameof(currentSessionService));

            // Permission names for deleting and updating a workflow, stored on the base class.
            DeletePermissions = new string[] { "delete:workflow" };
            EditPermissions = new string[] { "update:workflow" };

            FillFormCommand = new RelayCommand<WorkflowForm>(OnFillForm);
            DeleteFormCommand = new RelayCommand<Form>(OnDeleteForm);
            OpenDiagramCommand = new RelayCommand(OnOpenDiagram);
            BackCommand = new RelayCommand(OnBack);
            RefreshCommand = new RelayCommand(OnRefresh);
        }

        public IAsset Asset 
        { 
            get => _asset;
            set => SetProperty(ref _asset, value);
        }

        public string AssetId { get; set; }

        public RelayCommand BackCommand { get; set; }

        public RelayCommand<Form> DeleteFormCommand { get; set; }

        public RelayCommand<WorkflowForm> FillFormCommand { get; set; }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public RelayCommand OpenDiagramCommand { get; set; }

        public RelayCommand RefreshCommand { get; set; }

        public string ScheduleId { get; set; }

        public string TemplateId { get; set; }

        /// <summary>
        /// Flags are reset and Data is cleared first, so a reload never shows the previous
        /// workflow. If Id is set it wins over TemplateId.
        /// </summary>
        public async void Load()
        {
            try
            {
                await _loadingService.ShowLoadingPopup();
                IsNew = false;
                IsEditing = false;
                Data = null;

                if(!string.IsNullOrEmpty(Id))
                {
                    await GetById();
                    // An existing workflow opens in edit mode only when the base class's ShowEdit
                    // allows it.
                    IsEditing = ShowEdit;
                }
                else if(!string.IsNullOrEmpty(TemplateId))
                {
                    // IsNew is set before GetNewForm runs, so the new workflow is in edit mode
                    // while it is created and saved.
                    IsNew = true;
                    IsEditing = IsNew;
                    await GetNewForm();
                }

                // The asset comes from Data. If neither Id nor TemplateId was set, or GetNewForm
                // failed, Data is null here and the resulting exception goes to the handler below.
                Asset = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices())
                    .GetById(CurrentUser.TenantId, Data.Asset.Id, false);
            }
            catch(Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                // Runs on both success and error, so the popup is always dismissed.
                await _loadingService.HideLoadingPopup();
            }
        }

        /// <summary>
        /// Cancelling discards local edits by fetching the stored workflow again.
        /// </summary>
        protected override async void OnCancel()
        {
            try
            {
                IsEditing = false;
                await GetById();
            }
            catch(Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        protected override async void OnDelete()
        {
            // Nothing happens unless the user confirms. The question is asked before the loading
            // popup appears.
            if(!await _alertService.ShowYesNoQuestion(_translationService.Translate("AreyousureyouwanttodeletethisWorkflow")))
            {
                return;
            }

            try
            {
                await _loadingService.ShowLoadingPopup();
                await _domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(_currentSessionService.GetUseConnectedServices()).RemoveById(Data.TenantId, Id);
                await _alertService.ShowSuccess(_translationService.Translate("Workflowdeletedsuccessfully"));
                // The popup is hidden before OnBackToList leaves the screen; the finally block
                // calls HideLoadingPopup again on both paths.
                await _loadingService.HideLoadingPopup();
                OnBackToList();
            }
            catch(Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                await _loadingService.HideLoadingPopup();
            }
        }

        /// <summary>
        /// Save reports errors itself and returns false, so the success alert appears only after a
        /// real save.
        /// </summary>
        protected override async void OnSave()
        {
            await _loadingService.ShowLoadingPopup();
            var saved = await Save();
            await _loadingService.HideLoadingPopup();
            if(!saved)
            {
                return;
            }
            await _alertService.ShowSuccess(_translationService.Translate("Workflowsavedsuccessfully"));
        }

        private void AddForm(IForm form)
        {
            var workflowForm = new WorkflowForm()
            {
                Name = form.Name,
                Id = form.Id,
                PerformedBy = form.PerformedBy,
                PerformedDate = form.CompletedDate,
                Status = form.Status,
                WorkflowNodeId = form.WorkflowNodeId
            };

            if(Data.Forms == null || !Data.Forms.Any())
            {
                Data.Forms = new WorkflowForm[] { workflowForm };
            }
            else
            {
                var workflowForms = Data.Forms.ToList();
                workflowForms.Add(workflowForm);
                Data.Forms = workflowForms.ToArray();
            }
        }

        /// <summary>
        /// Fetches the workflow by Id for the current user's tenant and makes it Data.
        /// </summary>
        private async Task GetById()
        {
            var workflow = (Workflow) await _domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(_currentSessionService.GetUseConnectedServices())
                .GetById(CurrentUser.TenantId, Id);

            // An unnamed workflow shows its template's name; if both are null, Name is null.
            Name = workflow.Name ?? workflow.WorkflowTemplate?.Name;

            if(workflow.Forms != null && workflow.Forms.Any())
            {
                // Forms are shown in reverse of the service's order. For example, [A, B, C]
                // becomes [C, B, A].
                workflow.Forms = workflow.Forms.Reverse().ToArray();
            }

            // Removing the handler before adding it keeps the handler attached at most once, even
            // if the same instance is returned again.
            workflow.ErrorsChanged -= RaiseCanExecuteChanged;
            workflow.ErrorsChanged += RaiseCanExecuteChanged;
            Data = workflow;
        }

        /// <summary>
        /// The template and the asset are both read under the current user's tenant, but the new
        /// workflow takes the asset's TenantId. It is saved at once, so it has a server identity
        /// before the user edits it. Errors are handled here, so Load still goes on to its asset
        /// fetch.
        /// </summary>
        private async Task GetNewForm()
        {
            try
            {
                WorkflowTemplate workflowTemplate = (WorkflowTemplate) await _domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>(_currentSessionService.GetUseConnectedServices())
                    .GetById(CurrentUser.TenantId, TemplateId);

                Asset asset = (Asset) await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices())
                    .GetById(CurrentUser.TenantId, AssetId, false);

                Data = Workflow.CreateNew(asset.TenantId, workflowTemplate, asset);
                Data.ScheduleId = ScheduleId;
                await Save();
                // Subscribed after Save because Save replaces Data with the service's returned
                // workflow.
                Data.ErrorsChanged -= RaiseCanExecuteChanged;
                Data.ErrorsChanged += RaiseCanExecuteChanged;
            }
            catch(Exception ex) 
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        private async void OnBack()
        {
            await _navigationService.GoBack();
        }

        /// <summary>
        /// Deletes one form of the workflow after confirmation and reloads the workflow.
        /// </summary>
        private async void OnDeleteForm(Form form)
        {
            // A null form, or a user without "delete:form", returns silently with no prompt.
            if (form == null || !HasPermission("delete:form"))
                return;

            if (!await _alertService.ShowYesNoQuestion(_translationService.Translate("Areyousureyouwanttodeletethisentry")))
                return;

            try
            {
                await _loadingService.ShowLoadingPopup();
                await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).RemoveById(form.TenantId, form.Id);
                // Reloading refreshes Data so the deleted form no longer appears.
                await GetById();
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                await _loadingService.HideLoadingPopup();
            }
        }

        /// <summary>
        /// Opens the diagram of the workflow's asset; a file without its own tenant falls back to the
        /// asset's tenant.
        /// </summary>
        private async void OnOpenDiagram()
        {
            var diagram = Asset?.Diagram;
            // A missing asset, a missing diagram, or an empty InternalName does nothing.
            if (diagram == null || string.IsNullOrEmpty(diagram.InternalName))
                return;

            var tenantId = string.IsNullOrEmpty(diagram.TenantId) ? Asset.TenantId : diagram.TenantId;
            // InternalName identifies the file to open, and Name goes along with it.
            await _applicationManager.OpenFile(tenantId, diagram.InternalName, diagram.Name);
        }

        /// <summary>
        /// Fetches the full Form for the workflow entry's Id under the current user's tenant, then
        /// passes it to the NavigateToFormDetails subscribers.
        /// </summary>
        private async void OnFillForm(WorkflowForm workflowForm)
        {
            try
            {
                // The handler list is copied before the await, so handlers added during the fetch
                // are not called.
                Action<Form> action = NavigateToFormDetails;
                Form form = (Form)await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(CurrentUser.TenantId, workflowForm.Id);
                action(form);
            }
            catch(Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }

        /// <summary>
        /// Refresh reruns the whole Load, including its popup and its choice between Id and
        /// TemplateId.
        /// </summary>
        private void OnRefresh()
        {
            _isRefreshing = true;
            Load();
        }

        private async Task<bool> Save()
        {
            try
            {
                // A null Id means the workflow has not been stored yet, so it is created;
                // otherwise the existing record is updated under Data.TenantId and Data.Id.
                if(Data.Id == null)
                {
                    var workflow = await _domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(_currentSessionService.GetUseConnectedServices())
                        .CreateNew(Data.TenantId, Data, true);

                    // Keeping the returned workflow gives Data its Id, so the next Save takes the
                    // update branch.
                    Data = (Workflow)workflow;
                }
                else
                {
                    var workflow = await _domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(_currentSessionService.GetUseConnectedServices())
                        .Update(Data.TenantId, Data.Id, Data);

                    Data = (Workflow)workflow;
                }
                return true;
            }
            catch(Exception ex)
            {
                // After the handler has shown the error, false tells OnSave to skip the success
                // alert.
                await _exceptionHandlerService.HandleError(ex);
                return false;
            }
        }
    }
}
