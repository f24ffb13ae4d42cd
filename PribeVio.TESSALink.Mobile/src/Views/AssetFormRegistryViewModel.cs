/*
 * Lists an asset's forms, workflows and schedules, or the forms of one job task, as selectable
 * rows that can be filtered, counted, sorted and opened. Load stores the job and task and calls
 * LoadView. LoadView calls GetForms to rebuild Items from domain-service results, then FilterItems
 * derives FilteredItems from Items and the eight filter flags, and then the status counts are
 * taken from the full Items. The filter commands change flags and rerun FilterItems. The sort
 * commands reorder only FilteredItems, so the next filter or refresh brings back the default
 * order. Scopes read in the constructor gate adding forms and opening details.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class AssetFormRegistryViewModel : DomainObject, IViewModel
    {
        /// <summary>
        /// Proxies for each domain service, chosen once in the constructor from the session's
        /// connected-services flag, so changing that flag later does not affect this instance.
        /// </summary>
        private readonly IAssetDomainService _assetDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IWorkflowDomainService _workflowDomainService;
        private readonly IWorkflowTemplateDomainService _workflowTemplateDomainService;

        /// <summary>
        /// Injected navigation service, used by OnViewDetails to open detail views.
        /// </summary>
        private IBackgroundProcessingService _backgroundProcessingService;
        /// <summary>
        /// Badge counts, all set together by LoadView from the unfiltered Items.
        /// </summary>
        private int _currentCount;
        private int _dueCount;
        private int _failCount;
        /// <summary>
        /// Rows currently shown. FilterItems, OnSort and OnSortBy replace it with a new collection,
        /// and with no filter active it is the Items instance itself.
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
        /// Full row list, replaced as a whole by GetForms on each load.
        /// </summary>
        private ObservableCollection<SelectableItem<AssetFormListItemViewModel>> _items;
        /// <summary>
        /// When set, GetForms loads the asset's completed work, workflows and schedules. It takes
        /// precedence over MyJobTask.
        /// </summary>
        private Asset _model;
        private MyJob _myJob;
        /// <summary>
        /// Used by GetForms only when Model is null, to load the task's own forms by id.
        /// </summary>
        private MyJobTask _myJobTask;
        private int _overdueCount;
        private int _passCount;
        private int _workflowCount;
        /// <summary>
        /// Direction toggle for OnSort. Starting at false makes the first sort apply the default
        /// order before flipping.
        /// </summary>
        private bool sortAscending = false;

        public AssetFormRegistryViewModel(
            IBackgroundProcessingService backgroundProcessingService,
            ICurrentSessionService currentSessionService,
            ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy)
        {
            // Every proxy is obtained with the same connected-services flag, read here at
            // construction time.
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices());
            _backgroundProcessingService = backgroundProcessingService;
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>(currentSessionService.GetUseConnectedServices());
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(currentSessionService.GetUseConnectedServices());
            _workflowDomainService = domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(currentSessionService.GetUseConnectedServices());
            _workflowTemplateDomainService = domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>(currentSessionService.GetUseConnectedServices());

            AddNewCommand = new RelayCommand(OnAddNew);
            // Refresh reruns LoadView as a whole, so it refetches, refilters and recounts using
            // the current filter flags.
            RefreshListCommand = new AsyncCommand(LoadView);
            FilterDueStatusCommand = new RelayCommand<DueStatus>(OnFilterDueStatus);
            FilterFormStatusCommand = new RelayCommand<FormStatus>(OnFilterFormStatus);
            FilterWorkflowCommand = new RelayCommand(OnFilterWorkdlow);
            RemoveCommand = new Command(OnRemove);
            SortCommand = new Command(OnSort);
            ViewDetailsCommand = new Command<AssetFormListItemViewModel>(OnViewDetails);
            SortByCommand = new Command<string>(OnSortBy);
            FilterByCompletedCommand = new Command(OnFilterByCompleted);
            ClearFiltersCommand = new Command(OnClearFilters);

            // Scopes are read once; CanBrowseForm, CanCreateForm and CanCreateWorkflow are
            // get-only and keep these values for the life of the view model.
            CanBrowseForm = currentUser.HasScope("browse:form");
            CanCreateForm = currentUser.HasScope("create:form");
            CanCreateWorkflow = currentUser.HasScope("create:workflow");
        }

        public ICommand AddNewCommand { get; set; }
        public bool CanBrowseForm { get; }
        public bool CanCreateForm { get; }
        public bool CanCreateWorkflow { get; }
        public ICommand ClearFiltersCommand { get; set; }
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
        /// <summary>
        /// Exclusive filter: OnFilterByCompleted clears every other flag, and each toggle command
        /// clears this one.
        /// </summary>
        public bool IsFilterByCompleted
        {
            get { return _isFilterByCompleted; }
            set { SetProperty(ref _isFilterByCompleted, value); }
        }
        public bool IsFilterByCurrent
        {
            get { return _isFilterByCurrent; }
            set { SetProperty(ref _isFilterByCurrent, value); }
        }
        public bool IsFilterByDue
        {
            get { return _isFilterByDue; }
            set { SetProperty(ref _isFilterByDue, value); }
        }
        public bool IsFilterByFail
        {
            get { return _isFilterByFail; }
            set { SetProperty(ref _isFilterByFail, value); }
        }
        public bool IsFilterByInProgress
        {
            get { return _isFilterByInProgress; }
            set { SetProperty(ref _isFilterByInProgress, value); }
        }
        public bool IsFilterByOverdue
        {
            get { return _isFilterByOverdue; }
            set { SetProperty(ref _isFilterByOverdue, value); }
        }
        public bool IsFilterByPass
        {
            get { return _isFilterByPass; }
            set { SetProperty(ref _isFilterByPass, value); }
        }
        public bool IsFilterByWorkflow
        {
            get { return _isFilterByWorkflow; }
            set { SetProperty(ref _isFilterByWorkflow, value); }
        }
        /// <summary>
        /// Per-column direction flags flipped by OnSortBy. Each starts false, so the first press on
        /// a column sorts ascending.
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
            set { SetProperty(ref _model, value); }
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
        public ICommand RefreshListCommand { get; set; }
        public ICommand RemoveCommand { get; set; }
        public ICommand SortByCommand { get; set; }
        public ICommand SortCommand { get; set; }
        public ICommand ViewDetailsCommand { get; set; }
        public int WorkflowCount
        {
            get { return _workflowCount; }
            set { SetProperty(ref _workflowCount, value); }
        }

        /// <summary>
        /// Expects a MyJob at index 0 and a MyJobTask at index 1. When either does not match its
        /// type, nothing is stored and no load happens. Model is not set here, so this entry point
        /// drives the job-task branch of GetForms unless Model was assigned elsewhere.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null && values.Any())
            {
                var myJob = values[0] as MyJob;
                if (myJob != null)
                {
                    var myJobTask = values[1] as MyJobTask;
                    if (myJobTask != null)
                    {
                        MyJob = myJob;
                        MyJobTask = myJobTask;
                        await this.LoadView();
                    }
                }
            }
        }

        /// <summary>
        /// Must run after Model or MyJobTask is set, because GetForms chooses its data source from
        /// them.
        /// </summary>
        public async Task LoadView()
        {
            await GetForms();

            // GetForms can return early for a task without forms without assigning Items. On a
            // first load this leaves Items null, so an empty collection is created. On later loads
            // the previous rows remain.
            if (this.Items == null)
            {
                this.Items = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>();
            }

            // Reapplies the existing filter flags so that a refresh keeps the user's filter
            // selection.
            FilterItems();

            // Counts use Items rather than FilteredItems, so the badges show totals for every row
            // whatever filters are active. Pass counts rows with FormStatus.Completed.
            OverdueCount = Items.Where(n => n.Item.IsScheduleItem && n.Item.AssetSchedule?.DueStatus == DueStatus.Overdue).Count();
            DueCount = Items.Where(n => n.Item.IsScheduleItem && n.Item.AssetSchedule?.DueStatus == DueStatus.Due).Count();
            CurrentCount = Items.Where(n => n.Item.IsScheduleItem && n.Item.AssetSchedule?.DueStatus == DueStatus.Current).Count();
            FailCount = Items.Where(n => n.Item.FormStatus == FormStatus.Fail).Count();
            PassCount = Items.Where(n => n.Item.FormStatus == FormStatus.Completed).Count();
            InProgressCount = Items.Where(n => n.Item.FormStatus == FormStatus.InProgress).Count();

            WorkflowCount = Items.Where(n => n.Item.IsWorkflowItem).Count();
        }

        /// <summary>
        /// Only resets the flags and leaves FilteredItems as it is. Each caller runs FilterItems
        /// afterwards to update the rows.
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
        /// The active filters are combined as a union: an item that matches two filters is shown
        /// once. With no filter set, FilteredItems is the same instance as Items, not a copy.
        /// </summary>
        private void FilterItems()
        {
            if (!IsFilterByCurrent
                && !IsFilterByDue
                && !IsFilterByOverdue
                && !IsFilterByFail
                && !IsFilterByPass
                && !IsFilterByInProgress
                && !IsFilterByWorkflow
                && !IsFilterByCompleted)
            {
                FilteredItems = Items;
                return;
            }

            // An item that matches several active flags is added once per flag here. Each filter
            // tests only its own condition, so, for example, the due-status filters match any row
            // whose AssetSchedule carries that status.
            var filtered = new List<SelectableItem<AssetFormListItemViewModel>>();

            if (IsFilterByCurrent)
            {
                filtered.AddRange(Items.Where(n => n.Item.AssetSchedule?.DueStatus == DueStatus.Current));
            }

            if (IsFilterByDue)
            {
                filtered.AddRange(Items.Where(n => n.Item.AssetSchedule?.DueStatus == DueStatus.Due));
            }

            if (IsFilterByOverdue)
            {
                filtered.AddRange(Items.Where(n => n.Item.AssetSchedule?.DueStatus == DueStatus.Overdue));
            }

            if (IsFilterByFail)
            {
                filtered.AddRange(Items.Where(n => n.Item.FormStatus == FormStatus.Fail));
            }

            if (IsFilterByPass)
            {
                filtered.AddRange(Items.Where(n => n.Item.FormStatus == FormStatus.Completed));
            }

            if (IsFilterByInProgress)
            {
                filtered.AddRange(Items.Where(n => n.Item.FormStatus == FormStatus.InProgress));
            }

            if (IsFilterByWorkflow)
            {
                filtered.AddRange(Items.Where(n => n.Item.IsWorkflowItem));
            }

            if (IsFilterByCompleted)
            {
                // Completed matches any row with a form whose status is not InProgress, so Fail
                // rows are included along with Completed ones. The result below is then ordered
                // like GetForms: schedule rows first, then earlier due date, then earlier
                // completion date.
                filtered.AddRange(Items.Where(n => n.Item.Form != null && n.Item.Form.Status != FormStatus.InProgress));
            }

            // Sort by workflows & schedules with the due earliest showing at the top followed by completed forms. 
            this.FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(
                filtered.Distinct()
                    .OrderByDescending(n => n.Item.IsScheduleItem)
                    .ThenBy(n => n.Item.AssetSchedule?.DueDate)
                    .ThenBy(n => ((FormProjection)n.Item.Form)?.CompletedDate));
        }

        /// <summary>
        /// Builds rows in four passes: finished standalone forms, finished workflows, in-progress
        /// unscheduled forms, and then one row per asset schedule. The rows are then ordered with
        /// schedule rows first (true sorts before false under OrderByDescending), then by due date,
        /// then by completion date. Example: a schedule due in 3 days, a schedule due in 10 days
        /// and a completed form come out in that order.
        /// </summary>
        private async Task GetForms()
        {
            IForm[] forms = null;
            IWorkflow[] workflows = null;

            if (this.Model != null)
            {
                // The asset branch asks for the asset's completed work and for the workflows that
                // reference this single asset id.
                forms = await _formDomainService.GetCompletedWork(this.Model.TenantId, this.Model.Id);
                workflows = await _workflowDomainService.GetByAssetIds(this.Model.TenantId, new string[] { this.Model.Id });
            }
            else if (this.MyJobTask != null)
            {
                if (this.MyJobTask.Forms != null && this.MyJobTask.Forms.Any())
                {
                    // The job-task branch fetches the task's forms by id with Tenant.Any and no
                    // workflows, so the workflow pass adds nothing. Model is null here, so the
                    // schedule pass adds nothing either.
                    forms = await _formDomainService.GetByIds(Tenant.Any, MyJobTask.Forms.Select(x => x.FormId).ToArray());
                    workflows = new IWorkflow[] { };
                }
                else
                {
                    // A task with no forms stops before Items is reassigned. LoadView handles the
                    // resulting null or unchanged Items.
                    return;
                }
            }

            var results = new List<SelectableItem<AssetFormListItemViewModel>>();

            // Forms belonging to a workflow are skipped here so that they appear through their
            // workflow's row instead of being listed twice.
            foreach (var form in forms.Where(n => n.Status != FormStatus.InProgress && n.IsPartOfWorkflow == false))
            {
                results.Add(new SelectableItem<AssetFormListItemViewModel>(AssetFormListItemViewModel.CreateFromCompletedForm(form as Form)));
            }

            // Each finished workflow is paired with the fetched form whose id matches the
            // workflow's last form. When there is no such form, associatedForm is null.
            foreach (var workflow in workflows.Where(n => n.Status != WorkflowStatus.InProgress))
            {
                // The cast to Form is there because the id is read through Form rather than
                // through IForm.
                var associatedForm = forms.FirstOrDefault(n => (n as Form).Id == workflow.Forms.LastOrDefault()?.Id);

                results.Add(new SelectableItem<AssetFormListItemViewModel>(AssetFormListItemViewModel.CreateFromCompletedWorkflow(workflow as Workflow, associatedForm as Form)));
            }

            // In-progress forms with a schedule id are left out here because the schedule pass
            // below attaches them to their schedule row.
            foreach (var form in forms.Where(n => n.Status == FormStatus.InProgress && string.IsNullOrEmpty(n.ScheduleId)))
            {
                Workflow workflow = null;

                // For a workflow member, the owning workflow is found by WorkflowId. If it was not
                // fetched, workflow stays null.
                if (form.IsPartOfWorkflow)
                {
                    workflow = (Workflow)workflows.FirstOrDefault(n => (n as DomainEntity).Id == form.WorkflowId);
                }

                results.Add(new SelectableItem<AssetFormListItemViewModel>(AssetFormListItemViewModel.CreateFromAdhocForm(form as Form, workflow)));
            }

            // With a null Model, which is the job-task branch, this iterates nothing.
            foreach (var assetSchedule in Model?.Schedules ?? Enumerable.Empty<AssetSchedule>())
            {
                {
                    Form inProgressForm = null;
                    IWorkflow inProgressWorkflow = null;

                    // The TemplateId prefix decides the kind of schedule, and any other prefix
                    // goes down the workflow branch. In the form branch the first form matching
                    // schedule, template and in-progress status wins.
                    if (assetSchedule.TemplateId.StartsWith("formTemplate::"))
                    {
                        inProgressForm = (Form)forms.FirstOrDefault(n => n.ScheduleId == assetSchedule.Id
                            && n.FormTemplateId == assetSchedule.TemplateId
                            && n.Status == FormStatus.InProgress);
                    }
                    else
                    {
                        // A workflow is taken as in progress for this schedule only when schedule
                        // id, workflow template id and InProgress status all match.
                        inProgressWorkflow = workflows.FirstOrDefault(n => n.ScheduleId == assetSchedule.Id
                            && n.WorkflowTemplate.Id == assetSchedule.TemplateId
                            && n.Status == WorkflowStatus.InProgress);

                        if (inProgressWorkflow != null)
                        {
                            // The schedule row shows the workflow's first in-progress form, looked
                            // up by id among the fetched forms. If the fetch did not include that
                            // form, inProgressForm stays null.
                            if (inProgressWorkflow.Forms.Any(n => n.Status == FormStatus.InProgress))
                            {
                                inProgressForm = (Form)forms.FirstOrDefault(n => (n as Form).Id == inProgressWorkflow.Forms.FirstOrDefault(a => a.Status == FormStatus.InProgress).Id);
                            }
                        }
                    }

                    // Each schedule gets exactly one row, whether or not an in-progress form or
                    // workflow was found for it.
                    var scheduleItem = new SelectableItem<AssetFormListItemViewModel>(
                        AssetFormListItemViewModel.CreateFromSchedule(
                            this.Model.TenantId,
                            this.Model.Id,
                            assetSchedule,
                            inProgressForm,
                            inProgressWorkflow as Workflow,
                            null));

                    results.Add(scheduleItem);
                }
            }

            // Sort by workflows & schedules with the due earliest showing at the top followed by completed forms. 
            this.Items = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(results
                .OrderByDescending(n => n.Item.IsScheduleItem)
                .ThenBy(n => n.Item.AssetSchedule?.DueDate)
                .ThenBy(n => ((FormProjection)n.Item.Form)?.CompletedDate));
        }

        /// <summary>
        /// The permission check comes before the Model check, so a user without create:form sees
        /// the warning even when no asset is loaded. The navigation passes the asset id wrapped in
        /// an array, then false, then this view model.
        /// </summary>
        private async void OnAddNew()
        {
            if (!CanCreateForm)
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");

                return;
            }

            if (Model == null)
            {
                return;
            }

            await App.BackgroundProcessingService.Navigate<Views.Shared.FillFormView>(new Object[] { new string[] { Model.Id }, false, this });
        }

        private void OnClearFilters()
        {
            ClearFilters();

            FilterItems();
        }

        /// <summary>
        /// Makes Completed the only active filter, then rebuilds FilteredItems.
        /// </summary>
        private void OnFilterByCompleted()
        {
            ClearFilters();

            IsFilterByCompleted = true;

            FilterItems();
        }

        /// <summary>
        /// Toggles one due-status flag and keeps the others, combining them as a union. Example:
        /// Overdue on, then Due on, shows both groups; pressing Overdue again leaves only due rows.
        /// Other DueStatus values change no flag but still rerun FilterItems.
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

        /// <summary>
        /// FormStatus.Completed toggles the Pass flag. Other statuses change no flag, but the
        /// Completed filter is still cleared and FilteredItems is rebuilt.
        /// </summary>
        private void OnFilterFormStatus(FormStatus formStatus)
        {
            IsFilterByCompleted = false;

            switch (formStatus)
            {
                case FormStatus.InProgress:
                    IsFilterByInProgress = !IsFilterByInProgress;
                    break;
                case FormStatus.Completed:
                    IsFilterByPass = !IsFilterByPass;
                    break;
                case FormStatus.Fail:
                    IsFilterByFail = !IsFilterByFail;
                    break;
            }

            FilterItems();
        }

        /// <summary>
        /// Toggles the workflow filter and clears the exclusive Completed filter.
        /// </summary>
        private void OnFilterWorkdlow()
        {
            IsFilterByCompleted = false;

            IsFilterByWorkflow = !IsFilterByWorkflow;

            FilterItems();
        }

        private void OnRemove()
        {
        }

        /// <summary>
        /// Alternates between the default order and a reversed one. Starting with sortAscending
        /// false, the first press puts schedule rows first with the earliest due date and earliest
        /// completion first. The second press puts non-schedule rows first with the latest dates
        /// first.
        /// </summary>
        private void OnSort()
        {
            // An empty or missing list returns before the toggle, so the direction does not flip.
            if (FilteredItems == null || FilteredItems.Any() == false)
            {
                return;
            }

            // The reversed branch sorts on the bool ascending (false first) and on the dates
            // descending, rather than reversing the whole default sequence.
            var sortedByStatus = sortAscending ? FilteredItems.OrderBy(n => n.Item.IsScheduleItem).ThenByDescending(x => x.Item.AssetSchedule?.DueDate).ThenByDescending(x => ((FormProjection)x.Item.Form)?.CompletedDate)
                            : FilteredItems.OrderByDescending(n => n.Item.IsScheduleItem).ThenBy(x => x.Item.AssetSchedule?.DueDate).ThenBy(x => ((FormProjection)x.Item.Form)?.CompletedDate);


            sortAscending = !sortAscending;
            this.FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(sortedByStatus.ToList());
        }

        /// <summary>
        /// Keys are matched case-insensitively through ToLower, and unknown keys leave the list
        /// unchanged. Each column keeps its own direction flag, so switching columns does not reset
        /// the others. Only FilteredItems is reordered.
        /// </summary>
        private void OnSortBy(string filterType)
        {
            switch (filterType.ToLower())
            {
                case "completeddate":
                    IsSortedByCompleteDateAsc = !IsSortedByCompleteDateAsc;
                    if (IsSortedByCompleteDateAsc)
                    {
                        // Rows without a form give a null key through the conditional cast, so
                        // they sort together with one another.
                        FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderBy(n => ((FormProjection)n.Item.Form)?.CompletedDate));
                    }
                    else
                    {
                        FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderByDescending(n => ((FormProjection)n.Item.Form)?.CompletedDate));
                    }
                    break;
                case "completedby":
                    IsSortedByCompleteByAsc = !IsSortedByCompleteByAsc;
                    if (IsSortedByCompleteByAsc)
                    {
                        FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderBy(n => ((FormProjection)n.Item.Form)?.PerformedBy));
                    }
                    else
                    {
                        FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderByDescending(n => ((FormProjection)n.Item.Form)?.PerformedBy));
                    }
                    break;
                case "order":
                    IsSortedByOrderAsc = !IsSortedByOrderAsc;
                    if (IsSortedByOrderAsc)
                    {
                        FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderBy(n => ((FormProjection)n.Item.Form)?.Order));
                    }
                    else
                    {
                        FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderByDescending(n => ((FormProjection)n.Item.Form)?.Order));
                    }
                    break;
                case "custpo":
                    IsSortedByCustPOAsc = !IsSortedByCustPOAsc;
                    if (IsSortedByCustPOAsc)
                    {
                        FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderBy(n => ((FormProjection)n.Item.Form)?.CustPO));
                    }
                    else
                    {
                        FilteredItems = new ObservableCollection<SelectableItem<AssetFormListItemViewModel>>(FilteredItems.OrderByDescending(n => ((FormProjection)n.Item.Form)?.CustPO));
                    }
                    break;
                default:
                    break;
            };
        }

        /// <summary>
        /// create:form is needed to open a schedule row that has no form yet, and create:workflow
        /// to open a workflow row with no workflow. The &amp;&amp; clauses bind tighter than ||, so
        /// each of those checks applies only to its own kind of row. Example: with browse:form but
        /// without create:form, a schedule row without a form shows the warning, but a completed
        /// form still opens.
        /// </summary>
        private async void OnViewDetails(AssetFormListItemViewModel assetFormListItemViewModel)
        {
            if (!CanBrowseForm
                || !CanCreateForm && assetFormListItemViewModel.IsScheduleItem && assetFormListItemViewModel.Form == null
                || !CanCreateWorkflow && assetFormListItemViewModel.IsWorkflowItem && assetFormListItemViewModel.Workflow == null)
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");

                return;
            }

            // Only a workflow row that has a workflow opens the workflow view. Every other row,
            // including a workflow row without a workflow, goes to the form details view.
            if (assetFormListItemViewModel.IsWorkflowItem && assetFormListItemViewModel.Workflow != null)
            {
                await _backgroundProcessingService.Navigate<AssetWorkflowDetailsView>(new Object[] { assetFormListItemViewModel, this });
            }
            else
            {
                await _backgroundProcessingService.Navigate<AssetFormDetailsView>(
                    new Object[] { new Views.Shared.AssetFormDetailsViewMessage(assetFormListItemViewModel, this) });
            }
        }

        /// <summary>
        /// Fills in Template on schedules that lack one, using two batched lookups split by
        /// template-id prefix. Model must be set.
        /// </summary>
        private async Task ResolveScheduleDependencies()
        {
            // Distinct keeps a template that several schedules share from being requested more
            // than once. Schedules with an empty TemplateId are excluded from the request.
            var templateIds = Model.Schedules.Where(n => string.IsNullOrEmpty(n.TemplateId) == false && n.Template == null).Select(n => n.TemplateId).Distinct().ToArray();
            if (templateIds.Any())
            {
                var formTemplates = await _formTemplateDomainService.GetByIds(Model.TenantId, templateIds.Where(n => n.StartsWith("formTemplate::")).ToArray());
                var workflowTemplates = await _workflowTemplateDomainService.GetByIds(Model.TenantId, templateIds.Where(n => n.StartsWith("workflowTemplate::")).ToArray());

                // This loop visits every schedule with a null Template, so a template id that was
                // not found leaves Template null.
                foreach (var assetSchedule in Model.Schedules.Where(n => n.Template == null))
                {
                    if (assetSchedule.TemplateId.StartsWith("formTemplate::"))
                    {
                        var formTemplate = (FormTemplate)formTemplates.FirstOrDefault(n => (n as FormTemplate).Id == assetSchedule.TemplateId);

                        // Stores only the template's id and name as a value object, not the
                        // fetched template.
                        assetSchedule.Template = formTemplate != null ? IdNameValueObject.CreateNew(formTemplate.Id, formTemplate.Name) : null;
                    }
                    else
                    {
                        var form = (WorkflowTemplate)workflowTemplates.FirstOrDefault(n => (n as WorkflowTemplate).Id == assetSchedule.TemplateId);

                        assetSchedule.Template = form != null ? IdNameValueObject.CreateNew(form.Id, form.Name) : null;
                    }

                    // Clears the dirty flag after assigning Template, so the schedule is not left
                    // marked as changed by this lookup.
                    assetSchedule.SetIsDirty(false);
                }
            }
        }
    }
}
