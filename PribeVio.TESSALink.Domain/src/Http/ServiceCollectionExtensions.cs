/*
 * Registers the HTTP-backed implementation of each domain service interface in a dependency
 * injection container, so code that asks for an interface gets a client that forwards to the
 * remote web API. All 36 registrations are transient. The method returns the same collection so it
 * can be chained with other Add calls during startup. It has to run before the service provider is
 * built, because a provider does not see registrations added after it was built.
 */
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Services.EmailService;
using PribeVio.TESSALink.Domain.Http.Reports.CertPlan.MyJobSymmary;
using PribeVio.TESSALink.Domain.Http.Reports.Safety.TestbenchCertificate;
using PribeVio.TESSALink.Domain.Reports.CertPlan.MyJobSymmary;
using PribeVio.TESSALink.Domain.Reports.Safety.TestbenchCertificate;
using PribeVio.TESSALink.Domain.Themes;

namespace PribeVio.TESSALink.Domain.Http
{
    using Microsoft.Extensions.DependencyInjection;

    /// <summary>
    /// Static because C# extension methods must be declared in a static class.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Calling this more than once adds a second descriptor per interface. With the standard
        /// container, a single resolution takes the last one, while resolving an IEnumerable of the
        /// interface returns every copy.
        /// </summary>
        public static IServiceCollection AddHttpDomainServices(this IServiceCollection serviceCollection)
        {
            // Transient means a fresh instance on each resolution. For the pallet and reorder
            // services, each instance therefore fixes its base URL from the current user at the
            // moment it is resolved.
            serviceCollection.AddTransient<IAssetDomainService, AssetHttpDomainService>();
            serviceCollection.AddTransient<IAssetListDomainService, AssetListHttpDomainService>();
            serviceCollection.AddTransient<IAssetCheckInOutDomainService, AssetCheckInOutHttpDomainService>();
            serviceCollection.AddTransient<IAssetLocationHistoryDomainService, AssetLocationHistoryHttpDomainService>();
            serviceCollection.AddTransient<IAssetTemplateDomainService, AssetTemplateHttpDomainService>();
            serviceCollection.AddTransient<IAttachmentLabelDomainService, AttachmentLabelHttpDomainService>();
            serviceCollection.AddTransient<IAttributeDomainService, AttributeHttpDomainService>();
            serviceCollection.AddTransient<ICategoryDomainService, CategoryHttpDomainService>();
            serviceCollection.AddTransient<ICustomStatusDomainService, CustomStatusHttpDomainService>();
            serviceCollection.AddTransient<IEcoCircleDomainService, EcoCircleHttpDomainService>();
            serviceCollection.AddTransient<IFileDomainService, FileHttpDomainService>();
            serviceCollection.AddTransient<IFormDomainService, FormHttpDomainService>();
            serviceCollection.AddTransient<IFormTemplateDomainService, FormTemplateHttpDomainService>();
            serviceCollection.AddTransient<IFormTypeDomainService, FormTypeHttpDomainService>();
            serviceCollection.AddTransient<IHoseSTSTimerDomainService, HoseSTSTimerHttpDomainService>();
            serviceCollection.AddTransient<IJobDomainService, JobHttpDomainService>();
            serviceCollection.AddTransient<ILicenseDomainService, LicenseHttpDomainService>();
            serviceCollection.AddTransient<ILocationDomainService, LocationHttpDomainService>();
            serviceCollection.AddTransient<IManufacturerDomainService, ManufacturerHttpDomainService>();
            // The reorder implementation is named ReorderDomainHttpService, with Http after
            // Domain, unlike the other names in this list.
            serviceCollection.AddTransient<IReorderDomainService, ReorderDomainHttpService>();
            serviceCollection.AddTransient<IReorderContactDomainService, ReorderContactHttpDomainService>();
            serviceCollection.AddTransient<ITagDomainService, TagHttpDomainService>();
            serviceCollection.AddTransient<ITenantDomainService, TenantHttpDomainService>();
            serviceCollection.AddTransient<ITenantPreferencesDomainService, TenantPreferencesHttpDomainService>();
            serviceCollection.AddTransient<IThemeDomainService, ThemeHttpDomainService>();
            serviceCollection.AddTransient<IUserDomainService, UserHttpDomainService>();
            serviceCollection.AddTransient<IUserPreferencesDomainService, UserPreferencesHttpDomainService>();
            serviceCollection.AddTransient<IWorkflowDomainService, WorkflowHttpDomainService>();
            serviceCollection.AddTransient<IWorkflowTemplateDomainService, WorkflowTemplateHttpDomainService>();
            serviceCollection.AddTransient<ICertificateDomainService, CertificateHttpDomainService>();
            serviceCollection.AddTransient<ICertMapDomainService, CertMapHttpDomainService>();
            serviceCollection.AddTransient<IMyJobSymmaryReportDomainService, MyJobSymmaryReportHttpDomainService>();
            serviceCollection.AddTransient<IPalletDomainService, PalletHttpDomainService>();
            serviceCollection.AddTransient<IWorkOrderDomainService, WorkOrderHttpDomainService>();
            serviceCollection.AddTransient<ITestbenchCertReportDomainService, TestbenchCertReportHttpDomainService>();
            serviceCollection.AddTransient<IEmailDomainService, EmailHttpDomainService>();

            // Returning the argument lets startup code chain further registrations onto the same
            // call.
            return serviceCollection;
        }
    }
}
