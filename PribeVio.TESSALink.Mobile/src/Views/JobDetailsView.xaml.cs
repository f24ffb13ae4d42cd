/*
 * Shows and edits one job. The page binds to JobDetailsViewModel and routes its back action
 * through that view model. Load fills Model, either fetched fresh for an existing job or taken
 * from the message for a new one. It decides whether editing is allowed from job status and the
 * user's scopes, then clears the dirty flag. Leaving with changes validates and saves, or offers
 * to discard them. Every command reads Model, so Load must run first. JobDetailsMessage.Items is
 * the caller's list: a deleted job is removed from it and a newly created one is inserted into it.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace PribeVio.TESSALink.Mobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Skip)]
    public partial class JobDetailsView : ExtendedContentPage
    {
        public JobDetailsView(JobDetailsViewModel jobDetailsViewModel)
        {
            InitializeComponent();
            BindingContext = jobDetailsViewModel;
            // The page's back command is the view model's, so a back action goes through the dirty
            // check and save in OnGoBack.
            GoBackCommand = jobDetailsViewModel.GoBackCommand;
        }

        /// <summary>
        /// Going home pops to the root without saving anything. A dirty model asks first, and
        /// answering no keeps the page open. Nothing happens unless the main page is a Shell and
        /// the binding context is this view model.
        /// </summary>
        private async void NavigateHome(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell && BindingContext is JobDetailsViewModel viewModel)
            {
                if (viewModel.GetIsDirty())
                {
                    if (await App.AlertService.ShowYesNoQuestion("Do you want to discard the changes?"))
                        await shell.Navigation.PopToRootAsync(false);
                }
                else
                    await shell.Navigation.PopToRootAsync(false);
            }
        }

        /// <summary>
        /// Opens the shell's flyout menu. It does nothing when the main page is not a Shell.
        /// </summary>
        private void ShowMenu(object sender, EventArgs e)
        {
            if (Application.Current.MainPage is Shell shell)
                shell.FlyoutIsPresented = true;
		}
    }

    public class JobDetailsViewModel : DomainObject, IViewModel
    {
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;
        private readonly IJobDomainService _jobDomainService;
        private readonly ILocationDomainService _locationDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly IUserDomainService _userDomainService;
        private IEnumerable<string> _colors;
        private IEnumerable<IdNameValueObject> _customers;
        private bool _isEnabled = true;
        private bool _isNew;
        private JobDetailsMessage _jobDetailsMessage;
        private MyJob _model;
        private string _title;
        private ObservableCollection<IdNameValueObject> _validationErrors;
        public JobDetailsViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _backgroundProcessingService = backgroundProcessingService;
            _currentUser = currentUser;
            // Each proxy is asked for connected or local services according to the current session
            // setting.
            _jobDomainService = domainServiceProxy.GetServiceProxy<IJobDomainService>(currentSessionService.GetUseConnectedServices());
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>(currentSessionService.GetUseConnectedServices());
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(currentSessionService.GetUseConnectedServices());
            _userDomainService = domainServiceProxy.GetServiceProxy<IUserDomainService>(currentSessionService.GetUseConnectedServices());
            CompleteMyListCommand = new AsyncCommand(OnCompleteMyList);
            DeleteMyListCommand = new AsyncCommand(OnDeleteMyList);
            GoBackCommand = new AsyncCommand(OnGoBack);
            LoadColorsCommand = new AsyncCommand(OnLoadColors);
            LoadCustomersCommand = new AsyncCommand(OnLoadCustomers);
            NewTaskCommand = new AsyncCommand(OnNewTask);
        }

        public IEnumerable<string> Colors { get => _colors; set => SetProperty(ref _colors, value); }
        public ICommand CompleteMyListCommand { get; set; }
        public IEnumerable<IdNameValueObject> Customers { get => _customers; set => SetProperty(ref _customers, value); }
        public ICommand DeleteMyListCommand { get; set; }
        public ICommand GoBackCommand { get; set; }
        public bool IsEnabled { get => _isEnabled; set => SetProperty(ref _isEnabled, value); }
        public bool IsNew { get => this._isNew; set => SetProperty(ref _isNew, value); }
        public bool IsValid { get { return true; } }
        public JobDetailsMessage JobDetailsMessage { get => _jobDetailsMessage; set => SetProperty(ref _jobDetailsMessage, value); }
        public ICommand LoadColorsCommand { get; set; }
        public ICommand LoadCustomersCommand { get; set; }
        public MyJob Model { get => this._model; set => SetProperty(ref _model, value); }
        public ICommand NewTaskCommand { get; set; }
		public string Title { get => this._title; set => SetProperty(ref _title, value); }
        public ObservableCollection<IdNameValueObject> ValidationErrors { get => _validationErrors; set => SetProperty(ref _validationErrors, value); }
        public async Task Load(params object[] values)
        {
            if (values != null)
            {
                // Only a JobDetailsMessage in the first slot loads anything.
                if (values[0] is JobDetailsMessage message)
                {
                    IsNew = message.IsNew;
                    JobDetailsMessage = message;
                    // An existing job is fetched again by tenant and id so editing starts from the
                    // stored copy. A new job is used exactly as passed in.
                    if(!IsNew)
                        Model = (MyJob)await _jobDomainService.GetById(message.CurrentJob.TenantId, message.CurrentJob.Id);
                    else
                        Model = message.CurrentJob;

                    // Editing is turned off for a completed job, for a new job without
                    // create:my-job, or for an existing job without update:my-job. For example, an
                    // open existing job with only create:my-job is read-only.
                    if (Model.Status == MyJobStatus.Completed || (IsNew && !_currentUser.HasScope("create:my-job")) || (!IsNew && !_currentUser.HasScope("update:my-job")))
                        IsEnabled = false;

                    Title = IsNew ? "CREATE JOB" : "EDIT JOB";
                    // Clearing the flag means the values set while loading do not count as user
                    // changes, so OnGoBack saves only after real edits.
                    Model.SetIsDirty(false);
                }
            }
        }

        /// <summary>
        /// Checks the update scope, asks for confirmation, marks the job completed by the user's
        /// name and sends the update. The job list and home views are then flagged to reload. A
        /// failure is shown as an error and the page stays open.
        /// </summary>
        private async Task OnCompleteMyList()
        {
            if (!_currentUser.HasScope("update:my-job"))
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
            else
            {
                if (await App.AlertService.ShowYesNoQuestion("Are you sure you want to mark this Job as Completed?"))
                {
                    try
                    {
                        Model.Complete(_currentUser.Name);
						await _jobDomainService.Update(_currentUser.TenantId, Model.Id, Model);

						App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<JobListView>();
						App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<HomeView>();
					}
					catch (Exception ex)
                    {
                        await App.AlertService.ShowError(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Needs delete:my-job and a confirmation. It removes the job from the caller's list,
        /// deletes each of the job's tasks one by one, then deletes the job itself. The page is
        /// left only after all of that succeeds.
        /// </summary>
        private async Task OnDeleteMyList()
        {
            if (!_currentUser.HasScope("delete:my-job"))
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
            else
            {
                if (await App.AlertService.ShowYesNoQuestion("You are deleting this job. This will also delete any tasks contained in this job. Do you want to continue?"))
                {
                    try
                    {
                        JobDetailsMessage.Items.Remove(Model);

                        var tasks = await _jobDomainService.GetTasksByJobId(Model.TenantId, Model.Id);
                        if (tasks != null && tasks.Any())
                        {
                            foreach (var item in tasks)
                                await _jobDomainService.RemoveTaskById(Model.TenantId, item.JobId, ((DomainEntity)item).Id);
                        }
                        await _jobDomainService.RemoveById(_currentUser.TenantId, Model.Id);

						App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<JobListView>();
						App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<HomeView>();
						await App.BackgroundProcessingService.GoBack();
                    }
                    catch (Exception ex)
                    {
                        await App.AlertService.ShowError(ex.Message);
                    }
                }
            }
        }

        private async Task OnGoBack()
        {
            // The page is left straight away when it is read-only, has no model, or has nothing
            // changed.
            if (!IsEnabled || Model == null || !Model.GetIsDirty())
                await _backgroundProcessingService.GoBack();
            else
            {
                // A dirty, valid model is saved. An invalid one offers to discard the edits
                // instead.
                if (Validate())
                {
                    await OnSave();
                    if (IsNew)
                        JobDetailsMessage.Items.Insert(0, Model);
                }
                else
                {
                    if (await App.AlertService.ShowYesNoQuestion("There is one or more missing or invalid required fields. Do you want to discard the changes?"))
                    {
                        // These seven fields are copied back from the OriginalValue snapshot, so
                        // the object no longer holds the invalid edits once the page closes.
                        Model.Number = ((MyJob)Model.OriginalValue).Number;
                        Model.Color = ((MyJob)Model.OriginalValue).Color;
                        Model.Name = ((MyJob)Model.OriginalValue).Name;
                        Model.Customer = ((MyJob)Model.OriginalValue).Customer;
                        Model.StartDate = ((MyJob)Model.OriginalValue).StartDate;
                        Model.DueBy = ((MyJob)Model.OriginalValue).DueBy;
                        Model.Description = ((MyJob)Model.OriginalValue).Description;

                        await App.BackgroundProcessingService.GoBack();
                    }
                }
            }
        }

        /// <summary>
        /// Builds the colour choices from every public field of Color, sorted by field name and
        /// turned into hex strings. The method contains no await.
        /// </summary>
        private async Task OnLoadColors()
        {
            var colors = new ObservableCollection<string>();
            foreach (var value in typeof(Color).GetFields().OrderBy(x => x.Name))
                colors.Add(((Color)value.GetValue(this)).ToHex());
            Colors = colors;
        }

        private async Task OnLoadCustomers()
        {
            // The tenant is the model's own, falling back to the current user's tenant when it is
            // null. The search criteria are newly created with no settings.
            var items = await _tenantDomainService.ProjectCustomers((Model.TenantId ?? _currentUser.TenantId), Ignite.Search.SearchCriteria<Model.Tenants.TenantProjection>.CreateNew());
            // A null or empty result leaves Customers as it was.
            if (items != null && items.Any())
            {
                Customers = new ObservableCollection<IdNameValueObject>(items.Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.CorporateContact.Name)));
            }
        }

        /// <summary>
        /// Adds a task assigned to the current user to the model and opens it as a new task of the
        /// job. The model is not saved here.
        /// </summary>
        private async Task OnNewTask()
        {
            var item = Model;
            // The user record is looked up by authentication provider id so the new task can be
            // assigned to that user.
            var user = await _userDomainService.GetByAuthenticationProviderUserId(_currentUser.TenantId, _currentUser.AuthenticationProviderId);
            var task = MyJobTask.CreateNew(_currentUser.TenantId, item.Id, user);
            item.AddTask(task);

            await App.BackgroundProcessingService.Navigate<TaskDetailsView>(new JobTaskDetailsMessage(item, task, null, true));
        }

        /// <summary>
        /// Save runs through the background processing service, with true passed as its second
        /// argument.
        /// </summary>
        private async Task OnSave()
        {
            await _backgroundProcessingService.Run(() => Save(), true);
        }

        /// <summary>
        /// Does nothing unless the model is dirty. A new job is created, given the server's id and
        /// one "New Task" task assigned to the current user. An existing job is updated. An
        /// exception skips the reload flags and the dirty reset, so the model stays dirty and its
        /// error is shown.
        /// </summary>
        private async Task Save()
        {
            try
            {
                if (Model.GetIsDirty())
                {
                    if (IsNew)
                    {
						var user = await _userDomainService.GetByAuthenticationProviderUserId(_currentUser.TenantId, _currentUser.AuthenticationProviderId);
                        var job = await _jobDomainService.CreateNew(_currentUser.TenantId, Model);
                        // The id is copied back so later updates go to the job that was just
                        // created.
                        Model.Id = (job as MyJob).Id;

                        var task = MyJobTask.CreateNew(_currentUser.TenantId, ((DomainEntity)job).Id, user);
                        task.Title = "New Task";
                        // The task is created on the server under the new job's id. The returned
                        // task, not the local one, is added to the model.
                        task = (MyJobTask)await _jobDomainService.CreateNewTask(_currentUser.TenantId, ((DomainEntity)job).Id, task);

                        Model.AddTask(task);
                        // The job now exists on the server: a later save updates it and is not
                        // added to the caller's list again.
                        IsNew = false;
                    }
                    else
                    {
                        await _jobDomainService.Update(_currentUser.TenantId, Model.Id, Model);
                    }

					App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<JobListView>();
					App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<HomeView>();
					Model.SetIsDirty(false);

                }
            }
            catch (Exception ex)
            {
                await App.AlertService.ShowError(ex.Message);
            }
        }

        /// <summary>
        /// Walks every public property of the model and collects its errors when GetErrors returns
        /// a List&lt;string&gt;. Any other result type is ignored. Each message becomes one entry
        /// keyed by property name, so a Name property with two errors adds two entries. Returns
        /// true when no entries were collected.
        /// </summary>
        private bool Validate()
        {
            var errors = new ObservableCollection<IdNameValueObject>();
            foreach (var property in Model.GetType().GetProperties())
            {
                var error = Model.GetErrors(property.Name);
                if (error != null)
                {
                    var validationErrors = error as List<string>;
                    if (validationErrors != null && validationErrors.Any())
                    {
                        foreach (var item in validationErrors)
                        {
                            errors.Add(IdNameValueObject.CreateNew(property.Name, item));
                        }
                    }
                }
            }
            ValidationErrors = errors;
            return !errors.Any();
        }
    }

    /// <summary>
    /// Carries a job to the details page. The three-argument form supplies the caller's list and
    /// whether the job is new. The one-argument form leaves Items null and IsNew false.
    /// </summary>
    public class JobDetailsMessage
    {
        public JobDetailsMessage(MyJob job, ObservableCollection<MyJob> items, bool isNew)
        {
            CurrentJob = job;
            IsNew = isNew;
            Items = items;
        }
        public JobDetailsMessage(MyJob job)
        {
            CurrentJob = job;
        }
        public MyJob CurrentJob { get; set; }
        public bool IsNew { get; set; }
        public ObservableCollection<MyJob> Items { get; set; }
    }
}
