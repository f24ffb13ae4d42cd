/*
 * Drives the offline data sync page. Load fetches the user preferences and confirming opens the
 * sync view with them. The reset path first probes the online tenant service to learn whether the
 * online login still holds. An unauthorized response turns into an offer to log in again, and the
 * login view is handed the same navigation to sync options that a valid login takes directly. The
 * connection check measures speed and shows its quality, as on the confirmation page.
 */
namespace PribeVio.TESSALink.Mobile.Views
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.ViewModels;
    using PribeVio.TESSALink.Domain;
    using PribeVio.TESSALink.Mobile.Services;
    using PribeVio.TESSALink.Mobile.ViewModels;
    using PribeVio.TESSALink.Model;
    using PribeVio.TESSALink.Model.UserPreferences;
    using PribeVio.TESSALink.ViewModels;
    using PribeVio.TESSALink.ViewModels.Services;
    using Microsoft.Extensions.DependencyInjection;
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class SyncOfflineDataViewModel : ValidatableBindableObject, IViewModel
    {
        #region Constructor

        public SyncOfflineDataViewModel(ICurrentUser currentUser, ICurrentSessionService currentSessionService, IDomainServiceProxy domainServiceProxy, INetworkService networkService)
        {
            this._currentUser = currentUser;
            this._currentSessionService = currentSessionService;
            this._networkService = networkService;
            // Preferences follow the session's connected-services setting, while the tenant
            // service is always the connected one, so the reset probe calls the online service
            // even in offline mode.
            this._userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>(currentSessionService.GetUseConnectedServices());
            this._tenantConnectedDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(useConnectedServices: true);
            this.CheckInternetConnectionCommand = new RelayCommandAsync(OnCheckInternetConnection);
            this.ConfirmCommand = new RelayCommandAsync(OnConfirm);
            this.CancelCommand = new RelayCommandAsync(OnCancel);
            this.ResetDataCommand = new RelayCommandAsync(OnReset);
        }

        #endregion

        #region Piblic and internal properties

        private readonly ICurrentSessionService _currentSessionService;
        private readonly ICurrentUser _currentUser;
        private readonly INetworkService _networkService;
        private readonly ITenantDomainService _tenantConnectedDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;

        private string _currentConnectionQuality;
        private string _currentConnectionSpeed;
        /// <summary>
        /// Set by Load and passed on by OnConfirm, so confirming before Load has finished passes
        /// null.
        /// </summary>
        private IUserPreferences _userPreferences;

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
        public bool IsOffline => _currentSessionService.CurrentApplicationMode.Mode == ApplicationMode.Offline;
        public bool IsValid { get; set; }
        public ICommand ResetDataCommand { get; set; }

        #endregion

        public async Task Load(params object[] values)
        {
            this._userPreferences = await this._userPreferencesDomainService.GetPreferences();
        }

        private async Task OnCancel()
        {
            await App.BackgroundProcessingService.GoBack();
        }

        private async Task OnCheckInternetConnection()
        {
            await App.BackgroundProcessingService.Run(async () =>
            {
                //Obter velocidade atual da conexão
                double connectionSpeedValue = await _networkService.CheckConnectionSpeed();

                //Determinar qualidade da conexão
                CurrentConnectionQuality = _networkService.GetConnectionQuality(connectionSpeedValue);

                // Same formatting as the confirmation page: current-culture digits after "~ " and
                // before " Mbps".
                CurrentConnectionSpeed = "~ " + connectionSpeedValue.ToString() + " Mbps";
            });
        }

        private async Task OnConfirm()
        {
            await App.BackgroundProcessingService.Navigate<SyncView>(_userPreferences);
        }
        private async Task OnReset()
        {
            // Set by the probe delegate and read by the follow-up delegate passed to Run.
            bool isTokenExpired = false;
            await App.BackgroundProcessingService.Run(async () =>
            {
                //Simulate a request for test if token is expired (Don't delete)
                try
                {
                    // The returned tenant is not used; what matters is whether the call throws.
                    await this._tenantConnectedDomainService.GetById(_currentUser.TenantId);
                }
                catch (Exception ex)
                {
                    // The message must match exactly, including case. Any other failure is
                    // rethrown, so only an "Unauthorized" message sets the flag.
                    if (ex.Message == "Unauthorized")
                    {
                        isTokenExpired = true;
                    }
                    else
                    {
                        throw;
                    }
                }
            }, async () =>
            {
                if (isTokenExpired)
                {
                    if (await App.AlertService.ShowQuestion("Your online login has expired. Do you want procceed and login again to reset the data?", "No", "Yes"))
                    {
                        // The login view receives NavigateToSyncOptions as its RefreshTokenAction,
                        // the same navigation the branch below performs directly.
                        await App.BackgroundProcessingService.Navigate<LoginView>(new LoginViewModelMessage()
                        {
                            OfflineMode = true,
                            RefreshTokenAction = this.NavigateToSyncOptions
                        });
                    }
                    // Returns whichever way the question is answered, so sync options are not
                    // opened from here while the login is expired.
                    return;
                }
                await App.BackgroundProcessingService.Navigate<SyncOptionsView>(true);
            });
        }

        /// <summary>
        /// Each read builds a new async delegate. As an Action it cannot be awaited by whoever
        /// invokes it.
        /// </summary>
        private Action NavigateToSyncOptions => async () =>
        {
            await App.BackgroundProcessingService.Navigate<SyncOptionsView>(true);
        };
    }
}
