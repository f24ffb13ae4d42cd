using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.Ignite.Services.EmailService
{
    /// <summary>
    /// Service Collection Extensions
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds the email services.
        /// </summary>
        /// <param name="serviceCollection">The service collection.</param>
        /// <param name="configuration">The configuration.</param>
        /// <returns></returns>
        public static IServiceCollection AddEmailServices(this IServiceCollection serviceCollection, IConfiguration configuration)
        {
            // Add and configure the email server options.
            serviceCollection.Configure<EmailServerOptions>(configuration.GetSection(nameof(EmailServerOptions)));

            // Add the application email service.
            serviceCollection.AddTransient<IEmailService, EmailService>();

            // Return the service collection.
            return serviceCollection;
        }
    }
}
