/*
 * Drives the job list screen. It loads the signed-in user's jobs, keeps a count for each status,
 * and derives FilteredItems from Items using four status toggles. Commands bound from the page
 * toggle filters, sort the visible list and handle row actions. Several of these actions check a
 * scope on the current user and show a warning when it is missing. Completing a job saves it,
 * reloads the list and flags the home page for refresh. The summary action generates a spreadsheet
 * report while online and hands it to the platform share sheet.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Reports.CertPlan.MyJobSymmary;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Reports.CertPlan.MyJobSummaryReport;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using Xamarin.Essentials;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class JobListViewModel : DomainObject, IViewModel
    {
        private readonly IApplicationMode _applicationMode;
        private readonly ICurrentUser _currentUser;
        private readonly IJobDomainService _jobDomainService;
        private readonly IMyJobSymmaryReportDomainService _jobSymmaryReportDomainService;
        private readonly IUserDomainService _userDomainService;

        private int _completed;
        private ObservableCollection<MyJob> _filteredItems;
        private ObservableCollection<MyJob> _items;
        private int _overdue;
        private int _pending;
        /// <summary>
        /// All four filter flags start false, and Filter treats that as showing every job.
        /// </summary>
        private bool _showCompleted;
        private bool _showOverdue;
        private bool _showPending;
        private bool _showStarted;
        private int _started;
        /// <summary>
        /// Starts false, so the first sort is descending; each sort flips it.
        /// </summary>
        private bool sortAscending;

        public JobListViewModel(IApplicationMode applicationMode, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _applicationMode = applicationMode;
            _currentUser = currentUser;
            // GetUseConnectedServices is read once here, so the proxies chosen for jobs, reports
            // and users stay fixed for the lifetime of this view model.
            _jobDomainService = domainServiceProxy.GetServiceProxy<IJobDomainService>(currentSessionService.GetUseConnectedServices());
            _jobSymmaryReportDomainService = domainServiceProxy.GetServiceProxy<IMyJobSymmaryReportDomainService>(currentSessionService.GetUseConnectedServices());
            _userDomainService = domainServiceProxy.GetServiceProxy<IUserDomainService>(currentSessionService.GetUseConnectedServices());

            SortCommand = new RelayCommandAsync(OnSort);
            FilterOverdueCommand = new RelayCommandAsync(OnFilterOverdue);
            FilterPendingCommand = new RelayCommandAsync(OnFilterPending);
            FilterStartedCommand = new RelayCommandAsync(OnFilterStarted);
            FilterCompletedCommand = new RelayCommandAsync(OnFilterCompletedCommand);
            ViewTasksCommand = new RelayCommand<MyJob>(OnViewTasks);
            EditCommand = new RelayCommand<MyJob>(OnEdit);
            CompleteCommand = new RelayCommand<MyJob>(OnComplete);
            ViewSummaryCommand = new RelayCommand<MyJob>(OnViewSummary);
            NewListCommand = new RelayCommandAsync(OnNewList);
            ShowItemActionsCommand = new RelayCommand<MyJob>(OnShowItemActions);
        }

        public ICommand CompleteCommand { get; set; }

        public int Completed
        {
            get { return _completed; }
            set { SetProperty(ref _completed, value); }
        }

        public ICommand EditCommand { get; set; }

        public ICommand FilterCompletedCommand { get; set; }

        public ObservableCollection<MyJob> FilteredItems
        {
            get { return _filteredItems; }
            set { SetProperty(ref _filteredItems, value); }
        }

        public ICommand FilterOverdueCommand { get; set; }

        public ICommand FilterPendingCommand { get; set; }

        public ICommand FilterStartedCommand { get; set; }

        public bool IsValid
        {
            get { return true; }
        }

        public ObservableCollection<MyJob> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public ICommand NewListCommand { get; set; }

        public int Overdue
        {
            get { return _overdue; }
            set { SetProperty(ref _overdue, value); }
        }

        public int Pending
        {
            get { return _pending; }
            set { SetProperty(ref _pending, value); }
        }

        /// <summary>
        /// JobListView assigns this to redraw list rows, and OnShowItemActions calls it, so it must
        /// be set before that command runs.
        /// </summary>
        public Action RefreshListViewCommand { get; set; }

        public bool ShowCompleted
        {
            get { return _showCompleted; }
            set { SetProperty(ref _showCompleted, value); }
        }

        public ICommand ShowItemActionsCommand { get; set; }

        public bool ShowOverdue
        {
            get { return _showOverdue; }
            set { SetProperty(ref _showOverdue, value); }
        }

        public bool ShowPending
        {
            get { return _showPending; }
            set { SetProperty(ref _showPending, value); }
        }

        public bool ShowStarted
        {
            get { return _showStarted; }
            set { SetProperty(ref _showStarted, value); }
        }

        public ICommand SortCommand { get; set; }

        public int Started
        {
            get { return _started; }
            set { SetProperty(ref _started, value); }
        }

        public ICommand ViewSummaryCommand { get; set; }

        public ICommand ViewTasksCommand { get; set; }

        /// <summary>
        /// The navigation values are ignored; loading always uses the current user.
        /// </summary>
        public async Task Load(params object[] values)
        {
            await LoadView();
        }

        public async Task LoadView()
        {
            // The job query needs the user's Id, so the user is looked up first by the
            // authentication provider id within the tenant.
            var user = await _userDomainService.GetByAuthenticationProviderUserId(_currentUser.TenantId, _currentUser.AuthenticationProviderId, false);
            var myJobs = await _jobDomainService.GetByUser(_currentUser.TenantId, user.Id);
            Items = new ObservableCollection<MyJob>(myJobs.Cast<MyJob>());
            // Filter runs after Items is replaced, so the active status toggles carry over to the
            // new data.
            Filter();

            // Counts cover every loaded job, not just the filtered ones; for example, with only
            // Overdue toggled on, Completed still counts all completed jobs.
            Completed = Items.Count(x => x.Status == MyJobStatus.Completed);
            Overdue = Items.Count(x => x.Status == MyJobStatus.Overdue);
            Pending = Items.Count(x => x.Status == MyJobStatus.Pending);
            Started = Items.Count(x => x.Status == MyJobStatus.Started);
        }

        public async void OnComplete(MyJob myJob)
        {
            // Without the update scope the job is left unchanged and only a warning is shown.
            if (!_currentUser.HasScope("update:my-job"))
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }

            var result = await App.AlertService.ShowYesNoQuestion("Are you sure you want to mark this Job as Completed?");
            if (result)
            {
                // The job is marked complete under the user's name before saving, and the reload
                // that follows replaces Items with fresh data from the service.
                myJob.Complete(_currentUser.Name);
                try
                {
                    await _jobDomainService.Update(_currentUser.TenantId, myJob.Id, myJob);
                    // refresh the page
                    await LoadView();
                    // HomeView is flagged to reload the next time it appears.
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<HomeView>();
                }
                catch (Exception exception)
                {
                    // Errors from saving or reloading show as an alert, since an exception
                    // escaping an async void method would not reach the command's caller.
                    await App.AlertService.ShowError(exception.Message);
                }
            }
        }

        public async void OnEdit(MyJob myTaskList)
        {
            // Passes the job and the full Items list with false, where OnNewList passes a new job
            // with true; no scope is checked here.
            await App.BackgroundProcessingService.Navigate<JobDetailsView>(new JobDetailsMessage(myTaskList, Items, false));
        }

        public async Task OnFilterCompletedCommand()
        {
            // Each filter command flips one flag and filters again; flags combine, so turning on
            // Overdue and Pending shows jobs in either status.
            ShowCompleted = !ShowCompleted;
            Filter();
        }

        public async Task OnFilterOverdue()
        {
            ShowOverdue = !ShowOverdue;
            Filter();
        }

        public async Task OnFilterPending()
        {
            ShowPending = !ShowPending;
            Filter();
        }

        public async Task OnFilterStarted()
        {
            ShowStarted = !ShowStarted;
            Filter();
        }

        public async Task OnNewList()
        {
            if (!_currentUser.HasScope("create:my-job"))
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }

            // The new job is only built locally for the tenant and passed to the details page;
            // nothing is saved here.
            var myJob = MyJob.CreateNew(_currentUser.TenantId);
            await App.BackgroundProcessingService.Navigate<JobDetailsView>(new JobDetailsMessage(myJob, Items, true));
        }

        public async Task OnSort()
        {
            // There is nothing to sort when the visible list is null or empty.
            if (FilteredItems == null || !FilteredItems.Any()) return;

            // Orders by status enum order, then by name, both in the same direction; the first
            // call sorts descending and the second ascending.
            var sortedItems = sortAscending
                ? from s in FilteredItems.OrderBy(x => x.Status).ThenBy(x => x.Name) select s
                : from s in FilteredItems.OrderByDescending(x => x.Status).ThenByDescending(x => x.Name) select s;
            sortAscending = !sortAscending;

            // Only FilteredItems is reordered, so the next Filter call rebuilds it from Items and
            // drops this order.
            FilteredItems = new ObservableCollection<MyJob>(sortedItems);
        }

        public async void OnViewSummary(MyJob myJob)
        {
            try
            {
                // Generating the report needs the summary scope and online mode; if either is
                // missing, the method ends with a warning.
                if (!_currentUser.HasScope("report:my-job-summary"))
                {
                    await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                    return;
                }

                if (_applicationMode.Mode != ApplicationMode.Online)
                {
                    await App.AlertService.ShowMessage("Warning", "You must be online to perform this function.");
                    return;
                }

                // The two delegates share output through this captured variable, and it stays null
                // when no report was generated.
                byte[] output = null;
                await App.BackgroundProcessingService.Run(async () =>
                {
                    // generate the job summary report
                    var inputParams = new MyJobSummaryReportInputParameters { JobId = myJob.Id, OutputFormat = ReportOutputFormat.xlsx, TimeZoneOffset = 0 };
                    output = await _jobSymmaryReportDomainService.Generate(myJob.TenantId, inputParams);
                }, async () =>
                {
                    // If a NotFound report was returned, output is null otherwise its a byte array
                    if(output != null && output.Any())
                    {
                        // use temp directory and write the file
                        var fileName = $"Job_Summary_{myJob.Name}_{DateTime.Now:MMddyyyy}.xlsx";
                        // The file name joins the job name with today's date as month, day and
                        // four-digit year, with no separators. A second report for the same job on
                        // the same day gets the same path, and File.WriteAllBytes overwrites the
                        // earlier file.
                        var path = Path.Combine(App.ApplicationManager.ApplicationTempDirectory, fileName);

                        // The temp directory is created if it is missing, before the file is
                        // written.
                        if (!Directory.Exists(App.ApplicationManager.ApplicationTempDirectory))
                            Directory.CreateDirectory(App.ApplicationManager.ApplicationTempDirectory);
                        File.WriteAllBytes(path, output);

                        // share with the File Share API the file to be downloaded
                        await Share.RequestAsync(new ShareFileRequest
                        {
                            Title = fileName,
                            File = new ShareFile(path)
                        });
                    }
                });
            }
            catch (Exception exception)
            {
                // Exceptions raised in this method show as an alert instead of escaping the async
                // void handler.
                await App.AlertService.ShowError(exception.Message);
            }
        }

        public async void OnViewTasks(MyJob myJob)
        {
            if (!_currentUser.HasScope("browse:my-job-task"))
            {
                await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
                return;
            }

            // The job itself is the navigation parameter for the task list.
            await App.BackgroundProcessingService.Navigate<TaskListView>(myJob);
        }

        private void Filter()
        {
            // Collects the statuses whose toggle is on.
            var statusList = new System.Collections.Generic.List<MyJobStatus>();
            if (ShowOverdue)
                statusList.Add(MyJobStatus.Overdue);
            if (ShowPending)
                statusList.Add(MyJobStatus.Pending);
            if (ShowStarted)
                statusList.Add(MyJobStatus.Started);
            if (ShowCompleted)
                statusList.Add(MyJobStatus.Completed);

            // With no toggle on, FilteredItems becomes the same instance as Items rather than a
            // copy, so the whole list shows.
            if (statusList.Any())
                FilteredItems = new ObservableCollection<MyJob>(Items.Where(x => statusList.Contains(x.Status)));
            else
                FilteredItems = Items;
        }

        private void OnShowItemActions(MyJob item)
        {
            // The clicked item's state is read first because the loop below also clears it. A
            // second tap on an open item therefore closes it, and opening one item closes any
            // other.
            var currentStatus = item.IsShowingActions;
            foreach (var j in FilteredItems.Where(n => n.IsShowingActions)) j.IsShowingActions = false;
            item.IsShowingActions = !currentStatus;

            // Redraws the rows so the changed IsShowingActions values show up.
            RefreshListViewCommand();
        }
    }
}
