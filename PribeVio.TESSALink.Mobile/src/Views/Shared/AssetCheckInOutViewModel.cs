/*
 * Drives check-in and check-out for either one asset or a list of asset ids. Load takes either an
 * Asset, or an id array plus a flag that is true for check-in. It then fetches latest operations
 * where needed, loads the tenant's users, and picks the signed-in user as both performer and
 * target by default. The commands wrap CheckInCheckOut in the background processing service, and a
 * mass check-out first offers to check in any asset whose latest operation is a check-out. The
 * view calls FilterListValues whenever its search text changes.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PribeVio.TESSALink.Mobile.Views.Shared
{
	public class AssetCheckInOutViewModel : DomainObject, IViewModel
	{
		private readonly IAssetCheckInOutDomainService _assetCheckInOutDomainService;
		private readonly IBackgroundProcessingService _backgroundProcessingService;
		private readonly ICurrentUser _currentUser;
		private readonly IUserDomainService _userDomainService;
		private string[] _assetIds;
		private ObservableCollection<IdNameValueObject> _filteredUsers;
		private bool _isCheckInOperation;
		private Asset _model;
		private IdNameValueObject _performedBy;
		private IdNameValueObject _selectedUser;
		private ObservableCollection<IdNameValueObject> _users;
		/// <summary>
		/// Starts empty so OnCheckOut can filter it before Load runs; it is filled for one asset and
		/// for a mass check-out.
		/// </summary>
		private IAssetCheckInOut[] lastOperations = new IAssetCheckInOut[0];

		public AssetCheckInOutViewModel(IBackgroundProcessingService backgroundProcessingService,
			ICurrentSessionService currentSessionService,
			ICurrentUser currentUser,
			IDomainServiceProxy domainServiceProxy)
		{
			_backgroundProcessingService = backgroundProcessingService;
			_currentUser = currentUser;

			_assetCheckInOutDomainService = domainServiceProxy.GetServiceProxy<IAssetCheckInOutDomainService>(currentSessionService.GetUseConnectedServices());
			_userDomainService = domainServiceProxy.GetServiceProxy<IUserDomainService>(currentSessionService.GetUseConnectedServices());

			CancelCommand = new AsyncCommand(OnCancel);
			CheckInCommand = new AsyncCommand(OnCheckIn);
			CheckOutCommand = new AsyncCommand(OnCheckOut);
		}

		public string[] AssetIds
		{
			get => _assetIds;
			set
			{
				// IsMassAction is computed from this array, so its binding is refreshed here as
				// well.
				SetProperty(ref _assetIds, value);
				OnPropertyChanged(nameof(IsMassAction));
			}
		}

		public ICommand CancelCommand { get; set; }

		public ICommand CheckInCommand { get; set; }

		public ICommand CheckOutCommand { get; set; }

		public ObservableCollection<IdNameValueObject> FilteredUsers
		{
			get => _filteredUsers;
			set => SetProperty(ref _filteredUsers, value);
		}

		public bool IsCheckInOperation
		{
			get => _isCheckInOperation;
			set => SetProperty(ref _isCheckInOperation, value);
		}

		public bool IsMassAction => AssetIds != null && AssetIds.Any();

		public bool IsValid { get; set; }

		public IAssetCheckInOut[] LastOperations
		{
			get => lastOperations;
			private set => SetProperty(ref lastOperations, value);
		}

		public Asset Model
		{
			get => _model;
			set => SetProperty(ref _model, value);
		}

		public IdNameValueObject PerformedBy
		{
			get => _performedBy;
			set => SetProperty(ref _performedBy, value);
		}

		public IdNameValueObject SelectedUser
		{
			get => _selectedUser;
			set => SetProperty(ref _selectedUser, value);
		}

		public ObservableCollection<IdNameValueObject> Users
		{
			get => _users;
			set => SetProperty(ref _users, value);
		}

		/// <summary>
		/// Resets to the full list, then keeps names containing the query, with both sides trimmed
		/// and lower-cased. Example: the query " ANN " keeps "Joanna Smith". Needs Users loaded by
		/// Load; null or empty text leaves FilteredUsers as the same collection as Users.
		/// </summary>
		public void FilterListValues(string newTextValue)
		{
			FilteredUsers = Users;
			if (!string.IsNullOrEmpty(newTextValue))
			{
				FilteredUsers = new ObservableCollection<IdNameValueObject>(Users.Where(n => n.Name.Trim().ToLowerInvariant().Contains(newTextValue.ToLowerInvariant().Trim())));
			}
		}

		public async Task Load(params object[] values)
		{
			// Any exception is caught and shown as an alert, and the remaining steps are skipped,
			// so a failed lookup can leave Users unset.
			try
			{
				if (values == null || !values.Any())
					return;

				if (values[0] is Asset model)
				{
					Model = model;
					// An asset that is already checked out opens as a check-in.
					IsCheckInOperation = Model.IsCheckedOut;
					// The asset's own latest operation, shown under "Last operations".
					LastOperations = await _assetCheckInOutDomainService.GetLatestByAsset(Model.TenantId, new[] { Model.Id });
				}

				// The mass form needs exactly two values: the id array and a bool that is true for
				// check-in.
				if (values.Length == 2)
				{
					if (values[0] is string[] assetIds)
					{
						if (values[1] is bool isCheckInOperation)
						{
							AssetIds = assetIds;
							IsCheckInOperation = isCheckInOperation;

							// Latest operations are fetched only for a check-out, because
							// OnCheckOut is the only reader that uses them to find assets still
							// checked out.
							if (!isCheckInOperation)
							{
								LastOperations = await _assetCheckInOutDomainService.GetLatestByAsset(_currentUser.TenantId, assetIds);
							}
						}
					}
				}

				// Users are loaded in both forms; Users and FilteredUsers start out as the same
				// collection instance.
				var users = (User[])await _userDomainService.GetAll(_currentUser.TenantId);
				Users = FilteredUsers = new ObservableCollection<IdNameValueObject>(users.Select(n => IdNameValueObject.CreateNew(n.Id, $"{n.FirstName} {n.LastName}")));

				// Matches the signed-in user by authentication provider id. If no user record
				// matches, the provider id and session name are used instead, so SelectedUser and
				// PerformedBy are set after any load that reaches this point.
				var user = users.FirstOrDefault(n => n.AuthenticationProviderUserId == _currentUser.AuthenticationProviderId);
				if (user != null)
					SelectedUser = PerformedBy = IdNameValueObject.CreateNew(user.Id, $"{user.FirstName} {user.LastName}");
				else
					SelectedUser = PerformedBy = IdNameValueObject.CreateNew(_currentUser.AuthenticationProviderId, _currentUser.Name);
			}
			catch (Exception e)
			{
				await App.AlertService.ShowError(e.Message);
			}
		}

		/// <summary>
		/// In mass mode one record is sent together with the id list; otherwise the record is
		/// created for Model alone and assetIds is ignored. The record's last user is SelectedUser
		/// for a check-out and PerformedBy for a check-in.
		/// </summary>
		private async Task CheckInCheckOut(bool checkOut, string[] assetIds)
		{
			if (IsMassAction)
			{
				var model = AssetCheckInOut.CreateNew(_currentUser.TenantId,
					"id",
					PerformedBy,
					DateTime.UtcNow,
					checkOut ? AssetCheckOperationType.CheckOut : AssetCheckOperationType.CheckIn, checkOut ? SelectedUser : PerformedBy);

				await _assetCheckInOutDomainService.CreateNew(_currentUser.TenantId, assetIds, model);
			}
			else
			{
				// Read before the assignments below, so the clean state is restored only if the
				// asset had no unsaved edits; the view's home button then does not ask to discard
				// a change the service already stored.
				var isAssetDirty = Model.GetIsDirty();
				var model = AssetCheckInOut.CreateNew(Model.TenantId, Model.Id, PerformedBy, DateTime.UtcNow, checkOut ? AssetCheckOperationType.CheckOut : AssetCheckOperationType.CheckIn, checkOut ? SelectedUser : PerformedBy);
				model = (AssetCheckInOut)await _assetCheckInOutDomainService.CreateNew(Model.TenantId, model);
				Model.LastCheckInOut = model;
				Model.IsCheckedOut = checkOut;
				if (!isAssetDirty) Model.SetIsDirty(false);
			}
		}

		private async Task OnCancel()
		{
			await App.BackgroundProcessingService.GoBack();
		}

		private async Task OnCheckIn()
		{
			await App.BackgroundProcessingService.Run(async delegate
			{
				await CheckInCheckOut(false, AssetIds);
			}, true);
		}

		private async Task OnCheckOut()
		{
			// Ids whose latest operation is a check-out. Example: AssetIds {A, B, C} with latest
			// operations A CheckOut and B CheckIn gives {A}.
			var checkedOutAssetIds = LastOperations
				.Where(n => n.OperationType == AssetCheckOperationType.CheckOut)
				.Select(n => n.AssetId)
				.ToArray();

			if (IsMassAction && checkedOutAssetIds.Any())
			{
				// A false answer returns without changing anything.
				if (!await App.AlertService.ShowQuestion("There are items on the list that are already checked out. Do you want force a Check In of those items?", "Cancel", "Yes"))
				{
					return;
				}

				await App.BackgroundProcessingService.Run(async delegate
				{
					// Those assets are checked in first, then every id in AssetIds, including
					// them, is checked out, all inside one background run.
					await CheckInCheckOut(false, checkedOutAssetIds);
					await CheckInCheckOut(true, AssetIds);
				}, true);
			}
			else
			{
				// A single asset, or a mass list with nothing checked out, goes straight to
				// check-out.
				await App.BackgroundProcessingService.Run(async delegate
				{
					await CheckInCheckOut(true, AssetIds);
				}, true);
			}
		}
	}
}
