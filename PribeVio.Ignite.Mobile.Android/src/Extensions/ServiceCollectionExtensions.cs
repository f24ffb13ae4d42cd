/*
 * Registers the Android file preview, keyboard and application information services as singletons,
 * so each interface resolves to one shared instance. Each method returns the collection it was
 * given, so calls chain at startup.
 */
using Microsoft.Extensions.DependencyInjection;

using PribeVio.Ignite.Mobile.Android.Services;
using PribeVio.Ignite.Mobile.Services;
using PribeVio.Ignite.Services;
using PribeVio.Ignite.ViewModels.Services;

using KeyboardService = PribeVio.Ignite.Mobile.Android.Services.KeyboardService;

namespace PribeVio.Ignite.Mobile.Android.Extensions
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddFilePreview(this IServiceCollection serviceCollection)
        {
            return serviceCollection.AddSingleton<IFilePreviewService, FilePreviewService>();
        }

        public static IServiceCollection AddKeyboardServices(this IServiceCollection serviceCollection)
        {
            // The alias above picks the Android KeyboardService over any other imported type with
            // that name.
            return serviceCollection.AddSingleton<IKeyboardService, KeyboardService>();
        }

        public static IServiceCollection AddMobileServices(this IServiceCollection serviceCollection)
        {
            return serviceCollection.AddSingleton<IApplicationInformationService, ApplicationInformationService>();
        }
    }
}
