/*
 * Builds the app's dependency-injection container in one pass. Initialize<T> first defines the
 * Couchbase Lite indexes and binds three configuration sections to option classes. It then derives
 * a work directory for the configured environment and registers framework, domain, storage,
 * messaging and synchronization services on the shared static ServiceCollection. Finally it builds
 * ServiceProvider, hands its logger factory to ApplicationLogging and returns the resolved T. The
 * Register* helpers add to the same collection, so they only take effect when they are called
 * before Initialize builds the provider.
 */
using System;
using System.IO;
using PribeVio.Ignite;
using PribeVio.Ignite.AuthenticationProviders.Auth0;
using PribeVio.Ignite.DataReplication;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Instrumentation.AzureApplicationInsights;
using PribeVio.Ignite.Instrumentation.AzureApplicationInsights.Extensions;
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.Jobs.Extensions;
using PribeVio.Ignite.Messaging;
using PribeVio.Ignite.Mobile.Extensions;
using PribeVio.Ignite.Proxies.DependencyInjection.Extensions;
using PribeVio.Ignite.Repositories.AzureBlobStorage;
using PribeVio.Ignite.Repositories.CouchbaseLite;
using PribeVio.Ignite.Repositories.CouchbaseLite.Extensions;
using PribeVio.Ignite.Repositories.FileSystemStorage;
using PribeVio.Ignite.Repositories.Http;
using PribeVio.Ignite.Repositories.Http.Extensions;
using PribeVio.Ignite.Synchronization.Client.Extensions;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Http;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.Dashboards;
using PribeVio.TESSALink.Model.Documents;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Export;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Reorders;
using PribeVio.TESSALink.Model.ReorderContacts;
using PribeVio.TESSALink.Model.ReportOptions;
using PribeVio.TESSALink.Model.Roles;
using PribeVio.TESSALink.Model.ScheduledReports;
using PribeVio.TESSALink.Model.ScheduledExports;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.Model.UnknownAssets;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.ViewModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Services;
using Attribute = PribeVio.TESSALink.Model.Attributes.Attribute;
using File = PribeVio.Ignite.Domain.Files.File;
using PribeVio.TESSALink.Model.AddOns;
using PribeVio.TESSALink.Model.AssetLocationHistories;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.HoseStrings;
using PribeVio.TESSALink.Model.ListStates;
using PribeVio.TESSALink.Model.Licenses;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.Model.WorkOrders;
using PribeVio.TESSALink.Model.CustomStatuses;
using Microsoft.Extensions.Logging;
using PribeVio.TESSALink.Model.AssetLists;
using PribeVio.TESSALink.Model.Categories;
using PribeVio.TESSALink.Model.CustomReports;
using PribeVio.Ignite.Domain.Metrics;
using PribeVio.TESSALink.Model;

