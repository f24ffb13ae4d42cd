/*
 * Drives a pallet recertification dashboard for a tenant: Load takes a DashboardViewMessage, shows
 * its customer logo, fills the user and work order pick lists, and fetches pallets whose start
 * date is within a month either side of now. LoadChartData then narrows the pallet array by the
 * selected user, the selected work order and the active day, week or month period, and passes the
 * result to four builders. Each builder replaces whole ObservableCollections that the charts bind
 * to. Changing the selected user, the selected work order or the period runs LoadChartData again.
 * Charts stay empty until Pallets has been assigned.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.Model.WorkOrders;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using Syncfusion.SfChart.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    public class DashboardViewModel : DomainObject, IViewModel
	{
		/// <summary>
		/// All three domain service proxies are resolved once in the constructor, so a later change
		/// to the connected-services setting does not reach this view model.
		/// </summary>
		private readonly INetworkService _networkService;
        private readonly IPalletDomainService _palletDomainService;
        private readonly IUserDomainService _userDomainService;
        private readonly IWorkOrderDomainService _workOrderDomainService;
        private ObservableCollection<ChartDataPoint> _averagePalletItemTimeData;
        private ObservableCollection<ChartDataPoint> _averagePalletTimeData;
        private ObservableCollection<ChartDataPoint> _averageTimeData = new();
        private ICurrentUser _currentUser;
        private byte[]? _customerLogo;
        private ObservableCollection<ChartDataPoint> _completedPalletData = new();
        private ObservableCollection<ChartDataPoint> _failData = new();
        private ObservableCollection<ChartDataPoint> _inProgressPalletData;
        private bool _isAverageTimeChecked;
        /// <summary>
        /// The day period is on by default, so the first chart load shows only today's pallets.
        /// </summary>
        private bool _isFilteredByDay = true;
        private bool _isFilteredByMonth;
        private bool _isFilteredByWeek;
        /// <summary>
        /// Pallets Completed is the default chart, which also sets the default ChartTitle.
        /// </summary>
        private bool _isPalletCompletedChartChecked = true;
        private bool _isPassFailChecked;
        private bool _isWorkOrderStatusChecked;
        private ObservableCollection<ChartDataPoint> _palletsCompletedData = new();
        private ObservableCollection<ChartDataPoint> _passData = new();
        private Pallet[] _pallets;
        private IdNameValueObject _selectedUsers;
        private IdNameValueObject _selectedWorkOrder;
        private ObservableCollection<IdNameValueObject> _users;
        private ObservableCollection<IdNameValueObject> _workOrders;

        /// <summary>
        /// Each domain service proxy is chosen with the same connected-services flag, read from the
        /// session at construction time.
        /// </summary>
        public DashboardViewModel(ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, INetworkService networkService)
        {
            _currentUser = currentUser;
            _networkService = networkService;
            _palletDomainService = domainServiceProxy.GetServiceProxy<IPalletDomainService>(currentSessionService.GetUseConnectedServices());
            _userDomainService = domainServiceProxy.GetServiceProxy<IUserDomainService>(currentSessionService.GetUseConnectedServices());
            _workOrderDomainService = domainServiceProxy.GetServiceProxy<IWorkOrderDomainService>(currentSessionService.GetUseConnectedServices());

            LoadUsersCommand = new RelayCommandAsync(OnLoadUsers);
            LoadWorkOrdersCommand = new RelayCommandAsync(OnLoadWorkOrders);
            GoBackCommand = new RelayCommandAsync(OnGoBack);
            SpeedCheckCommand = new RelayCommandAsync(OnSpeedCheck);

            // Each period command returns early when its period is already active, which avoids a
            // needless rebuild. Otherwise it sets its own flag, clears the other two so only one
            // period filter is set, and rebuilds the charts from the Pallets already loaded.
            FilterByDayCommand = new RelayCommand(() =>
            {
                if (IsFilteredByDay)
                {
                    return;
                }

                IsFilteredByDay = true;

                if (IsFilteredByDay)
                {
                    IsFilteredByMonth = false;
                    IsFilteredByWeek = false;
                }

                LoadChartData();
            });

            FilterByMonthCommand = new RelayCommand(() =>
            {
                if (IsFilteredByMonth)
                {
                    return;
                }

                IsFilteredByMonth = true;

                if (IsFilteredByMonth)
                {
                    IsFilteredByDay = false;
                    IsFilteredByWeek = false;
                }

                LoadChartData();
            });

            FilterByWeekCommand = new RelayCommand(() =>
            {
                if (IsFilteredByWeek)
                {
                    return;
                }

                IsFilteredByWeek = true;

                if (IsFilteredByWeek)
                {
                    IsFilteredByDay = false;
                    IsFilteredByMonth = false;
                }

                LoadChartData();
            });
        }

        public ObservableCollection<ChartDataPoint> AveragePalletItemTimeData
        {
            get { return _averagePalletItemTimeData; }
            set { SetProperty(ref _averagePalletItemTimeData, value); }
        }

        public ObservableCollection<ChartDataPoint> AveragePalletTimeData
        {
            get { return _averagePalletTimeData; }
            set { SetProperty(ref _averagePalletTimeData, value); }
        }


        public ObservableCollection<ChartDataPoint> AverageTimeData
        {
            get
            {
                return _averageTimeData;
            }
            set
            {
                SetProperty(ref _averageTimeData, value);
            }
        }

        /// <summary>
        /// The title is computed rather than stored, and the first checked flag wins in this order:
        /// pallets completed, work order status, pass/fail. When none of those three is set, the
        /// average time title is returned whatever IsAverageTimeChecked holds.
        /// </summary>
        public string ChartTitle
        {
            get
            {
                if (IsPalletCompletedChartChecked)
                {
                    return "Pallets Completed";
                }

                if (IsWorkOrderStatusChecked)
                {
                    return "Work Order Status";
                }

                if (IsPassFailChecked)
                {
                    return "Recertification Pass / Fail";
                }

                return "Average Time to Complete Recertification (hour)";
            }
        }

        public ObservableCollection<ChartDataPoint> CompletedPalletData
        {
            get
            {
                return _completedPalletData;
            }
            set
            {
                SetProperty(ref _completedPalletData, value);
            }
        }

        public byte[]? CustomerLogo
        {
            get
            {
                return _customerLogo;
            }
            set
            {
                SetProperty(ref _customerLogo, value);
            }
        }

        public ObservableCollection<ChartDataPoint> FailData
        {
            get
            {
                return _failData;
            }
            set
            {
                SetProperty(ref _failData, value);
            }
        }

        public ICommand FilterByDayCommand { get; set; }

        public ICommand FilterByMonthCommand { get; set; }

        public ICommand FilterByWeekCommand { get; set; }

        public ICommand GoBackCommand { get; set; }

        public ObservableCollection<ChartDataPoint> InProgressPalletData
        {
            get
            {
                return _inProgressPalletData;
            }
            set
            {
                SetProperty(ref _inProgressPalletData, value);
            }
        }

        public bool IsAverageTimeChecked
        {
            get
            {
                return _isAverageTimeChecked;
            }
            set
            {
                SetProperty(ref _isAverageTimeChecked, value);

                // ChartTitle has no backing field, so each chart toggle raises its change
                // notification by hand; without this the title text would not refresh.
                OnPropertyChanged(nameof(ChartTitle));
            }
        }

        public bool IsFilteredByDay
        {
            get
            {
                return _isFilteredByDay;
            }
            set
            {
                SetProperty(ref _isFilteredByDay, value);
            }
        }

        public bool IsFilteredByMonth
        {
            get
            {
                return _isFilteredByMonth;
            }
            set
            {
                SetProperty(ref _isFilteredByMonth, value);
            }
        }

        public bool IsFilteredByWeek
        {
            get
            {
                return _isFilteredByWeek;
            }
            set
            {
                SetProperty(ref _isFilteredByWeek, value);
            }
        }

        public bool IsPalletCompletedChartChecked
        {
            get
            {
                return _isPalletCompletedChartChecked;
            }
            set
            {
                SetProperty(ref _isPalletCompletedChartChecked, value);

                OnPropertyChanged(nameof(ChartTitle));
            }
        }

        public bool IsPassFailChecked
        {
            get
            {
                return _isPassFailChecked;
            }
            set
            {
                SetProperty(ref _isPassFailChecked, value);

                OnPropertyChanged(nameof(ChartTitle));
            }
        }

        public bool IsValid { get; set; }

        public bool IsWorkOrderStatusChecked
        {
            get
            {
                return _isWorkOrderStatusChecked;
            }
            set
            {
                SetProperty(ref _isWorkOrderStatusChecked, value);

                OnPropertyChanged(nameof(ChartTitle));
            }
        }

        public ICommand LoadUsersCommand { get; set; }
        public ICommand LoadWorkOrdersCommand { get; set; }

        /// <summary>
        /// Unlike the other properties, this setter raises no change notification and does not
        /// rebuild the charts, so whoever assigns it must call LoadChartData afterwards.
        /// </summary>
        public Pallet[] Pallets
        {
            get { return _pallets; }
            set { _pallets = value; }
        }

        public ObservableCollection<ChartDataPoint> PalletsCompletedData
        {
            get
            {
                return _palletsCompletedData;
            }
            set
            {
                SetProperty(ref _palletsCompletedData, value);
            }
        }

        public ObservableCollection<ChartDataPoint> PassData
        {
            get
            {
                return _passData;
            }
            set
            {
                SetProperty(ref _passData, value);
            }
        }

        /// <summary>
        /// Every assignment rebuilds the charts, even when the same item is assigned again, because
        /// LoadChartData runs after SetProperty whatever it decided.
        /// </summary>
        public IdNameValueObject SelectedUser
		{
            get { return _selectedUsers; }
            set 
			{ 
				SetProperty(ref _selectedUsers, value);
                LoadChartData();
            }
        }
        
        public IdNameValueObject SelectedWorkOrder
        {
            get { return _selectedWorkOrder; }
            set
            {
                SetProperty(ref _selectedWorkOrder, value);
                LoadChartData();
            }
        }

        public ICommand SpeedCheckCommand { get; set; }

        public ObservableCollection<IdNameValueObject> Users
        {
            get { return _users; }
            set { SetProperty(ref _users, value); }
        }

        public ObservableCollection<IdNameValueObject> WorkOrders
        {
            get { return _workOrders; }
            set { SetProperty(ref _workOrders, value); }
        }

        /// <summary>
        /// Each read builds a new "Any" entry with a null Id. LoadChartData treats a null or empty
        /// Id as "no filter", so selecting it shows every user or work order.
        /// </summary>
        private IdNameValueObject AnyItem
        {
            get { return IdNameValueObject.CreateNew(null, "Any"); }
        }

        /// <summary>
        /// Null values, or a first value that is not a DashboardViewMessage, leave the view model
        /// untouched.
        /// </summary>
        public async Task Load(params object[]? values)
        {
            if (values == null)
            {
                return;
            }

            var message = values[0] as DashboardViewMessage;

            if (message != null)
            {
                CustomerLogo = message.CustomerLogo;

				// Both lists are loaded one after the other and awaited, so they exist, each with
				// "Any" at index 0, before the selections below are set.
				await OnLoadWorkOrders();
				await OnLoadUsers();

                // These setters already call LoadChartData. On a first load Pallets is still null
                // and they do nothing for the charts; on a repeat load they rebuild from the
                // previous pallets before the new search replaces them.
                SelectedUser = AnyItem;
                SelectedWorkOrder = AnyItem;

                //get data for dashboard
                var search = SearchCriteria<Pallet>.CreateNew();
				// The search window runs from one month before to one month after the current UTC
				// time. The day, week and month filters later narrow it using local time.
				search.AddItem("startedOn", SearchCriteriaOperation.Between, DateTime.UtcNow.AddMonths(-1), DateTime.UtcNow.AddMonths(1));

				var items = await _palletDomainService.Search(_currentUser.TenantId, search);

                // The direct cast throws InvalidCastException if the search result is not actually
                // a Pallet array.
                Pallets = (Pallet[])items;
                LoadChartData();
				
            }
        }

        /// <summary>
        /// Both series use only completed pallets with both timestamps and group them by user name,
        /// so pallets without a user form one group with a null name. The first series averages
        /// hours per pallet: a user with a 2 h and a 4 h pallet gets 3. The second divides the
        /// user's total hours by the item count across all their pallets: 2 h with 3 items plus 4 h
        /// with 1 item gives 6 / 4 = 1.5. Both series are sorted by name.
        /// </summary>
        private void LoadAveragePalletTimeData(List<Pallet> pallets)
        {
			//data for chart average time to complete recertification
			var averagePalletTimeData = pallets.Where(n => n.Status == PalletStatusType.Completed && n.StartedOn.HasValue && n.CompletedDate.HasValue).GroupBy(n => n.User?.Name)
				.Select(n => new ChartDataPoint(n.Key, n.Average(x => (x.CompletedDate.Value - x.StartedOn.Value).TotalHours)));

			AveragePalletTimeData = new ObservableCollection<ChartDataPoint>(averagePalletTimeData.OrderBy(n => n.XValue));

			//data for chart average time per pallet item recertification
			var averagePalletItemTimeData = pallets.Where(n => n.Status == PalletStatusType.Completed && n.StartedOn.HasValue && n.CompletedDate.HasValue).GroupBy(n => n.User?.Name)
				.Select(n => new ChartDataPoint(n.Key, n.Sum(x => (x.CompletedDate.Value - x.StartedOn.Value).TotalHours) / n.SelectMany(x => x.Items).Count()));

			AveragePalletItemTimeData = new ObservableCollection<ChartDataPoint>(averagePalletItemTimeData.OrderBy(n => n.XValue));
		}

        /// <summary>
        /// Filters apply in a fixed order (user, work order, then period) to a copy of Pallets, so
        /// the fetched array itself is never narrowed. If no period flag is set, no date filter
        /// applies. Every period filter keeps only completed pallets, judged by completion date,
        /// and in-progress pallets, judged by start date; pallets with any other status are
        /// dropped.
        /// </summary>
        private void LoadChartData()
        {
            if (Pallets == null)
            {
                return;
            }

            var dataSource = Pallets.ToList();

            // The filter compares against n.User?.Id, so once a real user is selected, pallets
            // with no user are excluded.
            if (!string.IsNullOrEmpty(SelectedUser?.Id))
			{
                dataSource = dataSource.Where(n => n.User?.Id == SelectedUser.Id).ToList();
			}

            if (!string.IsNullOrEmpty(SelectedWorkOrder?.Id))
            {
                dataSource = dataSource.Where(n => n.WorkOrderId == SelectedWorkOrder.Id).ToList();
            }

            // Comparing .Date on both sides ignores the time of day, so any completion on today's
            // local calendar date counts.
            if (IsFilteredByDay)
			{
                dataSource = dataSource.Where(n =>
                {
                    //1 is completed
                    if (n.Status == PalletStatusType.Completed && n.CompletedDate?.Date == DateTime.Now.Date)
					{
                        return true;
					}

					//0 is in-progress
					if (n.Status == PalletStatusType.InProgress && n.StartedOn?.Date == DateTime.Now.Date)
                    {
                        return true;
                    }

					return false;
				}).ToList();
			}

            if (IsFilteredByWeek)
            {
                // This counts days back to Monday. DayOfWeek numbers Sunday as 0, so Sunday gives
                // (0 + 6) % 7 = 6, six days back to Monday. Wednesday (3) gives 5 % 7 = 5? No: (3
                // + 6) % 7 = 2, two days back to Monday.
                var daysFromStartOfWeek = ((int)DateTime.Now.DayOfWeek + 6) % 7;

                var startOfWeek = DateTime.Now.AddDays(-daysFromStartOfWeek);
                // The week ends six days after Monday, on Sunday. The checks below compare .Date
                // values, so the current time carried in startOfWeek and endOfWeek has no effect.
                var endOfWeek = startOfWeek.AddDays(6);

                dataSource = dataSource.Where(n =>
                {
                    //1 is completed
                    if (n.Status == PalletStatusType.Completed && n.CompletedDate?.Date >= startOfWeek.Date && n.CompletedDate?.Date <= endOfWeek.Date)
                    {
                        return true;
                    }

                    //0 is in-progress
                    if (n.Status == PalletStatusType.InProgress && n.StartedOn?.Date >= startOfWeek.Date && n.StartedOn?.Date <= endOfWeek.Date)
                    {
                        return true;
                    }

                    return false;
                }).ToList();
            }

            if (IsFilteredByMonth)
            {
                // Month and year must both match, so the same month of an earlier year is
                // excluded.
                dataSource = dataSource.Where(n =>
                {
                    //1 is completed
                    if (n.Status == PalletStatusType.Completed && n.CompletedDate?.Date.Month == DateTime.Now.Month && n.CompletedDate?.Date.Year == DateTime.Now.Year)
                    {
                        return true;
                    }

                    //0 is in-progress
                    if (n.Status == PalletStatusType.InProgress && n.StartedOn?.Date.Month == DateTime.Now.Month && n.StartedOn?.Date.Year == DateTime.Now.Year)
                    {
                        return true;
                    }

                    return false;
                }).ToList();
            }

            // All four chart data sets are rebuilt from the same filtered list every time,
            // whichever chart is currently checked.
            LoadPalletsCompletedChartData(dataSource);
            LoadWorkOrderStatusChartData(dataSource);
            LoadPassFailChartData(dataSource);
            LoadAveragePalletTimeData(dataSource);
        }

        private void LoadPalletsCompletedChartData(List<Pallet> pallets)
        {
            //data for chart pallets completed by users
            var dataSource = pallets.Where(n => n.Status == PalletStatusType.Completed).GroupBy(n => n.User?.Name)
                .Select(n => new ChartDataPoint(n.Key, n.Count()));

            PalletsCompletedData = new ObservableCollection<ChartDataPoint>(dataSource.OrderBy(n => n.XValue));
        }

        private void LoadPassFailChartData(List<Pallet> pallets)
        {
            //data for chart recertification pass / fail
            var passData = pallets.Where(n => n.Status == PalletStatusType.Completed && !n.Items.Any(x => x.VisualInspectionForm?.Status == Model.Forms.FormStatus.Fail
            || x.WallThicknessForm?.Status == Model.Forms.FormStatus.Fail || x.AssembleDisassembleForm?.Status == Model.Forms.FormStatus.Fail))
                .GroupBy(n => n.User?.Name)
                .Select(n => new ChartDataPoint(n.Key, n.Count())).ToList();

            // This is the exact complement of the pass condition, so each completed pallet falls
            // into exactly one of the two series.
            var failData = pallets.Where(n => n.Status == PalletStatusType.Completed && n.Items.Any(x => x.VisualInspectionForm?.Status == Model.Forms.FormStatus.Fail
            || x.WallThicknessForm?.Status == Model.Forms.FormStatus.Fail || x.AssembleDisassembleForm?.Status == Model.Forms.FormStatus.Fail))
                .GroupBy(n => n.User?.Name)
                .Select(n => new ChartDataPoint(n.Key, n.Count())).ToList();

            //adding extra bars to align passdata with faildata
            foreach (var item in passData.Where(n => !failData.Any(x => Equals(x.XValue, n.XValue))).Select(n => n.XValue).Distinct())
            {
                failData.Add(new ChartDataPoint(item, 0));
            }

            //adding extra bars to align faildata with passdata
            foreach (var item in failData.Where(n => !passData.Any(x => Equals(x.XValue, n.XValue))).Select(n => n.XValue).Distinct())
            {
                passData.Add(new ChartDataPoint(item, 0));
            }

            // Assigning new collections rather than editing the bound ones raises a single
            // property change for each series.
            PassData = new ObservableCollection<ChartDataPoint>(passData.OrderBy(n => n.XValue));
            FailData = new ObservableCollection<ChartDataPoint>(failData.OrderBy(n => n.XValue));
        }

        private void LoadWorkOrderStatusChartData(List<Pallet> pallets)
        {
            //data for chart work order status
            var completedPallets = pallets.Where(n => n.Status == PalletStatusType.Completed)
                .GroupBy(n => n.User?.Name)
                .Select(n => new ChartDataPoint(n.Key, n.Count())).ToList();

            var inProgressPallets = pallets.Where(n => n.Status == PalletStatusType.InProgress)
                .GroupBy(n => n.User?.Name)
                .Select(n => new ChartDataPoint(n.Key, n.Count())).ToList();

            //adding bars with 0 value for pallets that is completed.
            foreach (var item in completedPallets.Where(n => !inProgressPallets.Any(x => Equals(x.XValue, n.XValue))).Select(n => n.XValue).Distinct())
            {
                inProgressPallets.Add(new ChartDataPoint(item, 0));
            }

            //adding bars with 0 value for pallets that is in-progress.
            foreach (var item in inProgressPallets.Where(n => !completedPallets.Any(x => Equals(x.XValue, n.XValue))).Select(n => n.XValue).Distinct())
            {
                completedPallets.Add(new ChartDataPoint(item, 0));
            }

            CompletedPalletData = new ObservableCollection<ChartDataPoint>(completedPallets.OrderBy(n => n.XValue));
            InProgressPalletData = new ObservableCollection<ChartDataPoint>(inProgressPallets.OrderBy(n => n.XValue));
        }

        private async Task OnGoBack()
		{
			// Navigation back is delegated to the app-wide background processing service.
			await App.BackgroundProcessingService.GoBack();
		}

		/// <summary>
		/// Users are shown by email but identified by entity Id, and that Id is what LoadChartData
		/// compares with each pallet's User.Id. The cast to DomainEntity throws if an item is not
		/// one.
		/// </summary>
		private async Task OnLoadUsers()
		{
			var items = await _userDomainService.GetAll(_currentUser.TenantId);
			Users = new ObservableCollection<IdNameValueObject>(items.Select(n => IdNameValueObject.CreateNew(((DomainEntity)n).Id, n.Email)));

			// Inserting "Any" after the collection is built puts it at index 0, ahead of every
			// real user.
			Users.Insert(0, AnyItem);
		}

		private async Task OnLoadWorkOrders()
		{
			var items = await _workOrderDomainService.GetAll(_currentUser.TenantId);
			// Work orders are shown by number and keyed by entity Id, which LoadChartData matches
			// against each pallet's WorkOrderId.
			WorkOrders = new ObservableCollection<IdNameValueObject>(items.Select(n => IdNameValueObject.CreateNew(((DomainEntity)n).Id, n.Number)));

			WorkOrders.Insert(0, AnyItem);
		}

		private async Task OnSpeedCheck()
		{
            // The measurement runs inside the background processing service, and the result is
            // shown as an alert like "~ 12 Mbps - " followed by the quality label that the network
            // service derives from the measured speed.
            await App.BackgroundProcessingService.Run(async () => 
            {
                var speed = await _networkService.CheckConnectionSpeed();
                var quality = _networkService.GetConnectionQuality(speed);
                var speedResult = "~ " + speed.ToString() + " Mbps";

                await App.AlertService.ShowMessage("Speed Test", speedResult + " - " + quality);
            }, false);
		}
	}
}
