/*
 * Shows the forms, workflows and schedule entries for one asset, or the forms linked to one job
 * task. Load stores the asset or job (and an optional task) and calls LoadView. LoadView resolves
 * schedule templates, GetForms builds Items from the fetched forms, workflows and schedules, and
 * FilterItems derives FilteredItems from the active filter flags before the per-status counts are
 * recomputed. Sort and filter commands only rebuild FilteredItems. Pass, fail, complete, comment
 * and picture actions write a form through the form service and then rerun LoadView. SelectedItem,
 * Comments and Picture carry state from opening the field editor to its confirm command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.Mobile.Views.Shared;
using Newtonsoft.Json;
using AssetSchedule = PribeVio.TESSALink.Model.Assets.AssetSchedule;
using FormStatus = PribeVio.TESSALink.Model.Forms.FormStatus;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class AssetFormListViewModel
        : ViewModel, PribeVio.TESSALink.Mobile.ViewModels.IViewModel
    {
        private readonly IAssetDomainService _assetDomainService;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IWorkflowDomainService _workflowDomainService;
        private readonly IWorkflowTemplateDomainService _workflowTemplateDomainService;
        /// <summary>
        /// Used for navigation and for marking other views to refresh; some handlers instead go
        /// through the static App.BackgroundProcessingService.
        /// </summary>
        private IBackgroundProcessingService _backgroundProcessingService;
        private int _currentCount;
        private ICurrentUser _currentUser;
        private int _dueCount;
        private int _failCount;
        /// <summary>
        /// The subset of _items currently displayed; sorting and filtering replace this collection
        /// and leave _items untouched.
        /// </summary>
        private ObservableCollection<SelectableItem<AssetFormListItemViewModel>> _filteredItems;
        private int _inProgressCount;
        private bool _isFilterByCompleted;
        private bool _isFilterByCurrent;
        private bool _isFilterByDue;
        private bool _isFilterByFail;
        private bool _isFilterByInProgress;
        private bool _isFilterByOverdue;
        private bool _isFilterByPass;
        private bool _isFilterByWorkflow;
        /// <summary>
        /// The full list built by GetForms; counts and filters are always computed from this, never
        /// from _filteredItems.
        /// </summary>
        private ObservableCollection<SelectableItem<AssetFormListItemViewModel>> _items;
        private Asset _model;
        private MyJob _myJob;
        private MyJobTask _myJobTask;
        private int _overdueCount;
        private int _passCount;
        /// <summary>
        /// Direction flag for OnSort only; it starts false, so the first OnSort call produces the
        /// default order that GetForms already uses.
        /// </summary>
        private bool sortAscending;
        private int _workflowCount;
        /// <summary>
        /// Cache of form templates filled by ResolveScheduleDependencies and read by GetForms;
        /// GetForms falls back to a per-schedule fetch when an id is missing here.
        /// </summary>
        public IFormTemplate[] FormTemplates { get; set; } = new IFormTemplate[0];

        /// <summary>
        /// Each domain service proxy is chosen once here from the session's connected-services
        /// flag, so a later change to that flag does not affect this instance. The three permission
        /// flags are also read once.
        /// </summary>
        public AssetFormListViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
            : base(currentUser)
        {
            _currentUser = currentUser;
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices());
            _backgroundProcessingService = backgroundProcessingService;
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>(currentSessionService.GetUseConnectedServices());
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(currentSessionService.GetUseConnectedServices());
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(currentSessionService.GetUseConnectedServices());
            _workflowDomainService = domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(currentSessionService.GetUseConnectedServices());
            _workflowTemplateDomainService = domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>(currentSessionService.GetUseConnectedServices());
            AddNewCommand = new PribeVio.TESSALink.Mobile.ViewModels.AsyncCommand(OnAddNew);
            RefreshListCommand = new PribeVio.TESSALink.Mobile.ViewModels.AsyncCommand(GetForms);
            FilterDueStatusCommand = new RelayCommand<DueStatus>(OnFilterDueStatus);
            FilterFormStatusCommand = new RelayCommand<FormStatus>(OnFilterFormStatus);
            FilterWorkflowCommand = new RelayCommand(OnFilterWorkdlow);
            RemoveCommand = new Xamarin.Forms.Command(OnRemove);
            SortCommand = new Xamarin.Forms.Command(OnSort);
            ViewDetailsCommand = new Xamarin.Forms.Command<AssetFormListItemViewModel>(OnViewDetails);
            OnViewJobCommand = new RelayCommand(OnViewJob);
            OnViewJobTaskCommand = new RelayCommand(OnViewJobTask);
            SortByCommand = new Xamarin.Forms.Command<string>(OnSortBy);
            FilterByCompletedCommand = new Xamarin.Forms.Command(OnFilterByCompleted);
            ClearFiltersCommand = new Xamarin.Forms.Command(OnClearFilters);
            // These scope checks gate OnViewDetails and OnAddNew; they are get-only and stay fixed
            // for the life of the view model.
            CanBrowseForm = currentUser.HasScope("browse:form");
            CanCreateForm = currentUser.HasScope("create:form");
            CanCreateWorkflow = currentUser.HasScope("create:workflow");
            ShowItemActionsCommand = new RelayCommand<SelectableItem<AssetFormListItemViewModel>>(OnShowItemActions);
            PassFormCommand = new Xamarin.Forms.Command<AssetFormListItemViewModel>(OnPassForm);
            FailFormCommand = new Xamarin.Forms.Command<AssetFormListItemViewModel>(OnFailForm);
            CompleteFormCommand = new Xamarin.Forms.Command<AssetFormListItemViewModel>(OnCompleteForm);
            AddCommentsCommand = new Xamarin.Forms.Command<AssetFormListItemViewModel>(OnAddComments);
            AddPictureCommand = new Xamarin.Forms.Command<AssetFormListItemViewModel>(OnAddPicture);
            ConfirmAddPictureCommand = new RelayCommandAsync(OnConfirmAddPicture);
            ConfirmAddCommentsCommand = new RelayCommandAsync(OnConfirmAddComments);
        }

        public ICommand AddCommentsCommand { get; set; }
        public ICommand AddNewCommand { get; set; }
        public ICommand AddPictureCommand { get; set; }
        public bool CanBrowseForm { get; }
        public bool CanCreateForm { get; }
        public bool CanCreateWorkflow { get; }
        public ICommand ClearFiltersCommand { get; set; }
        /// <summary>
        /// Bound by the FieldDetails editor that OnAddComments opens with this view model and the
        /// "Comments" property name; OnConfirmAddComments reads and then clears it.
        /// </summary>
        public string Comments { get; set; }
        public ICommand CompleteFormCommand { get; set; }
        public ICommand ConfirmAddCommentsCommand { get; set; }
        public ICommand ConfirmAddPictureCommand { get; set; }
        public int CurrentCount
        {
            get { return _currentCount; }
            set { SetProperty(ref _currentCount, value); }
        }

        public int DueCount
        {
            get { return _dueCount; }
            set { SetProperty(ref _dueCount, value); }
        }

        public int FailCount
        {
            get { return _failCount; }
            set { SetProperty(ref _failCount, value); }
        }

        public ICommand FailFormCommand { get; set; }
        public ICommand FilterByCompletedCommand { get; set; }
        public RelayCommand<DueStatus> FilterDueStatusCommand { get; set; }
        public ObservableCollection<SelectableItem<AssetFormListItemViewModel>> FilteredItems
        {
            get { return _filteredItems; }
            set { SetProperty(ref _filteredItems, value); }
        }

        public RelayCommand<FormStatus> FilterFormStatusCommand { get; set; }
        public RelayCommand FilterWorkflowCommand { get; set; }

        public int InProgressCount
        {
            get { return _inProgressCount; }
            set { SetProperty(ref _inProgressCount, value); }
        }

        public bool IsFilterByCompleted
        {
            get { return _isFilterByCompleted; }
            set
            {
                SetProperty(ref _isFilterByCompleted, value);
            }
        }

        public bool IsFilterByCurrent
        {
            get { return _isFilterByCurrent; }
            set
            {
                SetProperty(ref _isFilterByCurrent, value);
            }
        }

        public bool IsFilterByDue
        {
            get { return _isFilterByDue; }
            set
            {
                SetProperty(ref _isFilterByDue, value);
            }
        }

        public bool IsFilterByFail
        {
            get { return _isFilterByFail; }
            set
            {
                SetProperty(ref _isFilterByFail, value);
            }
        }

        public bool IsFilterByInProgress
        {
            get { return _isFilterByInProgress; }
            set
            {
                SetProperty(ref _isFilterByInProgress, value);
            }
        }

        public bool IsFilterByOverdue
        {
            get { return _isFilterByOverdue; }
            set
            {
                SetProperty(ref _isFilterByOverdue, value);
            }
        }

        public bool IsFilterByPass
        {
            get { return _isFilterByPass; }
            set
            {
                SetProperty(ref _isFilterByPass, value);
            }
        }

        public bool IsFilterByWorkflow
        {
            get { return _isFilterByWorkflow; }
            set
            {
                SetProperty(ref _isFilterByWorkflow, value);
            }
        }

        /// <summary>
        /// These four flags belong to OnSortBy; each tracks its own column, so toggling one column
        /// does not reset the others.
        /// </summary>
        public bool IsSortedByCompleteByAsc { get; private set; }
        public bool IsSortedByCompleteDateAsc { get; private set; }
        public bool IsSortedByCustPOAsc { get; private set; }
        public bool IsSortedByOrderAsc { get; private set; }
        public bool IsValid { get; set; }
        public ObservableCollection<SelectableItem<AssetFormListItemViewModel>> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public Asset Model
        {
            get { return _model; }
            set
            {
                SetProperty(ref _model, value);
            }
        }

        public MyJob MyJob
        {
            get { return _myJob; }
            set { SetProperty(ref _myJob, value); }
        }

        public MyJobTask MyJobTask
        {
            get { return _myJobTask; }
            set { SetProperty(ref _myJobTask, value); }
        }
        public ICommand OnViewJobCommand { get; set; }
        public ICommand OnViewJobTaskCommand { get; set; }
        public int OverdueCount
        {
            get { return _overdueCount; }
            set { SetProperty(ref _overdueCount, value); }
        }

        public int PassCount
        {
            get { return _passCount; }
            set { SetProperty(ref _passCount, value); }
        }

        public ICommand PassFormCommand { get; set; }
        /// <summary>
        /// Holds the attachment that the FieldDetails editor writes FileBytes into;
        /// OnConfirmAddPicture copies the bytes out and clears it.
        /// </summary>
        public Attachment Picture { get; set; }
        public ICommand RefreshListCommand { get; set; }
        public ICommand RemoveCommand { get; set; }
        public ICommand ShowItemActionsCommand { get; set; }
        public ICommand SortByCommand { get; set; }
        public ICommand SortCommand { get; set; }
        public ICommand ViewDetailsCommand { get; set; }
        public int WorkflowCount
        {
            get { return _workflowCount; }
            set { SetProperty(ref _workflowCount, value); }
        }
        /// <summary>
        /// Remembers which row opened the comments or picture editor so the confirm command knows
        /// which form to update.
        /// </summary>
        private AssetFormListItemViewModel SelectedItem { get; set; }

        /// <summary>
        /// The first value decides the context: an Asset goes to Model, a MyJob goes to MyJob,
        /// anything else is ignored. A MyJobTask is accepted only as the second of exactly two
        /// values. A null or empty array loads nothing at all.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null && values.Any())
            {
                if (values[0] is Asset)
                {
                    Model = (Asset)values[0];
                }
                else if (values[0] is MyJob)
                {
                    MyJob = (MyJob)values[0];
                }

                if (values.Length == 2)
                {
                    if (values[1] is MyJobTask)
                    {
                        MyJobTask = (MyJobTask)values[1];
                    }
                }
                await LoadView(false);
            }
        }

        /// <summary>
        /// With refreshAsset true, the asset is fetched again and the asset details view is flagged
        /// to reload when it next appears.
        /// </summary>
        public async Task LoadView(bool refreshAsset = false)
        {
            if (refreshAsset)
            {
                _backgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetDetailsView>();
                IAsset asset = await _assetDomainService.GetById(Model.TenantId, Model.Id, false);
                // Model is set to null and then to the fetched asset; the as cast leaves Model
                // null if the service returns something that is not an Asset.
                Model = null;
                Model = asset as Asset;
            }

            // Templates must be resolved before GetForms, since GetForms reads FormTemplates and
            // the schedules' template ids. Without an asset, only the job-task forms are loaded.
            if (Model != null)
            {
                await ResolveScheduleDependencies();
                await GetForms();
            }
            else
            {
                await GetForms();
            }

            // Items can still be null here when GetForms returned early for a job task with no
            // forms and nothing was loaded before.
            if (Items == null)
            {
                Items = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>();
            }

            FilterItems();

            // The due-status counts include schedule items only, while the form-status counts
            // include every item. For example, two overdue schedules and one failed ad hoc form
            // give OverdueCount 2 and FailCount 1.
            OverdueCount = Items.Where(n => n.Item.IsScheduleItem && n.Item.AssetSchedule?.DueStatus == DueStatus.Overdue).Count();
            DueCount = Items.Where(n => n.Item.IsScheduleItem && n.Item.AssetSchedule?.DueStatus == DueStatus.Due).Count();
            CurrentCount = Items.Where(n => n.Item.IsScheduleItem && n.Item.AssetSchedule?.DueStatus == DueStatus.Current).Count();
            FailCount = Items.Where(n => n.Item.FormStatus == FormStatus.Fail).Count();
            PassCount = Items.Where(n => n.Item.FormStatus == FormStatus.Pass).Count();
            InProgressCount = Items.Where(n => n.Item.FormStatus == FormStatus.InProgress).Count();
            WorkflowCount = Items.Where(n => n.Item.IsWorkflowItem).Count();
        }

        /// <summary>
        /// Only resets the flags; callers must run FilterItems afterwards to update FilteredItems.
        /// </summary>
        private void ClearFilters()
        {
            IsFilterByCurrent = false;
            IsFilterByDue = false;
            IsFilterByFail = false;
            IsFilterByInProgress = false;
            IsFilterByOverdue = false;
            IsFilterByPass = false;
            IsFilterByWorkflow = false;
            IsFilterByCompleted = false;
        }

        /// <summary>
        /// Gets the item's in-progress form, creating one if needed, for its tenant, asset,
        /// template and schedule. It stamps the completion time in UTC, the current user's name and
        /// the given status, saves through ChangeStatus, and reloads the whole list so the item
        /// moves to its new place.
        /// </summary>
        private async Task FillForm(AssetFormListItemViewModel item, FormStatus formStatus)
        {
            Form form = (Form)await _formDomainService.GetOrCreateInProgress(item.TenantId, item.AssetId, item.TemplateId, item.AssetSchedule?.Id);
            form.SetCompletedDate(DateTime.UtcNow);
            form.SetPerformedBy(_currentUser.Name);
            form.SetStatus(formStatus);
            await _formDomainService.ChangeStatus(form.TenantId, form.Id, form);
            await LoadView();
        }

        private void FilterItems()
        {
            // With no filter active, FilteredItems is the same collection object as Items rather
            // than a copy.
            if(!IsFilterByCurrent && !IsFilterByDue && !IsFilterByOverdue && !IsFilterByFail && !IsFilterByPass && !IsFilterByInProgress && !IsFilterByWorkflow && !IsFilterByCompleted)
            {
                FilteredItems = Items;
                return;
            }

            // Each active filter appends its own matches, so the result is the union of the
            // filters in append order. An item matching two active filters, such as an overdue
            // schedule whose form is in progress, is appended once per matching filter.
            List<SelectableItem<AssetFormListItemViewModel>> newList = new List<SelectableItem<AssetFormListItemViewModel>>();

            if(IsFilterByCurrent)
            {
                // Unlike the counts in LoadView, the due-status filters do not check
                // IsScheduleItem; any item whose AssetSchedule has that status matches.
                newList.AddRange(Items.Where(n => n.Item.AssetSchedule?.DueStatus == DueStatus.Current));
            }

            if (IsFilterByDue)
            {
                newList.AddRange(Items.Where(n => n.Item.AssetSchedule?.DueStatus == DueStatus.Due));
            }

            if (IsFilterByOverdue)
            {
                newList.AddRange(Items.Where(n => n.Item.AssetSchedule?.DueStatus == DueStatus.Overdue));
            }

            if (IsFilterByFail)
            {
                newList.AddRange(Items.Where(n => n.Item.FormStatus == FormStatus.Fail));
            }

            if (IsFilterByPass)
            {
                newList.AddRange(Items.Where(n => n.Item.FormStatus == FormStatus.Pass));
            }

            if (IsFilterByInProgress)
            {
                newList.AddRange(Items.Where(n => n.Item.FormStatus == FormStatus.InProgress));
            }

            if (IsFilterByWorkflow)
            {
                newList.AddRange(Items.Where(n => n.Item.IsWorkflowItem));
            }

            if (IsFilterByCompleted)
            {
                // Completed means the item has a form in any state other than InProgress, so
                // passed, failed and completed forms all match.
                newList.AddRange(Items.Where(n => n.Item.Form != null && n.Item.Form.Status != FormStatus.InProgress));
            }

            // The same ordering as Items: schedule items first (true sorts before false when
            // descending), then by due date, then by form completion date.
            FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(newList.OrderByDescending(n => n.Item.IsScheduleItem).ThenBy(n => n.Item.AssetSchedule?.DueDate).ThenBy(n => n.Item.Form?.CompletedDate));
        }

        /// <summary>
        /// Builds Items from four groups: finished stand-alone forms, finished workflows,
        /// in-progress forms not owned by one of the asset's schedules, and one entry per schedule
        /// of the asset.
        /// </summary>
        private async Task GetForms()
        {
            IForm[] forms = new IForm[0];
            IWorkflow[] workflows = new IWorkflow[0];

            if (Model != null)
            {

                // Fetches the asset's forms (finished and in progress) and workflows in parallel;
                // each task writes only its own local, so neither overwrites the other's result.
                await Task.WhenAll(new List<Task>
                {
                    Task.Run(async () => forms = await _formDomainService.GetByAssetId(Model.TenantId, Model.Id)),
                    Task.Run(async () => workflows = await _workflowDomainService.GetByAssetIds(Model.TenantId, Model.Id))
                });
            }
            else if (MyJobTask != null)
            {
                // With a job task but no linked forms, the method returns early and leaves Items
                // as it was.
                if (MyJobTask.Forms == null || !MyJobTask.Forms.Any())
                {
                    return;
                }

                // Job-task forms are fetched by id under Tenant.Any, and no workflows are loaded
                // in this mode.
                forms = await _formDomainService.GetByIds(Tenant.Any, MyJobTask.Forms.Select(x => x.FormId).ToArray());
                workflows = new IWorkflow[0];
            }

            List<SelectableItem<AssetFormListItemViewModel>> items = new List<SelectableItem<AssetFormListItemViewModel>>();


            // Forms that belong to a workflow are left out here; they appear through their
            // workflow entry instead.
            foreach (var form in forms.Where(n => n.Status != FormStatus.InProgress && !n.IsPartOfWorkflow))
            {
                items.Add(new SelectableItem<AssetFormListItemViewModel>(AssetFormListItemViewModel.CreateFromCompletedForm(form as Form)));
            }

            foreach (var workflow in workflows.Where(n => n.Status != WorkflowStatus.InProgress))
            {
                // A finished workflow is paired with the fetched form whose id matches the last
                // form listed on the workflow, or with null if none matches.
                IForm associatedForm = forms.FirstOrDefault(n => ((Form)n).Id == workflow.Forms.LastOrDefault()?.Id);
                items.Add(new SelectableItem<AssetFormListItemViewModel>(AssetFormListItemViewModel.CreateFromCompletedWorkflow(workflow as Workflow, associatedForm as Form)));
            }

            // An in-progress form belongs in this ad hoc group unless its ScheduleId matches one
            // of the asset's schedules; those forms are shown on the schedule's own row below.
            // Without an asset, every in-progress form lands here.
            foreach (var form in forms.Where(n => n.Status == FormStatus.InProgress && (Model == null || !Model.Schedules.Any(x => x.Id == n.ScheduleId))))
            {
                Workflow associatedWorkflow = null;

                if (form.IsPartOfWorkflow)
                {
                    // For a workflow form, the owning workflow is looked up among the fetched
                    // workflows by WorkflowId and may be null if that workflow was not returned.
                    associatedWorkflow = (Workflow)workflows.FirstOrDefault(n => (n as DomainEntity).Id == form.WorkflowId);
                }

                items.Add(new SelectableItem<AssetFormListItemViewModel>(AssetFormListItemViewModel.CreateFromAdhocForm(form as Form, associatedWorkflow)));
            }

            // Every schedule produces exactly one row, whether or not work has started on it; with
            // no asset this loop runs zero times.
            foreach (var assetSchedule in Model?.Schedules ?? new AssetSchedule[0])
            {
                Form? inProgressForm = null;
                Workflow inProgressWorkflow = null;
                IFormTemplate template = null;

                // The template id prefix decides the kind: "formTemplate::" ids are form
                // schedules, and every other id is treated as a workflow template.
                if (assetSchedule.TemplateId.StartsWith("formTemplate::"))
                {
                    // The schedule's current form must match the schedule id, the same template
                    // and InProgress status; finished forms for the schedule already appear in the
                    // first group.
                    inProgressForm = (Form)forms.FirstOrDefault(n => n.ScheduleId == assetSchedule.Id && n.FormTemplateId == assetSchedule.TemplateId && n.Status == FormStatus.InProgress);
                    template = FormTemplates.FirstOrDefault(n => ((FormTemplate)n).Id == assetSchedule.TemplateId);

                    if (template == null)
                    {
                        // Falls back to a single fetch when ResolveScheduleDependencies did not
                        // cache this template, for example when the schedule already had its
                        // Template set.
                        template = await _formTemplateDomainService.GetById(Model.TenantId, assetSchedule.TemplateId);
                    }
                }
                else
                {
                    inProgressWorkflow = workflows.FirstOrDefault(n => n.ScheduleId == assetSchedule.Id && n.WorkflowTemplate.Id == assetSchedule.TemplateId && n.Status == WorkflowStatus.InProgress) as Workflow;

                    if (inProgressWorkflow != null)
                    {
                        // For a running workflow, the row shows the first form the workflow lists
                        // as in progress, matched by id against the fetched forms.
                        if (inProgressWorkflow.Forms.Any(n => n.Status == FormStatus.InProgress))
                        {
                            inProgressForm = (Form)forms.FirstOrDefault(n => ((Form)n).Id == inProgressWorkflow.Forms.FirstOrDefault(a => a.Status == FormStatus.InProgress).Id);
                        }
                    }
                }
                items.Add(new SelectableItem<AssetFormListItemViewModel>(AssetFormListItemViewModel.CreateFromSchedule(Model.TenantId, Model.Id, assetSchedule, inProgressForm, inProgressWorkflow, template)));
            }

            // Replacing Items creates a new collection; FilteredItems still points at the old one
            // until FilterItems runs again.
            Items = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(items.OrderByDescending(n => n.Item.IsScheduleItem).ThenBy(n => n.Item.AssetSchedule?.DueDate).ThenBy(n => n.Item.Form?.CompletedDate));
        }

        /// <summary>
        /// async void because it is bound directly to a command, so exceptions are caught and shown
        /// here instead of being lost.
        /// </summary>
        private async void OnAddComments(AssetFormListItemViewModel item)
        {
            try
            {
                SelectedItem = item;
                // Opens the field editor bound to this view model's Comments property; the editor
                // runs ConfirmAddCommentsCommand when the user confirms.
                await App.BackgroundProcessingService.Navigate<FieldDetails>(this, "Comments", item.Name + " - Add Comments", false, false, null, new Field() { IsReadOnly = false}, false, false, ConfirmAddCommentsCommand);
            }
            catch (Exception ex)
            {
                await App.AlertService.ShowError(ex.Message);
            }
        }

        private async Task OnAddNew()
        {
            if (!CanCreateForm)
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }

            // Passes the asset id as a one-element array along with the job and task, so a form
            // created there stays linked to the same context.
            await _backgroundProcessingService.Navigate<FillFormView>(new string[] { Model.Id }, false, this, MyJob, MyJobTask);
        }

        private async void OnAddPicture(AssetFormListItemViewModel item)
        {
            try
            {
                SelectedItem = item;

                // A fresh Attachment is created for each request so bytes from a previous picture
                // are never reused.
                Picture = new Attachment();

                await App.BackgroundProcessingService.Navigate<FieldDetails>(Picture, "FileBytes", item.Name + " - Add Picture", false, false, null, new Field() { IsReadOnly = false }, false, false, ConfirmAddPictureCommand);
            }
            catch (Exception ex)
            {
                await App.AlertService.ShowError(ex.Message);
            }
        }

        private void OnClearFilters()
        {
            ClearFilters();
            FilterItems();
        }

        private async void OnCompleteForm(AssetFormListItemViewModel item)
        {
            // Runs through the background service so FillForm's service calls and reload happen
            // under its processing wrapper.
            await App.BackgroundProcessingService.Run(async () =>
            {
                await FillForm(item, FormStatus.Completed);
            });
        }

        private async Task OnConfirmAddComments()
        {
            await App.BackgroundProcessingService.Run(async () =>
            {
                // Does nothing when no row was selected or the text is null or empty; in that case
                // Comments and SelectedItem are left unchanged.
                if (SelectedItem != null && !string.IsNullOrEmpty(Comments))
                {
                    Form form = null;
                    // A row without a form, such as a schedule not yet started, gets an
                    // in-progress form created so the comment has somewhere to go.
                    if (SelectedItem.Form == null)
                    {
                        form = (Form)await _formDomainService.GetOrCreateInProgress(SelectedItem.TenantId, SelectedItem.AssetId, SelectedItem.TemplateId, SelectedItem.AssetSchedule?.Id);
                    }
                    else
                    {
                        form = SelectedItem.Form;
                    }

                    if (form == null)
                    {
                        await App.AlertService.ShowError("Error adding Comments to this Form. Please contact the support team.");
                        return;
                    }
                    // Finds the first field across all sections whose trimmed, lower-cased name is
                    // "comments". If no such field exists, nothing is saved, but the text and
                    // selection are still cleared below.
                    FormField? field = form.FormSections.SelectMany(n => n.FormFields).FirstOrDefault(n => n.Name.Trim().ToLower() == "comments");

                    if (field != null)
                    {
                        // Appends an entry in the form "##[user MM/dd/yyyy] text" using the
                        // device's local date. For example, an empty field becomes "##[Name date]
                        // Checked seals", and a second comment is added after a single space.
                        field.Value = $"{field.Value?.ToString()}{(field.Value != null ? " " : string.Empty)}##[{_currentUser.Name} {DateTime.Now:MM/dd/yyyy}] {Comments}";
                        await _formDomainService.Update(form.TenantId, form.Id, form);
                        await LoadView();
                    }
                    Comments = null;
                    SelectedItem = null;
                }

            });
        }

        private async Task OnConfirmAddPicture()
        {
            await App.BackgroundProcessingService.Run(async () =>
            {
                // Requires a selected row and a picture with at least one byte; otherwise Picture
                // and SelectedItem are kept.
                if (SelectedItem != null && Picture?.FileBytes != null && Picture?.FileBytes?.Length > 0)
                {
                    Form form = null;

                    if (SelectedItem.Form == null)
                    {
                        form = (Form)await _formDomainService.GetOrCreateInProgress(SelectedItem.TenantId, SelectedItem.AssetId, SelectedItem.TemplateId, SelectedItem.AssetSchedule?.Id);
                    }
                    else
                    {
                        form = SelectedItem.Form;
                    }

                    if (form == null)
                    {
                        await App.AlertService.ShowError("Error adding Picture to this Form. Please contact the support team.");
                        return;
                    }

                    // Works on a copy of the attachments, or on a new list when there are none,
                    // and then writes the whole array back to the form.
                    List<Attachment> attachments = form.Attachments?.ToList() ?? new List<Attachment>();

                    Attachment attachment = new Attachment();
                    attachment.FileBytes = Picture.FileBytes;

                    // The bytes are published under a random upper-case GUID name with a .PNG
                    // extension, and the name the file service returns becomes both the internal
                    // and the display name.
                    attachment.InternalName = await _fileDomainService.PublishFile(form.TenantId, $"{Guid.NewGuid().ToString().ToUpper()}.PNG", attachment.FileBytes);

                    attachment.Name = attachment.InternalName;
                    attachments.Add(attachment);

                    form.Attachments = attachments.ToArray();
                    await _formDomainService.Update(form.TenantId, form.Id, form);

                    // Picture and SelectedItem are cleared before the reload, so a second confirm
                    // without reopening the editor finds no picture and does nothing.
                    Picture = null;
                    SelectedItem = null;
                    await LoadView();
                }
            });
        }

        private async void OnFailForm(AssetFormListItemViewModel item)
        {
            await App.BackgroundProcessingService.Run(async () =>
            {
                await FillForm(item, FormStatus.Fail);
            });
        }

        /// <summary>
        /// The completed filter is exclusive: it clears every other flag first, and every other
        /// filter command turns it off.
        /// </summary>
        private void OnFilterByCompleted()
        {
            ClearFilters();
            IsFilterByCompleted = true;
            FilterItems();
        }

        /// <summary>
        /// Each call toggles one due-status flag while leaving the others as they are, so several
        /// statuses can be combined. A value not handled by this switch only clears the completed
        /// filter.
        /// </summary>
        private void OnFilterDueStatus(DueStatus dueStatus)
        {
            IsFilterByCompleted = false;
            switch (dueStatus)
            {
                case DueStatus.Overdue:
                    IsFilterByOverdue = !IsFilterByOverdue;
                    break;
                case DueStatus.Due:
                    IsFilterByDue = !IsFilterByDue;
                    break;
                case DueStatus.Current:
                    IsFilterByCurrent = !IsFilterByCurrent;
                    break;
            }
            FilterItems();
        }

        private void OnFilterFormStatus(FormStatus formStatus)
        {
            IsFilterByCompleted = false;
            switch (formStatus)
            {
                case FormStatus.InProgress:
                    IsFilterByInProgress = !IsFilterByInProgress;
                    break;
                case FormStatus.Pass:
                    IsFilterByPass = !IsFilterByPass;
                    break;
                case FormStatus.Fail:
                    IsFilterByFail = !IsFilterByFail;
                    break;
            }
            FilterItems();
        }

        /// <summary>
        /// Toggles the workflow filter alone and turns off the completed filter, as the other
        /// toggles do.
        /// </summary>
        private void OnFilterWorkdlow()
        {
            IsFilterByCompleted = false;
            IsFilterByWorkflow = !IsFilterByWorkflow;
            FilterItems();
        }

        private async void OnPassForm(AssetFormListItemViewModel item)
        {
            await App.BackgroundProcessingService.Run(async () =>
            {
                await FillForm(item, FormStatus.Pass);
            });
        }

        private void OnRemove()
        {
        }

        /// <summary>
        /// The row's current state is read before all open rows are closed, so tapping an open row
        /// closes it and tapping a closed row makes it the only open one.
        /// </summary>
        private void OnShowItemActions(SelectableItem<AssetFormListItemViewModel> item)
        {
            var isShowingActions = item.IsShowingActions;
            foreach (var i in FilteredItems.Where(n => n.IsShowingActions))
            {
                i.IsShowingActions = false;
            }

            item.IsShowingActions = !isShowingActions;
        }

        /// <summary>
        /// Alternates between the default order and its full reverse: schedule items last, latest
        /// due date first, latest completion first. Only FilteredItems is reordered; the next
        /// FilterItems restores the default order.
        /// </summary>
        private void OnSort()
        {
            if (FilteredItems == null || !FilteredItems.Any())
            {
                return;
            }

            IOrderedEnumerable<SelectableItem<AssetFormListItemViewModel>> orderedItems = sortAscending
                ? FilteredItems.OrderBy(n => n.Item.IsScheduleItem).ThenByDescending(x => x.Item.AssetSchedule?.DueDate).ThenByDescending(x => x.Item.Form?.CompletedDate)
                : FilteredItems.OrderByDescending(n => n.Item.IsScheduleItem).ThenBy(x => x.Item.AssetSchedule?.DueDate).ThenBy(x => x.Item.Form?.CompletedDate);
            sortAscending = !sortAscending;

            FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(orderedItems);
        }

        /// <summary>
        /// Each column keeps its own direction flag, so the first press on a column sorts ascending
        /// and the next sorts descending. Rows without a form sort by a null key. Keys are matched
        /// case-insensitively, and unknown keys leave the list unchanged.
        /// </summary>
        private void OnSortBy(string filterType)
        {
            switch (filterType.ToLower())
            {
                case "completeddate":
                    IsSortedByCompleteDateAsc = !IsSortedByCompleteDateAsc;
                    if (IsSortedByCompleteDateAsc)
                    {
                        FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderBy(n => n.Item.Form?.CompletedDate));
                        break;
                    }
                    FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderByDescending(n => n.Item.Form?.CompletedDate));
                    break;
                case "completedby":
                    IsSortedByCompleteByAsc = !IsSortedByCompleteByAsc;
                    if (IsSortedByCompleteByAsc)
                    {
                        FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderBy(n => n.Item.Form?.PerformedBy));
                        break;
                    }
                    FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderByDescending(n => n.Item.Form?.PerformedBy));
                    break;
                case "order":
                    IsSortedByOrderAsc = !IsSortedByOrderAsc;
                    if (IsSortedByOrderAsc)
                    {
                        FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderBy(n => n.Item.Form?.Order));
                        break;
                    }
                    FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderByDescending(n => n.Item.Form?.Order));
                    break;
                case "custpo":
                    IsSortedByCustPOAsc = !IsSortedByCustPOAsc;
                    if (IsSortedByCustPOAsc)
                    {
                        FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderBy(n => n.Item.Form?.CustPO));
                        break;
                    }
                    FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderByDescending(n => n.Item.Form?.CustPO));
                    break;
            }
        }

        private async void OnViewDetails(AssetFormListItemViewModel assetFormListItemViewModel)
        {
            // Browsing is always required. Opening a schedule row that has no form also needs
            // create:form, and opening a workflow row with no workflow needs create:workflow,
            // since opening it would start one.
            if(!CanBrowseForm || (!CanCreateForm && assetFormListItemViewModel.IsScheduleItem && assetFormListItemViewModel.Form == null) || (!CanCreateWorkflow && assetFormListItemViewModel.IsWorkflowItem && assetFormListItemViewModel.Workflow == null))
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }

            // Only workflow rows with an existing workflow open the workflow view; all other rows,
            // including workflow rows not yet started, open the form view with the job context.
            if(assetFormListItemViewModel.IsWorkflowItem && assetFormListItemViewModel.Workflow != null)
            {
                await _backgroundProcessingService.Navigate<AssetWorkflowDetailsView>(assetFormListItemViewModel, this);
            }
            else
            {
                await _backgroundProcessingService.Navigate<AssetFormDetailsView>(new AssetFormDetailsViewMessage(assetFormListItemViewModel, this, MyJob, MyJobTask));
            }
        }

        /// <summary>
        /// Goes back to the job list instead of pushing a new page.
        /// </summary>
        private async void OnViewJob()
        {
            await App.BackgroundProcessingService.GoBack<JobListView>();
        }

        private async void OnViewJobTask()
        {
            await App.BackgroundProcessingService.GoBack<TaskListView>();
        }

        /// <summary>
        /// Collects the distinct template ids of schedules that have no Template yet and fetches
        /// them in two batches split by prefix. Each such schedule then gets an id/name pair, or
        /// null if its template was not returned.
        /// </summary>
        private async Task ResolveScheduleDependencies()
        {
            var templateIds = Model.Schedules.Where(n => !string.IsNullOrEmpty(n.TemplateId) && n.Template == null).Select(n => n.TemplateId).Distinct().ToArray();

            if (templateIds.Any())
            {
                IFormTemplate[] formTemplates = await _formTemplateDomainService.GetByIds(Model.TenantId, templateIds.Where(n => n.StartsWith("formTemplate::")).ToArray());
                // Stored so GetForms can look up form templates without another call; this is
                // replaced only when there is something to resolve.
                FormTemplates = formTemplates;
                IWorkflowTemplate[] workflowTemplates = await _workflowTemplateDomainService.GetByIds(Model.TenantId, templateIds.Where(n => n.StartsWith("workflowTemplate::")).ToArray());

                foreach (var assetSchedule in Model.Schedules.Where(n => n.Template == null))
                {
                    if (assetSchedule.TemplateId.StartsWith("formTemplate::"))
                    {
                        var template = (FormTemplate)FormTemplates.FirstOrDefault(n => ((FormTemplate)n).Id == assetSchedule.TemplateId);
                        assetSchedule.Template = template != null ? IdNameValueObject.CreateNew(template.Id, template.Name) : null;
                    }
                    else
                    {
                        var template = (WorkflowTemplate)workflowTemplates.FirstOrDefault(n => ((WorkflowTemplate)n).Id == assetSchedule.TemplateId);
                        assetSchedule.Template = template != null ? IdNameValueObject.CreateNew(template.Id, template.Name) : null;
                    }
                    // The dirty flag is cleared after setting Template, so filling in display data
                    // leaves the schedule marked as unchanged.
                    assetSchedule.SetIsDirty(false);
                }
            }
        }
    }
}