namespace PribeVio.TESSALink.Bootstrap.Mobile
{
    /// <summary>
    /// Holds the container as static state, so every caller in the process shares one collection
    /// and one provider.
    /// </summary>
    public static class ApplicationInitializer
    {
        /// <summary>
        /// Created when the type is first used, so registrations made through the helpers below
        /// before Initialize end up in the same collection that Initialize builds.
        /// </summary>
        public static IServiceCollection ServiceCollection { get; set; } = new ServiceCollection();
        /// <summary>
        /// Stays null until Initialize has built it, so anything reading it earlier gets null.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// A second call adds every registration to the same collection again; for a single
        /// resolution Microsoft DI returns the last registration of a service type.
        /// </summary>
        public static T Initialize<T>()
        {
            // Index definitions go to CouchbaseLiteIndexManager before any repository service is
            // registered or resolved.
            CouchbaseLiteIndexBuilder.Build();

            IConfiguration configuration = ApplicationConfiguration.ConfigurationRoot;
            IConfigurationSection mobileAppOptionsSection = configuration.GetSection("MobileAppOptions");
            // Configure only records the binding; the section's values are read when
            // IOptions<MobileAppOptions> is first resolved from the provider.
            ServiceCollection.Configure<MobileAppOptions>(mobileAppOptionsSection);

            IConfigurationSection clientAppSection = configuration.GetSection("ClientAppOptions");
            ServiceCollection.Configure<ClientAppOptions>(clientAppSection);

            IConfigurationSection appSection = configuration.GetSection("ApplicationOptions");
            ServiceCollection.Configure<TESSALinkApplicationOptions>(appSection);

            // Set up the ApplicationOptions WorkDirectory.

            MobileAppOptions mobileAppOptions = ApplicationConfiguration.Get<MobileAppOptions>();
            // With Environment set to "Staging", the result is LocalApplicationData joined with
            // "TESSALink_Staging", so each environment keeps its own data; if Environment is null
            // the folder name is just "TESSALink_".
            ApplicationOptions.BaseWorkDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TESSALink_" + mobileAppOptions.Environment);

            // Registers the existing shared PopupNavigation.Instance, so every consumer gets that
            // same object rather than a new one.
            ServiceCollection.AddSingleton<IPopupNavigation>(PopupNavigation.Instance);
            // Registering T as a concrete singleton is what lets the final GetService call
            // construct it, with its constructor dependencies filled from everything registered
            // here.
            ServiceCollection.AddSingleton(typeof(T));
            ServiceCollection.AddHttpDomainServices();
            ServiceCollection.AddDomainServices();
            ServiceCollection.AddFrameworkServices();

            ServiceCollection.AddAuth0AuthenticationServices(configuration);
            ServiceCollection.AddCouchbaseLiteRepositoryServices(configuration);
            ServiceCollection.AddAzureBlobStorageRepositoryServices(configuration);
            ServiceCollection.AddGeolocationService();
            ServiceCollection.AddHttpRepositoryServices(configuration);

            ServiceCollection.AddSingleton<IApplicationContext, DefaultApplicationContext>();

            ServiceCollection.AddSynchronization<TESSALinkClientSynchronizationDomainService, EmptySynchronizationRepository>(configuration);
            ServiceCollection.AddJobService();

            // Derived from BaseWorkDirectory, so it must come after that value is set above.
            string tempPath = Path.Combine(ApplicationOptions.BaseWorkDirectory, "_temp");

            // CreateDirectory also creates any missing parent folders, including BaseWorkDirectory
            // itself on first run.
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            // The temp directory is created before this call because the instrumentation setup is
            // given its path.
            ServiceCollection.AddOfflineAzureApplicationInsightsInstrumentation(configuration, tempPath);
            // Transient, so each resolution gets a new DomainUnitOfWork instead of sharing one.
            ServiceCollection.AddTransient<IUnitOfWork, DomainUnitOfWork>();
            ServiceCollection.AddSingleton<IFileReplicationDomainService, FileReplicationDomainService>();
            // Remote file copies go through Azure Blob Storage, while the next line keeps local
            // file content on the file system; both are scoped.
            ServiceCollection.AddScoped<IFileReplicationRepository<File>, AzureBlobStorageRepository<File>>();
            ServiceCollection.AddScoped<PribeVio.Ignite.IFileRepository<File>, FileSystemStorageRepository<File>>();

            RegisterCouchbaseLiteRepositories();

            // Requests for IDeletableDatabase are served by the Couchbase Lite repository for
            // Asset.
            ServiceCollection.AddScoped<IDeletableDatabase, CouchbaseLiteRepository<Asset>>();

            ServiceCollection.AddSingleton<IMessageConsumer, MessageConsumer>();
            ServiceCollection.AddSingleton<IMessageSender, MessageSender>();

            ServiceCollection.AddSingleton<IHttpRepository, HttpRepository>();
            // Job, CustomReport, ServerBranch and DatabaseSnapshot get DummyRepository
            // implementations, so services depending on IRepository<T> for these types can still
            // be constructed.
            ServiceCollection.AddTransient<IRepository<Job>, DummyRepository<Job>>();
            ServiceCollection.AddTransient<IRepository<CustomReport>, DummyRepository<CustomReport>>();
            ServiceCollection.AddTransient<IRepository<ServerBranch>, DummyRepository<ServerBranch>>();
            ServiceCollection.AddTransient<IRepository<DatabaseSnapshot>, DummyRepository<DatabaseSnapshot>>();
            // If AddSynchronization above also registers ISynchronizationRepository, a single
            // resolution returns this later CouchbaseLiteSynchronizationRepository registration.
            ServiceCollection.AddTransient<ISynchronizationRepository, CouchbaseLiteSynchronizationRepository>();

            ServiceCollection.AddDependencyInjectionProxy();
            // Microsoft DI copies the descriptors when it builds the provider, so registrations
            // added after this line never reach ServiceProvider.
            ServiceProvider = ServiceCollection.BuildServiceProvider();
            // GetService returns null when no ILoggerFactory is registered, in which case
            // ApplicationLogging receives null.
            ApplicationLogging.LoggerFactory = ServiceProvider.GetService<ILoggerFactory>();

            // Resolving T constructs it on first request; it throws if any of its constructor
            // dependencies has no registration.
            return (T)ServiceProvider.GetService(typeof(T));
        }

