/*
 * Backs an options menu for a list of assets, where each menu action works on the rows currently
 * selected in the linked AssetListViewModel. Most actions first check a permission scope on the
 * current user, then close the menu. They then collect the selected rows from FilteredItems and
 * open a mass-action view through App.BackgroundProcessingService, passing either asset ids or
 * whole items. AssetListViewModel must be assigned before any action runs, because most handlers
 * read it without a null check. Select-all and pin/unpin change the list directly instead of
 * opening another view.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Mobile.Views.MassActions;
using PribeVio.TESSALink.Mobile.Views.Shared;
using PribeVio.TESSALink.Model.Assets;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PribeVio.TESSALink.Mobile.Views
{
	public class AssetListOptionsViewModel : ViewModel, IViewModel
	{
		/// <summary>
		/// Used for every permission check here; the schedule's tenant is read from App.CurrentUser
		/// instead.
		/// </summary>
		readonly ICurrentUser _currentUser;
		/// <summary>
		/// The list whose FilteredItems supply the selection for every action; it is shared by all
		/// handlers.
		/// </summary>
		private AssetListViewModel _assetListViewModel;		

		/// <summary>
		/// Commands that take a bool argument from the view are RelayCommand&lt;bool&gt;; the rest
		/// take no argument.
		/// </summary>
		public AssetListOptionsViewModel(ICurrentUser currentUser):base(currentUser)
		{
			_currentUser = currentUser;
			AddAttachmentCommand = new AsyncCommand(OnAddAttachment);
			AddBarcodeCommand = new AsyncCommand(OnAddBarcode);
			AddChipIdCommand = new AsyncCommand(OnAddChipId);
			AddScheduleCommand = new AsyncCommand(OnAddSchedule);
			AddTagCommand = new AsyncCommand(OnAddTag);
			BeginContineWorkflowCommand = new AsyncCommand(OnBeginContineWorkflow);
			// The bool is passed on as changeOnlyLocation in the message sent to
			// ChangeOwnerLocationView.
			ChangeOwnerLocationCommand = new RelayCommand<bool>(OnChangeOwnerLocation);
			ChangeSelectionAllItemsCommand = new RelayCommand<bool>(OnChangeSelectionAllItems);
			CheckInCommand = new RelayCommandAsync(OnCheckIn);
			CheckOutCommand = new RelayCommandAsync(OnCheckOut);
			FillFormCommand = new AsyncCommand(OnFillForm);
			PinUnpinCommand = new RelayCommand<bool>(OnPinUnpinCommand);
			RemoveBarcodeCommand = new AsyncCommand(OnRemoveBarcode);
			RemoveChipIDsCommand = new AsyncCommand(OnRemoveChipIDs);
			SetStatusCommand = new AsyncCommand(OnSetStatus);
			UpdateGpsCommand = new AsyncCommand(OnUpdateGps);
		}

		public ICommand AddAttachmentCommand { get; set; }
		public ICommand AddBarcodeCommand { get; set; }
		public ICommand AddChipIdCommand { get; set; }
		public ICommand AddScheduleCommand { get; set; }
		public ICommand AddTagCommand { get; set; }
		/// <summary>
		/// SetProperty stores the list and raises a change notification so bindings can follow the
		/// new list.
		/// </summary>
		public AssetListViewModel AssetListViewModel
		{
			get => _assetListViewModel;
			set => SetProperty(ref _assetListViewModel, value);
		}
		public ICommand BeginContineWorkflowCommand { get; set; }
		public ICommand ChangeOwnerLocationCommand { get; set; }
		public ICommand ChangeSelectionAllItemsCommand { get; set; }
		public ICommand CheckInCommand { get; set; }
		public ICommand CheckOutCommand { get; set; }
		public ICommand FillFormCommand { get; set; }
		/// <summary>
		/// Always true, so this view model never blocks validation.
		/// </summary>
		public bool IsValid => true;
		public ICommand PinUnpinCommand { get; set; }
		public ICommand RemoveBarcodeCommand { get; set; }
		public ICommand RemoveChipIDsCommand { get; set; }
		public ICommand SetStatusCommand { get; set; }
		public ICommand UpdateGpsCommand { get; set; }
		/// <summary>
		/// Does nothing with the values it is given; all state comes from the AssetListViewModel
		/// property.
		/// </summary>
		public async Task Load(params object[] values)
		{

		}
		/// <summary>
		/// Needs the update:asset scope. The menu is closed before the selection is read, so with
		/// nothing selected the menu still closes and no view opens.
		/// </summary>
		private async Task OnAddAttachment()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility();

			// Each selected row's Item must be an AssetProjection for the cast to yield its Id.
			var ids = AssetListViewModel.FilteredItems.Where(n => n.IsSelected).Select(n => ((AssetProjection)n.Item).Id).ToArray();
			if (ids.Any()) await App.BackgroundProcessingService.Navigate<AssetListAddAttachmentView>(ids);
		}

		private async Task OnAddBarcode()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility();

			var ids = AssetListViewModel.FilteredItems.Where(n => n.IsSelected).Select(n => ((AssetProjection)n.Item).Id).ToArray();
			if (ids.Any()) await App.BackgroundProcessingService.Navigate<AddBarcodeView>(ids);
		}

		private async Task OnAddChipId()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility();

			var ids = AssetListViewModel.FilteredItems.Where(n => n.IsSelected).Select(n => ((AssetProjection)n.Item).Id).ToArray();
			if (ids.Any()) await App.BackgroundProcessingService.Navigate<AddChipIdView>(ids);			
		}

		/// <summary>
		/// Needs update:asset and opens AddScheduleView with a default schedule plus the selected
		/// ids.
		/// </summary>
		private async Task OnAddSchedule()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility();

			var ids = AssetListViewModel.FilteredItems.Where(n => n.IsSelected).Select(n => ((AssetProjection)n.Item).Id).ToArray();
			if (ids.Any())
			{
				// Defaults: it starts now in UTC, repeats every 1 day, warns 30 days ahead, and
				// belongs to the current user's tenant; the receiving view gets these as
				// [schedule, ids].
				var schedule = new AssetSchedule
				{
					StartDate = System.DateTime.UtcNow,
					Frequency = new Ignite.Intervals.Interval { Type = Ignite.Intervals.IntervalType.Day, Unit = 1 },
					Warning = new Ignite.Intervals.Interval { Type = Ignite.Intervals.IntervalType.Day, Unit = 30 },
					TenantId = App.CurrentUser.TenantId
				};

				await App.BackgroundProcessingService.Navigate<AddScheduleView>(new object[] { schedule, ids });
			}
		}

		private async Task OnAddTag()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}
			SetMenuVisibility();

			var ids = AssetListViewModel.FilteredItems.Where(n => n.IsSelected).Select(n => ((AssetProjection)n.Item).Id).ToArray();
			if (ids.Any()) await App.BackgroundProcessingService.Navigate<AssetListAddTagView>(ids);
		}

		private async Task OnBeginContineWorkflow()
		{
			// Either the create:workflow or the update:workflow scope is enough.
			if (!_currentUser.HasScope("create:workflow") && !_currentUser.HasScope("update:workflow"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}
			SetMenuVisibility();

			var ids = AssetListViewModel.FilteredItems.Where(n => n.IsSelected).Select(n => ((AssetProjection)n.Item).Id).ToArray();
			// The ids are wrapped in a BeginContinueWorkflowViewMessage rather than passed as a
			// bare array.
			if (ids.Any()) await App.BackgroundProcessingService.Navigate<BeginContinueWorkflowView>(new object[] { new BeginContinueWorkflowViewMessage(ids) });

		}

		/// <summary>
		/// This is async void to fit the bool action of RelayCommand&lt;bool&gt;, so the command
		/// does not await it. It sends whole items, not ids, inside the message.
		/// </summary>
		private async void OnChangeOwnerLocation(bool changeOnlyLocation)
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}
			SetMenuVisibility();

			var assets = AssetListViewModel.FilteredItems.Where(n => n.IsSelected).Select(n => n.Item).ToArray();
			if (assets.Any()) await App.BackgroundProcessingService.Navigate<ChangeOwnerLocationView>(new object[] { new ChangeOwnerLocationMessage(assets, changeOnlyLocation) });
		}

		/// <summary>
		/// Closes the menu, then in the background sets IsSelected on every filtered item and
		/// recounts the selection. For example, with 3 filtered items, true gives a count of 3 and
		/// reopens the menu, while false gives 0 and the menu stays closed.
		/// </summary>
		private async void OnChangeSelectionAllItems(bool isSelected)
		{
			SetMenuVisibility();
			await App.BackgroundProcessingService.Run(async () =>
			{
				// Unlike the other handlers, this one guards against a missing list or filter
				// result.
				if (AssetListViewModel != null && AssetListViewModel.FilteredItems != null)
				{
					foreach (var item in AssetListViewModel.FilteredItems)
					{
						item.IsSelected = isSelected;
					}
					// The count is recomputed from the items instead of being set directly, so it
					// matches their flags.
					AssetListViewModel.SelectedItemsCount = AssetListViewModel.FilteredItems.Count(n => n.IsSelected);
				}
			}, async () =>
			{
				if (isSelected)
				{
					SetMenuVisibility(true);
				}
			});
		}

		/// <summary>
		/// Needs the check-in:asset scope. It shares AssetCheckInOutView with check-out, and the
		/// trailing true marks a check-in.
		/// </summary>
		private async Task OnCheckIn()
		{
			if (!_currentUser.HasScope("check-in:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}
			SetMenuVisibility();

			var ids = AssetListViewModel.FilteredItems.Where(n => n.IsSelected).Select(n => ((AssetProjection)n.Item).Id).ToArray();
			if (ids.Any()) await App.BackgroundProcessingService.Navigate<AssetCheckInOutView>(new object[] { ids, true });
		}

		/// <summary>
		/// Needs the check-out:asset scope. It opens the same view as check-in, with false as the
		/// second argument.
		/// </summary>
		private async Task OnCheckOut()
		{
			if (!_currentUser.HasScope("check-out:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}
			SetMenuVisibility();

			var ids = AssetListViewModel.FilteredItems.Where(n => n.IsSelected).Select(n => ((AssetProjection)n.Item).Id).ToArray();
			if (ids.Any()) await App.BackgroundProcessingService.Navigate<AssetCheckInOutView>(new object[] { ids, false });
		}

		/// <summary>
		/// Needs the create:form scope and passes [ids, true] to the shared FillFormView.
		/// </summary>
		private async Task OnFillForm()
		{
			if (!_currentUser.HasScope("create:form"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility();
			var ids = AssetListViewModel.FilteredItems.Where(x => x.IsSelected).Select(n => ((AssetProjection)n.Item).Id).ToArray();
			if (ids.Any()) await App.BackgroundProcessingService.Navigate<Shared.FillFormView>(new object[] { ids, true });
		}

		/// <summary>
		/// Needs no scope. It closes the menu and lets the list toggle pinning; the
		/// null-conditional skips this when no list is set.
		/// </summary>
		private void OnPinUnpinCommand(bool isPinned)
		{
			SetMenuVisibility();
			AssetListViewModel?.OnPinUnpinCommand(isPinned);
		}

		private async Task OnRemoveBarcode()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility();

			var ids = AssetListViewModel.FilteredItems.Where(n => n.IsSelected).Select(n => ((AssetProjection)n.Item).Id).ToArray();
			if (ids.Any()) await App.BackgroundProcessingService.Navigate<RemoveBarcodeView>(ids);
		}

		private async Task OnRemoveChipIDs()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility();

			var ids = AssetListViewModel.FilteredItems.Where(n => n.IsSelected).Select(n => ((AssetProjection)n.Item).Id).ToArray();
			if (ids.Any()) await App.BackgroundProcessingService.Navigate<AssetListRemoveChipIDsView>(ids);			
		}

		/// <summary>
		/// Needs update:asset and passes the selected items, not their ids.
		/// </summary>
		private async Task OnSetStatus()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility();

			// This is a deferred query, not an array, so it is evaluated by Any and again wherever
			// the receiving view enumerates it, each time reading the current selection.
			var assets = AssetListViewModel.FilteredItems.Where(x => x.IsSelected).Select(x => x.Item);
			if (assets != null && assets.Any()) await App.BackgroundProcessingService.Navigate<AssetListSetStatusView>(new object[] { assets });
		}

		private async Task OnUpdateGps()
		{
			if (!_currentUser.HasScope("update:asset"))
			{
				await App.AlertService.ShowMessage("Warning", "You do not have permissions to perform this function.");
				return;
			}

			SetMenuVisibility();

			var ids = AssetListViewModel.FilteredItems.Where(n => n.IsSelected).Select(n => ((AssetProjection)n.Item).Id).ToArray();
			if (ids.Any()) await App.BackgroundProcessingService.Navigate<AssetListUpdateGPSView>(ids);
		}

		/// <summary>
		/// True pushes this same instance as the modal AssetListOptionsView; false calls GoBack to
		/// close it. Being async void, callers continue before the navigation finishes.
		/// </summary>
		private async void SetMenuVisibility(bool visibility = false)
		{
			if (visibility)
			{
				await App.NavigationService.NavigateModalAsync("AssetListOptionsView", this, false);
			}
			else
			{
				await App.NavigationService.GoBack();
			}
		}
	}
}
