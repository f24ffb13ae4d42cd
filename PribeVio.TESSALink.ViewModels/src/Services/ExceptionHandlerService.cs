/*
 * Turns an exception into a user-facing alert, choosing the message from the exception's text and
 * exact type. An "Unauthorized" message also starts a new login and saves the resulting profile.
 * Unknown errors are reported to App Center before a generic alert.
 */
using IdentityModel.OidcClient;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public class ExceptionHandlerService : IExceptionHandlerService
    {
        private readonly IAlertService _alertService;
        private readonly IAuth0Service _auth0Service;
        private readonly ICurrentUser _currentUser;
        private readonly IServiceProvider _serviceProvider;
        private readonly ITranslationService _translationService;

        public ExceptionHandlerService(IAlertService alertService, IAuth0Service auth0Service, ICurrentUser currentUser, IServiceProvider serviceProvider, ITranslationService translationService)
        {
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _auth0Service = auth0Service ?? throw new TESSALinkException(nameof(auth0Service));
            _currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
            _serviceProvider = serviceProvider ?? throw new TESSALinkException(nameof(serviceProvider));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));
        }

        /// <summary>
        /// Message checks run before the type check, so an exception of any type whose message is
        /// exactly one of the three strings gets the matching translated alert. The type check
        /// compares exact types, so subclasses of the three listed types fall through to the
        /// generic branch and are tracked.
        /// </summary>
        public async Task HandleError(Exception ex)
        {
            if (ex.Message == "Unauthorized")
            {
                await _alertService.ShowError(_translationService.Translate("YourSessionHasExpiredPleaseRelogin"));
                LoginResult loginResult = await _auth0Service.ShowAuth0Login();

                // A null or failed login result only shows an alert: no profile is saved and the
                // original action is not retried here.
                if (loginResult == null || loginResult.IsError)
                {
                    await _alertService.ShowError(_translationService.Translate("YouMustLoginToProceedWithThisAction"));
                }
                else
                {
                    // IUserProfileService is looked up from the service provider at this point
                    // rather than injected through the constructor.
                    await ((IUserProfileService)_serviceProvider.GetService(typeof(IUserProfileService))).SaveUserProfile(_currentUser, loginResult);
                }
            }
            else if (ex.Message == "Forbidden")
            {
                await _alertService.ShowError(_translationService.Translate("YouDoNotHavePermissionToPerformThisAction"));
            }
            else if (ex.Message == "The Internet connection appears to be offline.")
            {
                await _alertService.ShowError(_translationService.Translate("TheInternetConnectionAppearsToBeOffline"));
            }
            else if (ex.GetType() == typeof(IgniteException) || ex.GetType() == typeof(TESSALinkException) || ex.GetType() == typeof(TESSALinkNotFoundException))
            {
                await _alertService.ShowError(ex.Message);
            }
            else
            {
                Crashes.TrackError(ex); //track error using Visual Studio App Center
                await _alertService.ShowError(_translationService.Translate("TheApplicationHasEncounteredAnUnknownErrorIfTheErrorPersistsPleaseContactTheSupportTeam"));
            }
        }
    }
}
