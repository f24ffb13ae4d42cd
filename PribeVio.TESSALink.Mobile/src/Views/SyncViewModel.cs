/*
 * Runs the data sync page. Load takes the user's preferences and an optional reset flag and looks
 * up the local profile. In reset mode it wipes the saved sync position, the cached branch entries
 * and the local database, then starts a sync without awaiting it. Synchronize starts a one-second
 * timer that writes a stopwatch into ElapsedTime, picks the selective options, builds the branch
 * plan from the profile's saved operation and calls the client synchronization service. That
 * service's callbacks add up document counts and store the current operation and change id in the
 * profile so a later run can resume. IsRunning keeps runs from overlapping and is cleared in the
 * finally block along with the timer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Synchronization.Client;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.UserProfiles;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Mobile.ViewModels;
using Microsoft.Extensions.Caching.Memory;
using PribeVio.TESSALink.Model.Tenants;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class SyncViewModel : ViewModel, IViewModel
    {
        /// <summary>
        /// Static, so it is shared by every instance; StartTimer replaces it on each run and
        /// StopTimer stops whichever timer is current.
        /// </summary>
        private static System.Timers.Timer aTimer;
        private readonly IClientSynchronizationDomainService _clientSynchronizationDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IDeletableDatabase _deletableDatabase;
        private readonly IMemoryCache _memoryCache;
        private readonly IServiceProvider _serviceProvider;
        private readonly IUserProfileService _userProfileService;
        /// <summary>
        /// Running totals built up from status reports; they are never reset here, so they keep
        /// growing across runs of the same instance.
        /// </summary>
        private ulong _dataReplicationCompletedDocuments;
        private SynchronizationStatus _dataReplicationStatus;
        private ulong _dataReplicationTotalDocuments;
        private string _elapsedTime;
        private bool _isRunning;
        private UserProfile _userProfile;


        public ICommand CancelCommand { get; set; }
        public ICommand ClearCommand { get; set; }
        public ICommand ConfirmCommand { get; set; }
        /// <summary>
        /// Also raises a change for TotalRemaining, which is derived from this value and has no
        /// setter of its own.
        /// </summary>
        public ulong DataReplicationCompletedDocuments
        {
            get => _dataReplicationCompletedDocuments;
            set
            {
                SetProperty(ref _dataReplicationCompletedDocuments, value);
                OnPropertyChanged(nameof(TotalRemaining));
            }
        }
        public SynchronizationStatus DataReplicationStatus
        {
            get => _dataReplicationStatus;
            set => SetProperty(ref _dataReplicationStatus, value);
        }
        public ulong DataReplicationTotalDocuments
        {
            get => _dataReplicationTotalDocuments;
            set
            {
                SetProperty(ref _dataReplicationTotalDocuments, value);
                OnPropertyChanged(nameof(TotalRemaining));
            }
        }
        public string ElapsedTime { get => _elapsedTime; set => SetProperty(ref _elapsedTime, value); }
        public ICommand FilterCommand { get; set; }
        public ICommand GoBackCommand { get; set; }
        public bool IsResetMode { get; set; }
        public bool IsRunning
        {
            get => _isRunning;
            set => SetProperty(ref _isRunning, value);
        }
        public bool IsValid { get; set; }
        /// <summary>
        /// Clamped at zero so the unsigned subtraction cannot wrap: total 20 and completed 8 gives
        /// 12, while total 8 and completed 20 gives 0 rather than a huge value.
        /// </summary>
        public ulong TotalRemaining
            => DataReplicationTotalDocuments > 0 && DataReplicationTotalDocuments > DataReplicationCompletedDocuments
            ? DataReplicationTotalDocuments - DataReplicationCompletedDocuments
            : 0;
        public Stopwatch TotalWatch { get; private set; }
        public UserPreferences UserPreferences { get; set; }
        /// <summary>
        /// Wraps Synchronize as a plain Action so the login page can rerun the sync after signing
        /// in; the lambda is async void, so whoever calls it cannot await the run.
        /// </summary>
        private Action SyncAction
        {
            get
            {
                return async () =>
                {
                    await Synchronize();
                };
            }
        }

        public SyncViewModel(
            ICurrentUser currentUser,
            IClientSynchronizationDomainService clientSynchronizationDomainService,
            IDeletableDatabase deletedDatabase,
            IMemoryCache memoryCache,
            IServiceProvider serviceProvider,
            IUserProfileService userProfileService) : base(currentUser)
        {
            _currentUser = currentUser;
            _clientSynchronizationDomainService = clientSynchronizationDomainService;
            _deletableDatabase = deletedDatabase;
            _memoryCache = memoryCache;
            _serviceProvider = serviceProvider;
            _userProfileService = userProfileService;

            CancelCommand = new RelayCommandAsync(OnCancel);
            ConfirmCommand = new RelayCommandAsync(OnConfirm);
            GoBackCommand = new RelayCommandAsync(OnGoBack);
        }

        /// <summary>
        /// Starting with empty delegates lets Synchronize invoke these events even when nothing has
        /// subscribed.
        /// </summary>
        public event Action OnReplicationStarted = () => { };
        public event Action OnReplicationStopped = () => { };

        /// <summary>
        /// Does nothing while a run is active or when the first argument is not UserPreferences. A
        /// bool second argument sets IsResetMode; otherwise the earlier value is kept. A missing
        /// profile stops before any sync. Synchronize is discarded, not awaited, so Load returns
        /// without waiting for the run to finish.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (IsRunning) return;

            if (values != null && values.Length >= 1 && values[0] is UserPreferences userPreferences)
            {
                UserPreferences = userPreferences;
                _userProfile = _userProfileService.GetProfile(_currentUser.TenantId, _currentUser.AuthenticationProviderId);

                if (_userProfile == null) return;

                if (values.Length >= 2 && values[1] is bool isResetMode) IsResetMode = isResetMode;

                if (IsResetMode) await ResetProfile();

                _ = Synchronize();
            }
        }

        /// <summary>
        /// Stores the server's current operation and change id in the locally saved profile on each
        /// report, so a later run can choose its branch plan and resume point from them.
        /// </summary>
        public async void OnSynchronizationCurrentOperationReported(SynchronizationCurrentOperation synchronizationCurrentOperation, string serverChangeId)
        {
            UserProfile profile = _userProfileService.GetProfile(_currentUser.TenantId, _currentUser.AuthenticationProviderId);

            profile.SynchronizationCurrentOperation = synchronizationCurrentOperation;
            profile.SynchronizationCurrentChangeId = serverChangeId;

            await _userProfileService.SaveLocalUserProfile(profile);
        }

        /// <summary>
        /// Counts are treated as increments: reports of (5, 20) and then (3, 0) leave completed at
        /// 8 and total at 20.
        /// </summary>
        public void OnSynchronizationStatusReported(SynchronizationStatus synchronizationStatus, int changeCount, int total)
        {
            DataReplicationStatus = synchronizationStatus;
            DataReplicationCompletedDocuments += (ulong)changeCount;
            DataReplicationTotalDocuments += (ulong)total;

            // On Completed the completed count is forced up to the total, so TotalRemaining
            // becomes 0 and the page no longer counts as running.
            if (synchronizationStatus == SynchronizationStatus.Completed)
            {
                DataReplicationCompletedDocuments = DataReplicationTotalDocuments;
                IsRunning = false;
            }
        }

        /// <summary>
        /// Starts the timer first; the private overload stops it in its no-internet branch and in
        /// its finally block. With no saved options it syncs metadata documents plus documents
        /// owned by the current tenant.
        /// </summary>
        public async Task Synchronize()
        {
            StartTimer();

            ApplicationSpecificSelectiveSynchronizationOptions applicationSpecificSelectiveSynchronizationOptions;

            if (UserPreferences.SynchronizationOptions != null) applicationSpecificSelectiveSynchronizationOptions = UserPreferences.SynchronizationOptions;
            else
            {
                applicationSpecificSelectiveSynchronizationOptions = new ApplicationSpecificSelectiveSynchronizationOptions()
                {
                    IncludeMetadataDocuments = true
                    ,
                    OwnerIds = new ObservableCollection<string>() { _currentUser.TenantId }
                };
            }

            await Synchronize(applicationSpecificSelectiveSynchronizationOptions);
        }

        /// <summary>
        /// Stops the elapsed-time ticking before leaving the page.
        /// </summary>
        private async Task OnCancel()
        {
            StopTimer();
            await App.BackgroundProcessingService.GoBack();
        }

        private async Task OnConfirm()
        {
            await App.NavigationService.GoBack();
            await App.BackgroundProcessingService.SwitchMainPage<ShellView>();
        }
        /// <summary>
        /// Leaving is refused with a warning while a run is active; IsRunning is cleared only when
        /// the run ends or completes.
        /// </summary>
        private async Task OnGoBack()
        {
            if (IsRunning)
            {
                await App.AlertService.ShowMessage("Warning", "You cannot leave this page while the Synchroinization proccess is running.");
                return;
            }

            await App.BackgroundProcessingService.GoBack();
        }

        /// <summary>
        /// Raised on a timer thread once a second; Hours leaves out whole days, so 1 h 2 min 5 s
        /// shows as 01:02:05 and 25 h shows as 01:00:00.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            ElapsedTime = String.Format("{0:00}:{1:00}:{2:00}",
                TotalWatch.Elapsed.Hours, TotalWatch.Elapsed.Minutes, TotalWatch.Elapsed.Seconds);
        }

        /// <summary>
        /// Saves the profile with no resume point before deleting data, so the next run plans its
        /// branches from a cleared operation. Both the plain and the tenant-scoped ClientBranch
        /// cache entries are evicted.
        /// </summary>
        private async Task ResetProfile()
        {
            _userProfile.HasEverSynchronizedData = false;
            _userProfile.SynchronizationCurrentChangeId = null;
            _userProfile.SynchronizationCurrentOperation = 0;
            await _userProfileService.SaveLocalUserProfile(_userProfile);
            _memoryCache.Remove(nameof(ClientBranch) ?? "");
            _memoryCache.Remove(nameof(ClientBranch) + "_" + _currentUser.TenantId);
            _deletableDatabase.DeleteDatabase(_userProfile.Tenant?.Id, _userProfile.AuthenticationProviderId);
        }

        /// <summary>
        /// A fresh timer and stopwatch are made on each call; the interval is in milliseconds, and
        /// setting Enabled starts the ticks.
        /// </summary>
        private void StartTimer()
        {
            aTimer = new System.Timers.Timer();
            aTimer.Interval = 1000;
            aTimer.Elapsed += OnTimedEvent;
            TotalWatch = new Stopwatch();
            TotalWatch.Start();
            aTimer.Enabled = true;
        }

        /// <summary>
        /// Reset puts the stopwatch back to zero, but ElapsedTime keeps the last value it showed.
        /// </summary>
        private void StopTimer()
        {
            aTimer.Stop();
            TotalWatch.Stop();
            TotalWatch.Reset();
        }

        /// <summary>
        /// Connectivity is checked before the IsRunning guard, so with no internet the timer stops
        /// and an error is shown even when a run is already active.
        /// </summary>
        private async Task Synchronize(ApplicationSpecificSelectiveSynchronizationOptions applicationSpecificSelectiveSynchronizationOptions)
        {
            if (!App.ApplicationManager.HasInternet)
            {
                StopTimer();
                await App.AlertService.ShowError("Device is not connected to the internet. Please connect to the internet before trying to sync again.");
                return;
            }

            if (IsRunning) return;

            IsRunning = true;
            OnReplicationStarted();

            var synchronizationBranchOptions = new List<SynchronizationBranchOptions>();

            // PullGlobal and any unlisted operation pull the shared Tenant.Any branch and then
            // pull and push the user's tenant. PullSpecific only pulls the tenant branch, and
            // PushSpecific pulls and pushes it. With no profile the full two-branch plan is used.
            if (_userProfile != null)
            {
                switch (_userProfile.SynchronizationCurrentOperation)
                {
                    case SynchronizationCurrentOperation.PullGlobal:
                        synchronizationBranchOptions.Add(new SynchronizationBranchOptions(Tenant.Any, SynchronizationOperation.Pull));
                        synchronizationBranchOptions.Add(new SynchronizationBranchOptions(_currentUser.TenantId, SynchronizationOperation.PullAndPush));
                        break;
                    case SynchronizationCurrentOperation.PullSpecific:
                        synchronizationBranchOptions.Add(new SynchronizationBranchOptions(_currentUser.TenantId, SynchronizationOperation.Pull));
                        break;
                    case SynchronizationCurrentOperation.PushSpecific:
                        synchronizationBranchOptions.Add(new SynchronizationBranchOptions(_currentUser.TenantId, SynchronizationOperation.PullAndPush));
                        break;
                    default:
                        synchronizationBranchOptions.Add(new SynchronizationBranchOptions(Tenant.Any, SynchronizationOperation.Pull));
                        synchronizationBranchOptions.Add(new SynchronizationBranchOptions(_currentUser.TenantId, SynchronizationOperation.PullAndPush));
                        break;
                }
            }
            else
            {
                synchronizationBranchOptions.Add(new SynchronizationBranchOptions(Tenant.Any, SynchronizationOperation.Pull));
                synchronizationBranchOptions.Add(new SynchronizationBranchOptions(_currentUser.TenantId, SynchronizationOperation.PullAndPush));
            }

            _clientSynchronizationDomainService.DataSynchronizationReady += () =>
            {
                IsRunning = true;
            };
            // Removing each handler before adding it keeps a single subscription per handler
            // across repeated runs.
            _clientSynchronizationDomainService.SynchronizationStatusReported -= OnSynchronizationStatusReported;
            _clientSynchronizationDomainService.SynchronizationStatusReported += OnSynchronizationStatusReported;
            _clientSynchronizationDomainService.SynchronizationCurrentOperationReported -= OnSynchronizationCurrentOperationReported;
            _clientSynchronizationDomainService.SynchronizationCurrentOperationReported += OnSynchronizationCurrentOperationReported;

            try
            {
                // When the saved operation is PullGlobal no change id is passed, so that phase
                // starts without a resume point; every other operation resumes from the stored
                // change id.
                await _clientSynchronizationDomainService.Synchronize(
                    tenantId: _currentUser.TenantId,
                    resumeChangeId: _userProfile.SynchronizationCurrentOperation == SynchronizationCurrentOperation.PullGlobal ? null : _userProfile.SynchronizationCurrentChangeId,
                    selectiveSynchronizationOptions: applicationSpecificSelectiveSynchronizationOptions.Build(),
                    lastSynchronizationDate: null,
                    synchronizationBranchOptions.ToArray());
            }
            catch (Exception e)
            {
                // An expired login is recognised only by the exception's message text. If the
                // question returns true, the login page opens in offline mode with SyncAction as
                // the callback, so the sync runs again after signing in.
                if (e.Message == "Unauthorized")
                {
                    if (await App.AlertService.ShowQuestion("Your online login has expired. Do you want procceed and login again to sync the data?", "No", "Yes"))
                    {
                        await App.BackgroundProcessingService.Navigate<LoginView>(new LoginViewModelMessage() { OfflineMode = true, RefreshTokenAction = SyncAction });
                    }

                    // The finally block still runs after this return, so the running flag and the
                    // timer are reset.
                    return;
                }

                // Any other failure is shown with its message, and the page stays so the user can
                // try again.
                await App.AlertService.ShowError("There was an error during sync. Please try again.\r\nError: " + e.Message);
            }
            finally
            {
                // Runs on success, on failure and on the early return above, so the page can be
                // left afterwards.
                IsRunning = false;
                StopTimer();
            }
        }
    }
}
