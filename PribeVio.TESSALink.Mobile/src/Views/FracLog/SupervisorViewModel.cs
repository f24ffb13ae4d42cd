/*
 * Carries a customer logo into the supervisor screen and passes it onward: Load reads it from a
 * SupervisorViewMessage, and the work-order and dashboard commands send it in their own messages
 * when navigating. The other commands go back or run a network speed test and show the result.
 * CanCreateWorkOrder depends on the current user's scope.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Views.FracLog
{
    public class SupervisorViewMessage
    {
        public SupervisorViewMessage(byte[] customerLogo)
        {
            CustomerLogo = customerLogo;
        }

        public byte[] CustomerLogo { get; set; }
    }

    public class SupervisorViewModel : DomainObject, IViewModel
    {
        #region Fields
        private readonly INetworkService _networkService;
        private ICurrentUser _currentUser;
        private byte[] _customerLogo;
        #endregion
        public SupervisorViewModel(ICurrentUser currentUser, INetworkService networkService)
        {

            _currentUser = currentUser;
            _networkService = networkService;
            CreateWorkOrderCommand = new RelayCommandAsync(OnCreateWorkOrder);
            SpeedCheckCommand = new RelayCommandAsync(OnSpeedCheck);
            DashboardCommand = new RelayCommandAsync(OnDashboard);
            GoBackCommand = new RelayCommandAsync(OnGoBack);
        }

        #region Properties
        /// <summary>
        /// Checks the scope on every read; nothing raises a change for this property.
        /// </summary>
        public bool CanCreateWorkOrder => _currentUser.HasScope("admin-frac-log");
        public ICommand CreateWorkOrderCommand { get; set; }
        public byte[] CustomerLogo
        {
            get => _customerLogo;
            set => SetProperty(ref _customerLogo, value);
        }
        public ICommand DashboardCommand { get; set; }
        public ICommand GoBackCommand { get; set; }
        public bool IsValid { get; set; }
        public ICommand SpeedCheckCommand { get; set; }
        #endregion

        #region Methods
        /// <summary>
        /// Only the first value is used. A null or empty array, or a first value that is not a
        /// SupervisorViewMessage, leaves CustomerLogo unchanged.
        /// </summary>
        public async Task Load(params object[] values)
        {
            if (values != null && values.Length > 0)
            {
                SupervisorViewMessage message = values[0] as SupervisorViewMessage;

                if (message != null)
                {
                    CustomerLogo = message.CustomerLogo;
                }
            }
        }

        private async Task OnCreateWorkOrder() 
        {
            await App.BackgroundProcessingService.Navigate<CreateWorkOrderView>(new CreateWorkOrderViewMessage(CustomerLogo));
        }

        private async Task OnDashboard()
        {
            await App.BackgroundProcessingService.Navigate<DashboardView>(new DashboardViewMessage(CustomerLogo));
        }

        private async Task OnGoBack()
        {
            await App.BackgroundProcessingService.GoBack();
        }

       
        /// <summary>
        /// Example: a measured speed of 12.5 shows "~ 12.5 Mbps - " followed by the quality text
        /// the network service returns for that speed.
        /// </summary>
        private async Task OnSpeedCheck()
        {
            await App.BackgroundProcessingService.Run(async () =>
            {
                double speed = await _networkService.CheckConnectionSpeed();
                string quality = _networkService.GetConnectionQuality(speed);
                string result = $"~ {speed} Mbps";
                await App.AlertService.ShowMessage("Speed Test", $"{result} - {quality}");
            }, false);
        }

        #endregion
    }
}
