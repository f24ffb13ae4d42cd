/*
 * Drives the page that shows one asset form's sections and fields, and lets the user fill, filter,
 * save and complete that form. Load must run first. It reads the navigation message, reuses or
 * fetches the in-progress form (directly or through a workflow), and sets read-only and completion
 * rights from the user's scopes. It also resolves attachment labels, loads signature images and
 * hooks each field so that RefreshProperties keeps the missing-field counts current. The view's
 * commands then work on the shared Model and FormFields: the filters re-run FilterFields, OnGoBack
 * saves a dirty form through Save and SaveAttachments, and OnCompleteForm runs Validate before it
 * routes to a completion view, a pass/fail view or completes the form in place.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Mobile.Views.Shared;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.ViewModels.Services;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// Keeps the state of one form detail page: the loaded Model, its flattened fields, the filter
    /// flags, the counters the view binds to, and the context passed in by the list page (list
    /// item, list view model, job and job task, workflow ids).
    /// </summary>
    public class AssetFormDetailsViewModel : DomainObject, IViewModel
    {
        #region Services
        /// <summary>
        /// The domain services are resolved once in the constructor. Which implementation each
        /// proxy returns depends on the session's connected-services flag at that moment.
        /// </summary>
        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly ICurrentUser _currentUser;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IJobDomainService _jobDomainService;
        private readonly IWorkflowDomainService _workflowDomainService;
        #endregion

        #region Private
        private AssetFormListItemViewModel _assetFormListItem;
        /// <summary>
        /// RefreshProperties sets this to 1 when the form has a diagram file and to 0 otherwise, so
        /// the badge shows at most one item.
        /// </summary>
        private int _diagramBadgeText;
        private ObservableCollection<FormField> _formFields;
        /// <summary>
        /// These three flags drive FilterFields. Only the all-fields flag excludes the other two;
        /// the pass/fail and required flags can both be on together.
        /// </summary>
        private bool _isFilterByAllFields;
        private bool _isFilterByPassFailFields;
        private bool _isFilterByRequiredFields;
        private bool _isReadOnly = false; //Set true to view form without editing it.
        /// <summary>
        /// The three counters are recomputed together in RefreshProperties, after load and whenever
        /// a field's Value or Signature changes.
        /// </summary>
        private int _missingFieldsCount;
        private Form _model;
        private MyJob _myJob;
        private MyJobTask _myJobTask;
        private int _passFailMissingFieldsCount;
        private int _requiredMissingFieldsCount;
        #endregion

        /// <summary>
        /// Keeps the given services as they are. Each domain service proxy is requested with the
        /// session's connected-services flag, so a later change to that flag does not swap these
        /// instances. Every command is bound to one handler below; async handlers are wrapped in
        /// RelayCommandAsync.
        /// </summary>
        public AssetFormDetailsViewModel(IBackgroundProcessingService backgroundProcessingService,
            ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _backgroundProcessingService = backgroundProcessingService;
            _currentSessionService = currentSessionService;
            _currentUser = currentUser;

            //Services
            _attachmentLabelDomainService = domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>(currentSessionService.GetUseConnectedServices());
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(currentSessionService.GetUseConnectedServices());
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>(currentSessionService.GetUseConnectedServices());
            _jobDomainService = domainServiceProxy.GetServiceProxy<IJobDomainService>(currentSessionService.GetUseConnectedServices());
            _workflowDomainService = domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(currentSessionService.GetUseConnectedServices());

            //Command's
            CollapseSectionsCommand = new RelayCommand(OnCollapseSections);
            CompleteFormCommand = new RelayCommandAsync(OnCompleteForm);
            EditScheduleCommand = new RelayCommandAsync(OnEditSchedule);
            ExpandSectionsCommand = new RelayCommand(OnExpandSections);
            FailImcompleteFieldsCommand = new RelayCommand(OnFailIncompleteFields);
            FilterAllFieldsCommand = new RelayCommandAsync(OnFilterAllFields);
            FilterPassFailFieldsCommand = new RelayCommandAsync(OnFilterPassFailFields);
            FilterRequiredFieldsCommand = new RelayCommandAsync(OnFilterRequiredFields);
            GoBackCommand = new RelayCommandAsync(OnGoBack);
            LoadLastValuesCommand = new RelayCommandAsync(OnLoadLastValues);
            NavigateCommand = new RelayCommand<FormField>(OnNavigate);
            OpenDiagramCommand = new RelayCommandAsync(OnOpenDiagram);
            PassImcompleteFieldsCommand = new RelayCommand(OnPassIncompleteFields);
            ViewFormAttachmentsCommand = new RelayCommandAsync(OnViewFormAttachments);
        }

        #region Properties
        public AssetFormListItemViewModel AssetFormListItem
        {
            get { return _assetFormListItem; }
            set { SetProperty(ref _assetFormListItem, value); }
        }

        /// <summary>
        /// Starts as true. Only Load turns it off, based on the form status and the user's scopes.
        /// </summary>
        private bool _canCompleteForm = true;

        public bool CanCompleteForm
        {
            get { return _canCompleteForm; }
            set { SetProperty(ref _canCompleteForm, value); }
        }

        public ICommand CollapseSectionsCommand { get; set; }
        public ICommand CompleteFormCommand { get; set; }
        public int DiagramBadgeText
        {
            get { return _diagramBadgeText; }
            set { SetProperty(ref _diagramBadgeText, value); }
        }
        public ICommand EditScheduleCommand { get; set; }
        public ICommand ExpandSectionsCommand { get; set; }
        public ICommand FailImcompleteFieldsCommand { get; set; }
        public ICommand FilterAllFieldsCommand { get; set; }
        public ICommand FilterPassFailFieldsCommand { get; set; }
        public ICommand FilterRequiredFieldsCommand { get; set; }
        /// <summary>
        /// Until Load assigns the backing field, each read returns a new empty collection rather
        /// than null. This lets bindings and counting code run before a form is loaded.
        /// </summary>
        public ObservableCollection<FormField> FormFields
        {
            get { return _formFields ?? new ObservableCollection<FormField>(); }
            set { SetProperty(ref _formFields, value); }
        }

        public ICommand GoBackCommand { get; set; }
        public bool IsBatchAction { get; private set; }
        /// <summary>
        /// Turning this on clears the pass/fail and required filters. Turning it off leaves them
        /// alone. For example, with required on, setting all to true ends with all = true and
        /// required = false.
        /// </summary>
        public bool IsFilterByAllFields
        {
            get { return _isFilterByAllFields; }
            set
            {
                SetProperty(ref _isFilterByAllFields, value);
                if (value == true)
                {
                    if (IsFilterByPassFailFields == true)
                        IsFilterByPassFailFields = false;
                    if (IsFilterByRequiredFields == true)
                        IsFilterByRequiredFields = false;
                }
            }
        }
        /// <summary>
        /// Turning this on clears the all-fields flag. That nested set uses false, so its own
        /// setter does not clear anything further.
        /// </summary>
        public bool IsFilterByPassFailFields
        {
            get { return _isFilterByPassFailFields; }
            set
            {
                SetProperty(ref _isFilterByPassFailFields, value);
                if (value == true && IsFilterByAllFields == true)
                    IsFilterByAllFields = false;
            }
        }
        public bool IsFilterByRequiredFields
        {
            get { return _isFilterByRequiredFields; }
            set
            {
                SetProperty(ref _isFilterByRequiredFields, value);
                if (value == true && IsFilterByAllFields == true)
                    IsFilterByAllFields = false;
            }
        }
        /// <summary>
        /// Copied from the message in Load. OnGoBack uses it to choose a plain back step over a
        /// return to the asset form list.
        /// </summary>
        public bool IsFromWorkflowDetails { get; private set; }
        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set { SetProperty(ref _isReadOnly, value); }
        }
        /// <summary>
        /// Written only by Validate, as the result of its last run.
        /// </summary>
        public bool IsValid { get; set; }
        public ICommand LoadLastValuesCommand { get; set; }
        public int MissingFieldsCount
        {
            get { return _missingFieldsCount; }
            set { SetProperty(ref _missingFieldsCount, value); }
        }
        /// <summary>
        /// ShowEditSchedule is derived from Model, so a change to it is announced by hand whenever
        /// Model is replaced.
        /// </summary>
        public Form Model
        {
            get { return _model; }
            set
            {
                SetProperty(ref _model, value);
                OnPropertyChanged("ShowEditSchedule");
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
        public ICommand NavigateCommand { get; set; }
        /// <summary>
        /// Assigned by the view. FilterFields executes it without a null check after every
        /// visibility pass, so it must be set before any filter command runs.
        /// </summary>
        public Command OnFilterChange { get; set; }
        public ICommand OpenDiagramCommand { get; set; }
        public int PassFailMissingFieldsCount
        {
            get { return _passFailMissingFieldsCount; }
            set { SetProperty(ref _passFailMissingFieldsCount, value); }
        }
        public ICommand PassImcompleteFieldsCommand { get; set; }
        public bool ReloadListOnBack { get; set; }
        public int RequiredMissingFieldsCount
        {
            get { return _requiredMissingFieldsCount; }
            set { SetProperty(ref _requiredMissingFieldsCount, value); }
        }
        /// <summary>
        /// Assigned by the view and awaited synchronously by OnCollapseSections before sections
        /// fold.
        /// </summary>
        public Func<Task> ScrollToTopCommand { get; set; }
        /// <summary>
        /// True only for a loaded form that is not in progress, not part of a workflow and has a
        /// schedule id. For example, a completed ad hoc form whose ScheduleId was set on completion
        /// shows the edit-schedule action.
        /// </summary>
        public bool ShowEditSchedule
        {
            get
            {
                return Model != null && Model.Status != FormStatus.InProgress && Model.IsPartOfWorkflow == false &&
                    !string.IsNullOrEmpty(Model.ScheduleId);
            }
        }

        private ObservableCollection<IdNameValueObject> _validationErrors = new ObservableCollection<IdNameValueObject>();

        /// <summary>
        /// Validate replaces the whole collection instead of clearing it, so views bound to this
        /// property see the new list through the setter.
        /// </summary>
        public ObservableCollection<IdNameValueObject> ValidationErrors
        {
            get { return _validationErrors; }
            set { SetProperty(ref _validationErrors, value); }
        }

        public ICommand ViewFormAttachmentsCommand { get; set; }
        /// <summary>
        /// WorkflowIds and WorkflowTemplateId are filled in Load for workflow items. OnCompleteForm
        /// forwards them to the completion and pass/fail views only for mass actions.
        /// </summary>
        public string[] WorkflowIds { get; private set; }
        public string WorkflowTemplateId { get; private set; }
        /// <summary>
        /// The list page's view model from the message. OnCompleteForm and OnEditSchedule look up
        /// schedules and workflow rows in it, and reload it after an in-place completion.
        /// </summary>
        private AssetFormListViewModel AssetFormListViewModel { get; set; }
        #endregion

        #region Private Methods
        /// <summary>
        /// Accepts exactly one argument, an AssetFormDetailsViewMessage. Any other count or type
        /// returns without touching state. The form is settled first, then permissions, cached and
        /// job values, labels, fields, signatures and counts, and the dirty flag is cleared last so
        /// that none of these load-time edits count as user changes.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values.Length == 1)
            {
                if (values[0] is AssetFormDetailsViewMessage message)
                {
                    IsBatchAction = message.IsBatchAction;

                    var item = message.AssetFormListItemViewModel;

                    //Mass Action is not related to any form
                    if (item.IsScheduleItem == false && ((item.AssetIds != null && item.AssetIds.Any()) || !string.IsNullOrEmpty(item.Id)))
                    {
                        Model = item.Form;

                        //If its part of a workflow then get the workflow id.
                        if (Model.IsPartOfWorkflow)
                        {
                            WorkflowTemplateId = item.TemplateId;
                            WorkflowIds = message.WorkflowIds;
                        }
                    }
                    else
                    {
                        //Get the a wip or new form depends if exist or not.
                        if (item.IsWorkflowItem == true)
                        {
                            WorkflowTemplateId = item.TemplateId;

                            // The workflow service returns the workflow that is in progress for
                            // this asset and template, or a new one. It is stored on the item so
                            // OnCompleteForm can later ask whether this is the workflow's last
                            // form.
                            var workflow = await _workflowDomainService.GetOrCreateInProgress(item.TenantId, item.AssetId, item.TemplateId,
                                item.AssetSchedule?.Id);

                            item.Workflow = (workflow as Workflow);

                            // The workflow's current step is its first form whose status is
                            // InProgress. A workflow without one stops loading with an exception.
                            var workflowForm = workflow.Forms.FirstOrDefault(n => n.Status == FormStatus.InProgress);

                            if (workflowForm == null)
                                throw new TESSALinkException("Error loading Workflow Form.");

                            // The complete form is fetched by the id taken from the workflow's
                            // form entry.
                            var form = await _formDomainService.GetById(item.TenantId, workflowForm.Id);

                            Model = form as Form;
                        }
                        else
                        {
                            var form = await _formDomainService.GetOrCreateInProgress(item.TenantId, item.AssetId, item.TemplateId,
                                item.AssetSchedule?.Id);

                            Model = form as Form;
                        }

                        //Setting the id to decide navigate to the edit form or to the start a new one.
                        item.Id = Model.Id;
                        // Writing the id and form back onto the list item lets later loads of the
                        // same item take the first branch and reuse this form.
                        item.Form = Model;
                    }

                    // The casts above yield null when a service returns some other type, and
                    // nothing further is loaded in that case.
                    if (Model == null)
                        return;

                    // An in-progress form becomes read-only without update:form. Completing it
                    // needs complete:form for a normal form, or approve:form or reject:form for a
                    // pass/fail form. A form in any other status is always read-only and cannot be
                    // completed.
                    if (Model.Status == FormStatus.InProgress)
                    {
                        if (_currentUser.HasScope("update:form") == false)
                            IsReadOnly = true;

                        if ((Model.IsPassFail == false && _currentUser.HasScope("complete:form") == false) ||
                            (Model.IsPassFail == true &&
                            !(_currentUser.HasScope("approve:form") || _currentUser.HasScope("reject:form"))))
                            CanCompleteForm = false;
                    }
                    else
                    {
                        IsReadOnly = true;
                        CanCompleteForm = false;
                    }

                    // Cached PO and order numbers fill only empty values, and only on an editable
                    // form with auto-copy on. A job task below overwrites both anyway.
                    if (IsReadOnly == false && _currentSessionService.AutoCopyLastOrderNumberAndPONumber)
                    {
                        if (string.IsNullOrEmpty(Model.CustPO))
                            Model.CustPO = _currentSessionService.GetCachedPO();

                        if (string.IsNullOrEmpty(Model.Order))
                            Model.Order = _currentSessionService.GetCachedOrderNumber();
                    }

                    // Labels are resolved on Model before FormFields is built, because the fields
                    // share the same attachment objects.
                    await ResolveAttachmentLabelDependencies();

                    AssetFormListItem = item;
                    // Flattens every section's fields in section order. The collection holds the
                    // same field objects as Model, so edits through FormFields change the form
                    // itself.
                    FormFields = new ObservableCollection<FormField>(Model.FormSections.SelectMany(n => n.FormFields));

                    // Lets edits to Value or Signature refresh the missing-field counts while the
                    // user works.
                    foreach (var field in FormFields)
                        field.PropertyChanged += FilteredFormFields_PropertyChanged;

                    // Only signatures with a stored file name are fetched, one call each, under
                    // the signature's tenant or else the form's tenant. When no file is found, the
                    // signature's bytes are left as they were.
                    var signatures = FormFields.Where(n => n.Signature != null && !string.IsNullOrEmpty(n.Signature.InternalName))
                        .Select(n => n.Signature).ToArray();

                    if (signatures != null && signatures.Any())
                    {
                        foreach (var signature in signatures)
                        {
                            var file = await _fileDomainService.GetFileByName(signature.TenantId ?? Model.TenantId, signature.InternalName);

                            if (file != null)
                                signature.FileBytes = file.Contents;
                        }
                    }

                    // Runs after the signature bytes are loaded, so a signature field that has an
                    // image does not count as missing.
                    RefreshProperties();

                    AssetFormListViewModel = message.AssetFormListViewModel;
                    IsFromWorkflowDetails = message.IsFromWorkflowDetails;
                    MyJobTask = message.MyJobTask;
                    MyJob = message.MyJob;

                    // For an in-progress form opened from a job task, the task's PO and order
                    // numbers replace whatever the form or the session cache gave.
                    if (MyJobTask != null && Model.Status == FormStatus.InProgress)
                    {
                        Model.CustPO = MyJobTask.CustomerPoNumber;
                        Model.Order = MyJobTask.OrderNumber;
                    }

                    // Clears dirty state after the load-time edits (cached values, job values,
                    // labels), so OnGoBack saves only what the user changed.
                    Model.SetIsDirty(false);
                }
            }
        }

        /// <summary>
        /// Only Value and Signature changes trigger a recount. Visibility and expansion changes
        /// made by FilterFields do not.
        /// </summary>
        private void FilteredFormFields_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(FormField.Value) || e.PropertyName == nameof(FormField.Signature))
                RefreshProperties();
        }

        /// <summary>
        /// The background service runs this without a loading view, but the work itself is queued
        /// onto the UI thread with BeginInvokeOnMainThread because it sets bound properties. The
        /// outer delegate finishes once the work is queued. Every field is first made visible. When
        /// all-fields is off and at least one other filter is on, every field is hidden and then
        /// the union of pass/fail and required fields is shown. For example, with both filters on,
        /// a required field that is not pass/fail stays visible. Sections are expanded here but
        /// never collapsed when filters clear.
        /// </summary>
        private async Task FilterFields()
        {
            await App.BackgroundProcessingService.Run(async () =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    foreach (var field in FormFields)
                        field.IsVisible = true;

                    if (IsFilterByAllFields == false)
                    {
                        if (IsFilterByPassFailFields == true || IsFilterByRequiredFields == true)
                        {
                            foreach (var field in FormFields)
                                field.IsVisible = false;

                            if (IsFilterByPassFailFields == true)
                            {
                                foreach (var field in FormFields.Where(n => n.IsPassFail))
                                    field.IsVisible = true;
                            }

                            if (IsFilterByRequiredFields == true)
                            {
                                foreach (var field in FormFields.Where(n => n.IsRequired))
                                    field.IsVisible = true;
                            }

                            // Expands only the sections that still hold a visible field, so
                            // filtered results are not hidden inside folded sections.
                            foreach (var section in Model.FormSections.Where(n => n.FormFields.Any(a => a.IsVisible)))
                                section.IsExpanded = true;
                        }
                    }

                    OnFilterChange.Execute(null);
                });
            }, useLoadingView: false);
        }

        /// <summary>
        /// Copies values and notes from the last filled form for this form id. Sections and then
        /// fields are matched by name after trimming and lower-casing, so " Pressure " matches
        /// "pressure", and the first match wins when names repeat. Fields without a match are
        /// skipped. Empty values or notes never overwrite current ones, and each copied item is
        /// flagged for highlighting. Any failure, including a missing last form, ends in an error
        /// alert.
        /// </summary>
        private async Task LoadLastValues()
        {
            try
            {
                var lastForm = await _formDomainService.GetLastFilledForm(Model.TenantId, Model.Id);

                foreach (var section in lastForm.FormSections)
                {
                    var currentSection = Model.FormSections.FirstOrDefault(n => n.Name.Trim().ToLower() == section.Name.Trim().ToLower());

                    if (currentSection != null)
                    {
                        foreach (var field in section.FormFields)
                        {
                            var currentField = currentSection.FormFields.FirstOrDefault(n => n.Name.Trim().ToLower() == field.Name.Trim().ToLower());

                            if (currentField != null)
                            {
                                if(field.Value != null && !string.IsNullOrEmpty(field.Value.ToString()))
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
                    }
                }
            }
            catch (Exception ex)
            {
                await App.AlertService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Waits for the view to scroll to the top, then folds every section of the form.
        /// </summary>
        private void OnCollapseSections()
        {
            ScrollToTopCommand.Invoke().Wait();

            foreach (var section in Model.FormSections)
                section.IsExpanded = false;
        }

        /// <summary>
        /// Runs only when Validate passes. Normal forms go to the completion view when they are
        /// mass actions, unscheduled, or part of an unfinished workflow, and are completed here
        /// otherwise. Pass/fail forms always go to the pass/fail view. The session caches take this
        /// form's order and PO numbers first, so the next form can copy them.
        /// </summary>
        private async Task OnCompleteForm()
        {
            if (Validate() == true)
            {
                if (_currentSessionService.AutoCopyLastOrderNumberAndPONumber)
                {
                    _currentSessionService.SetOrderNumberCache(Model.Order);
                    _currentSessionService.SetPOCache(Model.CustPO);
                }

                if (Model.IsPassFail == false)
                {
                    if (AssetFormListItem.IsMassAction == true)
                    {
                        await _backgroundProcessingService.Navigate<AssetFormDetailsCompleteView>(Model, AssetFormListViewModel,
                            AssetFormListItem.AssetIds, WorkflowTemplateId, MyJob, MyJobTask, IsBatchAction, WorkflowIds);
                    }
                    else
                    {
                        // A form counts as scheduled when its list item is a schedule item or its
                        // form belongs to a workflow.
                        var hasSchedule = AssetFormListItem.IsScheduleItem || (AssetFormListItem.Form != null &&
                            AssetFormListItem.Form.IsPartOfWorkflow == true);

                        // An ad hoc form borrows the schedule of the first list row whose schedule
                        // uses the same template. Its ScheduleId is set on Model, and the form is
                        // then treated as scheduled.
                        if (AssetFormListItem.IsAdHoc == true)
                        {
                            var schedule = AssetFormListViewModel.Items.FirstOrDefault(n => n.Item.AssetSchedule != null &&
                                Model.FormTemplateId == n.Item.AssetSchedule.TemplateId)?.Item?.AssetSchedule;

                            if (schedule != null)
                            {
                                Model.SetScheduleId(schedule.Id);
                                hasSchedule = true;
                            }
                        }

                        // The form goes to the completion view when it is still unscheduled, or
                        // when it is in a workflow that is not yet on its last form. For example,
                        // an ad hoc form with no matching schedule row is not completed in place.
                        if (hasSchedule == false || (Model.IsPartOfWorkflow == true && AssetFormListItem.Workflow != null
                            && !AssetFormListItem.Workflow.IsInTheLastForm(FormStatus.Completed)))
                        {
                            await _backgroundProcessingService.Navigate<AssetFormDetailsCompleteView>(Model, AssetFormListViewModel);
                        }
                        else
                        {
                            // The first delegate completes the form and updates the job. The
                            // second one decides which page to show next.
                            await _backgroundProcessingService.Run(
                                async () =>
                                {
                                    //Completing form
                                    Model.Status = FormStatus.Completed;
                                    // The completion time is taken in UTC and the performer is the
                                    // current user's name.
                                    Model.CompletedDate = DateTime.UtcNow;
                                    Model.PerformedBy = _currentUser.Name;
                                    // Validation runs in Validate beforehand; the status change
                                    // leaves the asset status as it is.
                                    Model = await _formDomainService.ChangeStatus(Model.TenantId, Model.Id, Model, changeAssetStatus: false)
                                    as Form;

                                    //Set Asset task to Passed if the form is not part of a workflow or the workflow is no longer In Progress.
                                    var isLastFormInWip = false;

                                    // Holds whether this completion finished the work. For a
                                    // workflow form that means the workflow is no longer in
                                    // progress after the status change; a form outside a workflow
                                    // always counts as finished.
                                    if (Model.IsPartOfWorkflow == true)
                                    {
                                        isLastFormInWip = (await _workflowDomainService.GetById(Model.TenantId, Model.WorkflowId)).Status != TESSALink.Model.Workflows.WorkflowStatus.InProgress;
                                    }
                                    else
                                    {
                                        isLastFormInWip = true;
                                    }

                                    // The job task is updated only when there is one and the work
                                    // is finished. The job is saved only when SetTaskAssetStatus
                                    // reports a change, while the task itself is always saved in
                                    // this branch.
                                    if (MyJobTask != null && isLastFormInWip == true)
                                    {
                                        if (MyJobTask.SetTaskAssetStatus(_currentUser, MyJob, MyJobTaskAssetStatus.Inspected,
                                            new MyJobTaskFormResult(Model), new string[] { Model.Asset.Id }))
                                        {
                                            await _jobDomainService.Update(MyJob.TenantId, MyJob.Id, MyJob);
                                        }

                                        await _jobDomainService.UpdateTask(MyJobTask.TenantId, MyJobTask.JobId, MyJobTask.Id, MyJobTask, true);
                                    }

                                    // Clearing dirty state means a later back step does not save
                                    // the completed form again. The list is then reloaded with
                                    // asset data refreshed.
                                    Model.SetIsDirty(false);
                                    await AssetFormListViewModel.LoadView(refreshAsset: true);
                                },
                                async () =>
                                {
                                    // A workflow form returns to the details of the list row that
                                    // holds its workflow. When no row matches, or the form has no
                                    // workflow, the page goes back to the asset form list.
                                    if (Model.IsPartOfWorkflow == true)
                                    {
                                        var workflow = AssetFormListViewModel.Items.FirstOrDefault(n => n.Item.Workflow != null &&
                                        n.Item.Workflow.Id == Model.WorkflowId)?.Item;

                                        if (workflow != null)
                                        {
                                            await App.BackgroundProcessingService.Navigate<AssetWorkflowDetailsView>(workflow,
                                            AssetFormListViewModel);
                                            return;
                                        }
                                    }

                                    await App.BackgroundProcessingService.GoBack<AssetFormListView>();
                                });
                        }
                    }
                }
                else
                {
                    // Mass actions hand the asset ids, workflow data and batch flag to the
                    // pass/fail view; single forms pass only the form, list, job and task.
                    if (AssetFormListItem.IsMassAction == true)
                    {
                        await _backgroundProcessingService.Navigate<AssetFormDetailsPassFailView>(
                              new AssetFormDetailsPassFailViewMessage(Model, AssetFormListViewModel,
                                AssetFormListItem.AssetIds, WorkflowTemplateId, MyJob, MyJobTask, IsBatchAction, WorkflowIds));
                    }
                    else
                    {
                        await _backgroundProcessingService.Navigate<AssetFormDetailsPassFailView>(
                            new AssetFormDetailsPassFailViewMessage(Model, AssetFormListViewModel, MyJob, MyJobTask));
                    }
                }
            }
            else
            {
                // Validate has already filled ValidationErrors with one entry per empty required
                // field.
                await App.AlertService.ShowMessage(string.Empty, "There is a required field that has not been completed. You must complete this field before continuing.");
            }
        }

        /// <summary>
        /// Needs the update:asset scope. It then acts only for a single (non-mass) form that is not
        /// in progress and has a schedule id. The schedule is looked up in the list page model by
        /// id, and nothing happens when it is not found.
        /// </summary>
        private async Task OnEditSchedule()
        {
            if (!_currentUser.HasScope("update:asset"))
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
            }
            else
            {
                if (AssetFormListItem.IsMassAction == false && Model.Status != FormStatus.InProgress && !string.IsNullOrEmpty(Model.ScheduleId))
                {
                    var schedule = AssetFormListViewModel.Model.Schedules.FirstOrDefault(n => n.Id == Model.ScheduleId);

                    if (schedule != null)
                    {
                        await _backgroundProcessingService.Navigate<Shared.AddScheduleView>(
                                schedule, AssetFormListViewModel);
                    }
                }
            }
        }

        /// <summary>
        /// Expands every section, whether or not it holds fields visible under the current filter.
        /// </summary>
        private void OnExpandSections()
        {
            foreach (var section in Model.FormSections)
                section.IsExpanded = true;
        }

        /// <summary>
        /// Lets the form fill its incomplete fields with the Fail status. It does nothing before a
        /// form is loaded.
        /// </summary>
        private void OnFailIncompleteFields()
        {
            if (Model != null)
                Model.FillIncompeteFields(FormStatus.Fail);
        }

        /// <summary>
        /// The property setter clears the other filters before the fields are filtered again.
        /// </summary>
        private async Task OnFilterAllFields()
        {
            IsFilterByAllFields = !IsFilterByAllFields;
            await FilterFields();
        }

        private async Task OnFilterPassFailFields()
        {
            IsFilterByPassFailFields = !IsFilterByPassFailFields;
            await FilterFields();
        }

        private async Task OnFilterRequiredFields()
        {
            IsFilterByRequiredFields = !IsFilterByRequiredFields;
            await FilterFields();
        }

        /// <summary>
        /// Mass actions step back without saving. Other forms save first when they are in progress
        /// and have unsaved changes, then return either to the previous page (when opened from
        /// workflow details) or to the asset form list. Save reports its own errors, so navigation
        /// still happens when saving fails.
        /// </summary>
        private async Task OnGoBack()
        {
            if (AssetFormListItem != null && AssetFormListItem.IsMassAction == true)
            {
                await _backgroundProcessingService.GoBack();
                return;
            }

            if (Model != null && Model.Status == FormStatus.InProgress && Model.GetIsDirty())
                await OnSave();

            if (IsFromWorkflowDetails)
                await _backgroundProcessingService.GoBack();
            else
                await _backgroundProcessingService.GoBack<AssetFormListView>();
        }

        private async Task OnLoadLastValues()
        {
            // Since && binds tighter than ||, this reads as (mass action) or (form not in
            // progress), and either one skips the copy.
            if (AssetFormListItem != null && AssetFormListItem.IsMassAction == true || Model.Status != FormStatus.InProgress)
                return;

            // Runs without a loading view. LoadLastValues shows its own error alerts.
            await App.BackgroundProcessingService.Run(LoadLastValues, useLoadingView: false);
        }

        /// <summary>
        /// The field's value is JSON for a GPS coordinate. It is parsed, and a map is opened at its
        /// latitude and longitude with the field name as the label. A null field or a null value
        /// does nothing.
        /// </summary>
        private async void OnNavigate(FormField formField)
        {
            if (formField != null && formField.Value != null)
            {
                var value = JsonConvert.DeserializeObject<GpsCoordinate>(formField.Value.ToString());

                var mapNavigationService = App.ServiceProvider.GetRequiredService<IMapNavigationService>();
                await mapNavigationService.Navigate(formField.Name, value.Latitude.Value, value.Longitude.Value);
            }
        }

        /// <summary>
        /// Opens the diagram only when it has a stored file name, the same test that sets
        /// DiagramBadgeText. The diagram's tenant is used when present, otherwise the form's, and
        /// any failure is shown as an alert.
        /// </summary>
        private async Task OnOpenDiagram()
        {
            try
            {

                if (Model.Diagram != null && !string.IsNullOrEmpty(Model.Diagram.InternalName))
                {
                    var tenantId = string.IsNullOrEmpty(Model.Diagram.TenantId) ? Model.TenantId : Model.Diagram.TenantId;
                    await App.ApplicationManager.OpenFile(tenantId, Model.Diagram.InternalName, Model.Diagram.Name);
                }
            }
            catch (Exception ex)
            {
                await App.AlertService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Fills the form's incomplete fields with the Pass status. It does nothing before a form
        /// is loaded.
        /// </summary>
        private void OnPassIncompleteFields()
        {
            if (Model != null)
                Model.FillIncompeteFields(FormStatus.Pass);
        }

        /// <summary>
        /// Runs Save through the background service without a loading view.
        /// </summary>
        private async Task OnSave()
        {
            await _backgroundProcessingService.Run(Save, useLoadingView: false);
        }

        private async Task OnViewFormAttachments()
        {
            await App.BackgroundProcessingService.Navigate<Components.AttachmentList>(Model);
        }

        /// <summary>
        /// Recomputes the badge and the three counters from FormFields, then lets each section
        /// update its own field-based state.
        /// </summary>
        private void RefreshProperties()
        {
            // For example, a diagram with a stored file name gives a badge of 1, and no diagram or
            // an empty name gives 0.
            DiagramBadgeText = string.IsNullOrEmpty(Model.Diagram?.InternalName) == false ? 1 : 0;

            // A field is missing when Value is null or its ToString() is empty; for example three
            // fields with values "", null and "5" give a count of 2. A signature field is read as
            // in the required count below: its signature, not its Value, holds it.
            MissingFieldsCount = FormFields
                .Where(n => (n.Type != FormFieldType.Signature && string.IsNullOrEmpty(n.Value?.ToString())) ||
                       (n.Type == FormFieldType.Signature && string.IsNullOrEmpty(n.Signature?.InternalName) && n.Signature?.FileBytes == null))
                .Count();

            // Pass/fail fields count as missing only on an empty Value; signature fields get no
            // special case here.
            PassFailMissingFieldsCount = FormFields
                .Where(n => n.IsPassFail == true && string.IsNullOrEmpty(n.Value?.ToString()))
                .Count();

            // Uses the same emptiness rule as MissingFieldsCount, limited to required fields. It
            // matches the test in Validate, so a count of 0 here means Validate would pass for the
            // same fields.
            RequiredMissingFieldsCount = FormFields
                .Where(n => n.IsRequired == true &&
                       ((n.Type != FormFieldType.Signature && string.IsNullOrEmpty(n.Value?.ToString())) ||
                       (n.Type == FormFieldType.Signature &&
                            string.IsNullOrEmpty(n?.Signature?.InternalName?.ToString()) &&
                            n.Signature?.FileBytes == null)))
                .Count();

            foreach (var section in Model.FormSections)
            {
                section.UpdateFieldsBasedProperties();
            }
        }

        /// <summary>
        /// Collects the label ids of header attachments and field attachments that have an id but
        /// no label object. All distinct ids are fetched in one call under the current user's
        /// tenant, for example ["a", "a", "b"] becomes ["a", "b"]. Each match fills the
        /// attachment's label as an id/name pair. Ids with no returned label are left unresolved.
        /// </summary>
        private async Task ResolveAttachmentLabelDependencies()
        {
            //Resolving header attachments
            var attachmentLabelIds = Model.Attachments.Where(n => n.AttachmentLabel == null && !string.IsNullOrEmpty(n.AttachmentLabelId))
                .Select(n => n.AttachmentLabelId).ToList();

            //Add attachment label from fields attachments
            attachmentLabelIds.AddRange(Model.FormSections.SelectMany(n => n.FormFields).Where(n => n.Attachments != null)
                .SelectMany(n => n.Attachments).Where(n => n.AttachmentLabel == null && !string.IsNullOrEmpty(n.AttachmentLabelId))
                .Select(n => n.AttachmentLabelId));

            if (attachmentLabelIds.Any())
            {
                var attachmentLabels = await _attachmentLabelDomainService.GetByIds(_currentUser.TenantId, attachmentLabelIds.Distinct().ToArray());

                foreach (var attachment in Model.Attachments.Where(n => n.AttachmentLabel == null))
                {
                    var attachmentLabel = attachmentLabels.FirstOrDefault(n => (n as AttachmentLabel).Id == attachment.AttachmentLabelId);

                    if (attachmentLabel != null)
                    {
                        attachment.AttachmentLabel = IdNameValueObject.CreateNew((attachmentLabel as AttachmentLabel).Id,
                            attachmentLabel.Name);
                        // Filling the label is not a user edit, so the attachment's dirty flag is
                        // cleared again.
                        attachment.SetIsDirty(false);
                    }
                }

                foreach (var fieldAttachment in Model.FormSections.SelectMany(n => n.FormFields)
                .SelectMany(n => n.Attachments).Where(n => n.AttachmentLabel == null))
                {
                    var attachmentLabel = attachmentLabels.FirstOrDefault(n => (n as AttachmentLabel).Id == fieldAttachment.AttachmentLabelId);

                    if (attachmentLabel != null)
                    {
                        fieldAttachment.AttachmentLabel = IdNameValueObject.CreateNew((attachmentLabel as AttachmentLabel).Id,
                            attachmentLabel.Name);
                        fieldAttachment.SetIsDirty(false);
                    }
                }
            }
        }


        /// <summary>
        /// Uploads files first so each attachment and signature has its stored name before the form
        /// is updated. Errors are shown as an alert and not rethrown, so callers carry on.
        /// </summary>
        private async Task Save()
        {
            try
            {
                await SaveAttachments();
                await _formDomainService.Update(Model.TenantId, Model.Id, Model);
            }
            catch (Exception ex)
            {
                await App.AlertService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Compares the current form with its original snapshot by stored file name. An item with
        /// bytes is uploaded when it has no stored name or its name is not in the original. For
        /// example, an attachment holding "f1" that the original also holds is skipped, while a new
        /// photo with no stored name is uploaded. PublishFile's result becomes the stored name, and
        /// also the display name when that is empty.
        /// </summary>
        private async Task SaveAttachments()
        {
            var originalValue = (Form)Model.OriginalValue;
            var originalValueAttachments = originalValue.Attachments ?? new Attachment[0];

            var attachments = Model.Attachments ?? new Attachment[0];

            //Upload new attachments
            foreach (var attachment in attachments.Where(n => n.FileBytes != null &&
                (string.IsNullOrEmpty(n.InternalName) || originalValueAttachments.Any(x => x.InternalName == n.InternalName) == false)))
            {
                attachment.InternalName = await _fileDomainService.PublishFile(attachment.TenantId ?? Model.TenantId, attachment.Name, attachment.FileBytes);

                if (string.IsNullOrEmpty(attachment.Name))
                    attachment.Name = attachment.InternalName;
            }

            var originalValueFieldAttachments = originalValue.FormSections.SelectMany(n => n.FormFields).SelectMany(n => n.Attachments).ToArray() ?? new Attachment[0];
            var fieldAttachemnts = FormFields.SelectMany(n => n.Attachments).ToArray();

            //Upload new fields attachments
            foreach (var attachment in fieldAttachemnts.Where(n => n.FileBytes != null &&
                (string.IsNullOrEmpty(n.InternalName) || originalValueFieldAttachments.Any(x => x.InternalName == n.InternalName) == false)))
            {
                attachment.InternalName = await _fileDomainService.PublishFile(attachment.TenantId ?? Model.TenantId, attachment.Name, attachment.FileBytes);

                if (string.IsNullOrEmpty(attachment.Name))
                    attachment.Name = attachment.InternalName;
            }

            //Remove removed attachments
            foreach (var attachment in originalValueFieldAttachments.Where(n => fieldAttachemnts.Any(o => o.InternalName == n.InternalName) == false))
            {
                await _fileDomainService.Remove(attachment.TenantId ?? Model.TenantId, attachment.InternalName);
            }

            // Signatures follow the same upload and delete rules as field attachments, taken from
            // fields that have a signature object.
            var originalValueFieldSignatures = originalValue.FormSections.SelectMany(n => n.FormFields).Where(n => n.Signature != null)
                .Select(n => n.Signature).ToArray() ?? new Attachment[0];

            var fieldSignatures = FormFields.Where(n => n.Signature != null)
                .Select(n => n.Signature).ToArray();

            //Upload new signatures
            foreach (var attachment in fieldSignatures.Where(n => n.FileBytes != null &&
                (string.IsNullOrEmpty(n.InternalName) || originalValueFieldSignatures.Any(x => x.InternalName == n.InternalName) == false)))
            {
                // The upload name falls back to the stored name and then to a new GUID with a .png
                // extension, so it is never empty.
                var name = attachment.Name;

                if (string.IsNullOrEmpty(name))
                {
                    name = attachment.InternalName;

                    if(string.IsNullOrEmpty(name))
                        name = Guid.NewGuid().ToString() + ".png";
                }

                attachment.InternalName = await _fileDomainService.PublishFile(attachment.TenantId ?? Model.TenantId, name, attachment.FileBytes);

                if (string.IsNullOrEmpty(attachment.Name))
                    attachment.Name = attachment.InternalName;
            }

            //Remove removed signatures
            foreach (var attachment in originalValueFieldSignatures.Where(n => fieldSignatures.Any(o => o.InternalName == n.InternalName) == false))
            {
                await _fileDomainService.Remove(attachment.TenantId ?? Model.TenantId, attachment.InternalName);
            }
        }

        /// <summary>
        /// Lists every required field that is empty. A non-signature field is empty when it has no
        /// value text, and a signature field when it has neither a stored name nor image bytes.
        /// Each one becomes an error keyed by the field id, such as "The Pressure field is
        /// required.". The new list replaces ValidationErrors, and IsValid is true only when the
        /// list is empty.
        /// </summary>
        private bool Validate()
        {
            var requiredFields = FormFields
                .Where(n => n.IsRequired == true &&
                    ((n.Type != FormFieldType.Signature && string.IsNullOrEmpty(n.Value?.ToString())) ||
                    (n.Type == FormFieldType.Signature && string.IsNullOrEmpty(n?.Signature?.InternalName?.ToString())
                    && n.Signature?.FileBytes == null)));

            var validationErrors = new ObservableCollection<IdNameValueObject>();

            foreach (var field in requiredFields)
                validationErrors.Add(IdNameValueObject.CreateNew(field.Id, "The " + field.Name + " field is required."));

            ValidationErrors = validationErrors;

            IsValid = !ValidationErrors.Any();
            return IsValid;
        }
        #endregion
    }
}
