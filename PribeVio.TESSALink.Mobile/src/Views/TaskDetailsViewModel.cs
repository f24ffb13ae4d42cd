/*
 * Backs the screen that creates or edits one task of a job. Load takes a JobTaskDetailsMessage and
 * either refetches the stored task or uses the passed-in one. It then decides whether editing is
 * allowed and clears the dirty flag, so only later user edits count as changes. The complete,
 * delete and save paths write through the job domain service and mark TaskListView and JobListView
 * to reload when they next appear. Going back saves a valid, dirty, editable task, or offers to
 * discard the changes when validation fails.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PribeVio.TESSALink.Mobile.Views
{
	public class TaskDetailsViewModel : DomainObject, IViewModel
	{
		public TaskDetailsViewModel(IBackgroundProcessingService backgroundProcessingService, 
										  ICurrentSessionService currentSessionService,
										  ICurrentUser currentUser,
		                                  IDomainServiceProxy domainServiceProxy)
		{
			_backgroundProcessingService = backgroundProcessingService;
			_currentUser = currentUser;
			// Each proxy is chosen from the session's connected-services setting, read once here,
			// so a later change to that setting does not affect this instance.
			_jobDomainService = domainServiceProxy.GetServiceProxy<IJobDomainService>(currentSessionService.GetUseConnectedServices());
			_locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>(currentSessionService.GetUseConnectedServices());
			_tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(currentSessionService.GetUseConnectedServices());
			_userDomainService = domainServiceProxy.GetServiceProxy<IUserDomainService>(currentSessionService.GetUseConnectedServices());

			CompleteMyTaskCommand = new RelayCommandAsync(OnCompleteMyTask);
			DeleteMyTaskCommand = new RelayCommandAsync(OnDeleteMyTask);
			GoBackCommand = new AsyncCommand(OnGoBack);
			LoadLocationsCommand = new AsyncCommand(OnLoadLocations);
			LoadTaskTypesCommand = new AsyncCommand(OnLoadTaskTypes);
			LoadUsersCommand = new AsyncCommand(OnLoadUsers);
			ReassignCommand = new RelayCommandAsync(OnReassign);
			OnViewJobCommand = new RelayCommand(OnViewJob);
			ViewAssetRegisterCommand = new RelayCommand(OnViewAssetRegister);
		}

		#region Public Properties

		public ICommand CompleteMyTaskCommand { get; set; }
		
		public ICommand DeleteMyTaskCommand { get; set; }
		
		public ICommand GoBackCommand { get; set; }

		/// <summary>
		/// Starts true from the field initializer, and Load only ever sets it to false, never back
		/// to true.
		/// </summary>
		public bool IsEnabled
		{
			get { return _isEnabled; }
			set { SetProperty(ref _isEnabled, value); }
		}

		public bool IsNew
		{
			get { return _isNew; }
			set { SetProperty(ref _isNew, value); }
		}

		public bool IsValid   
		{
			get
			{
				return true;
			}
		}

		public IMyJob Job
		{
			get { return _job; }
			set { SetProperty(ref _job, value); }
		}

        public JobTaskDetailsMessage JobTaskDetailsMessage
        {
            get { return _jobTaskDetailsMessage; }
            set { SetProperty(ref _jobTaskDetailsMessage, value); }
        }

        public ICommand LoadLocationsCommand { get; set; }
		
		public IAsyncCommand LoadTaskTypesCommand { get; set; }
		
		public ICommand LoadUsersCommand { get; set; }

		public IEnumerable<IdNameValueObject> Locations
		{
			get { return _locations; }
			set { SetProperty(ref _locations, value); }
		}

		public MyJobTask Model
		{
			get { return _myTask; }
			set { SetProperty(ref _myTask, value); }
		}

		public MyJobTaskType[] MyTaskTypes
		{
			get { return _myTaskTypes; }
			set { SetProperty(ref _myTaskTypes, value); }
		}

		public ICommand OnViewJobCommand { get; set; }

		public ICommand ReassignCommand { get; set; }

		public string Title
		{
			get { return _title; }
			set { SetProperty(ref _title, value); }
		}

		public IEnumerable<IdNameValueObject> Users
		{
			get { return _users; }
			set { SetProperty(ref _users, value); }
		}

		public ObservableCollection<IdNameValueObject> ValidationErrors
		{
			get { return _validationErrors; }
			set { SetProperty(ref _validationErrors, value); }
		}

		public ICommand ViewAssetRegisterCommand { get; set; }

		#endregion


		#region Public Methods

		/// <summary>
		/// Only the first argument is inspected, and anything that is not a JobTaskDetailsMessage
		/// leaves the view model unchanged.
		/// </summary>
		public async Task Load(params object[] values)
		{
			if(values != null)
			{
				var payload = values[0] as JobTaskDetailsMessage; 
				if (payload != null)
				{
					Job  = payload.CurrentJob;
					IsNew = payload.IsNew;
                    JobTaskDetailsMessage = payload;

                    // An existing task is refetched by tenant, job and id, so editing starts from
                    // the stored state. A new task uses the message's own instance, so edits
                    // change the caller's object.
                    if (!IsNew)
					{
                        var model = await _jobDomainService.GetTaskById(payload.CurrentJobTask.TenantId, payload.CurrentJobTask.JobId, payload.CurrentJobTask.Id);
                        Model = (MyJobTask) model;                        
					}
					else
						Model = payload.CurrentJobTask;
                    
					// Editing is turned off for a completed task, or when the user lacks the scope
					// for the action. For example, a user holding only create:my-job-task who
					// opens an existing open task gets a read-only screen.
					var disableEditing = false;
					if (Model.Status == MyJobTaskStatus.Completed)
						disableEditing = true;
					if (IsNew && !_currentUser.HasScope("create:my-job-task"))
						disableEditing = true;
					if (!IsNew && !_currentUser.HasScope("update:my-job-task"))
						disableEditing = true;

					if (disableEditing)
						IsEnabled = false;
					Title = IsNew ? "CREATE TASK" : "EDIT TASK";

					// Clearing the flag after loading means only the user's own edits make
					// OnGoBack try to save.
					Model.SetIsDirty(false);
				}
			}
		}

		#endregion


		#region Commands

		/// <summary>
		/// Completing needs the update scope, no pending assets and a confirmation. For example,
		/// with three assets of which one is pending, an error is shown and nothing is sent.
		/// </summary>
		private async Task OnCompleteMyTask()
		{
			if (!_currentUser.HasScope("update:my-job-task"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			//Verify the current users registry to see if there are Pending assets, possibly mixed List and RFid Mode.
			var pendingAssets = Model.Assets.Count(x => x.IsPending == true);
			if (pendingAssets > 0)
			{
				await App.AlertService.ShowError("You are trying to complete a task that has one or more unprocessed assets. You must process all assets in the registry before completing a task.");
				return;
			}

			var confirmed = await App.AlertService.ShowYesNoQuestion("Are you sure you want to mark this Task as Completed?");
			if (confirmed)
			{
				Model.Complete(_currentUser.Name);
				// The tenant passed here comes from the current user, not from Model.TenantId.
				await _jobDomainService.UpdateTask(_currentUser.TenantId, Model.JobId, Model.Id, Model, true);
				//set the flag to refresh job detail on appearing;
				App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<TaskListView>();
				App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<JobListView>();
			}
		}

		/// <summary>
		/// Needs the delete scope and a confirmation. The job itself is removed as well when this
		/// is its only task.
		/// </summary>
		private async Task OnDeleteMyTask()
		{
			if (!_currentUser.HasScope("delete:my-job-task"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			var confirmed = false;
			var message = "Are you sure you want to delete this Task?";
			// Two or more assignees switch to a warning that the task is deleted for all of them.
			if (Model.AssignedTo != null && Model.AssignedTo.Length >= 2)
			{
				message = "This task is assigned to more than one person.  Deleting this task will also delete it for everyone assigned.  Do you want to continue?";
			}
			var deleteJob = false;
			//If this is the only task in the job, then ask to delete the task and the job
			if (((MyJob)Job).TaskCount == 1)
			{
				// This check runs second, so its message wins. For example, a job's only task with
				// three assignees shows the only-task message, and the job is deleted too.
				deleteJob = true;
				message = "This is the only task for this job. Deleting the task will also delete the job.Do you want to continue?";
			}
			confirmed = await App.AlertService.ShowYesNoQuestion(message);
			if (confirmed)
			{
                //Before deleting, make sure to remove the Task from the TaskDetails list of tasks
                //via the JobTaskDetailsMessage object... 
                if (JobTaskDetailsMessage.Items != null)
                {
                    // Removing the task from the shared list lets the calling screen drop it
                    // without a reload. This happens before the server call, so the item is gone
                    // locally even if that call fails.
                    JobTaskDetailsMessage.Items.Remove(Model);
                }

                // The task is removed before its job, each by tenant and id taken from the model.
                await _jobDomainService.RemoveTaskById(Model.TenantId, Model.JobId, Model.Id);
				if (deleteJob)
					await _jobDomainService.RemoveById(Model.TenantId, Model.JobId);

				//set the flag to refresh job detail on appearing;
				App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<TaskListView>();
				App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<JobListView>();
				await App.BackgroundProcessingService.GoBack();
			}
		}

		/// <summary>
		/// Leaves at once when editing is off, there is no model, or nothing changed. Otherwise a
		/// valid task is saved and the task list is marked for reload. An invalid one prompts to
		/// discard, and declining keeps the user on the page.
		/// </summary>
		private async Task OnGoBack()
		{
			if (IsNew)
				Model.GetIsDirty();
			if (!IsEnabled || Model == null || !Model.GetIsDirty())
			{
				await _backgroundProcessingService.GoBack();
				return;
			}
            
			var flag = Validate();
			if(flag == true)
			{
				//save stuff then go back...
                await OnSave();
                
                //set the flag to refresh job detail on appearing;
                App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<TaskListView>();
			}
			else
            { 
				flag = await App.AlertService.ShowYesNoQuestion("There is one or more missing or invalid required fields. Do you want discard the changes?");
				if (flag == true)
				{
					// Only these seven fields are restored from OriginalValue, and any other
					// edited field keeps its in-memory value.
					Model.Title = ((MyJobTask)Model.OriginalValue).Title;
					Model.Location = ((MyJobTask)Model.OriginalValue).Location;
					Model.LocationId = ((MyJobTask)Model.OriginalValue).LocationId;
					Model.OrderNumber = ((MyJobTask)Model.OriginalValue).OrderNumber;
					Model.CustomerPoNumber = ((MyJobTask)Model.OriginalValue).CustomerPoNumber;
					Model.AssignedTo = ((MyJobTask)Model.OriginalValue).AssignedTo;
					Model.Description = ((MyJobTask)Model.OriginalValue).Description;                    

					await App.BackgroundProcessingService.GoBack();
				}
			}
		}

		private async Task OnLoadLocations()
		{
			// Fetches the locations of the job's customer and builds them into tree nodes. An
			// empty or null result leaves the previous Locations in place.
			var model = await _locationDomainService.Search(Job.CustomerId, SearchCriteria<Location>.CreateNew(), false);
			if (model != null && model.Any())
			{
				var rootNode = LocationNode.BuildTreeNodes(new ObservableCollection<ILocation>(model));
				Locations = rootNode;
			}
		}

		private async Task OnLoadTaskTypes()
		{
			// Fills the picker with every value of the task type enum.
			var values = Enum.GetValues(typeof(MyJobTaskType)) as MyJobTaskType[];
			MyTaskTypes = values;
		}

		private async Task OnLoadUsers()
		{
			var model = await _userDomainService.GetAll(_currentUser.TenantId);
			if (model != null && model.Any())
			{
				// Each user becomes an id paired with "First Last" as its display name.
				Users = new ObservableCollection<IdNameValueObject>(model.Select(x => IdNameValueObject.CreateNew(x.Id, $"{x.FirstName} {x.LastName}")));
			}
		}

		private async Task OnReassign()
		{
			await App.AlertService.ShowMessage("Information", "Coming soon.");
		}
		
		private async Task OnSave()
		{
			// Save runs inside the background processing service rather than being awaited
			// directly.
			await _backgroundProcessingService.Run(Save, true);
		}

		private async void OnViewJob()
		{
			await App.BackgroundProcessingService.GoBack<JobListView>();
		}

		private async void OnViewAssetRegister()
		{
			await App.BackgroundProcessingService.Navigate<AssetRegistryView>(new AssetRegistryViewMessage((MyJob)Job, Model));
		}

		/// <summary>
		/// Does nothing when the model is clean. A new task is created under the job's id and only
		/// the returned Id is copied onto Model. An existing task is updated and Model is replaced
		/// by the response.
		/// </summary>
		private async Task Save()
		{
			if (Model.GetIsDirty())
			{
				if (IsNew)
				{
					var result = await _jobDomainService.CreateNewTask( _currentUser.TenantId, (Job as DomainEntity).Id, Model);

					Model.Id = (result as MyJobTask).Id;
					
				}
				else
				{
					var response = await _jobDomainService.UpdateTask(_currentUser.TenantId, (Job as DomainEntity).Id, Model.Id, Model, true);
					// Setting Model through SetProperty raises a change notification, so bindings
					// move to the returned task object.
					Model = (MyJobTask)response;					
				}
				//set the flag to refresh job detail on appearing;
				App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<TaskListView>();
				App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<JobListView>();
				// Clearing the flag after saving stops a second save on the next back navigation.
				Model.SetIsDirty(false);
			}
		}
		#endregion


		#region Private Methods

		/// <summary>
		/// Asks the model for the errors of each public property and keeps only those returned as a
		/// non-empty List&lt;string&gt;. For example, Title with two messages adds two entries
		/// keyed "Title", and the method returns false.
		/// </summary>
		private bool Validate()
		{
			var result = new ObservableCollection<IdNameValueObject>();
			foreach (var prop in Model.GetType().GetProperties())
			{
				var errors = Model.GetErrors(prop.Name);
				if (errors != null)
				{
					var err = errors as List<string>;
					if (err != null && err.Any())
					{
						foreach (var e in err)
						{
							result.Add(IdNameValueObject.CreateNew(prop.Name, e));
						}
					}
				}
			}
			// The collection is replaced on every call, so errors from an earlier run do not
			// linger.
			ValidationErrors = result;
			return !result.Any();
		}

		#endregion


		#region Protected Methods

		#endregion


		#region Private Fields

		private readonly IBackgroundProcessingService _backgroundProcessingService;
		private readonly ICurrentUser _currentUser;		
		private readonly IJobDomainService _jobDomainService;
		private readonly ILocationDomainService _locationDomainService;
		private readonly ITenantDomainService _tenantDomainService;
		private readonly IUserDomainService _userDomainService;

		private bool _isEnabled = true;
		private bool _isNew;
		private IMyJob _job;
        private JobTaskDetailsMessage _jobTaskDetailsMessage;
        private IEnumerable<IdNameValueObject> _locations;
		private MyJobTask _myTask;        
        private MyJobTaskType[] _myTaskTypes;
        private string _title;
		private IEnumerable<IdNameValueObject> _users;
		private ObservableCollection<IdNameValueObject> _validationErrors;
		#endregion
	}

	/// <summary>
	/// Carries the job, the task, the list the task came from and whether it is new into Load.
	/// </summary>
	public class JobTaskDetailsMessage
	{
		public JobTaskDetailsMessage(MyJob job, MyJobTask jobTask, ObservableCollection<MyJobTask> items, bool isNew)
		{
			CurrentJob = job;
			CurrentJobTask = jobTask;
			IsNew = isNew;
			Items = items;
		}

		/// <summary>
		/// This constructor leaves IsNew false and Items null, so Load treats the task as existing
		/// and deletion skips the list removal.
		/// </summary>
		public JobTaskDetailsMessage(MyJob job, MyJobTask jobTask)
		{
			CurrentJob = job;
			CurrentJobTask = jobTask;
		}

		public MyJob CurrentJob { get; set; }

		public MyJobTask CurrentJobTask { get; set; }

		public bool IsNew { get; set; }

		public ObservableCollection<MyJobTask> Items { get; set; }
	}
}
