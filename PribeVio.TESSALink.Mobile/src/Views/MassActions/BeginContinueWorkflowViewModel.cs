/*
 * Runs a mass workflow action on a set of assets: it lists the tenant's workflow templates with a
 * text filter, loads the workflows still in progress on those assets, and then either continues
 * them or starts a new workflow from the chosen template. Load must run first, since it takes
 * AssetIds, MyJob and MyJobTask from the incoming message and fills both lists. Both actions go
 * through FillMassAction, which creates a form from the right form template and wraps it in an
 * AssetFormListItemViewModel. The screen then navigates to AssetFormDetailsView with that item.
 * The CanContinue and CanStartNew flags are recomputed when the Workflows and SelectedTemplate
 * setters run.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Mobile.Views.Shared;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.ViewModels.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views.MassActions
{
    public class BeginContinueWorkflowViewModel : DomainObject, IViewModel
    {
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;

        private readonly IFormDomainService _formDomainService;
        private readonly IWorkflowDomainService _workflowDomainService;
        private readonly IWorkflowTemplateDomainService _workflowTemplateDomainService;
        private MyJob _myJob;
        private MyJobTask _myJobTask;
        private string _searchText;
        private ObservableCollection<WorkflowTemplate> _filteredTemplates = new ObservableCollection<WorkflowTemplate>();
        private WorkflowTemplate _selectedTemplate;
        private ObservableCollection<Workflow> _workflows = new ObservableCollection<Workflow>();
        private ObservableCollection<WorkflowTemplate> _WorkflowTemplates = new ObservableCollection<WorkflowTemplate>();
        /// <summary>
        /// Starts with an empty handler, so OnCancel can raise it before any page subscribes.
        /// </summary>
        public event Action OnCloseAction = (() => { });

        public BeginContinueWorkflowViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _backgroundProcessingService = backgroundProcessingService;
            _currentUser = currentUser;

            ClearCommand = new Command(OnClear);
            CancelCommand = new AsyncCommand(OnCancel);
            ContinueCommand = new AsyncCommand(OnContinue);
            StartNewCommand = new AsyncCommand(OnStartNew);
            
            // The three services are resolved once, using the online or offline mode in force at
            // construction; a later mode switch does not reach this instance.
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>(currentSessionService.GetUseConnectedServices());
            _workflowDomainService = domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(currentSessionService.GetUseConnectedServices());
            _workflowTemplateDomainService = domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>(currentSessionService.GetUseConnectedServices());
        }

        public string[] AssetIds { get; set; }
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// Needs the update:workflow scope and at least one in-progress workflow; it is
        /// re-announced only when Workflows is replaced, not when the collection is changed in
        /// place.
        /// </summary>
        public bool CanContinue => _currentUser.HasScope("update:workflow") && _workflows != null && _workflows.Any();

        public bool CanStartNew => _currentUser.HasScope("create:workflow") && SelectedTemplate != null;
        public ICommand ClearCommand { get; set; }
        public ICommand ContinueCommand { get; set; }

        public ObservableCollection<WorkflowTemplate> FilteredTemplates
        {
            get => _filteredTemplates;
            set => SetProperty(ref _filteredTemplates, value);
        }

        public bool IsValid { get; set; }

        public MyJob MyJob
        {
            get => _myJob;
            set => SetProperty(ref _myJob, value);
        }

        public MyJobTask MyJobTask
        {
            get => _myJobTask;
            set => SetProperty(ref _myJobTask, value);
        }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public WorkflowTemplate SelectedTemplate
        {
            get => _selectedTemplate;
            set
            {
                SetProperty(ref _selectedTemplate, value);
                // SetProperty announces only SelectedTemplate, so the computed CanStartNew is
                // raised here to refresh the start button.
                OnPropertyChanged(nameof(CanStartNew));
            }
        }

        public ICommand StartNewCommand { get; set; }

        public ObservableCollection<Workflow> Workflows
        {
            get => _workflows;
            set
            {
                SetProperty(ref _workflows, value);
                OnPropertyChanged(nameof(CanContinue));
            }
        }

        public ObservableCollection<WorkflowTemplate> WorkflowTemplates
        {
            get => _WorkflowTemplates;
            set => SetProperty(ref _WorkflowTemplates, value);
        }

        public void FilterItems()
        {
            // With an empty search, the filtered list is the same collection instance as
            // WorkflowTemplates.
            if (string.IsNullOrEmpty(SearchText))
            {
                FilteredTemplates = WorkflowTemplates;
            }
            else
            {
                // Case-insensitive substring match with both sides trimmed: a SearchText of " Pump
                // " becomes "pump" and matches a template named "Hose Pump Check".
                FilteredTemplates = new ObservableCollection<WorkflowTemplate>(WorkflowTemplates.Where(n => n.Name.ToLowerInvariant().Trim().Contains(SearchText.ToLower().Trim())));
            }
        }

        public async Task Load(params object[] values)
        {
            if (values != null)
            {
                // Only the first value is read; when it is not a BeginContinueWorkflowViewMessage,
                // AssetIds and the job fields keep their earlier values.
                if (values[0] is BeginContinueWorkflowViewMessage viewMessage)
                {
                    AssetIds = viewMessage.AssetIds;
                    MyJob = viewMessage.MyJob;
                    MyJobTask = viewMessage.MyJobTask;
                }
            }

            // Templates are loaded before FilterItems runs at the end, so the filter sees the
            // fresh list.
            await OnLoadWorkflowTemplates();

            var result = await _workflowDomainService.GetInProgressByAssetIds(_currentUser.TenantId, AssetIds);

            // Cast requires each result to be a concrete Workflow; any other implementation throws
            // InvalidCastException.
            Workflows = new ObservableCollection<Workflow>(result.Cast<Workflow>());

            FilterItems();
        }

        public async Task OnContinue()
        {
            // Nothing happens unless there are assets, at least one workflow, and the first
            // workflow has a next form template.
            if (AssetIds.Count() > 0 && Workflows.Count > 0 && Workflows.First().NextFormTemplate != null)
            {
                // Counts the workflows whose next form matches the first one; with next ids A, A,
                // B the count is 2 against 3, so the error is shown.
                if (Workflows.Where(n => n.NextFormTemplate.Id == Workflows.First().NextFormTemplate.Id).Count() != Workflows.Count())
                {
                    await App.AlertService.ShowError($"All workflows should be on the same step to proceed with this mass action.");
                    return;
                }

                AssetFormListItemViewModel result = null;

                // The first delegate fills result through the closure, and the second one reads
                // it; navigation happens only when FillMassAction produced an item.
                await _backgroundProcessingService.Run(async () =>
                {
                    result = await FillMassAction(result, true);
                }, async () =>
                {
                    if (result != null)
                    {
                        // All workflows are passed on, since they share the same next step.
                        await _backgroundProcessingService.Navigate<AssetFormDetailsView>(new AssetFormDetailsViewMessage(result, Workflows.Select(n => n.Id).ToArray(), MyJob, MyJobTask));

                    }
                });
            }
        }

        public async Task OnStartNew()
        {
            if (AssetIds.Count() > 0 && SelectedTemplate != null)
            {
                // A template without nodes has no first form to open, so the call returns
                // silently.
                if (SelectedTemplate.WorkflowTemplateNodes.Length == 0)
                {
                    return;
                }

                // Starting is refused when any in-progress workflow on these assets already uses
                // the selected template.
                if (Workflows.Any(n => n.WorkflowTemplate.Id == SelectedTemplate.Id))
                {
                    await App.AlertService.ShowError($"There is one or more In Progress Workflow for the selected Workflow Template and for those selected Assets.");
                    return;
                }

                AssetFormListItemViewModel result = null;

                await _backgroundProcessingService.Run(async () =>
                {
                    result = await FillMassAction(result);
                }, async () =>
                {
                    if (result != null)
                    {
                        // Unlike continuing, starting passes no workflow ids, only the new item
                        // and the job context.
                        await _backgroundProcessingService.Navigate<AssetFormDetailsView>(new AssetFormDetailsViewMessage(result, (AssetFormListViewModel)null, MyJob, MyJobTask));
                    }
                });
            }
        }

        /// <summary>
        /// <para>
        /// Fill mass action
        /// </para>
        /// </summary>
        private async Task<AssetFormListItemViewModel> FillMassAction(AssetFormListItemViewModel assetFormListItemViewModel, bool continueWorkflow = false)
        {
            // Starting needs a selected template; continuing takes everything from the in-progress
            // workflows.
            if (SelectedTemplate == null && !continueWorkflow)
            {
                return null;
            }

            string templateId;

            if (continueWorkflow)
            {
                // Taking the first workflow's next form is sound because OnContinue has already
                // checked that they all share it.
                templateId = Workflows.First().NextFormTemplate?.Id;
            }
            else
            {
                // A new workflow opens with the form template of its first node; any missing link
                // yields null and leads to the error below.
                templateId = SelectedTemplate.WorkflowTemplateNodes?.FirstOrDefault()?.FormTemplate?.Id;
            }

            if (string.IsNullOrEmpty(templateId))
            {
                await App.AlertService.ShowError($"There is an error with the selected Workflow Template. Please Revew it before procceed with this action.");
                return null;
            }

            // The form is created for the current tenant from the chosen form template and given a
            // fixed workflow id before it is wrapped.
            var resultForm = await _formDomainService.CreateFromTemplate(_currentUser.TenantId, templateId);
            (resultForm as Form).SetWorkflowId("new::");

            // Name and TemplateId come from the workflows' template when continuing, else from
            // SelectedTemplate.
            assetFormListItemViewModel = new AssetFormListItemViewModel
            {
                AssetIds = AssetIds,
                Form = resultForm as Form,
                FormStatusLabel = "Started",
                IsAdHoc = false,
                IsScheduleItem = false,
                IsWorkflowItem = true,
                Name = continueWorkflow ? Workflows.First().WorkflowTemplate?.Name : SelectedTemplate.Name,
                TemplateId = continueWorkflow ? Workflows.First().WorkflowTemplate?.Id : SelectedTemplate.Id,
                TenantId = _currentUser.TenantId,
            };

            return assetFormListItemViewModel;
        }

        private async Task OnCancel()
        {
            // Listeners are notified before navigation leaves the page.
            OnCloseAction?.Invoke();
            await _backgroundProcessingService.GoBack();
        }

        private void OnClear()
        {
            // Clearing the selection also drops CanStartNew to false through the setter.
            SelectedTemplate = null;
            SearchText = string.Empty;
            // With SearchText now empty, this restores the full template list.
            FilterItems();
        }

        private async Task OnLoadWorkflowTemplates()
        {
            var result = await _workflowTemplateDomainService.GetAll(_currentUser.TenantId, false);

            // When the service returns null or nothing, WorkflowTemplates keeps its previous
            // collection, which starts empty.
            if (result != null && result.Any())
            {
                WorkflowTemplates = new ObservableCollection<WorkflowTemplate>(result.Cast<WorkflowTemplate>());
            }
        }
    }
}
