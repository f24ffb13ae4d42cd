/*
 * Backs a task overview that splits the tenant's tasks into those marked MyselfOnly and the rest.
 * Load fetches all tasks once and fills both collections. Choosing a task through LoadListCommand
 * resolves its asset ids into SelectedAssets and navigates back, while CloseCommand navigates back
 * without a selection.
 */
using System.Collections.ObjectModel;
using System.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Tasks;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.ViewModels.Tasks
{
	public class TasksViewModel : ViewModel, ITasksViewModel
	{
		private readonly IAlertService _alertService;
		private readonly IAssetDomainService _assetDomainService;
		private readonly ILoadingService _loadingService;
		private readonly INavigationService _navigationService;
		private readonly ITaskDomainService _taskDomainService;

		private ObservableCollection<AssetTask> _allTasks;
		private ObservableCollection<AssetTask> _myTasks;

		public TasksViewModel(
			ICurrentUser currentUser,
			IAlertService alertService,
			INavigationService navigationService,
			ILoadingService loadingService,
			ITaskDomainService taskDomainService,
			IAssetDomainService assetDomainService) : base(currentUser)
		{
			_navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
			_alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
			_loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
			_taskDomainService = taskDomainService ?? throw new TESSALinkException(nameof(taskDomainService));
			_assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));

			CloseCommand = new RelayCommand(OnClose);
			LoadListCommand = new RelayCommand<AssetTask>(OnLoadList);
		}

		public ObservableCollection<AssetTask> AllTasks
		{
			get { return _allTasks; }
			set { SetProperty(ref _allTasks, value); }
		}

		public RelayCommand CloseCommand { get; set; }

		public RelayCommand<AssetTask> LoadListCommand { get; set; }

		public ObservableCollection<AssetTask> MyTasks
		{
			get { return _myTasks; }
			set { SetProperty(ref _myTasks, value); }
		}

		public Asset[] SelectedAssets { get; set; }

		public async void Load()
		{
			// Cleared first so that a choice from an earlier visit is not read after the page is
			// closed.
			SelectedAssets = null;
			try
			{
				await _loadingService.ShowLoadingPopup();
				var allTasks = await _taskDomainService.GetAllTasks(CurrentUser.TenantId);
				// Each task lands in exactly one of the two collections, decided by its MyselfOnly
				// flag.
				MyTasks = new ObservableCollection<AssetTask>(allTasks.Where(x => x.MyselfOnly).ToArray());
				AllTasks = new ObservableCollection<AssetTask>(allTasks.Where(x => !x.MyselfOnly).ToArray());
			}
			catch (System.Exception ex)
			{
				// Loading failed; the lists keep their previous contents and the error is shown.
				await _loadingService.HideLoadingPopup();
				await _alertService.ShowError(ex.Message);
			}
			finally
			{
				// Runs on both paths, so the popup is hidden after success as well as after the
				// error branch.
				await _loadingService.HideLoadingPopup();
			}
		}

		private void OnClose()
		{
			_navigationService.GoBack();
		}

		private async void OnLoadList(AssetTask assetTask)
		{
			var itemAssets = new System.Collections.Generic.List<Asset>();

			foreach (var id in assetTask.AssetIds)
			{
				// Assets are fetched one at a time in id order, and ids that resolve to null are
				// skipped.
				var asset = (Asset) await _assetDomainService.GetById(CurrentUser.TenantId, id, false);

				if (asset == null) continue;

				itemAssets.Add(asset);
			}

			// An empty result is stored as null, the same value Load sets, so null means nothing
			// was selected.
			SelectedAssets = itemAssets.Any() ? itemAssets.ToArray() : null;

			await _navigationService.GoBack();
		}
	}
}
