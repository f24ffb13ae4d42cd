/*
 * Backs the work-order search screen. Load fetches the tenant's banner logo, which is then passed
 * to every screen this view model navigates to. Supervisors run a paged search that fills
 * WorkOrders and can fetch further pages with LoadMore. Other users look up one work order by
 * number and go straight to its details, or get a warning when nothing matches.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.WorkOrders;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using Xamarin.Forms;
using System.Windows.Input;
using IWorkOrder = PribeVio.TESSALink.Model.WorkOrders.IWorkOrder;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
	public class WorkOrderSearchViewModel : DomainObject, IViewModel
	{
		#region Fields

		private readonly ICurrentUser _currentUser;
		private readonly IFileDomainService _fileDomainService;
		private readonly INetworkService _networkService;
		private readonly IThemeDomainService _themeDomainService;
		private readonly IWorkOrderDomainService _workOrderDomainService;
		private byte[] _customerLogo;
		private string _workOrderNumber;

		#endregion

		#region Constructors

		public WorkOrderSearchViewModel(
			ICurrentSessionService currentSessionService,
			ICurrentUser currentUser,
			IDomainServiceProxy domainServiceProxy,
			INetworkService networkService)
		{
			_currentUser = currentUser;
			_networkService = networkService;

			_fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(
				currentSessionService.GetUseConnectedServices());
			_themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>(
				currentSessionService.GetUseConnectedServices());
			_workOrderDomainService = domainServiceProxy.GetServiceProxy<IWorkOrderDomainService>(
				currentSessionService.GetUseConnectedServices());

			GoBackCommand = new RelayCommandAsync(OnGoBack);
			SearchCommand = new RelayCommand<string>(OnSearch);
			SpeedCheckCommand = new RelayCommandAsync(OnSpeedCheck);
			SupervisorCommand = new RelayCommandAsync(OnSupervisor);
			ItemTapCommand = new RelayCommand<WorkOrder>(OnItemTap);
			LoadMoreCommand = new RelayCommandAsync(OnLoadMore);
		}

		#endregion

		#region Properties

		public byte[] CustomerLogo
		{
			get => _customerLogo;
			set => SetProperty(ref _customerLogo, value);
		}

		public ICommand GoBackCommand { get; set; }

		public bool IsSupervisor => _currentUser.HasScope("admin-frac-log");

		public bool IsValid { get; set; }

		public ICommand ItemTapCommand { get; set; }

		public ICommand LoadMoreCommand { get; set; }

		/// <summary>
		/// Page size for supervisor searches, and also the minimum list length OnLoadMore requires
		/// before asking for another page.
		/// </summary>
		public int PageSize => 250;

		public ICommand SearchCommand { get; set; }

		public ICommand SpeedCheckCommand { get; set; }

		public ICommand SupervisorCommand { get; set; }

		public string UserEmail => _currentUser.Email;

		public ObservableCollection<WorkOrder> WorkOrders { get; } = new ObservableCollection<WorkOrder>();

		public string WorkOrderNumber
		{
			get => _workOrderNumber;
			set => SetProperty(ref _workOrderNumber, value);
		}

		/// <summary>
		/// Holds the current supervisor search. OnSearch replaces it, OnLoadMore advances its page,
		/// and it is set to null once a page comes back empty.
		/// </summary>
		private SearchCriteria<WorkOrder> SearchCriteria { get; set; }

		#endregion

		#region Methods

		public async Task Load(params object[] values)
		{
			var theme = await _themeDomainService.GetCurrent(_currentUser.TenantId);
			// The logo is fetched only when the theme has a banner logo with a non-empty internal
			// name; otherwise CustomerLogo keeps its previous value, which is null at first.
			if (theme?.BannerLogo != null && string.IsNullOrEmpty(theme.BannerLogo.InternalName) == false)
			{
				var fileEntity = await _fileDomainService.GetFileByName(
					_currentUser.TenantId,
					theme.BannerLogo.InternalName);

				CustomerLogo = fileEntity?.Contents;
			}
		}

		private async Task OnGoBack()
		{
			await App.BackgroundProcessingService.GoBack();
		}

		private async void OnItemTap(WorkOrder workOrder)
		{
			await App.BackgroundProcessingService.Navigate<WorkOrderDetailsView>(new WorkOrderDetailsViewMessage(workOrder, CustomerLogo));
		}

		private async Task OnLoadMore()
		{
			// HACK: To avoid searching if we got what we need already
			// it will even search if the search criteria is different than
			// the prior search
			if (SearchCriteria != null && WorkOrders.Count >= PageSize)
			{
				await App.BackgroundProcessingService.Run(async () =>
				{
					SearchCriteria.PageNumber = SearchCriteria.PageNumber + 1;

					// PopulateList appends rows and returns how many arrived. An empty page ends
					// paging by clearing the criteria, so later calls fail the null check above.
					if (await PopulateList() == 0)
					{
						// HACK: Set the criteria to null if we get no records back in 
						// order to avoid going back to the service for information we already know
						SearchCriteria = null;
					}
				}, false);
			}
		}

		private async void OnSearch(string workOrderNumber)
		{
			if (IsSupervisor)
			{
				await App.BackgroundProcessingService.Run(async () =>
				{
					// Each new search starts from fresh criteria at page 1 with the standard page
					// size, so paging from an earlier search does not carry over.
					SearchCriteria = SearchCriteria<WorkOrder>.CreateNew(Array.Empty<SearchCriteriaItem<WorkOrder>>());
					SearchCriteria.PageSize = PageSize;
					SearchCriteria.PageNumber = 1;

					if (string.IsNullOrEmpty(WorkOrderNumber) == false)
					{
						SearchCriteria.AddItem("number", SearchCriteriaOperation.Contains, workOrderNumber);
					}

					// The list is cleared before the first page is fetched, so results from a
					// previous search never mix with the new ones.
					WorkOrders.Clear();

					await PopulateList();
				}, false);
			}
			else
			{
				// Non-supervisors with an empty number get no lookup and no message.
				if (string.IsNullOrEmpty(workOrderNumber) == false)
				{
					IWorkOrder workOrder = null;

					await App.BackgroundProcessingService.Run(async () =>
					{
						workOrder = await _workOrderDomainService.GetByNumber(
							_currentUser.TenantId,
							workOrderNumber);
					}, async () =>
					{
						// This check runs in the second delegate given to Run, after the lookup
						// has stored its result in the captured variable.
						if (workOrder == null)
						{
							await App.AlertService.ShowMessage("Warning", "Work Order not found.");
							return;
						}

						await App.BackgroundProcessingService.Navigate<WorkOrderDetailsView>(new WorkOrderDetailsViewMessage(workOrder as WorkOrder, CustomerLogo));
					});
				}
			}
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

		private async Task<int> PopulateList()
		{
			// Results are appended, not replacing existing rows; both the first page and later
			// pages grow the same WorkOrders collection.
			var results = await _workOrderDomainService.Search(_currentUser.TenantId, SearchCriteria);

			foreach (var record in results)
			{
				WorkOrders.Add(record as WorkOrder);
			}

			return results.Length;
		}

		#endregion
	}
}
