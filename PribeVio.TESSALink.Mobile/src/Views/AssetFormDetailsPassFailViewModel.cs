/*
 * Drives the screen where a user passes or fails an inspection form, either for one asset or for
 * many assets at once. Load takes the incoming message and fills in the form, the asset ids, and
 * the job and workflow context. The boolean question properties then work as a chain, where each
 * setter resets, answers or reveals other questions. The Show*Button properties decide when the
 * user may finish. The pass and fail commands hand PassForm or FailForm, plus NavigateAfterFinish,
 * to the background processing service. Each completion stamps the form, uploads changed
 * attachments, saves through the form service, updates any attached job task and marks views for
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Bootstrap.Mobile;
using PribeVio.Ignite.ViewModels;
using System.Windows.Input;
using PribeVio.Ignite.Mobile.Barcode;
using PribeVio.Ignite.Mobile;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// Answers are kept as pairs of yes and no flags. A question counts as answered only once one
    /// flag of its pair is set, and the HasSelected* properties read those pairs. Load must run
    /// before any question setter or command, because most of them read Model.
    /// </summary>
    public class AssetFormDetailsPassFailViewModel : PribeVio.Ignite.DomainObject, IViewModel
    {
        /// <summary>
        /// Service proxies are resolved once in the constructor, and every save, upload and lookup
        /// below goes through them.
        /// </summary>
        private readonly PribeVio.TESSALink.Domain.IAssetDomainService _assetDomainService;
        private readonly PribeVio.Ignite.ICurrentUser _currentUser;
        private readonly PribeVio.Ignite.Domain.Files.IFileDomainService _fileDomainService;
        private readonly PribeVio.TESSALink.Domain.IFormDomainService _formDomainService;
        private readonly PribeVio.TESSALink.Domain.IJobDomainService _jobDomainService;
        private readonly PribeVio.TESSALink.Domain.IWorkflowDomainService _workflowDomainService;
        /// <summary>
        /// Draft schedule built when the user answers yes to creating a schedule. PassForm uses it
        /// only if it is non-null and has no errors.
        /// </summary>
        private AssetSchedule _assetSchedule;
        /// <summary>
        /// Each question has a yes flag and a separate no flag, both false until answered, so an
        /// unanswered question can be told apart from a no.
        /// </summary>
        private bool _createSchedule;
        private bool _doNotCreateSchedule;
        private bool _doNotFailIncompleteFields;
        private bool _doNotGoToNextWorkflowForm;
        private bool _doNotPassIncompleteFields;
        private bool _doNotReorderAsset;
        private bool _doNotScrapAsset;
        private bool _failIncompleteFields;
        private bool _goToNextWorkflowForm;
        /// <summary>
        /// Set once the schedule step is settled on a pass, whether it was declined or its question
        /// was hidden. ShowPassMissingFieldsQuestion reads it.
        /// </summary>
        private bool _hasAddedSchedule;
        private bool _isFailForm;
        private bool _isPassForm;
        private PribeVio.TESSALink.Model.Forms.Form _model;
        private PribeVio.TESSALink.Model.Jobs.MyJob _myJob;
        private PribeVio.TESSALink.Model.Jobs.MyJobTask _myJobTask;
        private bool _passIncompleteFields;
        private bool _reorderAsset;
        private bool _scrapAsset;
        private bool _showScheduleQuestion;
        private bool _showWorkflowQuestion;
        private string _summary;
    
        public AssetFormDetailsPassFailViewModel(PribeVio.TESSALink.ViewModels.Services.ICurrentSessionService currentSessionService, PribeVio.Ignite.ICurrentUser currentUser, PribeVio.Ignite.IDomainServiceProxy domainServiceProxy)
        {
            this._currentUser = currentUser;
            // The asset, file, form and workflow services follow the session's connected-services
            // setting, while the job service is always requested with true.
            this._assetDomainService = domainServiceProxy.GetServiceProxy<PribeVio.TESSALink.Domain.IAssetDomainService>(currentSessionService.GetUseConnectedServices());
            this._fileDomainService = domainServiceProxy.GetServiceProxy<PribeVio.Ignite.Domain.Files.IFileDomainService>(currentSessionService.GetUseConnectedServices());
            this._formDomainService = domainServiceProxy.GetServiceProxy<PribeVio.TESSALink.Domain.IFormDomainService>(currentSessionService.GetUseConnectedServices());
            this._jobDomainService = domainServiceProxy.GetServiceProxy<PribeVio.TESSALink.Domain.IJobDomainService>(true);
            this._workflowDomainService = domainServiceProxy.GetServiceProxy<PribeVio.TESSALink.Domain.IWorkflowDomainService>(currentSessionService.GetUseConnectedServices());
            // Cancel, fail and pass run asynchronously, while clear only resets flags and so runs
            // synchronously.
            this.CancelCommand = new RelayCommandAsync(this.OnCancel);
            this.ClearCommand = new RelayCommand(this.OnClear);
            this.FailCommand = new RelayCommandAsync(this.OnFail);
            this.PassCommand = new RelayCommandAsync(this.OnPass);
            // Permissions are read once from the user's scopes into get-only properties, so they
            // keep the values they had at construction.
            this.CanPassForm = currentUser.HasScope("approve:form");
            this.CanFailForm = currentUser.HasScope("reject:form");
            this.CanCreateReorder = currentUser.HasScope("create:reorder");
            this.CanUpdateAsset = currentUser.HasScope("update:asset");
        }

        public string[] AssetIds { get; set; }

        public AssetSchedule AssetSchedule
        {
            get
            {
                return this._assetSchedule;
            }
            set
            {
                this.SetProperty(ref this._assetSchedule, value, "AssetSchedule");
            }
        }

        public ICommand CancelCommand { get; set; }

        public bool CanCreateReorder { get; }

        public bool CanFailForm { get; }

        public bool CanPassForm { get; }

        public bool CanUpdateAsset { get; }

        public ICommand ClearCommand { get; set; }

        public bool CreateSchedule
        {
            get
            {
                return this._createSchedule;
            }
            set
            {
                this.SetProperty(ref this._createSchedule, value, "CreateSchedule");
                // Only a yes answer does any work here. Setting false just stores the flag and
                // leaves any drafted AssetSchedule as it was.
                if (value)
                {
                    this.OnPropertyChanged("ShowPassMissingFieldsQuestion");
                    // Clears both incomplete-fields answers, so that question has to be answered
                    // again after the schedule is added.
                    this.DoNotPassIncompleteFields = false;
                    this.PassIncompleteFields = false;
                    // Default draft: it starts now in UTC, repeats every 1 day, warns 30 days
                    // ahead and is tied to the form's template. This needs Model set by Load
                    // first.
                    this.AssetSchedule = new AssetSchedule()
                    {
                        StartDate = DateTime.UtcNow,
                        TemplateId = this.Model.FormTemplateId,
                        Template = PribeVio.Ignite.IdNameValueObject.CreateNew(this.Model.FormTemplateId, this.Model.Name),
                        Frequency = new PribeVio.Ignite.Intervals.Interval()
                        {
                            Type = PribeVio.Ignite.Intervals.IntervalType.Day,
                            Unit = 1
                        },
                        Warning = new PribeVio.Ignite.Intervals.Interval()
                        {
                            Type = PribeVio.Ignite.Intervals.IntervalType.Day,
                            Unit = 30
                        }
                    };
                    // The navigation task is waited on synchronously, so the setter returns only
                    // once it has finished. This view model is passed along with the draft
                    // schedule.
                    App.BackgroundProcessingService.Navigate<PribeVio.TESSALink.Mobile.Views.Shared.AddScheduleView>(this.AssetSchedule, this).Wait();
                }
            }
        }

        public bool DoNotCreateSchedule
        {
            get
            {
                return this._doNotCreateSchedule;
            }
            set
            {
                this.SetProperty(ref this._doNotCreateSchedule, value, "DoNotCreateSchedule");
                // On a pass, declining a schedule settles the schedule step. The HasAddedSchedule
                // setter may then answer the incomplete-fields question with no on its own.
                if (value && this.IsPassForm)
                    this.HasAddedSchedule = true;
            }
        }

        public bool DoNotFailIncompleteFields
        {
            get
            {
                return this._doNotFailIncompleteFields;
            }
            set
            {
                this.SetProperty(ref this._doNotFailIncompleteFields, value, "DoNotFailIncompleteFields");
                // HasSelectedFailIncompleteFields is computed from this flag and its partner, so
                // its change has to be announced by hand.
                this.OnPropertyChanged("HasSelectedFailIncompleteFields");
            }
        }

        public bool DoNotGoToNextWorkflowForm
        {
            get
            {
                return this._doNotGoToNextWorkflowForm;
            }
            set
            {
                this.SetProperty(ref this._doNotGoToNextWorkflowForm, value, "DoNotGoToNextWorkflowForm");
                // ShowPassButton and ShowFailButton both depend on HasSelectedNextWorkflowForm, so
                // they are announced along with it.
                this.OnPropertyChanged("HasSelectedNextWorkflowForm");
                this.OnPropertyChanged("ShowPassButton");
                this.OnPropertyChanged("ShowFailButton");
            }
        }

        public bool DoNotPassIncompleteFields
        {
            get
            {
                return this._doNotPassIncompleteFields;
            }
            set
            {
                this.SetProperty(ref this._doNotPassIncompleteFields, value, "DoNotPassIncompleteFields");
                this.OnPropertyChanged("HasSelectedPassIncompleteFields");
                // Only a no answer goes on to the workflow check. Clearing the flag leaves
                // ShowWorkflowQuestion untouched.
                if (!value)
                    return;
                // Finds the first list item whose workflow id equals the form's WorkflowId.
                // Without a list view model, or without a match, workflow stays null.
                PribeVio.TESSALink.Model.Workflows.Workflow workflow = this.AssetFormListViewModel != null ? this.AssetFormListViewModel.Items.FirstOrDefault(n => n.Item.Workflow != null && n.Item.Workflow.Id == this.Model.WorkflowId)?.Item?.Workflow : null;
                // The next-form question is shown only for a found workflow that is not at its
                // last form for a pass. Otherwise the ShowWorkflowQuestion setter answers it with
                // no.
                this.ShowWorkflowQuestion = workflow != null && !workflow.IsInTheLastForm(PribeVio.TESSALink.Model.Forms.FormStatus.Pass);
            }
        }

        public bool DoNotReorderAsset
        {
            get
            {
                return this._doNotReorderAsset;
            }
            set
            {
                this.SetProperty(ref this._doNotReorderAsset, value, "DoNotReorderAsset");
                this.OnPropertyChanged("HasSelectedReorder");
                // Same flow as the pass side, but the workflow is checked against a fail outcome.
                if (!value)
                    return;
                PribeVio.TESSALink.Model.Workflows.Workflow workflow = this.AssetFormListViewModel != null ? this.AssetFormListViewModel.Items.FirstOrDefault(n => n.Item.Workflow != null && n.Item.Workflow.Id == this.Model.WorkflowId)?.Item?.Workflow : null;
                // For example, if the workflow is at its last form for Fail, ShowWorkflowQuestion
                // becomes false and "do not go to next form" is set automatically.
                this.ShowWorkflowQuestion = workflow != null && !workflow.IsInTheLastForm(PribeVio.TESSALink.Model.Forms.FormStatus.Fail);
            }
        }

        public bool DoNotScrapAsset
        {
            get
            {
                return this._doNotScrapAsset;
            }
            set
            {
                this.SetProperty(ref this._doNotScrapAsset, value, "DoNotScrapAsset");
                // Answering no to scrap sets an unanswered reorder question to no, so the fail
                // flow still has a reorder selection; a reorder answer already given is kept.
                if (!this.HasSelectedReorder)
                    this.DoNotReorderAsset = true;
                this.OnPropertyChanged("HasSelectedScrap");
            }
        }

        public ICommand FailCommand { get; set; }

        public bool FailIncompleteFields
        {
            get
            {
                return this._failIncompleteFields;
            }
            set
            {
                // This does not check the workflow, unlike the pass-side incomplete-fields
                // setters.
                this.SetProperty(ref this._failIncompleteFields, value, "FailIncompleteFields");
                this.OnPropertyChanged("HasSelectedFailIncompleteFields");
            }
        }

        public bool GoToNextWorkflowForm
        {
            get
            {
                return this._goToNextWorkflowForm;
            }
            set
            {
                this.SetProperty(ref this._goToNextWorkflowForm, value, "GoToNextWorkflowForm");
                this.OnPropertyChanged("HasSelectedNextWorkflowForm");
                this.OnPropertyChanged("ShowPassButton");
                this.OnPropertyChanged("ShowFailButton");
            }
        }

        public bool HasAddedSchedule
        {
            get
            {
                return this._hasAddedSchedule;
            }
            set
            {
                // Announced because ShowPassMissingFieldsQuestion reads this flag.
                this.SetProperty(ref this._hasAddedSchedule, value, "HasAddedSchedule");
                this.OnPropertyChanged("ShowPassMissingFieldsQuestion");
                if (!value)
                    return;
                // If pass/fail fields are still empty, the question stays open for the user.
                // Otherwise it is answered with no at once. For example, a form with every
                // pass/fail field filled gets DoNotPassIncompleteFields set, which may also run
                // the workflow check.
                if (this.ShowPassMissingFieldsQuestion)
                    return;
                this.DoNotPassIncompleteFields = true;
            }
        }

        /// <summary>
        /// True once either answer is given. For example, FailIncompleteFields false and
        /// DoNotFailIncompleteFields true gives true, and both false gives false.
        /// </summary>
        public bool HasSelectedFailIncompleteFields
        {
            get
            {
                if (!this.FailIncompleteFields)
                    return this.DoNotFailIncompleteFields;
                return true;
            }
        }

        public bool HasSelectedNextWorkflowForm
        {
            get
            {
                if (!this.GoToNextWorkflowForm)
                    return this.DoNotGoToNextWorkflowForm;
                return true;
            }
        }

        public bool HasSelectedPassIncompleteFields
        {
            get
            {
                if (!this.PassIncompleteFields)
                    return this.DoNotPassIncompleteFields;
                return true;
            }
        }

        public bool HasSelectedReorder
        {
            get
            {
                if (!this.ReorderAsset)
                    return this.DoNotReorderAsset;
                return true;
            }
        }

        public bool HasSelectedScrap
        {
            get
            {
                if (!this.ScrapAsset)
                    return this.DoNotScrapAsset;
                return true;
            }
        }

        /// <summary>
        /// Comes from the load message and only changes where NavigateAfterFinish goes.
        /// </summary>
        public bool IsBatchAction { get; private set; }

        public bool IsFailForm
        {
            get
            {
                return this._isFailForm;
            }
            set
            {
                this.SetProperty(ref this._isFailForm, value, "IsFailForm");
                // Switching to fail clears every pass-side answer, so nothing left over from a
                // pass choice carries into the fail save.
                if (value)
                {
                    this.PassIncompleteFields = false;
                    this.DoNotPassIncompleteFields = false;
                    // Hiding the schedule question runs its setter, which marks HasAddedSchedule
                    // true.
                    this.ShowScheduleQuestion = false;
                    this.ShowWorkflowQuestion = false;
                    this.GoToNextWorkflowForm = false;
                    this.DoNotGoToNextWorkflowForm = false;
                }
                this.OnPropertyChanged("ShowFailMissingFieldsQuestion");
                // If no missing-fields question applies, the fail-side answer is set to no
                // automatically. For example, with neither schedule answer given,
                // ShowFailMissingFieldsQuestion is false and DoNotFailIncompleteFields becomes
                // true.
                if (!value || this.ShowFailMissingFieldsQuestion)
                    return;
                this.DoNotFailIncompleteFields = true;
            }
        }

        /// <summary>
        /// A mass action means AssetIds is non-null and holds at least one id. Null and an empty
        /// array both mean a single-asset completion.
        /// </summary>
        public bool IsMassAction
        {
            get
            {
                string[] assetIds = this.AssetIds;
                if (assetIds != null)
                    return assetIds.Any();
                return false;
            }
        }

        public bool IsPassForm
        {
            get
            {
                return this._isPassForm;
            }
            set
            {
                this.SetProperty(ref this._isPassForm, value, "IsPassForm");
                if (!value)
                    return;
                // Switching to pass clears the scrap, reorder and fail incomplete-fields answers.
                // The scrap setter itself also clears both reorder flags.
                this.FailIncompleteFields = false;
                this.DoNotFailIncompleteFields = false;
                this.ScrapAsset = false;
                this.DoNotScrapAsset = false;
                this.ReorderAsset = false;
                this.ShowWorkflowQuestion = false;
                this.GoToNextWorkflowForm = false;
                this.DoNotGoToNextWorkflowForm = false;
                // The schedule question appears only for a form with no ScheduleId that is not
                // part of a mass workflow completion. For example, an empty ScheduleId with null
                // WorkflowIds shows it. Any ScheduleId hides it, and the setter then marks the
                // schedule step as settled.
                this.ShowScheduleQuestion = string.IsNullOrEmpty(this.Model.ScheduleId) && this.WorkflowIds == null;
            }
        }

        public bool IsValid
        {
            get
            {
                // Always true, so this screen never reports itself as invalid.
                return true;
            }
        }

        public PribeVio.TESSALink.Model.Forms.Form Model
        {
            get
            {
                return this._model;
            }
            set
            {
                this.SetProperty(ref this._model, value, "Model");
            }
        }

        public PribeVio.TESSALink.Model.Jobs.MyJob MyJob
        {
            get
            {
                return this._myJob;
            }
            set
            {
                this.SetProperty(ref this._myJob, value, "MyJob");
            }
        }

        public PribeVio.TESSALink.Model.Jobs.MyJobTask MyJobTask
        {
            get
            {
                return this._myJobTask;
            }
            set
            {
                this.SetProperty(ref this._myJobTask, value, "MyJobTask");
            }
        }

        public ICommand PassCommand { get; set; }

        public bool PassIncompleteFields
        {
            get
            {
                return this._passIncompleteFields;
            }
            set
            {
                this.SetProperty(ref this._passIncompleteFields, value, "PassIncompleteFields");
                this.OnPropertyChanged("HasSelectedPassIncompleteFields");
                if (!value)
                    return;
                PribeVio.TESSALink.Model.Workflows.Workflow workflow = this.AssetFormListViewModel != null ? this.AssetFormListViewModel.Items.FirstOrDefault(n => n.Item.Workflow != null && n.Item.Workflow.Id == this.Model.WorkflowId)?.Item?.Workflow : null;
                this.ShowWorkflowQuestion = workflow != null && !workflow.IsInTheLastForm(PribeVio.TESSALink.Model.Forms.FormStatus.Pass);
            }
        }

        public bool ReorderAsset
        {
            get
            {
                return this._reorderAsset;
            }
            set
            {
                this.SetProperty(ref this._reorderAsset, value, "ReorderAsset");
                this.OnPropertyChanged("HasSelectedReorder");
                if (!value)
                    return;
                PribeVio.TESSALink.Model.Workflows.Workflow workflow = this.AssetFormListViewModel != null ? this.AssetFormListViewModel.Items.FirstOrDefault(n => n.Item.Workflow != null && n.Item.Workflow.Id == this.Model.WorkflowId)?.Item?.Workflow : null;
                this.ShowWorkflowQuestion = workflow != null && !workflow.IsInTheLastForm(PribeVio.TESSALink.Model.Forms.FormStatus.Fail);
            }
        }

        public bool ScrapAsset
        {
            get
            {
                return this._scrapAsset;
            }
            set
            {
                this.SetProperty(ref this._scrapAsset, value, "ScrapAsset");
                // Any scrap answer, yes or no, clears both reorder flags, so reorder must be
                // answered again after scrap.
                this.ReorderAsset = false;
                this.DoNotReorderAsset = false;
                this.OnPropertyChanged("HasSelectedScrap");
            }
        }

        public bool ShowFailButton
        {
            get
            {
                // The fail button needs the fail choice, an answer on the next workflow form and
                // an answer on reordering. The incomplete-fields answer is not required here.
                if (this.IsFailForm && this.HasSelectedNextWorkflowForm)
                    return this.HasSelectedReorder;
                return false;
            }
        }

        public bool ShowFailMissingFieldsQuestion
        {
            get
            {
                // Asked only on a fail after either schedule flag has been set. It is then true if
                // any pass/fail field has a null value or one whose text is empty.
                if ((this.CreateSchedule || this.DoNotCreateSchedule) && this.IsFailForm)
                    return this.Model.FormSections.SelectMany(n => n.FormFields).Any(n =>
                    {
                        if (n.IsPassFail)
                            return string.IsNullOrEmpty(n.Value?.ToString());
                        return false;
                    });
                return false;
            }
        }

        public bool ShowPassButton
        {
            get
            {
                // The pass button needs the pass choice, an answer on the next workflow form and
                // an answer on incomplete fields.
                if (this.IsPassForm && this.HasSelectedNextWorkflowForm)
                    return this.HasSelectedPassIncompleteFields;
                return false;
            }
        }

        public bool ShowPassMissingFieldsQuestion
        {
            get
            {
                // Checked only on a pass once the schedule step is settled. For example, one
                // pass/fail field with a null Value makes this true.
                if (this.IsPassForm && this.HasAddedSchedule)
                    return this.Model.FormSections.SelectMany(n => n.FormFields).Any(n =>
                    {
                        if (n.IsPassFail)
                            return string.IsNullOrEmpty(n.Value?.ToString());
                        return false;
                    });
                return false;
            }
        }

        public bool ShowScheduleQuestion
        {
            get
            {
                return this._showScheduleQuestion;
            }
            set
            {
                this.SetProperty(ref this._showScheduleQuestion, value, "ShowScheduleQuestion");
                // Announced because hiding this question can change HasAddedSchedule, which feeds
                // ShowPassMissingFieldsQuestion.
                this.OnPropertyChanged("ShowPassMissingFieldsQuestion");
                if (value)
                    return;
                // Hiding the question counts as the schedule step being done. On a pass with no
                // missing fields, the incomplete-fields question is answered with no as well.
                this.HasAddedSchedule = true;
                if (!this.IsPassForm || this.ShowPassMissingFieldsQuestion)
                    return;
                this.DoNotPassIncompleteFields = true;
            }
        }

        public bool ShowWorkflowQuestion
        {
            get
            {
                return this._showWorkflowQuestion;
            }
            set
            {
                this.SetProperty(ref this._showWorkflowQuestion, value, "ShowWorkflowQuestion");
                if (value)
                    return;
                // A hidden workflow question is recorded as a no, so HasSelectedNextWorkflowForm
                // becomes true and the finish buttons are not held back by it.
                this.GoToNextWorkflowForm = false;
                this.DoNotGoToNextWorkflowForm = true;
            }
        }

        public string Summary
        {
            get
            {
                return this._summary;
            }
            set
            {
                this.SetProperty(ref this._summary, value, "Summary");
            }
        }

        /// <summary>
        /// Set only by Load. When present during a mass completion, the forms are filled into these
        /// existing workflows instead of new ones.
        /// </summary>
        public string[] WorkflowIds { get; private set; }

        public string WorkflowTemplateId { get; private set; }

        /// <summary>
        /// Set only by Load. While null, the workflow lookups return null, no list reload happens
        /// and navigation skips the next-form path.
        /// </summary>
        private AssetFormListViewModel AssetFormListViewModel { get; set; }

        public async Task Load(params object[] values)
        {
            // Values other than a message of the expected type in the first slot leave every
            // property unchanged.
            if (values == null || !values.Any())
                return;
            AssetFormDetailsPassFailViewMessage message = values[0] as AssetFormDetailsPassFailViewMessage;
            if (message == null)
                return;
            this.Model = message.Form;
            this.AssetFormListViewModel = message.AssetFormListViewModel;
            this.IsBatchAction = message.IsBatchAction;
            // Only a non-empty id array makes this a mass completion. Otherwise AssetIds keeps its
            // previous value.
            if (message.AssetIds != null && message.AssetIds.Any())
            {
                this.AssetIds = message.AssetIds;
                this.Summary = "You are mass completing the form titled " + this.Model.Name + ".";
            }
            else
            {
                // If the form has no Asset, the ?. gives null and the concatenation leaves the
                // number blank.
                this.Summary = "You are completing the form titled " + this.Model.Name + " on Asset # " + this.Model.Asset?.Number + ".";
            }
            this.WorkflowTemplateId = message.WorkflowTemplateId;
            this.MyJob = message.MyJob;
            this.MyJobTask = message.MyJobTask;
            this.WorkflowIds = message.WorkflowIds;
        }

        /// <summary>
        /// Stamps the form as failed, saves attachments, then saves the form. Mass completions use
        /// the bulk fill calls, and single ones use ChangeStatus. The job task is updated when the
        /// work is no longer in progress, and scrap is applied last.
        /// </summary>
        private async Task FailForm()
        {
            this.Model.Status = PribeVio.TESSALink.Model.Forms.FormStatus.Fail;
            this.Model.CompletedDate = DateTime.UtcNow;
            this.Model.PerformedBy = this._currentUser.Name;
            // The incomplete fields are filled only when the user chose that. Otherwise they are
            // left as entered.
            if (this.FailIncompleteFields)
                this.OnFailFields();
            // Files are published before the form is saved, so new attachments already carry their
            // InternalName when the form is sent.
            await this.SaveAttachments();
            bool updateJob = false;
            if (this.IsMassAction)
            {
                if (this.Model.IsPartOfWorkflow)
                {
                    string[] workflowIds = this.WorkflowIds;
                    // Existing workflow ids mean the mass result is written into those workflows.
                    // Without them, new workflows are started from WorkflowTemplateId.
                    if (workflowIds != null && workflowIds.Any())
                    {
                        await this._formDomainService.FillWorkflowForms(this.Model.TenantId, this.Model.Status, this.WorkflowIds, this.Model, this.ScrapAsset);
                        PribeVio.TESSALink.Model.Workflows.IWorkflow workflow = await this._workflowDomainService.GetById(this.Model.TenantId, this.WorkflowIds.First());
                        // Only the first workflow's status is checked and treated as standing for
                        // the whole batch. The job is updated once that workflow has left
                        // InProgress.
                        updateJob = workflow.Status != PribeVio.TESSALink.Model.Workflows.WorkflowStatus.InProgress;
                    }
                    else
                    {
                        // updateJob stays false on this path, so the job task is not touched for
                        // newly started workflows.
                        await this._formDomainService.FillNewWorkflowForms(this.Model.TenantId, PribeVio.TESSALink.Model.Forms.FormStatus.Fail, this.AssetIds, this.Model, this.WorkflowTemplateId, this.ScrapAsset, null);
                    }
                }
                else
                {
                    // Forms outside a workflow always count as finished, so the job task is
                    // updated.
                    updateJob = true;
                    await this._formDomainService.FillForms(this.Model.TenantId, PribeVio.TESSALink.Model.Forms.FormStatus.Fail, this.AssetIds, this.Model, this.ScrapAsset, null);
                }
                if (this.MyJobTask != null && updateJob)
                    await this.UpdateMyJob(new PribeVio.TESSALink.Model.Jobs.MyJobTaskAssetStatus[2]
                    {
            PribeVio.TESSALink.Model.Jobs.MyJobTaskAssetStatus.Inspected,
            PribeVio.TESSALink.Model.Jobs.MyJobTaskAssetStatus.Failed
                    }, this.AssetIds);
            }
            else
            {
                // ChangeStatus returns the saved form, which replaces Model. Later steps read the
                // server's version, including WorkflowId and FormSections.
                PribeVio.TESSALink.Model.Forms.IForm form = await this._formDomainService.ChangeStatus(this.Model.TenantId, this.Model.Id, this.Model, this.ScrapAsset);
                this.Model = (PribeVio.TESSALink.Model.Forms.Form)form;
                if (this.Model.IsPartOfWorkflow)
                {
                    PribeVio.TESSALink.Model.Workflows.IWorkflow workflow = await this._workflowDomainService.GetById(this.Model.TenantId, this.Model.WorkflowId);
                    updateJob = workflow.Status != PribeVio.TESSALink.Model.Workflows.WorkflowStatus.InProgress;
                }
                else
                    updateJob = true;
                if (this.MyJobTask != null && updateJob)
                    await this.UpdateMyJob(new PribeVio.TESSALink.Model.Jobs.MyJobTaskAssetStatus[2]
                    {
            PribeVio.TESSALink.Model.Jobs.MyJobTaskAssetStatus.Inspected,
            PribeVio.TESSALink.Model.Jobs.MyJobTaskAssetStatus.Failed
                    }, this.Model.Asset.Id);
                // Fields tied to an asset attribute can change the asset, so the asset details
                // view is marked for refresh.
                if (this.Model.FormSections.SelectMany(n => n.FormFields).Any(n => !string.IsNullOrEmpty(n.AttributeId)))
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetDetailsView>();
                if (this.Model.IsPartOfWorkflow)
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetWorkflowDetailsView>();
            }
            // Scrap is handled after the fail is saved. With a job task, the assets are marked
            // Scrapped, using AssetIds or else the single asset's id. Without one, the asset list
            // is marked for refresh.
            if (this.ScrapAsset)
            {
                if (this.MyJobTask != null)
                    await this.UpdateMyJob(new PribeVio.TESSALink.Model.Jobs.MyJobTaskAssetStatus[1]
                    {
            PribeVio.TESSALink.Model.Jobs.MyJobTaskAssetStatus.Scrapped
                    }, this.AssetIds ?? new string[1]{ this.Model.Asset.Id });
                else
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetListView>();
            }
            // Clears the dirty flag only after every save has finished, so a failure before this
            // point leaves the form dirty.
            this.Model.SetIsDirty(false);
            // Reloads the form list after both single and mass fails. On a pass this reload
            // happens only for single forms.
            if (this.AssetFormListViewModel != null)
                await this.AssetFormListViewModel.LoadView(true);
        }

        /// <summary>
        /// Chooses where to go once a pass or fail has finished. The checks run in order: batch,
        /// then mass, then reorder, then the workflow next-form path. Failing all of these, it goes
        /// back to the registry or the form list.
        /// </summary>
        private async Task NavigateAfterFinish()
        {
            if (this.IsBatchAction)
            {
                // In a batch, reorder goes first, then the job's asset registry, and otherwise the
                // pinned asset list.
                if (this.ReorderAsset)
                    await App.BackgroundProcessingService.Navigate<CreateReorderView>(new CreateReorderViewMessage(this.AssetIds, false, this.MyJob, this.MyJobTask, this.IsBatchAction));
                else if (this.MyJobTask != null)
                    await App.BackgroundProcessingService.Navigate<AssetRegistryView>(new AssetRegistryViewMessage(this.MyJobTask));
                else
                    await App.BackgroundProcessingService.Navigate<AssetListView>(new AssetSearchCriteria()
                    {
                        IsSearchByPinned = true
                    });
            }
            else if (this.IsMassAction)
            {
                // A mass completion returns to the screen it came from unless a reorder was
                // chosen.
                if (this.ReorderAsset)
                    await App.BackgroundProcessingService.Navigate<CreateReorderView>(new CreateReorderViewMessage(this.AssetIds, this.IsMassAction, this.MyJob, this.MyJobTask, false));
                else if (this.MyJobTask != null)
                {
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetRegistryView>();
                    await App.BackgroundProcessingService.GoBack<AssetRegistryView>();
                }
                else
                    await App.BackgroundProcessingService.GoBack<AssetListView>();
            }
            else if (this.ReorderAsset)
            {
                // Reorder for a single asset opens the reorder view for that asset with the job
                // context.
                await App.BackgroundProcessingService.Navigate<CreateReorderView>(new CreateReorderViewMessage(this.Model.Asset.Id, this.MyJob, this.MyJobTask, true));
            }
            else
            {
                // The next-form path needs a workflow form, the list context and a yes on going to
                // the next form.
                if (this.Model != null && this.Model.IsPartOfWorkflow && this.AssetFormListViewModel != null && this.GoToNextWorkflowForm)
                {
                    // A list item still carrying this workflow means the workflow has more forms,
                    // so that item's form detail view opens next.
                    AssetFormListItemViewModel formListItem = this.AssetFormListViewModel.Items.FirstOrDefault(n => n.Item.Workflow != null && n.Item.Workflow.Id == this.Model.WorkflowId)?.Item;
                    if (formListItem != null)
                    {
                        await App.BackgroundProcessingService.Navigate<AssetFormDetailsView>(new PribeVio.TESSALink.Mobile.Views.Shared.AssetFormDetailsViewMessage(formListItem, this.AssetFormListViewModel));
                    }
                    else
                    {
                        // With no matching item left, the workflow is fetched to show its finished
                        // state. If none is returned, navigation falls back to going back.
                        PribeVio.TESSALink.Model.Workflows.IWorkflow completedWorkflow = await this._workflowDomainService.GetById(this.Model.TenantId, this.Model.WorkflowId);
                        if (completedWorkflow != null)
                        {
                            AssetFormListItemViewModel completedWorkflowItem;
                            // A workflow without a schedule becomes an ad hoc list item. A
                            // scheduled one is rebuilt from the matching schedule in the list,
                            // which may be null if none matches.
                            if (string.IsNullOrEmpty(completedWorkflow.ScheduleId))
                            {
                                completedWorkflowItem = AssetFormListItemViewModel.CreateFromAdhocForm(this.Model, completedWorkflow as PribeVio.TESSALink.Model.Workflows.Workflow);
                            }
                            else
                            {
                                AssetSchedule schedule = this.AssetFormListViewModel.Items.FirstOrDefault(n => n.Item.AssetSchedule != null && n.Item.AssetSchedule.Id == completedWorkflow.ScheduleId)?.Item?.AssetSchedule;
                                completedWorkflowItem = AssetFormListItemViewModel.CreateFromSchedule(this.Model.TenantId, this.Model.Asset.Id, schedule, this.Model, completedWorkflow as PribeVio.TESSALink.Model.Workflows.Workflow, null);
                            }
                            // Goes back first so the workflow detail view replaces this screen
                            // rather than stacking on top of it.
                            await App.BackgroundProcessingService.GoBack();
                            await App.BackgroundProcessingService.Navigate<AssetWorkflowDetailsView>(completedWorkflowItem, this.AssetFormListViewModel);
                        }
                        else if (this.MyJobTask != null)
                        {
                            App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetRegistryView>();
                            await App.BackgroundProcessingService.GoBack<AssetRegistryView>();
                        }
                        else
                            await App.BackgroundProcessingService.GoBack<AssetFormListView>();
                    }
                }
                else if (this.MyJobTask != null)
                {
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetRegistryView>();
                    await App.BackgroundProcessingService.GoBack<AssetRegistryView>();
                }
                else
                    await App.BackgroundProcessingService.GoBack<AssetFormListView>();
            }
        }

        private async Task OnCancel()
        {
            // Leaves the screen without saving anything.
            await App.BackgroundProcessingService.GoBack();
        }

        private void OnClear()
        {
            // Order matters here. Hiding the schedule and workflow questions runs their setters,
            // which set HasAddedSchedule and DoNotGoToNextWorkflowForm to true. The later
            // assignments reset those flags to false.
            this.IsPassForm = false;
            this.PassIncompleteFields = false;
            this.DoNotPassIncompleteFields = false;
            this.IsFailForm = false;
            this.FailIncompleteFields = false;
            this.DoNotFailIncompleteFields = false;
            this.ScrapAsset = false;
            this.DoNotScrapAsset = false;
            this.ReorderAsset = false;
            this.ShowScheduleQuestion = false;
            // Setting false does not open the schedule view, because only a true value navigates.
            this.CreateSchedule = false;
            this.DoNotCreateSchedule = false;
            this.HasAddedSchedule = false;
            this.ShowWorkflowQuestion = false;
            this.GoToNextWorkflowForm = false;
            this.DoNotGoToNextWorkflowForm = false;
        }

        private async Task OnFail()
        {
            // The save and the follow-up navigation are passed together to the background
            // service's Run.
            await App.BackgroundProcessingService.Run(this.FailForm, this.NavigateAfterFinish);
        }

        private void OnFailFields()
        {
            // Hands the Fail status to the form's FillIncompeteFields so the unanswered fields are
            // filled for a fail.
            this.Model.FillIncompeteFields(PribeVio.TESSALink.Model.Forms.FormStatus.Fail);
        }

        private async Task OnPass()
        {
            await App.BackgroundProcessingService.Run(this.PassForm, this.NavigateAfterFinish);
        }

        private void OnPassFields()
        {
            this.Model.FillIncompeteFields(PribeVio.TESSALink.Model.Forms.FormStatus.Pass);
        }

        /// <summary>
        /// Same order as FailForm, but there is no scrap and the job status is Inspected only. A
        /// valid drafted schedule is attached to the assets.
        /// </summary>
        private async Task PassForm()
        {
            this.Model.Status = PribeVio.TESSALink.Model.Forms.FormStatus.Pass;
            this.Model.CompletedDate = DateTime.UtcNow;
            this.Model.PerformedBy = this._currentUser.Name;
            if (this.PassIncompleteFields)
                this.OnPassFields();
            await this.SaveAttachments();
            bool updateJob = false;
            if (this.IsMassAction)
            {
                AssetSchedule schedule = null;
                // The draft schedule is used only after a yes answer and only if it exists without
                // errors. Otherwise null is passed and no schedule is created.
                if (this.CreateSchedule && !(this.AssetSchedule == null) && !this.AssetSchedule.HasErrors)
                    schedule = this.AssetSchedule;
                if (this.Model.IsPartOfWorkflow)
                {
                    string[] workflowIds = this.WorkflowIds;
                    if (workflowIds != null && workflowIds.Any())
                    {
                        // The schedule is not passed when filling existing workflows, and scrap is
                        // always false on a pass.
                        await this._formDomainService.FillWorkflowForms(this.Model.TenantId, this.Model.Status, this.WorkflowIds, this.Model, false);
                        PribeVio.TESSALink.Model.Workflows.IWorkflow workflow = await this._workflowDomainService.GetById(this.Model.TenantId, this.WorkflowIds.First());
                        updateJob = workflow.Status != PribeVio.TESSALink.Model.Workflows.WorkflowStatus.InProgress;
                    }
                    else
                    {
                        await this._formDomainService.FillNewWorkflowForms(this.Model.TenantId, PribeVio.TESSALink.Model.Forms.FormStatus.Pass, this.AssetIds, this.Model, this.WorkflowTemplateId, false, schedule);
                    }
                }
                else
                {
                    updateJob = true;
                    await this._formDomainService.FillForms(this.Model.TenantId, PribeVio.TESSALink.Model.Forms.FormStatus.Pass, this.AssetIds, this.Model, false, schedule);
                }
                if (this.MyJobTask != null && updateJob)
                    await this.UpdateMyJob(new PribeVio.TESSALink.Model.Jobs.MyJobTaskAssetStatus[1]
                    {
            PribeVio.TESSALink.Model.Jobs.MyJobTaskAssetStatus.Inspected
                    }, this.AssetIds);
            }
            else
            {
                // For a single asset, the schedule id is set on the form before ChangeStatus, so
                // the saved form refers to it.
                if (this.CreateSchedule && !(this.AssetSchedule == null) && !this.AssetSchedule.HasErrors)
                {
                    this.Model.SetScheduleId(this.AssetSchedule.Id);
                    BasicAssetProperties asset = new BasicAssetProperties();
                    asset.Schedules = new AssetSchedule[1]
                    {
            this.AssetSchedule
                    };
                    // The schedule is attached by editing only the Schedules property of this one
                    // asset.
                    await this._assetDomainService.EditProperties(this.Model.TenantId, asset, new string[1]
                    {
            this.Model.Asset.Id
                    }, false);
                }
                // ChangeStatus returns the saved form, which replaces Model. Later checks read the
                // returned version.
                PribeVio.TESSALink.Model.Forms.IForm form = await this._formDomainService.ChangeStatus(this.Model.TenantId, this.Model.Id, this.Model, false);
                this.Model = (PribeVio.TESSALink.Model.Forms.Form)form;
                if (this.Model.IsPartOfWorkflow)
                {
                    PribeVio.TESSALink.Model.Workflows.IWorkflow workflow = await this._workflowDomainService.GetById(this.Model.TenantId, this.Model.WorkflowId);
                    updateJob = workflow.Status != PribeVio.TESSALink.Model.Workflows.WorkflowStatus.InProgress;
                }
                else
                    updateJob = true;
                if (this.MyJobTask != null && updateJob)
                    await this.UpdateMyJob(new PribeVio.TESSALink.Model.Jobs.MyJobTaskAssetStatus[1]
                    {
            PribeVio.TESSALink.Model.Jobs.MyJobTaskAssetStatus.Inspected
                    }, new string[1] { this.Model.Asset.Id });
                if (this.Model.FormSections.SelectMany(n => n.FormFields).Any(n => !string.IsNullOrEmpty(n.AttributeId)))
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetDetailsView>();
                if (this.Model.IsPartOfWorkflow)
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetWorkflowDetailsView>();
                // The form list is reloaded only for single completions. Mass passes rely on the
                // navigation that follows.
                if (this.AssetFormListViewModel != null)
                    await this.AssetFormListViewModel.LoadView(true);
            }
            // Clears the dirty flag after every save has finished.
            this.Model.SetIsDirty(false);
        }

        /// <summary>
        /// Compares the form with its OriginalValue snapshot. New files are uploaded and their
        /// returned InternalName is stored back. Removed field attachments and signatures are
        /// deleted. Form-level attachments are only uploaded, never removed here.
        /// </summary>
        private async Task SaveAttachments()
        {
            // OriginalValue must be a Form, or the cast throws before any upload.
            PribeVio.TESSALink.Model.Forms.Form orginalValue = (PribeVio.TESSALink.Model.Forms.Form)this.Model.OriginalValue;
            PribeVio.Ignite.Attachment[] originalValueAttachments = orginalValue.Attachments ?? new PribeVio.Ignite.Attachment[0];
            PribeVio.Ignite.Attachment[] attachments = this.Model.Attachments ?? new PribeVio.Ignite.Attachment[0];

            foreach (PribeVio.Ignite.Attachment newAttachment in attachments.Where(n =>
            {
                // An attachment counts as new when it holds bytes and either has no InternalName
                // or has one missing from the original set. Attachments without bytes are never
                // uploaded.
                if (n.FileBytes != null)
                    return string.IsNullOrEmpty(n.InternalName) || !originalValueAttachments.Any(x => x.InternalName == n.InternalName);
                return false;
            }))
            {
                // Uses the attachment's own tenant, or the form's tenant when it has none.
                newAttachment.InternalName = await this._fileDomainService.PublishFile(newAttachment.TenantId ?? this.Model.TenantId, newAttachment.Name, newAttachment.FileBytes);
            }
            PribeVio.Ignite.Attachment[] originalValueFieldAttachments = orginalValue.FormSections.SelectMany(n => n.FormFields).SelectMany(n => n.Attachments).ToArray() ?? new PribeVio.Ignite.Attachment[0];
            PribeVio.Ignite.Attachment[] fieldAttachments = this.Model.FormSections.SelectMany(n => n.FormFields).SelectMany(n => n.Attachments).ToArray();

            foreach (PribeVio.Ignite.Attachment newAttachment in fieldAttachments.Where(n =>
            {
                if (n.FileBytes != null)
                    return string.IsNullOrEmpty(n.InternalName) || !originalValueFieldAttachments.Any(x => x.InternalName == n.InternalName);
                return false;
            }))
            {
                newAttachment.InternalName = await this._fileDomainService.PublishFile(newAttachment.TenantId ?? this.Model.TenantId, newAttachment.Name, newAttachment.FileBytes);
            }

            // A field attachment whose InternalName no longer appears on any current field is
            // deleted from file storage.
            foreach (PribeVio.Ignite.Attachment removedAttachment in originalValueFieldAttachments.Where(n => !fieldAttachments.Any(o => o.InternalName == n.InternalName)))
                await this._fileDomainService.Remove(removedAttachment.TenantId ?? this.Model.TenantId, removedAttachment.InternalName);
            PribeVio.Ignite.Attachment[] originalValueFieldSignatures = orginalValue.FormSections.SelectMany(n => n.FormFields).Where(n => n.Signature != null).Select(n => n.Signature).ToArray() ?? new PribeVio.Ignite.Attachment[0];
            PribeVio.Ignite.Attachment[] fieldSignatures = this.Model.FormSections.SelectMany(n => n.FormFields).Where(n => n.Signature != null).Select(n => n.Signature).ToArray();

            foreach (PribeVio.Ignite.Attachment newAttachment in fieldSignatures.Where(n =>
            {
                if (n.FileBytes != null)
                    return string.IsNullOrEmpty(n.InternalName) || !originalValueFieldSignatures.Any(x => x.InternalName == n.InternalName);
                return false;
            }))
            {
                // Signature file name falls back from Name to InternalName. If both are empty, it
                // uses a fresh GUID plus ".png", for example "<guid>.png".
                string fileName = newAttachment.Name;
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = newAttachment.InternalName;
                    if (string.IsNullOrEmpty(fileName))
                        fileName = Guid.NewGuid().ToString() + ".png";
                }
                newAttachment.InternalName = await this._fileDomainService.PublishFile(newAttachment.TenantId ?? this.Model.TenantId, fileName, newAttachment.FileBytes);
            }

            // Signatures present originally but missing now, matched by InternalName, are deleted.
            foreach (PribeVio.Ignite.Attachment attachment in originalValueFieldSignatures.Where(n => !fieldSignatures.Any(o => o.InternalName == n.InternalName)))
                await this._fileDomainService.Remove(attachment.TenantId ?? this.Model.TenantId, attachment.InternalName);
        }

        /// <summary>
        /// Records the given statuses on the job task for the listed assets. The parent job is
        /// saved only when SetTaskAssetStatus returns true, and the task is always saved. MyJobTask
        /// and MyJob must be set.
        /// </summary>
        private async Task UpdateMyJob(PribeVio.TESSALink.Model.Jobs.MyJobTaskAssetStatus[] myJobTaskAssetStatuses, params string[] assetIds)
        {
            // The form result is built from the current Model, so this runs after Model has been
            // replaced by the saved form.
            if (this.MyJobTask.SetTaskAssetStatus(this._currentUser, this.MyJob, myJobTaskAssetStatuses, new PribeVio.TESSALink.Model.Jobs.MyJobTaskFormResult(this.Model), assetIds))
            {
                await this._jobDomainService.Update(this.MyJob.TenantId, this.MyJob.Id, this.MyJob);
            }
            await this._jobDomainService.UpdateTask(this.MyJobTask.TenantId, this.MyJobTask.JobId, this.MyJobTask.Id, this.MyJobTask, false);
            // The asset registry is marked for refresh so it shows the new task status when it
            // appears.
            App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetRegistryView>();
        }
    }
}
