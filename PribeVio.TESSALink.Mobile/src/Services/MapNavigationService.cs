/*
 * Opens the platform maps app with driving directions to a named latitude and longitude. Any
 * failure from the launch goes to the injected exception handler instead of being thrown to the
 * caller.
 */
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace PribeVio.TESSALink.Mobile.Services
{
    public class MapNavigationService : IMapNavigationService
    {
        private readonly IExceptionHandlerService _exceptionHandlerService;

        public MapNavigationService(IExceptionHandlerService exceptionHandlerService)
        {
            _exceptionHandlerService = exceptionHandlerService;
        }

        public async Task Navigate(string name, double latitude, double longitude)
        {
            var location = new Location(latitude, longitude);
            var options = new MapLaunchOptions
            {
                Name = name,
                NavigationMode = NavigationMode.Driving
            };
            // Because the exception is handled here, awaiting Navigate throws only if the handler
            // itself throws.
            try
            {
                await Map.OpenAsync(location, options);
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }
    }
}
