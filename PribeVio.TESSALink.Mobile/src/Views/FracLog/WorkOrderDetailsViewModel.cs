/*
 * Backs the screen for one work order and its pallets. Load takes the work order and logo from a
 * navigation message, resolves the signed-in user's record, and then fills the pallet list.
 * Supervisors see every pallet, and other users see only their own. Adding a pallet and changing a
 * pallet's level both go through the pallet service and then update the list and the work order's
 * progress text. A level change is split across two commands: OnChangePalletLevel remembers the
 * pallet, and the level page later triggers OnUpdatePalletLevel to save it.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.Model.WorkOrders;
using PribeVio.TESSALink.Mobile.Components;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using Xamarin.Forms;
using User = PribeVio.TESSALink.Model.Users.User;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
	public class WorkOrderDetailsViewModel : DomainObject, IViewModel
	{
		#region Fields

		private readonly ICurrentUser _currentUser;
		private readonly INetworkService _networkService;
		private readonly IPalletDomainService _palletDomainService;
		private readonly IUserDomainService _userDomainService;
		/// <summary>
		/// Set by OnChangePalletLevel and read and then cleared by OnUpdatePalletLevel, so a level
		/// save needs a preceding level change to have stored a pallet.
		/// </summary>
		private Pallet _currentEditingPallet;
		private byte[] _customerLogo;
		private bool _isShowingDetails;
		private WorkOrder _model;
		/// <summary>
		/// Starts with the same values that OnLoadPalletLevels assigns, so the level choices exist
		/// even before that command runs.
		/// </summary>
		private int[] _palletLevels = { 1, 2, 3 };
		private ObservableCollection<Pallet> _pallets = new ObservableCollection<Pallet>();

		#endregion

		#region Constructors

		public WorkOrderDetailsViewModel(
			ICurrentSessionService currentSessionService,
			ICurrentUser currentUser,
			IDomainServiceProxy domainServiceProxy,
			INetworkService networkService)
		{
			_currentUser = currentUser;
			_networkService = networkService;

			// Both services come from the proxy picked by the session's connected-services
			// setting, which is read once here.
			_palletDomainService = domainServiceProxy.GetServiceProxy<IPalletDomainService>(
				currentSessionService.GetUseConnectedServices());
			_userDomainService = domainServiceProxy.GetServiceProxy<IUserDomainService>(
				currentSessionService.GetUseConnectedServices());

			AddPalletCommand = new RelayCommandAsync(OnAddPallet);
			EditWorkOrderCommand = new RelayCommandAsync(OnEditWorkOrder);
			GoBackCommand = new RelayCommandAsync(OnGoBack);
			ShowHideDetailsCommand = new RelayCommand(OnShowHideDetails);
			SpeedCheckCommand = new RelayCommandAsync(OnSpeedCheck);
			PalletDetailsCommand = new RelayCommand<Pallet>(OnPalletDetails);
			SupervisorCommand = new RelayCommandAsync(OnSupervisor);
			ChangePalletLevelCommand = new RelayCommand<Pallet>(OnChangePalletLevel);
			LoadPalletLevelsCommand = new AsyncCommand(OnLoadPalletLevels);
			UpdatePalletLevelCommand = new RelayCommandAsync(OnUpdatePalletLevel);
			CancelUpdatePalletLevelCommand = new RelayCommandAsync(OnCancelUpdatePalletLevel);
		}

		#endregion

		#region Properties

		public ICommand AddPalletCommand { get; set; }

		/// <summary>
		/// Supervisors can always add. Any other user can add only while none of their own pallets
		/// is InProgress; one InProgress pallet of theirs makes this false.
		/// </summary>
		public bool CanAddPallet => IsSupervisor || !Pallets.Any(n => n.Status == PalletStatusType.InProgress && n.User.Id == DbUser?.Id);

		public ICommand CancelUpdatePalletLevelCommand { get; set; }

		public ICommand ChangePalletLevelCommand { get; set; }

		public byte[] CustomerLogo
		{
			get => _customerLogo;
			set => SetProperty(ref _customerLogo, value);
		}

		public User DbUser { get; private set; }

		public ICommand EditWorkOrderCommand { get; set; }
		public ICommand GoBackCommand { get; set; }

		public bool IsShowingDetails
		{
			get => _isShowingDetails;
			set => SetProperty(ref _isShowingDetails, value);
		}

		public bool IsSupervisor => _currentUser.HasScope("admin-frac-log");

		public bool IsValid { get; set; }

		public ICommand LoadPalletLevelsCommand { get; set; }

		public WorkOrder Model
		{
			get => _model;
			private set => SetProperty(ref _model, value);
		}

		public ICommand PalletDetailsCommand { get; set; }

		public int[] PalletLevels
		{
			get => _palletLevels;
			set => SetProperty(ref _palletLevels, value);
		}

		public ObservableCollection<Pallet> Pallets
		{
			get => _pallets;
			set
			{
				SetProperty(ref _pallets, value);
				// Raised here because CanAddPallet depends on the list, and replacing the list
				// would otherwise leave the bound value stale.
				OnPropertyChanged(nameof(CanAddPallet));
			}
		}

		public ICommand ShowHideDetailsCommand { get; set; }
		public ICommand SpeedCheckCommand { get; set; }
		public ICommand SupervisorCommand { get; set; }

		public ICommand UpdatePalletLevelCommand { get; set; }

		public string UserEmail => _currentUser.Email;

		#endregion

		#region Methods

		public async Task Load(params object[] values)
		{
			// Anything other than exactly one argument that is a WorkOrderDetailsViewMessage
			// returns early, which leaves Model, the logo and the pallets unchanged.
			if (values == null || values.Length != 1) { return; }
			if (!(values[0] is WorkOrderDetailsViewMessage workOrderDetailsViewMessage)) { return; }

			Model = workOrderDetailsViewMessage.WorkOrder;

			CustomerLogo = workOrderDetailsViewMessage.CustomerLogo;
			// DbUser has to be loaded before RefreshPalletList, because that method filters and
			// compares pallets by DbUser.Id.
			DbUser = (User)await _userDomainService.GetByAuthenticationProviderUserId(
				_currentUser.TenantId,
				_currentUser.AuthenticationProviderId);

			await RefreshPalletList();
		}

		public async Task RefreshPalletList()
		{
			var pallets = await _palletDomainService.GetByWorkOrder(
				Model.TenantId,
				Model.Id);

			// Non-supervisors see only pallets whose user id matches their own record.
			if (IsSupervisor == false)
			{
				pallets = pallets.Where(n => n.User.Id == DbUser.Id).ToArray();
			}


			foreach (var model in pallets)
			{
				// A pallet with no level of its own takes the work order's level; for example, a
				// null level with Model.Level 2 becomes 2.
				model.Level = model.Level ?? Model.Level;
			}

			// Assigning through the property rather than the field raises change notices for both
			// Pallets and CanAddPallet.
			Pallets = new ObservableCollection<Pallet>(pallets.Cast<Pallet>());
			// Counts completed pallets among those shown; 2 completed out of 5 visible gives "2 /
			// 5".
			Model.Progress = $@"{Pallets.Where(n => n.Status == PalletStatusType.Completed).Count()} / {Pallets.Count}";
		}

		private async Task OnAddPallet()
		{
			// Reads fresh from the service instead of the Pallets list, so the numbering also
			// counts this user's pallets when the supervisor view is showing everyone.
			var existingPallets = (await _palletDomainService.GetByWorkOrder(Model.TenantId, Model.Id)).Where(n => n.User.Id == DbUser.Id);

			// The new number is one past this user's highest; existing numbers 1, 2 and 4 give 5,
			// and no pallets give 1.
			var pallet = Pallet.CreateNew(
				_currentUser.TenantId,
				Model.Number,
				number: existingPallets.Any()
					? existingPallets.Max(n => n.Number) + 1
					: 1,
				palletItems: new PalletItem[0],
				IdNameValueObject.CreateNew(
					DbUser.Id,
					DbUser.Email),
				Model.Id,
				PalletStatusType.InProgress,
				null,
				DateTime.UtcNow,
				null,
				Model.Level);

			await App.BackgroundProcessingService.Run(async () =>
			{
				pallet = (Pallet)await _palletDomainService.CreateNew(
					_currentUser.TenantId,
					pallet);
			}, async () =>
			{
				// The list, the progress text and CanAddPallet are updated in the second delegate
				// given to Run, separately from the service call; the first delegate replaces the
				// local pallet with the instance the service returns.
				Pallets.Add(pallet);
				Model.Progress = $@"{Pallets.Where(n => n.Status == PalletStatusType.Completed).Count()} / {Pallets.Count}";
				OnPropertyChanged(nameof(CanAddPallet));
			});
		}

		private async Task OnCancelUpdatePalletLevel()
		{
		}

		/// <summary>
		/// Hands the level field and UpdatePalletLevelCommand to the FieldDetails page, which edits
		/// Level on this same pallet instance; that instance is stored so the update command can
		/// read the edited value.
		/// </summary>
		private async void OnChangePalletLevel(Pallet pallet)
		{
			var palletLevelsField = new Field
			{
				DependentRecords = PalletLevels,
				LoadDependentRecordsCommand = LoadPalletLevelsCommand
			};

			_currentEditingPallet = pallet;

			await App.BackgroundProcessingService.Navigate<FieldDetails>(
				pallet,
				nameof(Pallet.Level),
				"Pallet Level",
				true,
				false,
				LoadPalletLevelsCommand,
				palletLevelsField,
				false, false, UpdatePalletLevelCommand);
		}

		private async Task OnEditWorkOrder()
		{
			await App.BackgroundProcessingService.Navigate<CreateWorkOrderView>(
				new CreateWorkOrderViewMessage(
					CustomerLogo,
					Model));
		}

		private async Task OnGoBack()
		{
			await App.BackgroundProcessingService.GoBack();
		}

		private async Task OnLoadPalletLevels()
		{
			PalletLevels = new[] { 1, 2, 3 };
		}

		private async void OnPalletDetails(Pallet pallet)
		{
			await App.BackgroundProcessingService.Navigate<PalletDetailsView>(
				new PalletDetailsViewMessage(
					Model,
					pallet,
					CustomerLogo,
					DbUser));
		}

		private void OnShowHideDetails()
		{
			IsShowingDetails = !IsShowingDetails;
		}

		private async Task OnSpeedCheck()
		{
			await App.BackgroundProcessingService.Run(async () =>
			{
				var speed = await _networkService.CheckConnectionSpeed();
				var connectionQuality = _networkService.GetConnectionQuality(speed);
				var message = $"~ {speed} " + "Mbps";

				await App.AlertService.ShowMessage("Speed Test", $"{message} - {connectionQuality}");
			}, false);
		}

		private async Task OnSupervisor()
		{
			await App.BackgroundProcessingService.Navigate<SupervisorView>(new SupervisorViewMessage(CustomerLogo));
		}

		private async Task OnUpdatePalletLevel()
		{
			await App.BackgroundProcessingService.Run(async () =>
			{
				// Re-reads the stored pallet from the service, copies only the edited level onto
				// it, and saves that, so other values kept by the service are not replaced by the
				// in-memory copy.
				var pallet = (await _palletDomainService.GetById(_currentEditingPallet.TenantId, _currentEditingPallet.Id)) as Pallet;

				pallet.SetLevel(_currentEditingPallet.Level);
				await _palletDomainService.Update(
					_currentEditingPallet.TenantId,
					_currentEditingPallet.Id,
					pallet);

				// The stored pallet is cleared before the list reloads; RefreshPalletList then
				// rebuilds Pallets and the progress text from the service.
				_currentEditingPallet = null;
				await RefreshPalletList();
			}, false);
		}

		#endregion
	}
}
