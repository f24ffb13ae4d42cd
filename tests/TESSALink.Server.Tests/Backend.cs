/*
 * Hosts the real server inside the test process, plus one app instance configured against it,
 * shared by every test class in the "server and device" collection. InitializeAsync builds the
 * server settings from a free port, the repository's certificates, a temporary data folder and the
 * seed file, then starts the server. Only after that does it start the device, because AppSettings
 * reads the server's base URL, domain, client id and audience. Tests reach the server through
 * Connected and Local. Sign-in results copied into User become the identity the device sends.
 * DisposeAsync stops the server and removes the temporary folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PribeVio.Ignite;
using PribeVio.Ignite.Security;
using PribeVio.TESSALink;
using PribeVio.TESSALink.Bootstrap.Mobile;
using PribeVio.TESSALink.ViewModels;
using TESSALink.Server;
using Xunit;

namespace TESSALink.Server.Tests
{
    /// <summary>
    /// The server stand-in, started in-process on a free 127.0.0.1 port with a fresh data folder
    /// and the seed, and one device: the app's own bootstrap (PribeVio.TESSALink.Bootstrap ApplicationInitializer, as PribeVio.TESSALink.Mobile
    /// App() joins it) pointed at that server.
    /// </summary>
    public sealed class Backend : IAsyncLifetime
    {
        public const string Tenant = "tenant::6b1f0c2a-1a11-4c5e-9a10-000000000001";
        /// <summary>
        /// Branch is the second tenant that the two-identity user can switch to.
        /// </summary>
        public const string Branch = "tenant::6b1f0c2a-1a11-4c5e-9a10-000000000002";

        /// <summary>
        /// A new GUID per run keeps data from earlier runs out of this one. The name prefix is also
        /// what DisposeAsync checks before deleting.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "tessalink-server-tests-" + Guid.NewGuid().ToString("N"));
        private WebApplication _server;

        public ServerSettings Settings { get; private set; }

        public IServiceProvider Device { get; private set; }

        /// <summary>
        /// This same object is registered as the device's ICurrentUser. Tests therefore change the
        /// signed-in identity by writing into it rather than replacing it.
        /// </summary>
        public CurrentUser User { get; } = new CurrentUser();

        /// <summary>
        /// An eight-character random suffix gives each run its own environment name. The
        /// "ServerTests" prefix is one of the markers cleanup looks for.
        /// </summary>
        public string Environment { get; } = "ServerTests" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public async Task InitializeAsync()
        {
            string root = RepositoryRoot();
            string certificates = Path.Combine(root, ".tools", "cert");
            // Fails at once with instructions when the certificate is missing, instead of failing
            // later inside the server build.
            Assert.True(System.IO.File.Exists(Path.Combine(certificates, "server.crt")), "Run bash scripts/start-server.sh --deps-only first (certificate and Azurite).");

            Settings = ServerSettings.FromArgs(new[]
            {
                "--domain=127.0.0.1:" + FreePort(),
                "--cert=" + Path.Combine(certificates, "server.crt"),
                "--key=" + Path.Combine(certificates, "server.key"),
                "--data=" + Path.Combine(_folder, "server"),
                "--seed=" + Path.Combine(AppContext.BaseDirectory, "seed.json")
            });
            // The server logs only warnings and above.
            _server = await ServerHost.BuildAsync(Settings, logging => logging.SetMinimumLevel(LogLevel.Warning));
            await _server.StartAsync();

            Device = StartDevice();
        }

        public async Task DisposeAsync()
        {
            // _server is still null when initialization failed before the build; in that case only
            // the folders are cleaned.
            if (_server != null)
            {
                await _server.StopAsync();
                await _server.DisposeAsync();
            }

            // Read from the app's options as configured at start. It may be null or empty, which
            // the check below skips.
            string deviceFolder = ApplicationOptions.BaseWorkDirectory;
            foreach (string folder in new[] { _folder, deviceFolder })
            {
                // An IOException during deletion, such as a file still held open, is swallowed so
                // cleanup never fails the test run.
                try
                {
                    // The single | binds tighter than &&, so the two name markers are grouped. A
                    // folder is deleted only when it exists and its path carries one of them.
                    if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder) && folder.Contains("ServerTests") | folder.Contains("tessalink-server-tests"))
                    {
                        Directory.Delete(folder, true);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        /// <summary>
        /// Passes useConnectedServices as true; the tests use these services for calls that go over
        /// HTTP to the server started here. Local passes false.
        /// </summary>
        public T Connected<T>() where T : IDomainService => Device.GetRequiredService<IDomainServiceProxy>().GetServiceProxy<T>(true);

        public T Local<T>() where T : IDomainService => Device.GetRequiredService<IDomainServiceProxy>().GetServiceProxy<T>(false);

        /// <summary>
        /// The app's appsettings.json, with every address pointing at the server started here.
        /// </summary>
        private Dictionary<string, string> AppSettings()
        {
            // The main and gov API base addresses both point at the same "/api" root, so every
            // HTTP domain service reaches this one server.
            string api = Settings.BaseUrl + "/api";
            // Memory caching is off, so each read reaches the server. The synchronization hub, gov
            // hub and certificate-sync addresses all use the server's own paths. Blob storage uses
            // the local storage emulator connection string. Retry counts, polling intervals and
            // timeouts are set low.
            return new Dictionary<string, string>
            {
                ["ApplicationOptions:apiBaseUrl"] = api,
                ["ApplicationOptions:govApiBaseUrl"] = api,
                ["ApplicationOptions:isSynchronizationEnabled"] = "true",
                ["ApplicationOptions:groupChanges"] = "false",
                ["ApplicationOptions:synchronizationBatchSize"] = "100",
                ["ApplicationOptions:rootLocationName"] = "Root",
                ["ApplicationOptions:memoryCacheOptions:isEnabled"] = "false",
                ["ApplicationOptions:memoryCacheOptions:cachingTimeinMinutesSmall"] = "1",
                ["ApplicationOptions:memoryCacheOptions:cachingTimeinMinutesMedium"] = "1",
                ["ApplicationOptions:memoryCacheOptions:cachingTimeinMinutesLarge"] = "1",
                ["MobileAppOptions:Environment"] = Environment,
                ["ClientAuthenticationOptions:domain"] = Settings.Domain,
                ["ClientAuthenticationOptions:clientId"] = Settings.ClientId,
                ["ClientAuthenticationOptions:clientSecret"] = "",
                ["ClientAuthenticationOptions:audience"] = Settings.Audience,
                ["ClientAuthenticationOptions:scopes"] = "openid profile email",
                ["ExternalServiceOptions:ServiceUris:0:ServiceName"] = "*",
                ["ExternalServiceOptions:ServiceUris:0:ServiceBaseUri"] = api,
                ["ExternalServiceOptions:ServiceUris:1:ServiceName"] = "gov",
                ["ExternalServiceOptions:ServiceUris:1:ServiceBaseUri"] = api,
                ["SynchronizationOptions:remoteSynchronizationURL"] = Settings.BaseUrl + ServerHost.HubPath,
                ["SynchronizationOptions:remoteGovSynchronizationURL"] = Settings.BaseUrl + ServerHost.HubPath,
                ["SynchronizationOptions:certSyncURL"] = Settings.BaseUrl + ServerHost.CertSyncPath + "/",
                ["SynchronizationOptions:certSyncCheckResultIntervalInSeconds"] = "1",
                ["SynchronizationOptions:handshakeTimeoutInSeconds"] = "30",
                ["SynchronizationOptions:serverTimeoutInMinutes"] = "2",
                ["SynchronizationOptions:parallelFilesDownloadSize"] = "10",
                ["SynchronizationOptions:useParallelFilesDownload"] = "true",
                ["SynchronizationOptions:syncResultsContainer"] = Settings.SyncResultsContainer,
                ["HttpRepositoryOptions:timeoutInMinutes"] = "1",
                ["AzureBlobStorageOptions:ConnectionString"] = "UseDevelopmentStorage=true",
                ["AzureBlobStorageOptions:GovConnectionString"] = "UseDevelopmentStorage=true",
                ["AzureBlobStorageOptions:RetryPolicyDeltaBackOffInSecounds"] = "1",
                ["AzureBlobStorageOptions:RetryPolicyMaxAttempts"] = "2",
                ["CouchbaseLiteOptions:encryptionKey"] = EncryptionHelper.EncryptString("server-tests-key"),
                ["CouchbaseLiteOptions:isEncryptionEnabled"] = "false",
                ["ApplicationInsightsOptions:isEnabled"] = "false",
                ["ApplicationInsightsOptions:instrumentationKey"] = "",
                ["Auth0AuthenticationProviderOptions:Domain"] = Settings.Domain,
                ["Auth0AuthenticationProviderOptions:ClientId"] = Settings.ClientId
            };
        }

        /// <summary>
        /// What PribeVio.TESSALink.Mobile App() registers before it calls ApplicationInitializer.Initialize: the
        /// session's user and mode and the options sections it binds itself.
        /// </summary>
        private IServiceProvider StartDevice()
        {
            // Set before Initialize runs, so anything that reads ApplicationConfiguration during
            // start-up sees these in-memory values instead of a JSON file.
            ApplicationConfiguration.ConfigurationRoot = new ConfigurationBuilder().AddInMemoryCollection(AppSettings()).Build();
            IConfiguration configuration = ApplicationConfiguration.ConfigurationRoot;
            // ServiceCollection and ServiceProvider are static members of ApplicationInitializer,
            // so only one device can be started per test process.
            IServiceCollection services = ApplicationInitializer.ServiceCollection;
            services.AddLogging();
            services.Configure<ExternalServiceOptions>(configuration.GetSection("ExternalServiceOptions"));
            var mode = new DefaultApplicationMode();
            ApplicationInitializer.RegisterSingletonInstance<IApplicationMode, IApplicationMode>(mode);
            // Registers the Backend.User object itself, not a copy.
            ApplicationInitializer.RegisterSingletonInstance<ICurrentUser, ICurrentUser>(User);
            // The device's e-mail service sends nothing (PribeVio.TESSALink.Mobile EmailService); so does this one with
            // EmailServerOptions off.
            PribeVio.Ignite.Services.EmailService.ServiceCollectionExtensions.AddEmailServices(services, configuration);
            // PribeVio.TESSALink.Mobile ReportService (not built here) hands its reports to this same report engine stand-in.
            services.AddSingleton<PribeVio.Ignite.Jobs.Reporting.IReport, Telerik.Reporting.Processing.ReportProcessor>();
            // Builds the provider from everything registered above; DeviceStart is the type it
            // resolves last.
            ApplicationInitializer.Initialize<DeviceStart>();
            return ApplicationInitializer.ServiceProvider;
        }

        private static int FreePort()
        {
            // Port 0 lets the operating system pick a free loopback port. The listener is stopped
            // so the server can bind the same number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static string RepositoryRoot()
        {
            DirectoryInfo folder = new DirectoryInfo(AppContext.BaseDirectory);
            // Ends with null at the file system root, which the next statement turns into an
            // InvalidOperationException naming the starting folder.
            while (folder != null && !System.IO.File.Exists(Path.Combine(folder.FullName, "TESSALink.sln")))
            {
                folder = folder.Parent;
            }

            return folder?.FullName ?? throw new InvalidOperationException("TESSALink.sln not found above " + AppContext.BaseDirectory);
        }
    }

    /// <summary>
    /// The page the bootstrap resolves last (LoginOptionsView on the device).
    /// </summary>
    public class DeviceStart
    {
    }

    /// <summary>
    /// xUnit creates one Backend for all classes marked [Collection(Name)], runs their tests one at
    /// a time, and disposes it after the last one.
    /// </summary>
    [CollectionDefinition(Name)]
    public class BackendCollection : ICollectionFixture<Backend>
    {
        public const string Name = "server and device";
    }
}
