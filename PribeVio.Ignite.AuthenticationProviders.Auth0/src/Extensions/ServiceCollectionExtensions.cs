using PribeVio.Ignite.Security;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.Ignite.AuthenticationProviders.Auth0
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Binds Auth0AuthenticationProviderOptions from the section named after the class and
        /// registers the provider that manages users on the sign-in service.
        /// </summary>
        public static IServiceCollection AddAuth0AuthenticationServices(this IServiceCollection serviceCollection, IConfiguration configuration)
        {
            serviceCollection.Configure<Auth0AuthenticationProviderOptions>(configuration.GetSection(nameof(Auth0AuthenticationProviderOptions)));
            serviceCollection.AddTransient<IAuthenticationProvider, Auth0AuthenticationProvider>();

            return serviceCollection;
        }
    }
}
