// Part of the stand-in for the app's backend: builds the web server, its services and routes.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Couchbase.Lite;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PribeVio.Ignite;
using PribeVio.Ignite.DataReplication;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Messaging;
using PribeVio.Ignite.Repositories.AzureBlobStorage;
using PribeVio.Ignite.Repositories.CouchbaseLite;
using PribeVio.Ignite.Repositories.CouchbaseLite.Extensions;
using TESSALink.Server.Data;
using TESSALink.Server.SignIn;
using TESSALink.Server.Sync;
using File = PribeVio.Ignite.Domain.Files.File;

namespace TESSALink.Server
{
    public static class ServerHost
    {
        public const string HubPath = "/synchronizationHub";
        public const string CertSyncPath = "/api/certsync";
        public const string ApiPath = "/api";
        public const string SpeedTestPath = "/public/downloadFileTest.txt";

        /// <summary>
        /// Builds the server: HTTPS on 127.0.0.1 at the settings' port, the local database in the
        /// data folder, seeded on first start.
        /// </summary>
        public static async Task<WebApplication> BuildAsync(ServerSettings settings, Action<ILoggingBuilder> logging = null)
        {
            Directory.CreateDirectory(settings.DataDirectory);
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
            if (logging != null)
            {
                logging(builder.Logging);
            }

            X509Certificate2 certificate = LoadCertificate(settings);
            builder.WebHost.ConfigureKestrel(kestrel =>
            {
                kestrel.Listen(IPAddress.Loopback, settings.Port, listen =>
                {
                    // HTTP/1.1: the app reads the reason phrase ("Unauthorized", "Forbidden").
                    listen.Protocols = HttpProtocols.Http1;
                    listen.UseHttps(certificate);
                });
            });

            ConfigureServices(builder.Services, builder.Configuration, settings);

            WebApplication app = builder.Build();
            app.Use(async (context, next) =>
            {
                string token = SignInEndpoints.BearerToken(context.Request);
                if (token != null)
                {
                    Account account = context.RequestServices.GetRequiredService<AccountStore>().FindByToken(token);
                    if (account != null)
                    {
                        ((RequestUser)context.RequestServices.GetRequiredService<ICurrentUser>()).SignIn(account, token);
                    }
                }

                await next();
            });

            app.MapSignIn(settings);
            // The file the app downloads to measure the connection (MobileAppOptions.SpeedTestFileUrl): 1 MB of text.
            app.MapGet(SpeedTestPath, () => Results.Text(new string('0', 1024 * 1024), "text/plain"));
            app.MapHub<SynchronizationHub>(HubPath);
            app.MapCertSync(settings, CertSyncPath);
            ServerApi.Map(app, settings);

            await Seeder.SeedOnce(settings, app.Services);
            return app;
        }

