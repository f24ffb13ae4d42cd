/*
 * Drives a modal that, for a set of selected assets, either continues their in-progress workflows
 * or starts a new workflow from a chosen template. GetData reads the asset ids from Data, so Data
 * must be set before Load is called. It then fetches in-progress workflows for those assets and
 * all of the tenant's workflow templates through the domain service proxy, behind a loading popup.
 * CanStartNew and CanContinue combine a permission check with the current template or workflow
 * list and gate the Start and Continue commands. Each action validates, raises a navigation event
 * with the ids, then clears state and navigates back.
 */
namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;

    using PribeVio.Ignite;
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink.Domain;
    using PribeVio.TESSALink.Model.Assets;
    using PribeVio.TESSALink.Model.Workflows;
    using PribeVio.TESSALink.Model.WorkflowTemplates;
    using PribeVio.TESSALink.ViewModels.Services;
    public class BeginContinueWorkflowViewModel : ViewModel, IBeginContinueWorkflowViewModel
    {
        private readonly ICurrentSessionService _currentSessionService;
        private readonly IDomainServiceProxy _domainServiceProxy;
        private readonly IExceptionHandlerService _exceptionHandlerService;
        private readonly ILoadingService _loadingService;
        private readonly INavigationService _navigationService;
        private bool _canContinue;
        private bool _canStartNew;
        private ObservableCollection<IAssetProjection> _data;
        private WorkflowTemplate _selectedWorkflowTemplate;
        private ObservableCollection<WorkflowTemplate> _workflowTemplates;
        /// <summary>
        /// Starts empty rather than null, so the Any and Count calls in OnStartNew and OnContinue
        /// work before any data is loaded; the initializer bypasses the setter, so CanContinue
        /// stays false.
        /// </summary>
        private ObservableCollection<Workflow> _workflows = new
            ObservableCollection<Workflow>();

        /// <summary>
        /// The empty default handler lets the event be invoked with no subscribers without a
        /// NullReferenceException. Arguments are the template id, the first node's form template id
        /// and the asset ids.
        /// </summary>
        public event Action<string, string, System.Collections.Generic.IEnumerable<string>>
            NavigateToMassFillNewWorkflowForm = (workflowTemplateId, formTemplateId, assetIds) => { };

        /// <summary>
        /// Arguments are the workflow ids, the asset ids and the next form template id shared by
        /// all those workflows.
        /// </summary>
        public event Action<System.Collections.Generic.IEnumerable<string>,
            System.Collections.Generic.IEnumerable<string>, string> NavigateToMassFillWorkflowForm =
            (workflowIds, assetIds, formTemplateId) => { };

        public BeginContinueWorkflowViewModel(
            ICurrentUser currentUser,
            ICurrentSessionService currentSessionService,
            IDomainServiceProxy domainServiceProxy,
            IExceptionHandlerService exceptionHandlerService,
            INavigationService navigationService,
            ILoadingService loadingService
        )
            : base(currentUser)
        {
            // Every injected service is checked for null and the TESSALinkException carries the
            // parameter name; currentUser goes to the base class unchecked here.
            this._exceptionHandlerService = exceptionHandlerService ??
                                            throw new
                                                TESSALinkException(nameof(exceptionHandlerService));
            this._navigationService = navigationService ??
                                      throw new TESSALinkException(nameof(navigationService));
            this._loadingService = loadingService ??
                                   throw new TESSALinkException(nameof(loadingService));
            this._domainServiceProxy = domainServiceProxy ??
                                       throw new TESSALinkException(nameof(domainServiceProxy));
            this._currentSessionService = currentSessionService ??
                                          throw new TESSALinkException(nameof(currentSessionService));
            this.CancelCommand = new RelayCommand(this.OnCancel);
            // Clearing goes through the property setter, so CanStartNew drops to false and both
            // commands re-query.
            this.ClearWorkflowTemplateCommand = new RelayCommand(() => { this.SelectedWorkflowTemplate = null; });
            // The predicates only read the flags, and changing a flag does not notify the command,
            // so the setters below call RaiseCanExecuteChanged explicitly.
            this.StartNewCommand = new RelayCommand(this.OnStartNew, () => this.CanStartNew);
            this.ContinueCommand = new RelayCommand(this.OnContinue, () => this.CanContinue);
            this.RemoveCommand = new RelayCommand<Workflow>(this.OnRemove);
        }

        public RelayCommand CancelCommand { get; set; }

        public bool CanContinue
        {
            get => this._canContinue;
            set => SetProperty(ref this._canContinue, value);
        }

        public bool CanStartNew
        {
            get => this._canStartNew;
            set => SetProperty(ref this._canStartNew, value);
        }

        public RelayCommand ClearWorkflowTemplateCommand { get; set; }

        public RelayCommand ContinueCommand { get; set; }

        public ObservableCollection<IAssetProjection> Data
        {
            get => this._data;
            set => SetProperty(ref this._data, value);
        }

        public RelayCommand<Workflow> RemoveCommand { get; set; }

        public RelayCommand ReorderCommand { get; set; }

        [System.ComponentModel.DataAnnotations.Display(Name = "Workflow Template")]
        public WorkflowTemplate SelectedWorkflowTemplate
        {
            get => this._selectedWorkflowTemplate;
            set
            {
                SetProperty(ref this._selectedWorkflowTemplate, value);
                // For example, a user with create:workflow who picks a template gets true; setting
                // the template to null gives false whatever the permission.
                this.CanStartNew = HasPermission("create:workflow") && this._selectedWorkflowTemplate != null;
                this.ContinueCommand.RaiseCanExecuteChanged();
                this.StartNewCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand SelectedWorkflowTemplateChangedCommand { get; set; }

        public RelayCommand StartNewCommand { get; set; }

        public ObservableCollection<Workflow> Workflows
        {
            get => this._workflows;
            set
            {
                SetProperty(ref this._workflows, value);
                // Recomputed only when the collection is replaced; in-place changes do not run
                // this setter, which is why OnRemove repeats the check.
                this.CanContinue = HasPermission("update:workflow") && this._workflows != null &&
                                   this._workflows.Any();
                this.ContinueCommand?.RaiseCanExecuteChanged();
            }
        }

        public ObservableCollection<WorkflowTemplate> WorkflowTemplates
        {
            get => this._workflowTemplates;
            set => SetProperty(ref this._workflowTemplates, value);
        }

        public async Task GetData()
        {
            try
            {
                // Blocks starting a new workflow while loading; the flag comes back only when a
                // template is selected again.
                this.CanStartNew = false;

                await this._loadingService.ShowLoadingPopup();

                // Distinct sends each asset once even if it was selected twice, so ids a, b, a
                // become a, b.
                var assetsIds = this.Data.Select(n => n.Id).Distinct().ToArray();

                var workflows = await this._domainServiceProxy
                    .GetServiceProxy<IWorkflowDomainService>(this._currentSessionService
                        .GetUseConnectedServices())
                    .GetInProgressByAssetIds(this.CurrentUser.TenantId, assetsIds);

                // Assigned through the setter so CanContinue reflects whether any in-progress
                // workflow was found.
                this.Workflows =
                    new ObservableCollection<Workflow>(workflows.Cast<Workflow>());

                var workflowsTemplates = await this._domainServiceProxy
                    .GetServiceProxy<IWorkflowTemplateDomainService>(this._currentSessionService
                        .GetUseConnectedServices())
                    .GetAll(this.CurrentUser.TenantId, false);

                this.WorkflowTemplates =
                    new ObservableCollection<WorkflowTemplate>(workflowsTemplates
                        .Cast<WorkflowTemplate>().ToList());
            }
            catch (Exception ex)
            {
                // A failure in either fetch lands here, so if the template fetch fails, the
                // workflows assigned above stay in place.
                await this._exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                // Runs on success and failure alike, so the popup never stays open.
                await this._loadingService.HideLoadingPopup();
            }
        }

        /// <summary>
        /// Fire-and-forget entry point; GetData catches its own exceptions, so none escape this
        /// async void method.
        /// </summary>
        public async void Load()
        {
            await this.GetData();
        }

        public async void OnCancel()
        {
            // Clearing before going back leaves the modal empty for its next use.
            this.Clear();
            await this._navigationService.GoBack();
        }

        public async void OnContinue()
        {
            // Needs at least one asset, at least one workflow, and a next form on the first
            // workflow to compare the others against.
            if (this.Data.Count > 0 && this.Workflows.Count > 0 &&
                this.Workflows.FirstOrDefault()?.NextFormTemplate != null)
            {
                // Counts workflows whose next form id matches the first one's. With ids X, X, Y
                // the count is 2 against 3, so the action is refused. A workflow with no next form
                // yields a null id and also mismatches.
                if (this.Workflows.Count(n =>
                        n.NextFormTemplate?.Id == this.Workflows.FirstOrDefault()?.NextFormTemplate.Id) !=
                    this.Workflows.Count)
                {
                    await this._exceptionHandlerService.HandleError(new TESSALinkException(
                        "All workflows should be on the same step to proceed with this mass action."));
                    return;
                }

                // The Select sequences are lazy, but they capture the current Data and Workflows
                // instances; Clear assigns new collections instead of emptying these, so
                // subscribers still enumerate the original ids.
                this.NavigateToMassFillWorkflowForm(this.Workflows.Select(n => n.Id),
                    this.Data.Select(x => x.Id), this.Workflows.FirstOrDefault()?.NextFormTemplate.Id);

                this.Clear();
                await this._navigationService.GoBack();
            }
        }

        public async void OnStartNew()
        {
            // Needs at least one asset, a selected template, and a template with at least one node
            // to supply the first form.
            if (this.Data.Count > 0 && this.SelectedWorkflowTemplate != null &&
                this.SelectedWorkflowTemplate.WorkflowTemplateNodes.Length > 0)
            {
                // Refuses if any in-progress workflow for these assets already uses the selected
                // template, which would otherwise start a duplicate.
                if (this.Workflows.Any(n => n.WorkflowTemplate.Id == this.SelectedWorkflowTemplate.Id))
                {
                    await this._exceptionHandlerService.HandleError(new TESSALinkException(
                        "There is one or more In Progress Workflow for the selected Workflow Template and for those selected Assets."));
                    return;
                }

                // The first node's form template is passed as the form to fill when the workflow
                // starts.
                this.NavigateToMassFillNewWorkflowForm(this.SelectedWorkflowTemplate?.Id,
                    this.SelectedWorkflowTemplate?.WorkflowTemplateNodes[0]?.FormTemplate?.Id,
                    this.Data.Select(x => x.Id));

                this.Clear();
                await this._navigationService.GoBack();
            }
        }

        /// <summary>
        /// Resets through the setters, so CanStartNew and CanContinue both fall to false and the
        /// commands re-query.
        /// </summary>
        private void Clear()
        {
            this.SelectedWorkflowTemplate = null;
            this.Workflows = new ObservableCollection<Workflow>();
            this.Data = new ObservableCollection<IAssetProjection>();
            this.WorkflowTemplates = new ObservableCollection<WorkflowTemplate>();
        }

        private void OnRemove(Workflow workflow)
        {
            // Removing in place skips the Workflows setter, so CanContinue is recomputed below;
            // removing the last workflow makes it false.
            this.Workflows.Remove(workflow);
            this.CanContinue = HasPermission("update:workflow") && this._workflows != null &&
                               this._workflows.Any();
        }
    }
}
