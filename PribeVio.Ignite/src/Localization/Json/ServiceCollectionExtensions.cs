/*
 * Registers the JSON string localizer with dependency injection. Both public AddJsonLocalization
 * overloads reject null arguments and route to AddJsonLocalizationServices. That method maps
 * IStringLocalizerFactory to JsonStringLocalizerFactory and the open generic IStringLocalizer<> to
 * StringLocalizer<>, both as transient. The overload taking a setup action also applies it to
 * LocalizationOptions.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using System;

namespace PribeVio.Ignite.Localization.Json
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddJsonLocalization(this IServiceCollection services)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            // Only this overload calls AddOptions explicitly; in the other, services.Configure
            // registers the options services itself.
            services.AddOptions();

            AddJsonLocalizationServices(services);
            return services;
        }

        public static IServiceCollection AddJsonLocalization(
           this IServiceCollection services,
           Action<LocalizationOptions> setupAction)
        {
            if (services == null)
            {
                throw new ArgumentNullException(nameof(services));
            }

            if (setupAction == null)
            {
                throw new ArgumentNullException(nameof(setupAction));
            }

            AddJsonLocalizationServices(services, setupAction);
            return services;
        }

        internal static void AddJsonLocalizationServices(IServiceCollection services)
        {
            services.AddTransient<IStringLocalizerFactory, JsonStringLocalizerFactory>();
            // Open generic mapping: a request for IStringLocalizer<X> resolves to
            // StringLocalizer<X>, which obtains its localizer from the factory registered above.
            services.AddTransient(typeof(IStringLocalizer<>), typeof(StringLocalizer<>));
        }

        internal static void AddJsonLocalizationServices(
            IServiceCollection services,
            Action<LocalizationOptions> setupAction)
        {
            AddJsonLocalizationServices(services);
            // Configure runs setupAction when LocalizationOptions is first resolved, not at
            // registration time.
            services.Configure(setupAction);
        }
    }
}
