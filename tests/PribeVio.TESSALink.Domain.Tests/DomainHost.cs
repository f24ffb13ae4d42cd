using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite;
using PribeVio.TESSALink;
using PribeVio.Ignite.AuthenticationProviders.Auth0;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Services.EmailService;
using PribeVio.Ignite.Messaging;
using PribeVio.Ignite.Proxies.DependencyInjection.Extensions;
using PribeVio.Ignite.Repositories.CouchbaseLite;
using PribeVio.Ignite.Repositories.CouchbaseLite.Extensions;
using PribeVio.Ignite.Repositories.FileSystemStorage;
using PribeVio.Ignite.Repositories.Http;
using PribeVio.Ignite.Synchronization.Client.Extensions;
using Xunit;
using File = PribeVio.Ignite.Domain.Files.File;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PribeVio.TESSALink.Domain.Tests
{
    public class TestUser : ICurrentUser
    {
        public string AuthenticationProviderId { get; set; } = "auth0|" + Guid.NewGuid().ToString("N");
        public string AccessToken { get; set; }
        public string Email { get; set; } = "inspector@example.com";
        public bool IsGovUser { get; set; }
        public bool IsAdmin { get; set; }
        public string Name { get; set; } = "Ivy Inspector";
        public string[] Scopes { get; set; } = new[] { "create:workflow", "create:form" };
        public string TenantId { get; set; } = "tenant::t1";
        public bool HasScope(string scope) => Scopes.Contains(scope);
    }

    public class NoInstrumentation : IInstrumentation
    {
        public void Flush() { }
        public void TrackEvent(string eventName, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null) { }
        public void TrackException(Exception exception, IDictionary<string, string> properties = null, IDictionary<string, double> metrics = null) { }
    }

    /// <summary>
    /// The report engine slot (the app fills it with its own report service); the offline jobs
    /// tested here produce no report, so any call is refused.
    /// </summary>
    public class NoReportEngine : PribeVio.Ignite.Jobs.Reporting.IReport
    {
        public System.Threading.Tasks.Task<byte[]> Generate(string tenantId, string templateFileName, PribeVio.Ignite.Jobs.Reporting.ReportOutputFormat reportType, params PribeVio.Ignite.Jobs.Reporting.IReportDataSource[] dataSources)
            => throw new InvalidOperationException("No report engine in the offline host.");

        public System.Threading.Tasks.Task<byte[]> GetReportTemplateBytes(string tenantId, string templateFileName)
            => throw new InvalidOperationException("No report engine in the offline host.");
    }

    /// <summary>
    /// The offline half of the app as the mobile bootstrap joins it: the PribeVio.TESSALink.Domain domain services over
    /// the local database (one repository per entity the unit of work holds), the unit of work,
    /// the dependency-injection proxy, in offline mode. Each host has its own database folder.
    /// </summary>
    public sealed class DomainHost : IDisposable
    {
        private readonly string _workDirectory = Path.Combine(Path.GetTempPath(), "tessalink-domain-tests-" + Guid.NewGuid().ToString("N"));
        private readonly ServiceProvider _provider;

        public DomainHost()
        {
            Directory.CreateDirectory(_workDirectory);
            ApplicationOptions.BaseWorkDirectory = _workDirectory;
            var configuration = new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "appsettings.json")).AddInMemoryCollection(new Dictionary<string, string>
            {
                ["CouchbaseLiteOptions:IsEncryptionEnabled"] = "true",
                ["CouchbaseLiteOptions:EncryptionKey"] = PribeVio.Ignite.Security.EncryptionHelper.EncryptString("local-database-key"),
                // Offline: no sync hub answers (the discard port refuses at once).
                ["SynchronizationOptions:RemoteSynchronizationURL"] = "http://127.0.0.1:9/synchronizationHub",
                ["SynchronizationOptions:RemoteGovSynchronizationURL"] = "http://127.0.0.1:9/synchronizationHub"
            }).Build();
            ApplicationConfiguration.ConfigurationRoot = configuration;

            var services = new ServiceCollection();
            services.AddDomainServices();
            services.AddFrameworkServices();
            services.AddAuth0AuthenticationServices(configuration);
            services.AddEmailServices(configuration);
            services.AddCouchbaseLiteRepositoryServices(configuration);
            services.AddMemoryCache();
            services.AddSingleton<ICurrentUser>(User);
            services.AddSingleton<IInstrumentation, NoInstrumentation>();
            var mode = new DefaultApplicationMode();
            mode.SetOfflineMode();
            services.AddSingleton<IApplicationMode>(mode);
            services.AddSingleton<IApplicationContext, DefaultApplicationContext>();
            services.AddTransient<IUnitOfWork, DomainUnitOfWork>();
            services.Configure<HttpRepositoryOptions>(configuration.GetSection("HttpRepositoryOptions"));
            services.Configure<TESSALinkApplicationOptions>(configuration.GetSection("ApplicationOptions"));
            services.AddSingleton<IHttpRepository, HttpRepository>();
            services.AddScoped<IFileRepository<File>, FileSystemStorageRepository<File>>();
            services.AddSingleton<IMessageSender, MessageSender>();
            services.AddSingleton<PribeVio.Ignite.Jobs.Reporting.IReport, NoReportEngine>();

            // One local database repository per repository the unit of work takes.
            foreach (var parameter in typeof(DomainUnitOfWork).GetConstructors().Single().GetParameters())
            {
                var type = parameter.ParameterType;
                if (!type.IsGenericType) continue;
                var args = type.GetGenericArguments();
                if (type.GetGenericTypeDefinition() == typeof(IRepository<>))
                    services.AddScoped(type, typeof(CouchbaseLiteRepository<>).MakeGenericType(args));
                else if (type.GetGenericTypeDefinition() == typeof(IRepository<,>))
                    services.AddScoped(type, typeof(CouchbaseLiteRepository<,>).MakeGenericType(args));
            }

            // The sync client records each local write as a change on its tenant's branch, for the
            // next push (files go to the local folder here, not to blob storage).
            services.AddSynchronization(configuration);
            services.AddTransient<ISynchronizationRepository, CouchbaseLiteSynchronizationRepository>();
            services.AddScoped<PribeVio.Ignite.DataReplication.IFileReplicationRepository<File>, FileSystemStorageRepository<File>>();

            services.AddDependencyInjectionProxy();
            _provider = services.BuildServiceProvider();
        }

        public TestUser User { get; } = new TestUser();

        public string TenantId => User.TenantId;

        public T Get<T>() => _provider.GetRequiredService<T>();

        /// <summary>
        /// The local (offline) domain service, picked as the app picks it: GetServiceProxy(false).
        /// </summary>
        public T Service<T>() where T : IDomainService => Get<IDomainServiceProxy>().GetServiceProxy<T>(false);

        /// <summary>
        /// The device has synchronized these tenants (null: the global data) before, so each has
        /// its local branch.
        /// </summary>
        public async System.Threading.Tasks.Task SyncedBefore(params string[] tenantIds)
        {
            foreach (var tenantId in tenantIds)
                await Get<IUnitOfWork>().GetRepository<ClientBranch>().Add(tenantId, ServerBranch.CreateNew(tenantId).CreateClientBranch());
        }

        public IRepository<T> Repository<T>() where T : DomainEntity, IAggregateRoot => Get<IUnitOfWork>().GetRepository<T>();

        public void Dispose()
        {
            _provider.Dispose();
            try { Directory.Delete(_workDirectory, true); } catch (IOException) { }
        }
    }
}