        public static void ConfigureServices(IServiceCollection services, IConfiguration configuration, ServerSettings settings)
        {
            services.AddSingleton(settings);
            services.AddSingleton(provider => new AccountStore(settings, Seeder.ReadAccounts(settings)));
            services.AddSingleton(provider => new TokenSigner(settings));
            services.AddScoped<RequestUser>();
            services.AddScoped<ICurrentUser>(provider => provider.GetRequiredService<RequestUser>());

            services.AddMemoryCache();
            services.Configure<ApplicationOptions>(options =>
            {
                options.IsSynchronizationEnabled = true;
                options.GroupChanges = false;
                options.SynchronizationBatchSize = 100;
                options.ApiBaseUrl = settings.BaseUrl + ApiPath;
                options.GovApiBaseUrl = settings.BaseUrl + ApiPath;
                options.RootLocationName = "Root";
                options.MemoryCacheOptions = new MemoryCacheOptions { IsEnabled = false, CachingTimeinMinutesSmall = 1, CachingTimeinMinutesMedium = 5, CachingTimeinMinutesLarge = 30 };
            });
            // The frac log's settings name seeded records (seed.json): a completed pallet's items get their checks
            // in a workflow of this template (its first form is the visual inspection), and an item that is not yet
            // an asset becomes one with this tag.
            services.Configure<PribeVio.TESSALink.TESSALinkApplicationOptions>(options =>
            {
                options.DefaultNewAssetTagId = "tag::hose-0001";
                options.FracLogWorkflowLevel1 = options.FracLogWorkflowLevel2 = options.FracLogWorkflowLevel3 = "workflowTemplate::hose-recert-0002";
            });
            services.AddSingleton<IInstrumentation, ServerInstrumentation>();

            // The server's own local database: one database in the data folder, opened once.
            services.AddCouchbaseLiteRepositoryServices(configuration);
            services.Configure<CouchbaseLiteOptions>(options => options.IsEncryptionEnabled = false);
            var database = new DatabaseService { Database = new Database("tessalink-server", new DatabaseConfiguration { Directory = settings.DataDirectory }) };
            services.AddSingleton(database);
            services.AddSingleton<ISynchronizationRepository>(provider => provider.GetRequiredService<ICouchbaseLiteSynchronizationRepository>());
            ServerRepositories.Register(services);

            // Files (photos, attachments, pull results) live in blob storage.
            services.AddAzureBlobStorageRepositoryServices(configuration);
            services.Configure<AzureBlobStorageOptions>(options => options.ConnectionString = options.GovConnectionString = settings.BlobConnectionString);
            // How long the read links to blobs that a report carries (its logos, signatures, photos) stay valid.
            services.Configure<AzureBlobStorageOptions>(options => options.SharedAccessSignatureExpirationInHours = 24);
            services.AddScoped<IFileReplicationRepository<File>, AzureBlobStorageRepository<File>>();
            services.AddScoped<IFileRepository<File>>(provider => provider.GetRequiredService<IFileReplicationRepository<File>>());

            services.AddSingleton<IMessageSender, ServerMessageSender>();
            services.AddScoped<ServerSynchronizationDomainService>();
            services.AddScoped<ISynchronizationDomainService>(provider => provider.GetRequiredService<ServerSynchronizationDomainService>());
            services.AddScoped<ICustomSynchronizationDomainService>(provider => provider.GetRequiredService<ServerSynchronizationDomainService>());

            ServerApi.ConfigureServices(services, configuration, settings);

            // After the domain's own registrations, so this unit of work is the one resolved.
            services.AddTransient<IUnitOfWork, ServerUnitOfWork>();

            services.AddSignalR(options =>
            {
                options.MaximumReceiveMessageSize = 64 * 1024 * 1024;
                options.KeepAliveInterval = TimeSpan.FromSeconds(15);
                options.EnableDetailedErrors = true;
            }).AddNewtonsoftJsonProtocol();

            // Last, as in the app's bootstrap: the proxy wraps every registration made before it.
            // Scoped here (the device has it as a singleton): the services it hands out must be
            // those of the request, which act for the request's user.
            services.AddScoped<PribeVio.Ignite.IDomainServiceProxy>(provider => new PribeVio.Ignite.Proxies.DependencyInjection.DependencyInjectionDomainServiceProxy(provider));
        }

        private static X509Certificate2 LoadCertificate(ServerSettings settings)
        {
            if (string.IsNullOrEmpty(settings.CertificateFile) || string.IsNullOrEmpty(settings.CertificateKeyFile))
            {
                throw new InvalidOperationException("The server needs --cert=<pem> and --key=<pem> (scripts/start-server.sh makes them).");
            }

            using X509Certificate2 pem = X509Certificate2.CreateFromPemFile(settings.CertificateFile, settings.CertificateKeyFile);
            // Kestrel needs the key in a form it can use on every platform.
            return X509CertificateLoader.LoadPkcs12(pem.Export(X509ContentType.Pkcs12), null);
        }
    }
}