        /// <summary>
        /// Public so it can be called outside Initialize, but it only reaches the provider if it
        /// runs before BuildServiceProvider.
        /// </summary>
        public static void RegisterCouchbaseLiteRepositories()
        {
            ServiceCollection.AddCouchbaseLiteRepository<AddOn>();
            // The second type argument supplies a projection type for Asset, as it does for
            // AssetTemplate, Form, Tenant and Change below.
            ServiceCollection.AddCouchbaseLiteRepository<Asset, AssetProjection>();
            ServiceCollection.AddCouchbaseLiteRepository<AssetLocationHistory>();
            ServiceCollection.AddCouchbaseLiteRepository<AssetList>();
            ServiceCollection.AddCouchbaseLiteRepository<AssetTemplate, AssetTemplateProjection>();
            ServiceCollection.AddCouchbaseLiteRepository<AttachmentLabel>();
            ServiceCollection.AddCouchbaseLiteRepository<Attribute>();
            ServiceCollection.AddCouchbaseLiteRepository<Category>();
            ServiceCollection.AddCouchbaseLiteRepository<CustomStatus>();
            ServiceCollection.AddCouchbaseLiteRepository<Document>();
            ServiceCollection.AddCouchbaseLiteRepository<EcoCircle>();
            ServiceCollection.AddCouchbaseLiteRepository<Form, FormProjection>();
            ServiceCollection.AddCouchbaseLiteRepository<FormTemplate>();
            ServiceCollection.AddCouchbaseLiteRepository<FormType>();
            ServiceCollection.AddCouchbaseLiteRepository<License>();
            ServiceCollection.AddCouchbaseLiteRepository<Location>();
            ServiceCollection.AddCouchbaseLiteRepository<Manufacturer>();
            ServiceCollection.AddCouchbaseLiteRepository<Metric>();
            ServiceCollection.AddCouchbaseLiteRepository<MyJob>();
            ServiceCollection.AddCouchbaseLiteRepository<MyJobTask>();
            ServiceCollection.AddCouchbaseLiteRepository<Reorder>();
            ServiceCollection.AddCouchbaseLiteRepository<ReorderContact>();
            ServiceCollection.AddCouchbaseLiteRepository<ReportOption>();
            ServiceCollection.AddCouchbaseLiteRepository<Role>();
            ServiceCollection.AddCouchbaseLiteRepository<ScheduledReport>();
            ServiceCollection.AddCouchbaseLiteRepository<Tag>();
            ServiceCollection.AddCouchbaseLiteRepository<Tenant, TenantProjection>();
            ServiceCollection.AddCouchbaseLiteRepository<TenantPreferences>();
            ServiceCollection.AddCouchbaseLiteRepository<Theme>();
            ServiceCollection.AddCouchbaseLiteRepository<User>();
            ServiceCollection.AddCouchbaseLiteRepository<UserPreferences>();
            ServiceCollection.AddCouchbaseLiteRepository<Workflow>();
            ServiceCollection.AddCouchbaseLiteRepository<WorkflowTemplate>();
            ServiceCollection.AddCouchbaseLiteRepository<ListState>();
            ServiceCollection.AddCouchbaseLiteRepository<ClientBranch>();
            ServiceCollection.AddCouchbaseLiteRepository<Change, ChangeProjection>();
            ServiceCollection.AddCouchbaseLiteRepository<SyncOptions>();
            ServiceCollection.AddCouchbaseLiteRepository<CertCheckFlag>();
            ServiceCollection.AddCouchbaseLiteRepository<Dashboard>();
            ServiceCollection.AddCouchbaseLiteRepository<DashboardResult>();
            ServiceCollection.AddCouchbaseLiteRepository<ExportedFile>();
            ServiceCollection.AddCouchbaseLiteRepository<ScheduledExport>();
            ServiceCollection.AddCouchbaseLiteRepository<UnknownAsset>();
            ServiceCollection.AddCouchbaseLiteRepository<AssetCheckInOut>();
            ServiceCollection.AddCouchbaseLiteRepository<HoseString>();
            ServiceCollection.AddCouchbaseLiteRepository<Pallet>();
            ServiceCollection.AddCouchbaseLiteRepository<WorkOrder>();
        }

        /// <summary>
        /// Each call adds one scoped mapping to the shared collection; the constraints require
        /// TImplementation to implement TInterface.
        /// </summary>
        public static void RegisterScopedType<TInterface, TImplementation>() 
            where TInterface : class 
            where TImplementation : class, TInterface
        {
            ServiceCollection.AddScoped<TInterface, TImplementation>();
        }

        public static void RegisterSingletonInstance<TInterface, TImplementation>(TImplementation implementationInstance)
            where TInterface: class
            where TImplementation: class, TInterface
        {
            // The instance given here is returned for every resolution; Microsoft DI does not
            // dispose instances registered this way when the provider is disposed.
            ServiceCollection.AddSingleton<TInterface>(implementationInstance);
        }

        public static void RegisterSingletonType<TInterface, TImplementation>()
            where TInterface: class
            where TImplementation: class, TInterface
        {
            // The provider creates one TImplementation on first request and reuses it.
            ServiceCollection.AddSingleton<TInterface, TImplementation>();
        }
    }
}
