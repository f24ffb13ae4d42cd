/*
 * Confirmation step before a sync. Load receives the user preferences and a reset flag, and the
 * connection check shows a measured speed and its quality. Confirming opens the sync view modally
 * and passes both values on to it in the same order. Cancel just navigates back.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink.Mobile.Services;
    using PribeVio.TESSALink.Mobile.ViewModels;
    using PribeVio.TESSALink.Model.UserPreferences;
    using Microsoft.Extensions.DependencyInjection;
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;

    public class SyncConfirmationViewModel : ValidatableBindableObject, IViewModel
    {
        #region Constructor

        public SyncConfirmationViewModel(INetworkService networkService)
        {
            this._networkService = networkService;

            this.CheckInternetConnectionCommand = new RelayCommandAsync(OnCheckInternetConnection);
            this.ConfirmCommand = new RelayCommandAsync(this.OnConfirm);
            this.CancelCommand = new RelayCommandAsync(this.OnCancel);
        }

        #endregion

        #region Piblic and internal properties

        private readonly INetworkService _networkService;

        private string _currentConnectionQuality;
        private string _currentConnectionSpeed;
        private bool _isResetMode;
        private UserPreferences _userPreferences;

        public ICommand CancelCommand { get; set; }
        public ICommand CheckInternetConnectionCommand { get; set; }

        public ICommand ConfirmCommand { get; set; }
        public string CurrentConnectionQuality
        {
            get => _currentConnectionQuality;
            set => this.SetProperty(ref _currentConnectionQuality, value);
        }
        public string CurrentConnectionSpeed
        {
            get => _currentConnectionSpeed;
            set => this.SetProperty(ref _currentConnectionSpeed, value);
        }
        public bool IsValid { get; set; }

        #endregion

        public async Task Load(params object[] values)
        {
            // Both values are kept only when exactly two arguments arrive as UserPreferences then
            // bool. Anything else leaves the fields at their earlier values, which are null and
            // false on a new instance.
            if (values != null && values.Length == 2
                && values[0] is UserPreferences && values[1] is bool)
            {
                this._userPreferences = (UserPreferences)values[0];
                this._isResetMode = (bool)values[1];
            }
        }

        private async Task OnCancel()
        {
            await App.BackgroundProcessingService.GoBack();
        }

        private async Task OnCheckInternetConnection()
        {
            // The speed measurement runs inside the background processing service, and both bound
            // properties are set from its result.
            await App.BackgroundProcessingService.Run(async () =>
            {
                //Obter velocidade atual da conexão
                double connectionSpeedValue = await _networkService.CheckConnectionSpeed();

                //Determinar qualidade da conexão
                CurrentConnectionQuality = _networkService.GetConnectionQuality(connectionSpeedValue);

                // double.ToString uses the current culture, so 12.5 shows as "~ 12.5 Mbps", or as
                // "~ 12,5 Mbps" under pt-BR.
                CurrentConnectionSpeed = "~ " + connectionSpeedValue.ToString() + " Mbps";
            });
        }

        private async Task OnConfirm()
        {
            // The SyncViewModel is resolved from the service provider and shown modally. Only then
            // is it loaded with the preferences and reset flag, so its Load runs after navigation
            // completes.
            SyncViewModel syncViewModel = App.ServiceProvider.GetRequiredService<SyncViewModel>();
            await App.NavigationService.NavigateModalAsync("SyncView", syncViewModel);
            await syncViewModel.Load(new object[] { _userPreferences, _isResetMode });
        }
    }
}
