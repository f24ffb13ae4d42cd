/*
 * Registers Application Insights telemetry with dependency injection in two ways: one sends items
 * over the default channel, and the other buffers them on disk through a ServerTelemetryChannel.
 * Both bind ApplicationInsightsOptions from the configuration section of that name. Both build a
 * TelemetryConfiguration with an empty key plus an operation correlation initializer, then
 * register the resulting client and ApplicationInsightsInstrumentation as singletons. The real key
 * is applied later, when the container builds ApplicationInsightsInstrumentation and copies the
 * key from the bound options.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.WindowsServer.TelemetryChannel;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace PribeVio.Ignite.Instrumentation.AzureApplicationInsights.Extensions
{
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds logging based on Azure Application insights.
        /// </summary>
        /// <remarks>
        /// Use this method on the current machine in order to enable Azure Insights. If you would like to log 
        /// telemetry from a deployment computer and send it to Azure after the current machine is online, use
        /// AddOfflineAzureApplicationInsightsInstrumentation instead.
        /// </remarks>
        /// <param name="serviceCollection">Application's service collection</param>
        /// <param name="configuration">Application's configuration</param>
        public static IServiceCollection AddAzureApplicationInsightsInstrumentation(this IServiceCollection serviceCollection, IConfiguration configuration)
        {
            serviceCollection.AddSingleton<IMemoryCache, MemoryCache>();
            serviceCollection.Configure<ApplicationInsightsOptions>(configuration.GetSection(nameof(ApplicationInsightsOptions)));
            var telemetryConfiguration = new TelemetryConfiguration(string.Empty);
            // Copies the current operation's ids onto each telemetry item so related items can be
            // linked.
            telemetryConfiguration.TelemetryInitializers.Add(new OperationCorrelationTelemetryInitializer());
            var telemetryClient = new TelemetryClient(telemetryConfiguration);
            
            return serviceCollection.AddSingleton(telemetryClient)
                .AddSingleton<IInstrumentation, ApplicationInsightsInstrumentation>();
        }

        public static IServiceCollection AddOfflineAzureApplicationInsightsInstrumentation(this IServiceCollection serviceCollection, IConfiguration configuration, string temporaryDirectory)
        {
            // A null or empty folder is rejected before anything is registered, because the
            // channel needs a place to store items.
            if (string.IsNullOrEmpty(temporaryDirectory))
                throw new IgniteException(nameof(temporaryDirectory));

            serviceCollection.AddSingleton<IMemoryCache, MemoryCache>();
            serviceCollection.Configure<ApplicationInsightsOptions>(configuration.GetSection(nameof(ApplicationInsightsOptions)));
            // The server channel keeps items it cannot send in this folder and retries them later,
            // which lets telemetry outlast periods offline.
            var serverTelemetryChannel = new ServerTelemetryChannel { StorageFolder = temporaryDirectory };
            var telemetryConfiguration = new TelemetryConfiguration(string.Empty);
            telemetryConfiguration.TelemetryInitializers.Add(new OperationCorrelationTelemetryInitializer());
            telemetryConfiguration.TelemetryChannel = serverTelemetryChannel;
            // The channel is initialized with the same configuration it now belongs to before any
            // client uses it.
            serverTelemetryChannel.Initialize(telemetryConfiguration);
            var telemetryClient = new TelemetryClient(telemetryConfiguration);

            return serviceCollection.AddSingleton(telemetryClient)
                .AddSingleton<ITelemetryChannel>(serverTelemetryChannel)
                .AddSingleton<IInstrumentation, ApplicationInsightsInstrumentation>();
        }
    }
}
