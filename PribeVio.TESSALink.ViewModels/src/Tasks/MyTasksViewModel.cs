/*
 * Drives a task screen that is filtered by asset list and sorted by a chosen option. Load fills
 * the translated sort options and the tenant's asset lists, then attaches the reload handler.
 * After that, each change of SelectedAssetList or SelectedSortOption raises OnFilterSelected, and
 * the handler rebuilds AssetTasks through LoadTasks. A task's assets can be handed on through the
 * AddAssetsToMyList event.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Tasks;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.ViewModels.Services;
using PribeVio.TESSALink.ViewModels.Services.Translations;

namespace PribeVio.TESSALink.ViewModels.Tasks
{
	public class MyTasksViewModel : ViewModel, IMyTasksViewModel
	{
		private readonly IAlertService _alertService;
		private readonly IAssetDomainService _assetDomainService;
		private readonly IAssetListDomainService _assetListDomainService;
		private readonly ILoadingService _loadingService;
		private readonly ITaskDomainService _taskDomainService;
		private readonly ITranslationService _translationService;

		private ObservableCollection<IdNameValueObject> _assetLists;
		private ObservableCollection<AssetTask> _assetTasks;
		private IdNameValueObject _selectedAssetList;
		private string _selectedSortOption;
		private string[] _sortOptions;

		public MyTasksViewModel(
			ICurrentUser currentUser,
			IAlertService alertService,
			IAssetDomainService assetDomainService,
			IAssetListDomainService assetListDomainService,
			ITaskDomainService taskDomainService,
			ILoadingService loadingService,
			ITranslationService translationService) : base(currentUser)
		{
			_alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
			_assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
			_assetListDomainService = assetListDomainService ?? throw new TESSALinkException(nameof(assetListDomainService));
			_taskDomainService = taskDomainService ?? throw new TESSALinkException(nameof(taskDomainService));
			_loadingService = loadingService ?? throw new TESSALinkException(nameof(loadingService));
			_translationService = translationService ?? throw new TESSALinkException(nameof(translationService));

			AddTaskToListCommand = new RelayCommand<AssetTask>(OnAddTaskToList);
			ClearSelectedAssetListCommand = new RelayCommand(OnClearSelectedAssetList);
			ClearSelectedSortOptionCommand = new RelayCommand(OnClearSelectedSortOption);
		}

		/// <summary>
		/// Both events start with an empty delegate, so they can be raised with no subscriber and
		/// without a null check.
		/// </summary>
		public event Action<IAsset[]> AddAssetsToMyList = delegate { };

		public event Action OnFilterSelected = delegate { };

		public RelayCommand<AssetTask> AddTaskToListCommand { get; protected set; }

		public ObservableCollection<IdNameValueObject> AssetLists
		{
			get { return _assetLists; }
			set { SetProperty(ref _assetLists, value); }
		}

		public ObservableCollection<AssetTask> AssetTasks
		{
			get { return _assetTasks; }
			set { SetProperty(ref _assetTasks, value); }
		}

		public RelayCommand ClearSelectedAssetListCommand { get; protected set; }

		public RelayCommand ClearSelectedSortOptionCommand { get; protected set; }

		public IdNameValueObject SelectedAssetList
		{
			get { return _selectedAssetList; }
			set
			{
				// The change is measured before SetProperty stores the value, so assigning the
				// same selection again raises no filter event and causes no reload.
				var changed = _selectedAssetList != value;
				SetProperty(ref _selectedAssetList, value);
				if (changed)
				{
					OnFilterSelected();
				}
			}
		}

		public string SelectedSortOption
		{
			get { return _selectedSortOption; }
			set
			{
				var changed = _selectedSortOption != value;
				SetProperty(ref _selectedSortOption, value);
				if (changed)
				{
					OnFilterSelected();
				}
			}
		}

		public string[] SortOptions
		{
			get { return _sortOptions; }
			private set { SetProperty(ref _sortOptions, value); }
		}

		/// <summary>
		/// Must run before filter changes have any effect, because it attaches the reload handler
		/// to OnFilterSelected.
		/// </summary>
		public async void Load()
		{
			// The order of these entries matters, because LoadTasks maps the selected option to a
			// sort key by its position in this array.
			SortOptions = new string[]
			{
				_translationService.Translate("NextDueDate"),
				_translationService.Translate("OldestDueDate"),
				_translationService.Translate("QuantityDue"),
				_translationService.Translate("QuantityOverdue")
			};
			try
			{
				await _loadingService.ShowLoadingPopup();
				var assetLists = await _assetListDomainService.GetAll(CurrentUser.TenantId);
				AssetLists = new ObservableCollection<IdNameValueObject>(assetLists.Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.Name)).ToArray());
				// Removing the handler before adding it keeps a single subscription when Load runs
				// more than once, so one filter change reloads once.
				OnFilterSelected -= MyTasksViewModel_OnFilterSelected;
				OnFilterSelected += MyTasksViewModel_OnFilterSelected;
				await _loadingService.HideLoadingPopup();
			}
			catch (NullReferenceException)
			{
				// A null reference while fetching the lists is reported as an incomplete initial
				// sync rather than with its own message.
				await _loadingService.HideLoadingPopup();
				await _alertService.ShowError(_translationService.Translate("InitialSyncNotCompletedPleaseSyncBeforeContinuing"));
			}
		}

		/// <summary>
		/// This handler is async void, so a failure in LoadTasks is caught here: the popup is
		/// hidden and the exception message is shown.
		/// </summary>
		private async void MyTasksViewModel_OnFilterSelected()
		{
			try
			{
				await LoadTasks();
			}
			catch (Exception ex)
			{
				await _loadingService.HideLoadingPopup();
				await _alertService.ShowError(ex.Message);
			}
		}

		public async Task LoadTasks()
		{
			await _loadingService.ShowLoadingPopup();
			// With no list selected, the task collection is emptied instead of fetched.
			if (SelectedAssetList == null)
			{
				AssetTasks = new ObservableCollection<AssetTask>();
				await _loadingService.HideLoadingPopup();
				return;
			}

			var assets = await _taskDomainService.GetTasksByAssetList(CurrentUser.TenantId, SelectedAssetList.Id);

			if (SelectedSortOption != null)
			{
				// The position of the selected text in SortOptions picks the sort key. For
				// example, the translation of QuantityDue gives 2 and sorts by AssetsDueCount
				// ascending. A text not in the array, or a null SortOptions, gives -1 and keeps
				// the fetched order.
				switch (Array.IndexOf(SortOptions ?? new string[0], SelectedSortOption))
				{
				case 0:
					assets = assets.OrderBy(x => x.NextDueDate).ToArray();
					break;

				case 1:
					assets = assets.OrderBy(x => x.OldestDueDate).ToArray();
					break;

				case 2:
					assets = assets.OrderBy(x => x.AssetsDueCount).ToArray();
					break;

				case 3:
					assets = assets.OrderBy(x => x.AssetsOverDueCount).ToArray();
					break;
				}
			}

			// OrderBy is stable, so tasks whose lists share a name keep the order set by the sort
			// above.
			AssetTasks = new ObservableCollection<AssetTask>(assets.OrderBy(x => x.AssetList.Name).ToArray());
			await _loadingService.HideLoadingPopup();
		}

		public async void OnAddTaskToList(AssetTask assetTask)
		{
			// Assets are looked up across all tenants by the task's asset ids and passed to
			// whoever listens on AddAssetsToMyList.
			var assets = await _assetDomainService.GetByIds(Tenant.Any, assetTask.AssetIds, true, false, false);

			AddAssetsToMyList(assets);
		}

		public void OnClearSelectedAssetList()
		{
			SelectedAssetList = null;
			// The setter raises OnFilterSelected only when the selection actually changed. This
			// call makes the reload happen even if the selection was already null, so clearing a
			// set selection raises the event twice.
			OnFilterSelected();
		}

		public void OnClearSelectedSortOption()
		{
			SelectedSortOption = null;
			OnFilterSelected();
		}
	}
}
