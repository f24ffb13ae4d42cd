/*
 * A view model for the final step of completing an inspection form, either on one asset or on many
 * assets at once. Load reads its positional arguments into state and decides whether to show the
 * schedule question. The property setters chain the questions: a schedule answer, or skipping the
 * schedule question, brings up the workflow question. CompleteCommand runs CompleteForm and then
 * NavigateAfterFinish through the background processing service. CompleteForm publishes files,
 * saves the form through the form service, resolves the job task and reloads the parent list.
 * NavigateAfterFinish then picks the next screen from the batch, mass, workflow and job flags.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Mobile.Views.Shared;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class AssetFormDetailsCompleteViewModel : DomainObject, IViewModel
    {
        private readonly IAssetDomainService _assetDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IJobDomainService _jobDomainService;
        private readonly IWorkflowDomainService _workflowDomainService;

        private AssetFormListViewModel _assetFormListViewModel;
        private AssetSchedule _assetSchedule;
        private bool _createSchedule;
        private bool _doNotCreateSchedule;
        private bool _doNotGoToNextWorkflowForm;
        private bool _goToNextWorkflowForm;
        private bool _hasAddedSchedule;
        private Form _model;
        private MyJob _myJob;
        private MyJobTask _myJobTask;
        private bool _showScheduleQuestion;
        private bool _showWorkflowQuestion;
        private string _summary;

        public AssetFormDetailsCompleteViewModel(ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _currentUser = currentUser;

            // The asset, file, form and workflow services follow the session's connected-services
            // setting.
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices());
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(currentSessionService.GetUseConnectedServices());
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>(currentSessionService.GetUseConnectedServices());
            // The job service is always requested with connected services, whatever the session
            // setting.
            _jobDomainService = domainServiceProxy.GetServiceProxy<IJobDomainService>(useConnectedServices: true);
            _workflowDomainService = domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(currentSessionService.GetUseConnectedServices());

            // Cancel and Complete run asynchronously, while Clear is a plain synchronous reset of
            // the question flags.
            CancelCommand = new RelayCommandAsync(OnCancel);
            CompleteCommand = new RelayCommandAsync(OnComplete);
            ClearCommand = new RelayCommand(OnClear);
        }

        /// <summary>
        /// A non-empty array here switches CompleteForm and NavigateAfterFinish into
        /// mass-completion mode through IsMassAction.
        /// </summary>
        public string[] AssetIds { get; set; }

        public AssetSchedule AssetSchedule
        {
            set => SetProperty(ref _assetSchedule, value);
            get => _assetSchedule;
        }

        public ICommand CancelCommand { get; set; }

        public ICommand ClearCommand { get; set; }

        public ICommand CompleteCommand { get; set; }

        /// <summary>
        /// Setting this to true builds a new default schedule and opens AddScheduleView to edit it.
        /// The schedule starts now, repeats every month, warns 30 days ahead and is bound to the
        /// form's template. Setting it to false only stores the flag and keeps any schedule already
        /// built. CompleteForm uses the schedule only while this is true and the schedule has no
        /// errors.
        /// </summary>
        public bool CreateSchedule
        {
            set
            {
                SetProperty(ref _createSchedule, value);

                if (value)
                {
                    AssetSchedule = new AssetSchedule
                    {
                        StartDate = DateTime.UtcNow,
                        TemplateId = Model.FormTemplateId,
                        Template = IdNameValueObject.CreateNew(Model.FormTemplateId, Model.Name),
                        Frequency = new Ignite.Intervals.Interval
                        {
                            Type = Ignite.Intervals.IntervalType.Month,
                            Unit = 1
                        },
                        Warning = new Ignite.Intervals.Interval
                        {
                            Type = Ignite.Intervals.IntervalType.Day,
                            Unit = 30
                        }
                    };
                    // Wait blocks the setter until the navigation task finishes; the add-schedule
                    // view receives both the schedule and this view model.
                    App.BackgroundProcessingService.Navigate<AddScheduleView>(AssetSchedule, this).Wait();
                }
            }
            get => _createSchedule;
        }

        public bool DoNotCreateSchedule
        {
            set
            {
                SetProperty(ref _doNotCreateSchedule, value);

                // Declining a schedule counts as finishing the schedule step, so the workflow
                // question gets evaluated. Setting this to false does not clear HasAddedSchedule.
                if (value) HasAddedSchedule = true;
            }
            get => _doNotCreateSchedule;
        }

        public bool DoNotGoToNextWorkflowForm
        {
            set
            {
                SetProperty(ref _doNotGoToNextWorkflowForm, value);

                // The derived HasSelectedNextWorkflowForm changes with either answer, so its
                // change is raised by hand.
                OnPropertyChanged(nameof(HasSelectedNextWorkflowForm));
            }
            get => _doNotGoToNextWorkflowForm;
        }

        public bool GoToNextWorkflowForm
        {
            set
            {
                SetProperty(ref _goToNextWorkflowForm, value);

                OnPropertyChanged(nameof(HasSelectedNextWorkflowForm));
            }
            get => _goToNextWorkflowForm;
        }

        public bool HasAddedSchedule
        {
            set
            {
                SetProperty(ref _hasAddedSchedule, value);

                // Once the schedule step is done, the workflow question appears only when the
                // parent list holds this form's workflow and that workflow would not be on its
                // last form with a completed status. With no parent list the lookup yields null
                // and the question stays hidden.
                if (value)
                {
                    var workflow = _assetFormListViewModel?.Items.FirstOrDefault(n => n.Item.Workflow != null && n.Item.Workflow.Id == Model.WorkflowId)?.Item?.Workflow;
                    ShowWorkflowQuestion = workflow != null && !workflow.IsInTheLastForm(FormStatus.Completed);
                }
            }
            get => _hasAddedSchedule;
        }

        /// <summary>
        /// True once the user has given either answer to the workflow question, including the
        /// forced "no" set when that question is hidden.
        /// </summary>
        public bool HasSelectedNextWorkflowForm => GoToNextWorkflowForm || DoNotGoToNextWorkflowForm;

        /// <summary>
        /// Set only from Load's slot 6; NavigateAfterFinish checks it before it checks
        /// IsMassAction.
        /// </summary>
        public bool IsBatchAction { get; private set; }

        public bool IsMassAction => AssetIds != null && AssetIds.Any();

        /// <summary>
        /// Always true, so nothing on this screen blocks completion.
        /// </summary>
        public bool IsValid => true;

        public Form Model
        {
            set => SetProperty(ref _model, value);

            get => _model;
        }

        public MyJob MyJob
        {
            set => SetProperty(ref _myJob, value);

            get => _myJob;
        }

        public MyJobTask MyJobTask
        {
            set => SetProperty(ref _myJobTask, value);

            get => _myJobTask;
        }

        public bool ShowScheduleQuestion
        {
            set
            {
                SetProperty(ref _showScheduleQuestion, value);

                // Hiding the schedule question skips the schedule step, so the workflow question
                // is evaluated right away with the same lookup HasAddedSchedule uses. Showing it
                // leaves the workflow question as it is.
                if (!value)
                {
                    var workflow = _assetFormListViewModel?.Items.FirstOrDefault(n => n.Item.Workflow != null && n.Item.Workflow.Id == Model.WorkflowId)?.Item?.Workflow;
                    ShowWorkflowQuestion = workflow != null && !workflow.IsInTheLastForm(FormStatus.Completed);
                }
            }
            get => _showScheduleQuestion;
        }

        public bool ShowWorkflowQuestion
        {
            set
            {
                SetProperty(ref _showWorkflowQuestion, value);

                // Hiding the workflow question forces the answer "do not go to next".
                // HasSelectedNextWorkflowForm then becomes true, and NavigateAfterFinish skips its
                // next-workflow-form branch.
                if (!value)
                {
                    GoToNextWorkflowForm = false;
                    DoNotGoToNextWorkflowForm = true;
                }
            }
            get => _showWorkflowQuestion;
        }

        public string Summary
        {
            set => SetProperty(ref _summary, value);

            get => _summary;
        }

        /// <summary>
        /// When present, mass completion fills forms into these existing workflows instead of
        /// creating new ones, and Load suppresses the schedule question.
        /// </summary>
        public string[] WorkflowIds { get; private set; }

        /// <summary>
        /// The template used by mass completion to create new workflows when no existing workflow
        /// ids were given.
        /// </summary>
        public string WorkflowTemplateId { get; private set; }

        /// <summary>
        /// Positional arguments: [0] form (required, else nothing loads), [1] parent list
        /// (optional), [2] asset ids for mass completion, [3]
        /// workflow template id, [4] job, [5] job task, [6] batch flag, [7] existing workflow ids.
        /// A value of the wrong type at a slot is ignored.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null && values.Any())
            {
                if (values[0] is Form item)
                {
                    Model = item;
                    // The parent list is kept whenever it is passed, so the workflow question
                    // lookups and the single-form reload can use it.
                    if (values.Length >= 2)
                    {
                        if (values[1] is AssetFormListViewModel parent)
                        {
                            _assetFormListViewModel = parent;
                        }
                    }

                    // The mass-completion summary is used only when slot 2 holds a string array.
                    // For example, values {form, list} give the single-asset text, and the asset
                    // number is blank if the form has no asset.
                    if (values.Length >= 3)
                    {
                        if (values[2] is string[] assetIds)
                        {
                            AssetIds = assetIds;
                            Summary = "You are mass completing the form titled " + Model.Name + ".";
                        }
                        else Summary = "You are completing the form titled " + Model.Name + " on Asset # " + Model.Asset?.Number + ".";
                    }
                    else Summary = "You are completing the form titled " + Model.Name + " on Asset # " + Model.Asset?.Number + ".";

                    if (values.Length >= 4)
                    {
                        if (values[3] is string workflowTemplateId)
                        {
                            WorkflowTemplateId = workflowTemplateId;
                        }
                    }

                    if (values.Length >= 5)
                    {
                        if (values[4] is MyJob myJob)
                        {
                            MyJob = myJob;
                        }
                    }

                    if (values.Length >= 6)
                    {
                        if (values[5] is MyJobTask myJobTask)
                        {
                            MyJobTask = myJobTask;
                        }
                    }

                    if (values.Length >= 7)
                    {
                        if (values[6] is bool isBatchAction)
                        {
                            IsBatchAction = isBatchAction;
                        }
                    }

                    if (values.Length >= 8)
                    {
                        if (values[7] is string[] workflowIds)
                        {
                            WorkflowIds = workflowIds;
                        }
                    }

                    // The schedule question is offered only for a form without a schedule and
                    // without existing workflow ids. Passing false here runs the setter's workflow
                    // lookup at once, so the workflow question is decided during Load.
                    ShowScheduleQuestion = string.IsNullOrEmpty(Model.ScheduleId) && WorkflowIds == null;
                }
            }
        }

        private async Task CompleteForm()
        {
            // Completion data is stamped on the model before files are published and before any
            // service call, so every save path sends it.
            Model.Status = FormStatus.Completed;
            Model.CompletedDate = DateTime.UtcNow;
            Model.PerformedBy = _currentUser.Name;

            // Publishing first writes the returned internal file names into the model, so the form
            // saved below refers to stored files.
            await SaveAttachments();

            // Decides whether the job task is marked as inspected; each branch below sets it from
            // the form type or the workflow status.
            bool updateJob = false;

            if (IsMassAction)
            {
                AssetSchedule assetSchedule = null;

                // A schedule is passed to the bulk fill only if the user chose to create one and
                // it has no validation errors; otherwise null is sent.
                if (CreateSchedule && AssetSchedule != null && !AssetSchedule.HasErrors)
                {
                    assetSchedule = AssetSchedule;
                }

                if (Model.IsPartOfWorkflow)
                {
                    // The status of the first workflow alone decides updateJob for the whole
                    // batch. For example, if that workflow is InProgress, no job task is resolved
                    // for any asset.
                    if (WorkflowIds != null && WorkflowIds.Any())
                    {
                        await _formDomainService.FillWorkflowForms(Model.TenantId, Model.Status, WorkflowIds, Model, false);
                        var workflow = await _workflowDomainService.GetById(Model.TenantId, WorkflowIds.First());

                        //if this is not a batch of "to do" forms, there is no need to resovle the task
                        updateJob = workflow.Status != WorkflowStatus.InProgress;
                    }
                    else
                    {
                        // New workflows are built from WorkflowTemplateId for every asset.
                        // updateJob stays false on this path, so the job task is not touched.
                        await _formDomainService.FillNewWorkflowForms(Model.TenantId, FormStatus.Completed, AssetIds, Model, WorkflowTemplateId, changeAssetStatus: false, assetSchedule: assetSchedule);
                    }
                }
                else
                {
                    //only adhoc forms are completed in bulk right now, so we can always proceed to resolve the job task
                    updateJob = true;
                    await _formDomainService.FillForms(Model.TenantId, FormStatus.Completed, AssetIds, Model, changeAssetStatus: false, assetSchedule);
                }

                if (MyJobTask != null && updateJob)
                {
                    // Every asset in AssetIds is marked as inspected on the job task in one call.
                    await UpdateMyJob(new MyJobTaskAssetStatus[] { MyJobTaskAssetStatus.Inspected }, AssetIds);
                }
            }
            else
            {
                if (CreateSchedule && AssetSchedule != null && !AssetSchedule.HasErrors)
                {
                    // The schedule id is set on the form and the schedule is saved onto the asset
                    // before the status change, so the saved form already points at its schedule.
                    Model.SetScheduleId(AssetSchedule.Id);
                    var assetProperties = new BasicAssetProperties { Schedules = new[] { AssetSchedule } };
                    await _assetDomainService.EditProperties(Model.TenantId, assetProperties, new[] { Model.Asset.Id }, updateOwnerRelationship: false);
                }

                // The returned form replaces Model, so the workflow and field checks below read
                // the saved version.
                var form = await _formDomainService.ChangeStatus(Model.TenantId, Model.Id, Model, false);
                Model = (Form)form;

                if (Model.IsPartOfWorkflow)
                {
                    //if this adhoc form completes a workflow that was To Do, this task won't be closed because it was tied to the job
                    var workflow = await _workflowDomainService.GetById(Model.TenantId, Model.WorkflowId);
                    // A workflow that is still in progress does not resolve the job task; any
                    // other status, or a form outside a workflow, does.
                    updateJob = workflow.Status != WorkflowStatus.InProgress;
                }
                else updateJob = true;

                if (MyJobTask != null && updateJob)
                {
                    await UpdateMyJob(new MyJobTaskAssetStatus[] { MyJobTaskAssetStatus.Inspected }, Model.Asset.Id);
                }

                // A field with a non-empty AttributeId ties the form to an asset attribute, so the
                // asset details view is refreshed the next time it appears.
                if (Model.FormSections.SelectMany(n => n.FormFields).Any(n => !string.IsNullOrEmpty(n.AttributeId)))
                {
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetDetailsView>();
                }

                if (Model.IsPartOfWorkflow)
                {
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetWorkflowDetailsView>();
                }

                // Reloads the parent list so it shows the completed form. The single-form path
                // relies on a parent list having been passed to Load.
                await _assetFormListViewModel.LoadView(true);
            }

            // After either path has saved, the model is marked clean against its current values.
            Model.SetIsDirty(false);
        }

        private async Task NavigateAfterFinish()
        {
            // Branch order sets precedence: batch first, then mass, then next workflow form, then
            // job task, then the plain return to the form list.
            if (IsBatchAction)
            {
                if (MyJobTask != null)
                {
                    // A batch started from a job task goes to the task's asset registry; otherwise
                    // it goes to the asset list filtered to pinned assets.
                    await App.BackgroundProcessingService.Navigate<AssetRegistryView>(new AssetRegistryViewMessage(MyJobTask));
                }
                else
                {
                    await App.BackgroundProcessingService.Navigate<AssetListView>(new AssetSearchCriteria { IsSearchByPinned = true });
                }
            }
            else if (IsMassAction)
            {
                if (MyJobTask != null)
                {
                    // The registry is marked for refresh before going back, so the assets just
                    // inspected show their new status.
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetRegistryView>();
                    await App.BackgroundProcessingService.GoBack<AssetRegistryView>();
                }
                else
                {
                    await App.BackgroundProcessingService.GoBack<AssetListView>();
                }
            }
            else if (Model != null && Model.IsPartOfWorkflow && _assetFormListViewModel != null && GoToNextWorkflowForm)
            {
                // If the reloaded parent list still holds an item for this workflow, that item's
                // form details are opened as the next form.
                var formListItem = _assetFormListViewModel?.Items.FirstOrDefault(n => n.Item.Workflow != null && n.Item.Workflow.Id == Model.WorkflowId)?.Item;

                if (formListItem != null)
                {
                    await App.BackgroundProcessingService.Navigate<AssetFormDetailsView>(new AssetFormDetailsViewMessage(formListItem, _assetFormListViewModel));
                }
                else
                {
                    // No list item means the workflow is no longer pending there, so it is fetched
                    // to open its completed details instead.
                    var completedWorkflow = await _workflowDomainService.GetById(Model.TenantId, Model.WorkflowId);

                    if (completedWorkflow != null)
                    {
                        AssetFormListItemViewModel completedWorkflowItem;

                        // A workflow without a schedule id becomes an ad hoc list item. Otherwise
                        // its schedule is looked up in the parent list, and that lookup may give
                        // null.
                        if (string.IsNullOrEmpty(completedWorkflow.ScheduleId))
                        {
                            completedWorkflowItem = AssetFormListItemViewModel.CreateFromAdhocForm(Model, completedWorkflow as Workflow);
                        }
                        else
                        {
                            var assetSchedule = _assetFormListViewModel?.Items.FirstOrDefault(n => n.Item.AssetSchedule != null && n.Item.AssetSchedule.Id == completedWorkflow.ScheduleId)?.Item?.AssetSchedule;
                            completedWorkflowItem = AssetFormListItemViewModel.CreateFromSchedule(Model.TenantId, Model.Asset.Id, assetSchedule, Model, inProgressWorkflow: completedWorkflow as Workflow, formTemplate: null);
                        }

                        //we need to go back before navigating to the completed workflow so the popup disappears and then navigates
                        await App.BackgroundProcessingService.GoBack();

                        await App.BackgroundProcessingService.Navigate<AssetWorkflowDetailsView>(new object[] { completedWorkflowItem, _assetFormListViewModel });
                    }
                    else if (MyJobTask != null)
                    {
                        App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetRegistryView>();
                        await App.BackgroundProcessingService.GoBack<AssetRegistryView>();
                    }
                    else
                    {
                        await App.BackgroundProcessingService.GoBack<AssetFormDetailsView>();
                    }
                }
            }
            else if (MyJobTask != null)
            {
                App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetRegistryView>();
                await App.BackgroundProcessingService.GoBack<AssetRegistryView>();
            }
            else
            {
                await App.BackgroundProcessingService.GoBack<AssetFormListView>();
            }
        }

        /// <summary>
        /// Only navigates back and saves nothing.
        /// </summary>
        private async Task OnCancel()
        {
            await App.BackgroundProcessingService.GoBack();
        }

        /// <summary>
        /// The order matters. Hiding the workflow question sets DoNotGoToNextWorkflowForm to true,
        /// and the last line then returns it to false, so every flag ends false. The built
        /// AssetSchedule is kept.
        /// </summary>
        private void OnClear()
        {
            ShowScheduleQuestion = false;
            CreateSchedule = false;
            DoNotCreateSchedule = false;
            HasAddedSchedule = false;
            ShowWorkflowQuestion = false;
            GoToNextWorkflowForm = false;
            DoNotGoToNextWorkflowForm = false;
        }

        private async Task OnComplete()
        {
            // Both steps go to the background service, completion first and navigation second in
            // argument order.
            await App.BackgroundProcessingService.Run(CompleteForm, NavigateAfterFinish);
        }

        /// <summary>
        /// Compares the edited form with its OriginalValue snapshot. A file is published when it
        /// has bytes and either no internal name or an internal name missing from the snapshot;
        /// PublishFile's return value becomes the internal name. The tenant falls back to the
        /// form's tenant.
        /// </summary>
        private async Task SaveAttachments()
        {
            //form model attachments
            var originalValue = (Form)Model.OriginalValue;
            var originalValueAttachments = originalValue.Attachments ?? new Attachment[0];
            var attachments = Model.Attachments ?? new Attachment[0];

            foreach (var item in attachments.Where(n => n.FileBytes != null && (string.IsNullOrEmpty(n.InternalName) || !originalValueAttachments.Any(x => x.InternalName == n.InternalName))))
            {
                item.InternalName = await _fileDomainService.PublishFile(item.TenantId ?? Model.TenantId, item.Name, item.FileBytes);
            }

            //form fields attachments
            var originalValueFieldAttachments = originalValue.FormSections.SelectMany(n => n.FormFields).SelectMany(n => n.Attachments).ToArray() ?? new Attachment[0];
            var fieldAttachemnts = Model.FormSections.SelectMany(n => n.FormFields).SelectMany(n => n.Attachments).ToArray();

            foreach (var item in fieldAttachemnts.Where(n => n.FileBytes != null && (string.IsNullOrEmpty(n.InternalName) || !originalValueFieldAttachments.Any(x => x.InternalName == n.InternalName))))
            {
                item.InternalName = await _fileDomainService.PublishFile(item.TenantId ?? Model.TenantId, item.Name, item.FileBytes);
            }

            // A field attachment in the snapshot whose internal name no longer appears in the
            // current fields is removed from file storage. The comparison uses the names after the
            // publishing above.
            foreach (var item in originalValueFieldAttachments.Where(n => !fieldAttachemnts.Any(o => o.InternalName == n.InternalName)))
            {
                await _fileDomainService.Remove(item.TenantId ?? Model.TenantId, item.InternalName);
            }

            //form fields signatures
            var originalValueFieldSignatures = originalValue.FormSections.SelectMany(n => n.FormFields).Where(n => n.Signature != null).Select(n => n.Signature).ToArray() ?? new Attachment[0];
            var fieldSignatures = Model.FormSections.SelectMany(n => n.FormFields).Where(n => n.Signature != null).Select(n => n.Signature).ToArray();

            foreach (var item in fieldSignatures.Where(n => n.FileBytes != null && (string.IsNullOrEmpty(n.InternalName) || !originalValueFieldSignatures.Any(x => x.InternalName == n.InternalName))))
            {
                // The upload name falls back from Name to InternalName, and then to a new GUID
                // with a .png extension.
                var name = item.Name;

                if (string.IsNullOrEmpty(name))
                {
                    name = item.InternalName;

                    if (string.IsNullOrEmpty(name))
                    {
                        name = Guid.NewGuid().ToString() + ".png";
                    }
                }

                item.InternalName = await _fileDomainService.PublishFile(item.TenantId ?? Model.TenantId, name, item.FileBytes);
            }

            // A signature in the snapshot whose internal name no longer appears on any field is
            // removed from storage.
            foreach (var item in originalValueFieldSignatures.Where(n => !fieldSignatures.Any(o => o.InternalName == n.InternalName)))
            {
                await _fileDomainService.Remove(item.TenantId ?? Model.TenantId, item.InternalName);
            }
        }

        private async Task UpdateMyJob(MyJobTaskAssetStatus[] myJobTaskAssetStatuses, params string[] assetIds)
        {
            // The job itself is saved only when SetTaskAssetStatus returns true; the params asset
            // ids let one id or a whole array be passed.
            if (MyJobTask.SetTaskAssetStatus(_currentUser, MyJob, myJobTaskAssetStatuses, new MyJobTaskFormResult(Model), assetIds))
            {
                await _jobDomainService.Update(MyJob.TenantId, MyJob.Id, MyJob);
            }

            // The task is saved every time, and the registry is marked for refresh so its statuses
            // reload.
            await _jobDomainService.UpdateTask(MyJobTask.TenantId, MyJobTask.JobId, MyJobTask.Id, MyJobTask);
            App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetRegistryView>();
        }
    }
}
