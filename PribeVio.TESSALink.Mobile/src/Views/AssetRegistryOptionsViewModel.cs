/*
 * Backs the mass-action menu of the asset registry screen: each command acts on the items
 * currently selected in the assigned AssetRegistryViewModel's FilteredItems. Most handlers follow
 * one pattern: check a permission scope (warn and stop if missing), close the menu, collect the
 * selection, and if anything is selected, navigate to a dedicated view that receives the ids or
 * assets. The remove, set-pending and set-processed handlers instead change the job task in place,
 * save it through the job domain service on the background processing service, then reload the
 * registry and flag the task list for refresh. The AssetRegistryViewModel property must be set
 * before any command runs, since only the select-all handler checks it for null.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Mobile.Views.MassActions;
using PribeVio.TESSALink.Mobile.Views.Shared;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms.Internals;
using Xamarin.Forms;
using System.Collections.Generic;
using Xamarin.Essentials;
using Syncfusion.XForms;


namespace PribeVio.TESSALink.Mobile.Views
{
	public partial class AssetRegistryOptionsViewModel : ViewModel, IViewModel
	{
		private readonly ICurrentUser _currentUser;
		/// <summary>
		/// Resolved once in the constructor; GetUseConnectedServices decides which proxy the
		/// factory hands back, so that choice is fixed for the life of this view model.
		/// </summary>
		private readonly IJobDomainService _jobDomainService;

		/// <summary>
		/// The registry screen this menu works on; it supplies the selection, the Job and JobTask
		/// passed along, and the LoadView refresh.
		/// </summary>
		private AssetRegistryViewModel _assetRegistryViewModel;

		public AssetRegistryOptionsViewModel(ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy) : base(currentUser)
		{
			_currentUser = currentUser;
			_jobDomainService = domainServiceProxy.GetServiceProxy<IJobDomainService>(currentSessionService.GetUseConnectedServices());

			// Parameterless actions use AsyncCommand or RelayCommandAsync; the two
			// RelayCommand<bool> commands take their flag from the binding's command parameter.
			this.AddAttachmentCommand = new AsyncCommand(OnAddAttachment);
			this.AddBarcodeCommand = new AsyncCommand(OnAddBarcode);
			this.AddChipIdCommand = new AsyncCommand(OnAddChipId);
			this.AddTagCommand = new AsyncCommand(OnAddTag);
			this.AddScheduleCommand = new AsyncCommand(OnAddSchedule);
			this.BeginContineWorkflowCommand = new AsyncCommand(OnBeginContineWorkflow);
			this.CheckInCommand = new RelayCommandAsync(OnCheckIn);
			this.CheckOutCommand = new RelayCommandAsync(OnCheckOut);
			this.ChangeOwnerLocationCommand = new RelayCommand<bool>(OnChangeOwnerLocation);
			this.ChangeSelectionAllItemsCommand = new RelayCommand<bool>(OnChangeSelectionAllItems);
			this.FillFormCommand = new AsyncCommand(OnFillForm);
			this.RemoveBarcodeCommand = new AsyncCommand(OnRemoveBarcode);
			this.RemoveChipIDsCommand = new AsyncCommand(OnRemoveChipIDs);
			this.RemoveSelectedAssetsCommand = new AsyncCommand(OnRemoveSelectedAssets);
			this.ReorderCommand = new AsyncCommand(OnReorder);
			this.SetStatusCommand = new AsyncCommand(OnSetStatus);
			this.UpdateGpsCommand = new AsyncCommand(OnUpdateGps);
			this.SetProcessedCommand = new AsyncCommand(OnSetProcessed);
			this.SetPendingCommand = new AsyncCommand(OnSetPending);
		}


		public ICommand AddAttachmentCommand { get; set; }

		public ICommand AddBarcodeCommand { get; set; }

		public ICommand AddChipIdCommand { get; set; }

		public ICommand AddScheduleCommand { get; set; }

		public ICommand AddTagCommand { get; set; }

		/// <summary>
		/// Raises change notification through SetProperty so bindings pick up a newly assigned
		/// registry.
		/// </summary>
		public AssetRegistryViewModel AssetRegistryViewModel
		{
			get => _assetRegistryViewModel;
			set => SetProperty(ref _assetRegistryViewModel, value);
		}

		public ICommand BeginContineWorkflowCommand { get; set; }

		public ICommand ChangeOwnerLocationCommand { get; set; }

		public ICommand ChangeSelectionAllItemsCommand { get; set; }

		public ICommand CheckInCommand { get; set; }

		public ICommand CheckOutCommand { get; set; }

		public ICommand FillFormCommand { get; set; }

		public ICommand PinUnpinCommand { get; set; }

		public ICommand RemoveBarcodeCommand { get; set; }

		public ICommand RemoveChipIDsCommand { get; set; }

		public ICommand RemoveSelectedAssetsCommand { get; set; }

		public ICommand ReorderCommand { get; set; }

		public ICommand SetPendingCommand { get; set; }

		public ICommand SetProcessedCommand { get; set; }

		public ICommand SetStatusCommand { get; set; }

		public ICommand UpdateGpsCommand { get; set; }

		/// <summary>
		/// The menu has no input of its own to validate.
		/// </summary>
		public bool IsValid => true;


		/// <summary>
		/// Takes no action; the menu gets its data from the AssetRegistryViewModel property rather
		/// than from navigation values.
		/// </summary>
		public async Task Load(params object[] values)
		{

		}

		/// <summary>
		/// Removes the selected entries from the job task and saves it; requires the my-job-task
		/// update scope rather than the asset update scope used by most other actions.
		/// </summary>
		public async Task OnRemoveSelectedAssets()
		{
			if (!_currentUser.HasScope("update:my-job-task"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			// The menu is closed before the selection is read; when nothing is selected the method
			// ends after closing it without any message.
			SetMenuVisibility(false);

			MyJobTaskAsset[] selectedPinnableItems = this.AssetRegistryViewModel.FilteredItems
												.Where(n => n.IsSelected)
												.Select(n => n.Item).ToArray();

			if (selectedPinnableItems.Any())
			{
				// The removals are applied to the local JobTask first so the task object saved
				// below already excludes them.
				foreach (MyJobTaskAsset item in selectedPinnableItems)
				{
					this.AssetRegistryViewModel.JobTask.RemoveAsset(item);
				}

				await App.BackgroundProcessingService.Run(async () =>
				{
					// The final true argument is passed with every task save in this class;
					// SetIsDirty(false) runs only after UpdateTask returns without throwing, so a
					// failed save leaves the task marked dirty.
					await _jobDomainService.UpdateTask(this.AssetRegistryViewModel.JobTask.TenantId, this.AssetRegistryViewModel.JobTask.JobId, this.AssetRegistryViewModel.JobTask.Id, this.AssetRegistryViewModel.JobTask, true);
					this.AssetRegistryViewModel.JobTask.SetIsDirty(false);
				}, async () =>
				{
					// This second delegate is the completion step: it reloads the registry so
					// removed rows disappear, and marks TaskListView to refresh when it next
					// appears so its counts match.
					await this.AssetRegistryViewModel.LoadView();
					App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<TaskListView>();
				});
			}
		}

		/// <summary>
		/// Collects the Id of every selected row, read through the row's asset cast to
		/// AssetProjection; the order follows FilteredItems and an empty array means nothing is
		/// selected.
		/// </summary>
		private string[] GetAssetIds()
		{
			return this.AssetRegistryViewModel.FilteredItems
			.Where(n => n.IsSelected)
			.Select(n => n.Item.Asset as AssetProjection).Select(n => n.Id).ToArray();
		}

		private async Task OnAddAttachment()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			var assetIds = GetAssetIds();

			if (assetIds.Any())
			{
				// The target view receives only ids, not asset objects.
				await App.BackgroundProcessingService.Navigate<AssetListAddAttachmentView>(assetIds);
			}
		}

		private async Task OnAddBarcode()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			var assetIds = GetAssetIds();

			if (assetIds.Any())
			{
				await App.BackgroundProcessingService.Navigate<AddBarcodeView>(assetIds);
			}
		}

		private async Task OnAddChipId()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			var assetIds = GetAssetIds();

			if (assetIds.Any())
			{
				await App.BackgroundProcessingService.Navigate<AddChipIdView>(assetIds);
			}
		}

		private async Task OnAddSchedule()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			var assetIds = GetAssetIds();

			if (assetIds.Any())
			{
				// Builds the default schedule the add-schedule view opens with: starting now in
				// UTC, repeating every 1 month, with a warning interval of 30 days.
				var assetSchedule = new AssetSchedule();
				assetSchedule.StartDate = DateTime.UtcNow;
				assetSchedule.Frequency = new Ignite.Intervals.Interval() { Type = Ignite.Intervals.IntervalType.Month, Unit = 1 };
				assetSchedule.Warning = new Ignite.Intervals.Interval() { Type = Ignite.Intervals.IntervalType.Day, Unit = 30 };
				// Tenant comes from App.CurrentUser, not from the injected _currentUser.
				assetSchedule.TenantId = App.CurrentUser.TenantId;

				// The same schedule instance and id array are handed to the view, which applies
				// the schedule to every selected asset.
				await App.BackgroundProcessingService.Navigate<AddScheduleView>(assetSchedule, assetIds);
			}
		}

		private async Task OnAddTag()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			var assetIds = GetAssetIds();

			if (assetIds.Any())
			{
				await App.BackgroundProcessingService.Navigate<AssetListAddTagView>(assetIds);
			}
		}

		private async Task OnBeginContineWorkflow()
		{
			// Either the create or the update workflow scope is enough; the warning shows only
			// when both are missing.
			if (!_currentUser.HasScope("create:workflow") && !_currentUser.HasScope("update:workflow"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			var assetIds = GetAssetIds();

			if (assetIds.Any())
			{
				// The job and job task travel with the ids so the workflow view can relate the
				// work to the current task.
				await App.BackgroundProcessingService.Navigate<BeginContinueWorkflowView>(new BeginContinueWorkflowViewMessage(assetIds, AssetRegistryViewModel.Job, AssetRegistryViewModel.JobTask));
			}
		}

		/// <summary>
		/// Bound through RelayCommand&lt;bool&gt;, so this is async void and its awaits are not
		/// observed by the command; changeOnlyLocation comes from the command parameter and is
		/// forwarded as-is to the target view.
		/// </summary>
		private async void OnChangeOwnerLocation(bool changeOnlyLocation)
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			// Unlike GetAssetIds, this passes the asset objects themselves to the next view.
			var assets = this.AssetRegistryViewModel.FilteredItems
				.Where(n => n.IsSelected)
				.Select(n => n.Item.Asset).ToArray();

			if (assets.Any())
			{
				await App.BackgroundProcessingService.Navigate<ChangeOwnerLocationView>(new ChangeOwnerLocationMessage(assets, changeOnlyLocation, AssetRegistryViewModel.Job, AssetRegistryViewModel.JobTask));
			}
		}

		/// <summary>
		/// Selects or clears every row in FilteredItems; it has no permission check because it
		/// changes only the on-screen selection, and rows hidden by the current filter keep their
		/// state.
		/// </summary>
		private async void OnChangeSelectionAllItems(bool isSelected)
		{
			SetMenuVisibility(false);

			await App.BackgroundProcessingService.Run(async () =>
			{
				if (this.AssetRegistryViewModel != null && this.AssetRegistryViewModel.FilteredItems != null)
				{
					foreach (var item in this.AssetRegistryViewModel.FilteredItems)
					{
						item.IsSelected = isSelected;
					}

					// Recomputes the registry's selection counters after the flags change, since
					// setting IsSelected row by row does not do it here.
					this.AssetRegistryViewModel.UpdateItemsCountProperties();
				}
			}, async () =>
			{
				// After selecting all, the menu is reopened so the user can pick an action for the
				// new selection; after clearing, it stays closed.
				if (isSelected)
				{
					SetMenuVisibility(true);
				}
			});
		}

		private async Task OnCheckIn()
		{
			if (!_currentUser.HasScope("check-in:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			var assetIds = GetAssetIds();

			if (assetIds.Any())
			{
				// Check-in and check-out share AssetCheckInOutView; the boolean is true here for
				// check-in and false in OnCheckOut.
				await App.BackgroundProcessingService.Navigate<AssetCheckInOutView>(assetIds, true);
			}
		}

		private async Task OnCheckOut()
		{
			if (!_currentUser.HasScope("check-out:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			var assetIds = GetAssetIds();

			if (assetIds.Any())
			{
				await App.BackgroundProcessingService.Navigate<AssetCheckInOutView>(assetIds, false);
			}
		}

		private async Task OnFillForm()
		{
			if (!_currentUser.HasScope("create:form"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			var assetIds = GetAssetIds();

			if (assetIds.Any())
			{
				// The true flag, the job and the job task are forwarded to the form view together
				// with the selected ids.
				await App.BackgroundProcessingService.Navigate<FillFormView>(assetIds, true, AssetRegistryViewModel.Job, AssetRegistryViewModel.JobTask);
			}
		}

		private async Task OnRemoveBarcode()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			var assetIds = GetAssetIds();

			if (assetIds.Any())
			{
				await App.BackgroundProcessingService.Navigate<RemoveBarcodeView>(assetIds);
			}
		}

		private async Task OnRemoveChipIDs()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			var assetIds = GetAssetIds();

			if (assetIds.Any())
			{
				await App.BackgroundProcessingService.Navigate<AssetListRemoveChipIDsView>(assetIds);
			}
		}

		/// <summary>
		/// Unlike the other actions, this warns when nothing is selected and never calls
		/// SetMenuVisibility, so the menu is not closed before navigating.
		/// </summary>
		private async Task OnReorder()
		{
			if (!_currentUser.HasScope("create:reorder"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			if (!this.AssetRegistryViewModel.FilteredItems.Any(n => n.IsSelected))
			{
				await App.AlertService.ShowMessage("", "You do not currently have any assets selected. Select one or more assets to perform Mass Actions.");
				return;
			}

			// Ids come from the task asset's AssetId, not from the AssetProjection cast used by
			// GetAssetIds.
			var assetIds = this.AssetRegistryViewModel.FilteredItems
				.Where(n => n.IsSelected)
				.Select(n => n.Item.AssetId).ToArray();

			CreateReorderViewMessage msg = new CreateReorderViewMessage(assetIds, true, AssetRegistryViewModel.Job, AssetRegistryViewModel.JobTask);

			await App.BackgroundProcessingService.Navigate<CreateReorderView>(msg);
		}

		/// <summary>
		/// Marks each selected task asset as pending and saves the whole job task, then refreshes
		/// as in OnRemoveSelectedAssets; OnSetProcessed is the same flow setting IsPending to
		/// false.
		/// </summary>
		private async Task OnSetPending()
		{
			if (!_currentUser.HasScope("update:my-job-task"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			var selectedAssets = this.AssetRegistryViewModel.FilteredItems
										.Where(x => x.IsSelected == true)
										.Select(x => x.Item)
										.ToArray();

			if (selectedAssets != null && selectedAssets.Any())
			{
				foreach (var item in selectedAssets)
				{
					// The flag is changed on the task's own items before saving, so the saved job
					// task carries the new state.
					item.IsPending = true;
				}

				await App.BackgroundProcessingService.Run(async () =>
				{
					await _jobDomainService.UpdateTask(this.AssetRegistryViewModel.JobTask.TenantId, this.AssetRegistryViewModel.JobTask.JobId, this.AssetRegistryViewModel.JobTask.Id, this.AssetRegistryViewModel.JobTask, true);
					this.AssetRegistryViewModel.JobTask.SetIsDirty(false);
				}, async () =>
				{
					await this.AssetRegistryViewModel.LoadView();
					App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<TaskListView>();
				});
			}
		}

		private async Task OnSetProcessed()
		{
			if (!_currentUser.HasScope("update:my-job-task"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			var selectedAssets = this.AssetRegistryViewModel.FilteredItems
										.Where(x => x.IsSelected == true)
										.Select(x => x.Item)
										.ToArray();

			if (selectedAssets != null && selectedAssets.Any())
			{
				foreach (var item in selectedAssets)
				{
					item.IsPending = false;
				}

				await App.BackgroundProcessingService.Run(async () =>
				{
					await _jobDomainService.UpdateTask(this.AssetRegistryViewModel.JobTask.TenantId, this.AssetRegistryViewModel.JobTask.JobId, this.AssetRegistryViewModel.JobTask.Id, this.AssetRegistryViewModel.JobTask, true);
					this.AssetRegistryViewModel.JobTask.SetIsDirty(false);
				}, async () =>
				{
					await this.AssetRegistryViewModel.LoadView();
					App.BackgroundProcessingService.MarkViewToBeRefreshedOnAppear<TaskListView>();
				});
			}
		}

		private async Task OnSetStatus()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			// This query is not materialised, so Any() and the target view each re-run it against
			// the selection as it stands when they enumerate.
			IEnumerable<IAsset> selectedAssets = this.AssetRegistryViewModel.FilteredItems
										.Where(x => x.IsSelected == true)
										.Select(x => x.Item.Asset);

			if (selectedAssets != null && selectedAssets.Any())
			{
				await App.BackgroundProcessingService.Navigate<AssetListSetStatusView>(selectedAssets, this.AssetRegistryViewModel.Job, this.AssetRegistryViewModel.JobTask);
			}
		}

		private async Task OnUpdateGps()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility(false);

			var assetIds = GetAssetIds();

			if (assetIds.Any())
			{
				await App.BackgroundProcessingService.Navigate<AssetListUpdateGPSView>(assetIds);
			}
		}

		/// <summary>
		/// true opens AssetRegistryOptionsView modally with this instance passed to it; false calls
		/// GoBack, which closes whatever page is on top. As async void it is not awaited by
		/// callers, so the following navigation may start before the menu has finished closing.
		/// </summary>
		private async void SetMenuVisibility(bool visibility = false)
		{
			if (visibility)
			{
				await App.NavigationService.NavigateModalAsync(nameof(AssetRegistryOptionsView), this);
			}
			else
			{
				await App.NavigationService.GoBack();
			}
		}

	}
}
