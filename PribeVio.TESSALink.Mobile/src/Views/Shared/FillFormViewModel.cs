/*
 * Lets the user pick a form or workflow template and start it, either for one asset or as a mass
 * action over several. Load takes the asset ids and the mode, plus optional list and job context,
 * then fetches both template lists and applies the search filter. On confirm, FillForm or
 * FillMassAction builds an AssetFormListItemViewModel inside the background processing service.
 * The follow-up callback opens AssetFormDetailsView with that row and the list, job and task.
 * IsNewForm and IsNewWorkflow choose which template list is shown and which branch of the fill
 * methods runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;

using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;

using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views.Shared {
    public class FillFormViewModel : DomainObject, IViewModel {

        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IWorkflowDomainService _workflowDomainService;
        private readonly IWorkflowTemplateDomainService _workflowTemplateDomainService;

        public FillFormViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy) {
            _backgroundProcessingService = backgroundProcessingService;
            _currentUser = currentUser;

            ConfirmCommand = new AsyncCommand(OnConfirm);
            ClearCommand = new Command(OnClear);
            CancelCommand = new AsyncCommand(OnCancel);
            // All four proxies use the same connected-services setting from the session, read at
            // construction.
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>(currentSessionService.GetUseConnectedServices(), null);
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(currentSessionService.GetUseConnectedServices(), null);
            _workflowDomainService = domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(currentSessionService.GetUseConnectedServices(), null);
            _workflowTemplateDomainService = domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>(currentSessionService.GetUseConnectedServices(), null);

        }

        /// <summary>
        /// The asset's existing form list, when Load receives one; FillForm searches its rows,
        /// appends new rows to it and passes it on to the details view.
        /// </summary>
        public AssetFormListViewModel AssetFormListViewModel { get; set; }

        /// <summary>
        /// Stays null until Load gets a string[] first argument; while it is null or empty, confirm
        /// does nothing.
        /// </summary>
        public string[] AssetIds { get; set; } = null;

        public ICommand CancelCommand { get; set; }

        public ICommand ClearCommand { get; set; }

        public ICommand ConfirmCommand { get; set; }

        /// <summary>
        /// The list the page shows. It is either the FormTemplates or WorkflowTemplates instance
        /// itself or a new filtered copy, depending on FilterItems.
        /// </summary>
        ObservableCollection<IdNameValueObject> _filteredTemplates = new ObservableCollection<IdNameValueObject>();

        public ObservableCollection<IdNameValueObject> FilteredTemplates {
            get => _filteredTemplates;
            set => SetProperty(ref _filteredTemplates, value);
        }

        ObservableCollection<IdNameValueObject> _formTemplates = new ObservableCollection<IdNameValueObject>();

        public ObservableCollection<IdNameValueObject> FormTemplates {
            get => _formTemplates;
            set => SetProperty(ref _formTemplates, value);
        }

        /// <summary>
        /// On confirm this picks FillMassAction over FillForm, and Load uses it to choose the
        /// title.
        /// </summary>
        bool _isMassAction = false;

        public bool IsMassAction {
            get => _isMassAction;
            set => SetProperty(ref _isMassAction, value);
        }

        bool _isNewForm = true;

        public bool IsNewForm {
            get => _isNewForm;
            set => SetProperty(ref _isNewForm, value);
        }

        /// <summary>
        /// The two mode flags are separate properties; the fill methods test IsNewForm and then
        /// IsNewWorkflow in turn, and OnClear puts them back to form mode.
        /// </summary>
        bool _isNewWorkflow = false;

        public bool IsNewWorkflow {
            get => _isNewWorkflow;
            set => SetProperty(ref _isNewWorkflow, value);
        }

        public bool IsValid { get; set; } = false;

        MyJob _myJob;

        public MyJob MyJob {
            get => _myJob;
            set => SetProperty(ref _myJob, value);
        }

        MyJobTask _myJobTask;

        public MyJobTask MyJobTask {
            get => _myJobTask;
            set => SetProperty(ref _myJobTask, value);
        }

        string _searchText;

        public string SearchText {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        IdNameValueObject _selectedTemplate;

        public IdNameValueObject SelectedTemplate {
            get => _selectedTemplate;
            set => SetProperty(ref _selectedTemplate, value);
        }

        string _title;

        public string Title {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        ObservableCollection<IdNameValueObject> _WorkflowTemplates = new ObservableCollection<IdNameValueObject>();

        public ObservableCollection<IdNameValueObject> WorkflowTemplates {
            get => _WorkflowTemplates;
            set => SetProperty(ref _WorkflowTemplates, value);
        }

        /// <summary>
        /// It starts with an empty handler so it can be raised without a null check; only cancel
        /// raises it.
        /// </summary>
        public event Action OnCloseAction = () => { };

        /// <summary>
        /// With no search text the shown list is the source collection itself. Otherwise it is a
        /// new collection of names that contain the text, compared lower-cased and trimmed, e.g.
        /// search " Pump " matches "Water PUMP check".
        /// </summary>
        public void FilterItems() {
            if (string.IsNullOrEmpty(SearchText)) {
                if (IsNewForm) FilteredTemplates = FormTemplates;
                else FilteredTemplates = WorkflowTemplates;
            }
            else {
                if (IsNewForm) FilteredTemplates = new ObservableCollection<IdNameValueObject>(FormTemplates.Where(n => n.Name.ToLowerInvariant().Trim().Contains(SearchText.ToLowerInvariant().Trim())));
                else FilteredTemplates = new ObservableCollection<IdNameValueObject>(WorkflowTemplates.Where(n => n.Name.ToLowerInvariant().Trim().Contains(SearchText.ToLower().Trim())));
            }
        }

        /// <summary>
        /// Expects [assetIds, isMassAction], optionally followed by either [list, job, task] or
        /// [job, task]. The ids and the mode are set only when both of the first two values have
        /// the right types. With three or more values, the list form reads values[3] and values[4]
        /// and the job form reads values[3], so callers pass five or four values.
        /// </summary>
        public async Task Load(params object[] values) {

            if (values.Length >= 2) {
                if (values[0] is string[] assetIds && values[1] is bool isMassAction) {
                    AssetIds = assetIds;
                    IsMassAction = isMassAction;
                    if (IsMassAction) Title = "PERFORM MASS ACTION";
                    else Title = "CREATE FORM";
                }
            }
            if (values.Length >= 3) {
                if (values[2] is AssetFormListViewModel assetFormListViewModel) {
                    AssetFormListViewModel = assetFormListViewModel;

                    if (values[3] is MyJob myJob) MyJob = myJob;
                    if (values[4] is MyJobTask myJobTask) MyJobTask = myJobTask;
                }
                else {
                    if (values[2] is MyJob myJob) MyJob = myJob;
                    if (values[3] is MyJobTask myJobTask) MyJobTask = myJobTask;

                }

            }
            // The templates load after the arguments are read and before filtering, so the first
            // FilterItems call already sees the fetched lists.
            await OnLoadFormTemplates();
            await OnLoadWorkflowTemplates();
            FilterItems();
        }

        /// <summary>
        /// Starts or resumes work for the first asset id only and returns the row to open, or null
        /// when no template is selected.
        /// </summary>
        async Task<AssetFormListItemViewModel> FillForm(AssetFormListItemViewModel assetFormListItemViewModel) {
            if (SelectedTemplate == null) return null;

            // When a list is present, the incoming argument is replaced by the lookup result,
            // which is null if no row matches.
            if (AssetFormListViewModel != null) {
                // An in-progress workflow's row carries its form's template id, so its workflow's
                // template is matched too.
                assetFormListItemViewModel = AssetFormListViewModel.Items.FirstOrDefault(n => n.Item.TemplateId == SelectedTemplate.Id || n.Item.Workflow?.WorkflowTemplate?.Id == SelectedTemplate.Id)?.Item;
            }
            if (IsNewForm) {
                var newForm =
                    await _formDomainService.GetOrCreateInProgress(_currentUser.TenantId, AssetIds.First(), SelectedTemplate.Id, assetFormListItemViewModel?.AssetSchedule?.Id);

                if (assetFormListItemViewModel != null) assetFormListItemViewModel.Form = newForm as Form;
                else {
                    assetFormListItemViewModel = AssetFormListItemViewModel.CreateFromAdhocForm(newForm as Form, null);
                    AssetFormListViewModel.Items.Add(new SelectableItem<AssetFormListItemViewModel>(assetFormListItemViewModel));
                }
            }
            // The form shown for a workflow is its current (newest) form, reloaded by id, so a
            // workflow in progress is continued; a workflow with no forms is reported as an error
            // and the item stays as it was.
            if (IsNewWorkflow) {
                var newWorkflow = await _workflowDomainService.GetOrCreateInProgress(_currentUser.TenantId, AssetIds.First(), SelectedTemplate.Id, assetFormListItemViewModel?.AssetSchedule?.Id);
                if (newWorkflow != null && newWorkflow.Forms.Any()) {
                    var newForm = await _formDomainService.GetById(_currentUser.TenantId, newWorkflow.Forms.Last().Id);
                    if (assetFormListItemViewModel != null) {
                        assetFormListItemViewModel.Form = newForm as Form;
                        assetFormListItemViewModel.Workflow = newWorkflow as Workflow;
                    }
                    else {
                        assetFormListItemViewModel = AssetFormListItemViewModel.CreateFromAdhocForm(newForm as Form, newWorkflow as Workflow);
                        AssetFormListViewModel.Items.Add(new SelectableItem<AssetFormListItemViewModel>(assetFormListItemViewModel));
                    }
                }
                else await App.AlertService.ShowError("Error creaing a Workflow using Workflow Template " + SelectedTemplate.Name + ".");

            }

            // After a workflow error this can still be the matched, unchanged row, and OnConfirm
            // then opens it.
            return assetFormListItemViewModel;

        }

        /// <summary>
        /// Builds a row for the whole AssetIds array instead of looking up per-asset rows; the
        /// incoming argument is returned unchanged only when neither mode flag is set.
        /// </summary>
        async Task<AssetFormListItemViewModel> FillMassAction(AssetFormListItemViewModel assetFormListItemViewModel) {
            if (SelectedTemplate == null) return null;

            if (IsNewForm) {

                var newForm =
                    await _formDomainService.CreateFromTemplate(_currentUser.TenantId, SelectedTemplate.Id);

                assetFormListItemViewModel = new AssetFormListItemViewModel() {
                    AssetIds = AssetIds,
                    Form = newForm as Form,
                    FormStatusLabel = "Started",
                    IsAdHoc = false,
                    IsFormItem = true,
                    IsScheduleItem = false,
                    Name = newForm.Name,
                    TemplateId = newForm.FormTemplateId,
                    TenantId = (newForm as Form).TenantId
                };


            }
            if (IsNewWorkflow) {

                // A workflow mass action starts from the first node's form template. A template
                // with no nodes, or whose first node has no form template, is reported and yields
                // null, so nothing opens.
                var workflowTemplate = await _workflowTemplateDomainService.GetById(_currentUser.TenantId, SelectedTemplate.Id);
                string formTemplateId = workflowTemplate.WorkflowTemplateNodes.FirstOrDefault()?.FormTemplate?.Id;
                if (string.IsNullOrEmpty(formTemplateId)) {
                    await App.AlertService.ShowError("There is an error with the selected Workflow Template. Please Revew it before procceed with this action.");
                    return null;
                }
                var newForm = await _formDomainService.CreateFromTemplate(_currentUser.TenantId, formTemplateId);
                (newForm as Form).SetWorkflowId("new::");

                // Name and TemplateId come from the workflow template, not the form, and
                // IsFormItem is left unset.
                assetFormListItemViewModel = new AssetFormListItemViewModel() {
                    AssetIds = AssetIds,
                    Form = newForm as Form,
                    FormStatusLabel = "Started",
                    IsAdHoc = false,
                    IsScheduleItem = false,
                    IsWorkflowItem = true,
                    Name = workflowTemplate.Name,
                    TemplateId = (workflowTemplate as WorkflowTemplate).Id,
                    TenantId = _currentUser.TenantId
                };
            }

            return assetFormListItemViewModel;
        }

        async Task OnCancel() {
            // The close event is raised before navigating back.
            OnCloseAction();
            await _backgroundProcessingService.GoBack();
        }

        void OnClear() {
            // Returns the dialog to form mode with no selection and no search, then refreshes the
            // shown list to all form templates.
            SelectedTemplate = null;
            IsNewForm = true;
            IsNewWorkflow = false;
            SearchText = string.Empty;
            FilterItems();
        }

        async Task OnConfirm() {
            // The local, captured by both lambdas, carries the row from the fill step to the
            // navigation callback; a null row, from no selection or a template error, opens
            // nothing.
            AssetFormListItemViewModel assetFormListItemViewModel = null;
            if (AssetIds != null && AssetIds.Any()) {
                await _backgroundProcessingService.Run(async () => {
                    if (IsMassAction) {
                        assetFormListItemViewModel = await FillMassAction(assetFormListItemViewModel);
                    }
                    else {
                        assetFormListItemViewModel = await FillForm(assetFormListItemViewModel);
                    }
                }, async () => {
                    if (assetFormListItemViewModel != null) await _backgroundProcessingService.Navigate<AssetFormDetailsView>(new AssetFormDetailsViewMessage(assetFormListItemViewModel, AssetFormListViewModel, MyJob, MyJobTask));
                });
            }
        }

        async Task OnLoadFormTemplates() {
            var formTemplates = await _formTemplateDomainService.GetAll(_currentUser.TenantId, false);

            // A null or empty result keeps the earlier list, which starts as an empty collection.
            if (formTemplates != null && formTemplates.Any()) {
                FormTemplates = new ObservableCollection<IdNameValueObject>(formTemplates.Select(x => IdNameValueObject.CreateNew(x.Id, x.Name)));
            }
        }
        async Task OnLoadWorkflowTemplates() {
            // The same rule applies to workflow templates; the local name formTemplates holds
            // workflow templates here.
            var formTemplates = await _workflowTemplateDomainService.GetAll(_currentUser.TenantId, false);

            if (formTemplates != null && formTemplates.Any()) {
                WorkflowTemplates = new ObservableCollection<IdNameValueObject>(formTemplates.Select(x => IdNameValueObject.CreateNew(x.Id, x.Name)));
            }
        }
    }
}
