/*
 * Looks up an asset by number or serial number and attaches it to a job task. Load must run first
 * with exactly three values, an AssetRegistryViewModel, a MyJob and a MyJobTask in that order,
 * because Search reads JobTask, which only Load sets. Confirming runs Search and then PostSearch
 * through the background processing service. Search sets the shared _asset field only when exactly
 * one match is found that the task does not already hold, and PostSearch reads that field to
 * decide whether to go back. No match offers to create an asset, and several matches only show a
 * message.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Services;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views
{
    public class FindAssetViewModel : DomainObject, IViewModel
    {
        #region Declaration

        /// <summary>
        /// Resolved once in the constructor for the connected-services mode the session reports,
        /// and used by every search.
        /// </summary>
        private readonly IAssetDomainService _assetDomainService;
        private readonly ICurrentUser _currentUser;

        /// <summary>
        /// Set only by Search on a unique, new match; PostSearch reads it to choose between
        /// navigating and staying.
        /// </summary>
        private IAsset _asset;
        private string _searchQuery;

        private AssetRegistryViewModel _assetRegistryViewModel;

        private int _pendingItemsCount;
        private int _processedItemsCount;
        private MyJob _job;
        private MyJobTask _jobTask;

        #endregion Declaration

        public FindAssetViewModel(ICurrentUser currentUser, ICurrentSessionService currentSessionService, IDomainServiceProxy domainServiceProxy)
        {
            CancelCommand = new RelayCommandAsync(OnCancel);
            ConfirmCommand = new RelayCommandAsync(OnConfirm);
            ClearCommand = new RelayCommand(OnClear);

            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(currentSessionService.GetUseConnectedServices());

            _currentUser = currentUser;

            OnViewJobCommand = new RelayCommand(OnViewJob);
            OnViewJobTaskCommand = new RelayCommand(OnViewJobTask);
        }

        #region Navigation methods

        public ICommand OnViewJobCommand { get; set; }

        /// <summary>
        /// These are async void because a plain RelayCommand wraps them, so no caller awaits them
        /// or sees their exceptions.
        /// </summary>
        private async void OnViewJob()
        {
            await App.BackgroundProcessingService.GoBack<JobListView>();
        }

        public ICommand OnViewJobTaskCommand { get; set; }

        private async void OnViewJobTask()
        {
            await App.BackgroundProcessingService.GoBack<TaskListView>();
        }

        #endregion Navigation methods

        #region Commands Execution

        private async Task OnCancel()
        {
            await App.BackgroundProcessingService.GoBack();
        }

        /// <summary>
        /// Search runs first and PostSearch is passed as the follow-up, so PostSearch sees whatever
        /// _asset Search left.
        /// </summary>
        private async Task OnConfirm()
        {
            await App.BackgroundProcessingService.Run(Search, PostSearch);
        }

        private async Task PostSearch()
        {
            if (_asset != null)
            {
                // Refresh marks and navigation are dispatched to the main thread because
                // PostSearch runs under the background processing service.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Both views are marked because Search has just changed the task's asset list,
                    // which these views show.
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<AssetRegistryView>();
                    App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<TaskListView>();
                    await App.BackgroundProcessingService.GoBack<AssetRegistryView>();
                });
            }
        }

        private async Task Search()
        {
            // A null or empty query returns before any service call and leaves _asset untouched,
            // so PostSearch then does nothing on a first attempt.
            if (string.IsNullOrEmpty(SearchQuery))
            {
                return;
            }

            IAsset[] assets = await _assetDomainService.SearchByNumberOrSerialNumber(_currentUser.TenantId, SearchQuery, 1, 100, true, false, false, false);

            // The result count picks one of three branches: exactly one match, no match, or more
            // than one.
            if (assets != null && assets.Length == 1)
            {
                // Duplicates are matched by AssetId against the found Id; if the task already
                // holds an asset with that Id, the count is 1, the message is shown and _asset is
                // not set.
                int existingAssetsCount = JobTask.Assets.Count(x => x.AssetId == assets[0].Id);

                if (existingAssetsCount > 0)
                {
                    await App.AlertService.ShowMessage("Information", "This asset is already on the registry.");
                    return;
                }

                _asset = assets[0];

                // The found asset is added to the task as a one-element array.
                JobTask.AddAssets(new IAsset[] { assets[0] });
            }
            else if (assets.Length == 0)
            {
                // Creation is offered only when ShowQuestion returns true; the message passes the
                // job, the task and the typed query on to CreateAssetView.
                if (await App.AlertService.ShowQuestion("This asset number does not exist. Do you want to create a new asset?", "No", "Yes"))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Task.Run(() => App.BackgroundProcessingService.Navigate<CreateAssetView>(new CreateAssetViewMessage(Job, JobTask, SearchQuery)));
                    });
                }
            }
            else
            {
                // Nothing is added and _asset keeps its previous value.
                await App.AlertService.ShowMessage("Information", "More than one asset was found that matches the search criteria. Please try again.");
            }
        }

        private void OnClear()
        {
            // Assigning through the property rather than the field routes the change through
            // SetProperty.
            SearchQuery = string.Empty;
        }

        #endregion Commands Execution

        #region Properties

        public string SearchQuery
        {
            get { return _searchQuery; }
            set { SetProperty(ref _searchQuery, value); }
        }

        public ICommand CancelCommand { get; set; }
        public ICommand ConfirmCommand { get; set; }
        public ICommand ClearCommand { get; set; }

        #endregion Properties

        #region IViewModel implementation

        /// <summary>
        /// Always true, so no input is ever reported as invalid.
        /// </summary>
        public bool IsValid => true;

        /// <summary>
        /// Any wrong count, type or null, for example values {vm, job, null}, makes Load return
        /// without setting anything.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null && values.Length == 3)
            {
                AssetRegistryViewModel vm = values[0] as AssetRegistryViewModel;

                if (vm != null)
                {
                    MyJob job = values[1] as MyJob;

                    if (job != null)
                    {
                        MyJobTask jobTask = values[2] as MyJobTask;

                        if (jobTask != null)
                        {
                            _assetRegistryViewModel = vm;

                            Job = job;
                            JobTask = jobTask;

                            // The counts are only computed when Assets is not null; otherwise they
                            // keep their previous values, which start at 0.
                            if (jobTask.Assets != null)
                            {
                                // Items are split by IsPending; for example, assets with IsPending
                                // true, true and false give 2 pending and 1 processed.
                                PendingItemsCount = jobTask.Assets.Count(x => x.IsPending == true);
                                ProcessedItemsCount = jobTask.Assets.Count(x => x.IsPending == false);
                            }
                        }
                    }
                }
            }
        }

        #endregion IViewModel implementation

        /// <summary>
        /// Only Load sets these counts, so assets added later by Search do not change them.
        /// </summary>
        public int PendingItemsCount
        {
            get { return _pendingItemsCount; }
            set { SetProperty(ref _pendingItemsCount, value); }
        }

        public int ProcessedItemsCount
        {
            get { return _processedItemsCount; }
            set { SetProperty(ref _processedItemsCount, value); }
        }

        public MyJob Job
        {
            get { return _job; }
            set { SetProperty(ref _job, value); }
        }

        public MyJobTask JobTask
        {
            get { return _jobTask; }
            set { SetProperty(ref _jobTask, value); }
        }
    }
}
