/*
 * Drives the task list screen for one job. Load receives the job, and LoadView fetches its tasks,
 * fills Items and FilteredItems and computes the status counters. Filter commands toggle a flag
 * and rebuild FilteredItems from Items, while sorting reorders only FilteredItems, so Items stays
 * the full set that the edit, asset and form commands search by task id. Completing a task saves
 * it, reloads the list and flags the job list to refresh. Load must run before any command, since
 * each command reads MyTaskList or Items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.Ignite.Measurements;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class TaskListViewModel : DomainObject, IViewModel
    {
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;
        private readonly IJobDomainService _jobDomainService;
        private readonly IUserDomainService _userDomainService;
        private int _completed;
        private ObservableCollection<MyJobTask> _filteredItems;
        private ObservableCollection<MyJobTask> _items;
        private MyJob _myTaskList;
        private int _overdue;
        private int _pending;

        private bool _showCompleted;

        private bool _showPending;

        private bool _showRequired;
        private bool _showStarted;
        private int _started;
        /// <summary>
        /// Flips on each sort that has items; it starts false, so the first sort is descending.
        /// </summary>
        private bool sortAscending;

        public TaskListViewModel(IBackgroundProcessingService backgroundProcessingService,
            ICurrentSessionService currentSessionService, ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy)
        {
            _backgroundProcessingService = backgroundProcessingService;
            _currentUser = currentUser;
            // Both proxies are created with the same connected-services setting, read once from
            // the current session here and kept for the life of the view model.
            _jobDomainService = domainServiceProxy.GetServiceProxy<IJobDomainService>(currentSessionService.GetUseConnectedServices());
            _userDomainService =
                domainServiceProxy.GetServiceProxy<IUserDomainService>(
                    currentSessionService.GetUseConnectedServices());

            SortCommand = new RelayCommandAsync(OnSort);
            FilterRequiredCommand = new RelayCommandAsync(OnFilterRequired);
            FilterPendingCommand = new RelayCommandAsync(OnFilterPending);
            FilterStartedCommand = new RelayCommandAsync(OnFilterStarted);
            FilterCompletedCommand = new RelayCommandAsync(OnFilterCompletedCommand);
            ViewAssetsCommand = new RelayCommand<string>(OnViewAssets);
            ViewFormsCommand = new RelayCommand<string>(OnViewForms);
            EditCommand = new RelayCommand<string>(OnEdit);
            CompleteCommand = new RelayCommand<MyJobTask>(OnComplete);
            NewTaskCommand = new RelayCommandAsync(OnNewTask);
            OnViewJobCommand = new RelayCommand(OnViewJob);
            ShowItemActionsCommand = new RelayCommand<MyJobTask>(OnShowItemActions);
        }


        public ICommand CompleteCommand { get; set; }

        public int Completed
        {
            get => _completed;
            set => SetProperty(ref _completed, value);
        }

        public ICommand EditCommand { get; set; }
        public ICommand FilterCompletedCommand { get; set; }

        public ObservableCollection<MyJobTask> FilteredItems
        {
            get => _filteredItems;
            set => SetProperty(ref _filteredItems, value);
        }

        public ICommand FilterOverdueCommand { get; set; }
        public ICommand FilterPendingCommand { get; set; }
        public ICommand FilterRequiredCommand { get; set; }
        public ICommand FilterStartedCommand { get; set; }

        public bool IsValid => true;

        public ObservableCollection<MyJobTask> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public MyJob MyTaskList
        {
            get => _myTaskList;
            set => SetProperty(ref _myTaskList, value);
        }

        public ICommand NewTaskCommand { get; set; }

        public ICommand OnViewJobCommand { get; set; }

        public int Overdue
        {
            get => _overdue;
            set => SetProperty(ref _overdue, value);
        }

        public int Pending
        {
            get => _pending;
            set => SetProperty(ref _pending, value);
        }

        public Action RefreshListViewCommand { get; set; }

        public bool ShowCompleted
        {
            get => _showCompleted;
            set => SetProperty(ref _showCompleted, value);
        }

        public ICommand ShowItemActionsCommand { get; set; }

        public bool ShowPending
        {
            get => _showPending;
            set => SetProperty(ref _showPending, value);
        }

        public bool ShowRequired
        {
            get => _showRequired;
            set => SetProperty(ref _showRequired, value);
        }

        public bool ShowStarted
        {
            get => _showStarted;
            set => SetProperty(ref _showStarted, value);
        }

        public ICommand SortCommand { get; set; }

        public int Started
        {
            get => _started;
            set => SetProperty(ref _started, value);
        }

        public ICommand ViewAssetsCommand { get; set; }
        public ICommand ViewFormsCommand { get; set; }

        public async Task Load(params object[] values)
        {
            // Only the first argument is read; when it is a MyJob it becomes MyTaskList and its
            // tasks are fetched, and anything else leaves the view unchanged.
            if (values == null)
            {
                return;
            }

            if (values[0] is MyJob myTaskList)
            {
                MyTaskList = myTaskList;
                await LoadView();
            }
        }

        public async Task LoadView()
        {
            var response = await _jobDomainService.GetTasksByJobId(_currentUser.TenantId, MyTaskList.Id);
            // The job's tasks are replaced with the fetched list, so MyTaskList is the source each
            // new Items collection is built from.
            MyTaskList.Tasks = response.Cast<MyJobTask>().ToArray();

            // Items and FilteredItems start as the same collection instance, so any earlier filter
            // or sort is dropped on each reload, although the Show flags keep their values.
            Items = FilteredItems = new ObservableCollection<MyJobTask>(MyTaskList.Tasks);
            // Counts are taken over all tasks, not the filtered view; for tasks Pending, Started,
            // Started and Completed this gives Pending 1, Started 2 and Completed 1.
            Pending = Items.Count(x => x.Status == MyJobTaskStatus.Pending);
            Completed = Items.Count(x => x.Status == MyJobTaskStatus.Completed);
            Started = Items.Count(x => x.Status == MyJobTaskStatus.Started);
        }

        public async void OnComplete(MyJobTask myJobTask)
        {
            // Users without the update scope get a warning, and the task is left untouched.
            if (!_currentUser.HasScope("update:my-job-task"))
            {
                await App.AlertService.ShowMessage("Warning",
                    "You do not have permissions to perform this function.");
                return;
            }

            // A task with any asset still pending cannot be completed; this check runs before the
            // confirmation question, so the user is never asked in that case.
            if (myJobTask.Assets.Count(x => x.IsPending) > 0)
            {
                await App.AlertService.ShowError(
                    "You are trying to complete a task that has one or more unprocessed assets. You must process all assets in the registry before completing a task.");
                return;
            }

            if (await App.AlertService.ShowYesNoQuestion("Are you sure you want to mark this Task as Completed?"))
            {
                // The task is marked complete under the current user's name and saved; LoadView
                // then refetches, so lists and counts reflect the saved state, and the job list is
                // flagged to refresh when it next appears.
                myJobTask.Complete(_currentUser.Name);
                await _jobDomainService.UpdateTask(_currentUser.TenantId, myJobTask.JobId, myJobTask.Id, myJobTask, true);
                await LoadView();
                App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<JobListView>();
            }
        }

        public async void OnEdit(string taskId)
        {
            // First throws when no task in Items has the id, so ids must come from the loaded
            // list; Items is searched rather than FilteredItems, which only ever holds a subset of
            // it.
            var taskItem = Items.First(n => n.Id == taskId);
            await App.BackgroundProcessingService.Navigate<TaskDetailsView>(
                new JobTaskDetailsMessage(MyTaskList, taskItem));
        }

        public async Task OnFilterCompletedCommand()
        {
            // Each filter command toggles its own flag and rebuilds FilteredItems; the flags
            // combine, so with pending and completed both on, tasks with either status are shown.
            ShowCompleted = !ShowCompleted;
            Filter();
        }

        public async Task OnFilterPending()
        {
            ShowPending = !ShowPending;
            Filter();
        }

        public async Task OnFilterRequired()
        {
            ShowRequired = !ShowRequired;
            Filter();
        }

        public async Task OnFilterStarted()
        {
            ShowStarted = !ShowStarted;
            Filter();
        }

        public async Task OnNewTask()
        {
            if (!_currentUser.HasScope("create:my-job-task"))
            {
                await App.AlertService.ShowMessage("Warning",
                    "You do not have permissions to perform this function.");
                return;
            }

            // The user record is looked up by the authentication provider id so the new task can
            // be created for that user; the task is handed with the full Items list to the details
            // view instead of being added here.
            var user = await _userDomainService.GetByAuthenticationProviderUserId(_currentUser.TenantId,
                _currentUser.AuthenticationProviderId, false);
            var myJobTask = MyJobTask.CreateNew(_currentUser.TenantId, MyTaskList.Id, user);
            await App.BackgroundProcessingService.Navigate<TaskDetailsView>(
                new JobTaskDetailsMessage(MyTaskList, myJobTask, Items, true));
        }

        public async Task OnSort()
        {
            // An empty or unloaded list is left as is, and sortAscending is not flipped.
            if (FilteredItems == null || !FilteredItems.Any())
                return;

            // Orders by status, then title; since sortAscending starts false, the first call sorts
            // descending, the second ascending, and so on, and a new collection is assigned so
            // Items keeps its own order.
            var result = sortAscending
                ? FilteredItems.OrderBy(x => x.Status).ThenBy(x => x.Title)
                : FilteredItems.OrderByDescending(x => x.Status).ThenByDescending(x => x.Title);

            sortAscending = !sortAscending;

            FilteredItems = new ObservableCollection<MyJobTask>(result);
        }

        public async void OnViewAssets(string taskId)
        {
            var taskItem = Items.First(n => n.Id == taskId);
            await App.BackgroundProcessingService.Navigate<AssetRegistryView>(
                new AssetRegistryViewMessage(MyTaskList, taskItem));
        }

        public async void OnViewForms(string taskId)
        {
            var taskItem = Items.First(n => n.Id == taskId);
            await App.BackgroundProcessingService.Navigate<AssetFormRegistryView>(MyTaskList, taskItem);
        }

        public async Task OnViewSummary()
        {
            await App.AlertService.ShowMessage("Information", "Coming soon.");
        }

        private void Filter()
        {
            var statusList = new List<MyJobTaskStatus>();
            if (ShowPending)
            {
                statusList.Add(MyJobTaskStatus.Pending);
            }

            if (ShowStarted)
            {
                statusList.Add(MyJobTaskStatus.Started);
            }

            if (ShowCompleted)
            {
                statusList.Add(MyJobTaskStatus.Completed);
            }

            // With no status flag on, FilteredItems becomes the Items instance itself and shows
            // every task.
            if (statusList.Any())
            {
                FilteredItems = new ObservableCollection<MyJobTask>(
                    Items.Where(x => statusList.Contains(x.Status)));
            }
            else
            {
                FilteredItems = Items;
            }
        }

        private void OnShowItemActions(MyJobTask item)
        {
            // The item's state is read before all open items are closed, so tapping an open item
            // closes it and tapping a closed one opens it and closes any other; afterwards at most
            // one item in FilteredItems shows actions.
            var showActions = item.IsShowingActions;
            foreach (var property in FilteredItems.Where(n => n.IsShowingActions))
            {
                property.IsShowingActions = false;
            }

            item.IsShowingActions = !showActions;
            // The list is redrawn through RefreshListViewCommand after the flags change in place
            // on the existing items.
            RefreshListViewCommand.Invoke();
        }

        private async void OnViewJob()
        {
            await App.BackgroundProcessingService.GoBack<JobListView>();
        }
    }
}
