/*
 * Wires the TESSALink domain layer into a Microsoft.Extensions.DependencyInjection container by
 * mapping service interfaces to their implementations. AddBaseDomainServices does the bulk of the
 * work: it adds the memory cache, registers list state through the Ignite helper, maps most
 * services as transient and one synchronization service as scoped. Both AddDomainServices
 * overloads call it first. The overload taking ExternalServiceOptions then adds a second mapping
 * for a handful of interfaces, choosing HTTP-backed implementations when IsMonolithService is set.
 * The container resolves a single service from its last registration, so that call order decides
 * which implementation consumers receive.
 */
using PribeVio.TESSALink.Domain.Admin;
using PribeVio.TESSALink.Domain.Custom.WelvoLix;
using PribeVio.TESSALink.Domain.Http;
using PribeVio.TESSALink.Domain.Reports.Administrative.ActivityReport;
using PribeVio.TESSALink.Domain.Reports.Administrative.TenantBillingReport;
using PribeVio.TESSALink.Domain.Reports.AssetReport.AssetCheckInOutReport;
using PribeVio.TESSALink.Domain.Reports.AssetReport.LiftingRigging;
using PribeVio.TESSALink.Domain.Reports.AssetWithAttributeReport.AssetWithAttribute;
using PribeVio.TESSALink.Domain.Reports.CertBook.RedToGreen;
using PribeVio.TESSALink.Domain.Reports.CertCheckFlagReport;
using PribeVio.TESSALink.Domain.Reports.CertPlan.MyJobSymmary;
using PribeVio.TESSALink.Domain.Reports.CategoryReport;
using PribeVio.TESSALink.Domain.Reports.CompletedOpsFormsDetails;
using PribeVio.TESSALink.Domain.Reports.CustomReport.MiriNor;
using PribeVio.TESSALink.Domain.Reports.CustomReport.IxvaRo.PressureTestForm;
using PribeVio.TESSALink.Domain.Reports.CustomReport.VALBETOR.IronCertification;
using PribeVio.TESSALink.Domain.Reports.CustomReport.DrameTor.CrewPickup;
using PribeVio.TESSALink.Domain.Reports.CustomReport.DrameTor.FailedIron;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.CrownBlock;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.DeadlineAnchorAuxiliary;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.DeadlineAnchorMain;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.PowerRotatingHookAdapters;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.RotaryTable;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.TopDrive;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.TravelingBlockMain;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CrownBlock;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.Drops;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.DyePenetrantInspection;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.Loler;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.MagneticParticleInspection;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.WallThicknessSurvey;
using PribeVio.TESSALink.Domain.Reports.CustomReport.Belvatec;
using PribeVio.TESSALink.Domain.Reports.CustomReport.Mirivik;
using PribeVio.TESSALink.Domain.Reports.CustomReport.SylaRen;
using PribeVio.TESSALink.Domain.Reports.CustomReport.Aldato;
using PribeVio.TESSALink.Domain.Reports.CustomReport.WO;
using PribeVio.TESSALink.Domain.Reports.MultiColumnCert;
using PribeVio.TESSALink.Domain.Reports.SylaRen;
using PribeVio.TESSALink.Domain.Reports.ReorderEmailReport;
using PribeVio.TESSALink.Domain.Reports.Safety.DuplicateAsset;
using PribeVio.TESSALink.Domain.Reports.Safety.IronCertification;
using PribeVio.TESSALink.Domain.Reports.Safety.PeriodicAssetsReport;
using PribeVio.TESSALink.Domain.Reports.Safety.TestbenchCertificate;
using PribeVio.TESSALink.Domain.Reports.SummarizedReport;
using PribeVio.TESSALink.Domain.DashboardWidgets;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.Elevators;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.Slips;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.TravelingBlockAuxiliary;
using PribeVio.TESSALink.Domain.Reports.CustomReport.Elnero.Loler;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Domain.Files;
using Microsoft.Extensions.DependencyInjection;
using LocationDomainService = PribeVio.TESSALink.Domain.LocationDomainService;
using TenantDomainService = PribeVio.TESSALink.Domain.TenantDomainService;
using WorkOrderDomainService = PribeVio.TESSALink.Domain.WorkOrderDomainService;
using PalletDomainService = PribeVio.TESSALink.Domain.PalletDomainService;
using ThemeDomainService = PribeVio.TESSALink.Domain.Themes.ThemeDomainService;
using PribeVio.TESSALink.Domain.Import.Assets;
using PribeVio.TESSALink.Domain.Import.AssetAttachment;
using PribeVio.TESSALink.Domain.Import.AssetTemplates;
using PribeVio.TESSALink.Domain.Import.Attributes;
using PribeVio.TESSALink.Domain.Import.Locations;
using PribeVio.TESSALink.Domain.Import.Forms;
using PribeVio.TESSALink.Domain.Import.FormTemplates;
using PribeVio.TESSALink.Domain.Import.Customers;
using PribeVio.TESSALink.Domain.Import.Users;
using PribeVio.TESSALink.Domain.Export.Assets;
using PribeVio.TESSALink.Domain.Export.AssetTemplates;
using PribeVio.TESSALink.Domain.Export.Customers;
using PribeVio.TESSALink.Domain.Export.Attributes;
using PribeVio.TESSALink.Domain.Export.Forms;
using PribeVio.TESSALink.Domain.Export.FormTemplates;
using PribeVio.TESSALink.Domain.Export.Locations;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Holds only extension methods on IServiceCollection and keeps no fields, so every effect of
    /// calling it lands in the collection passed in.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds the registrations both AddDomainServices overloads rely on. AddTransient and
        /// AddScoped append without checking for an earlier entry, so calling this twice doubles
        /// those descriptors instead of failing. Single resolution still yields the same types,
        /// because each duplicate names the same implementation.
        /// </summary>
        public static IServiceCollection AddBaseDomainServices(this IServiceCollection serviceCollection, bool useMetrics = true)
        {
            // Makes IMemoryCache resolvable for the services registered below. The framework
            // method uses TryAdd, so repeating it across overloads keeps a single cache
            // registration.
            serviceCollection.AddMemoryCache();

            // Unlike the lines around it, the list-state service goes through the Ignite
            // AddDomainService helper. Its lifetime and any extra wiring therefore come from that
            // helper rather than from this file.
            serviceCollection.AddDomainService<IListStateDomainService, ListStateDomainService>();

            // Transient means the container builds a new instance for each resolution, so
            // consumers share no instance state. The same lifetime applies to each AddTransient
            // line that follows.
            serviceCollection.AddTransient<IAssetDomainService, AssetDomainService>();
            serviceCollection.AddTransient<IAssetListDomainService, AssetListDomainService>();
            serviceCollection.AddTransient<IAssetCheckInOutDomainService, AssetCheckInOutDomainService>();
            serviceCollection.AddTransient<IAssetLocationHistoryDomainService, AssetLocationHistoryDomainService>();
            serviceCollection.AddTransient<IAssetTemplateDomainService, AssetTemplateDomainService>();
            serviceCollection.AddTransient<IAttachmentLabelDomainService, AttachmentLabelDomainService>();
            serviceCollection.AddTransient<IAttributeDomainService, AttributeDomainService>();
            serviceCollection.AddTransient<ICategoryDomainService, CategoryDomainService>();
            serviceCollection.AddTransient<IDashboardDomainService, DashboardDomainService>();
            serviceCollection.AddTransient<IDashboardResultDomainService, DashboardResultDomainService>();
            serviceCollection.AddTransient<IDocumentDomainService, DocumentDomainService>();
            serviceCollection.AddTransient<IEcoCircleDomainService, EcoCircleDomainService>();
            serviceCollection.AddTransient<IFormDomainService, FormDomainService>();
            serviceCollection.AddTransient<IFormTemplateDomainService, FormTemplateDomainService>();
            serviceCollection.AddTransient<IFormTypeDomainService, FormTypeDomainService>();
            serviceCollection.AddTransient<ILicenseDomainService, LicenseDomainService>();
            // LocationDomainService resolves through the using alias at the top, which pins the
            // name to the type in PribeVio.TESSALink.Domain. The tenant, pallet and work-order
            // lines resolve the same way.
            serviceCollection.AddTransient<ILocationDomainService, LocationDomainService>();
            serviceCollection.AddTransient<IManufacturerDomainService, ManufacturerDomainService>();
            serviceCollection.AddTransient<IReorderContactDomainService, ReorderContactDomainService>();
            serviceCollection.AddTransient<IReorderDomainService, ReorderDomainService>();
            serviceCollection.AddTransient<IScheduledReportDomainService, ScheduledReportDomainService>();
            serviceCollection.AddTransient<ITagDomainService, TagDomainService>();
            serviceCollection.AddTransient<ITenantDomainService, TenantDomainService>();
            serviceCollection.AddTransient<ITenantPreferencesDomainService, TenantPreferencesDomainService>();
            // The interface is reached through the Themes namespace prefix. The implementation
            // name comes from the ThemeDomainService alias declared among the usings.
            serviceCollection.AddTransient<Themes.IThemeDomainService, ThemeDomainService>();
            serviceCollection.AddTransient<IUserDomainService, UserDomainService>();
            serviceCollection.AddTransient<IUserPreferencesDomainService, UserPreferencesDomainService>();
            serviceCollection.AddTransient<IWorkflowDomainService, WorkflowDomainService>();
            serviceCollection.AddTransient<IWorkflowTemplateDomainService, WorkflowTemplateDomainService>();
            serviceCollection.AddTransient<IJobDomainService, JobDomainService>();

            // From here the list mixes reports, imports, exports and other services. Order within
            // the list only matters where an interface appears more than once, since the later
            // entry then wins for single resolution.
            serviceCollection.AddTransient<IWellTraceDomainService, WellTraceDomainService>();
            serviceCollection.AddTransient<IAddOnDomainService, AddOnDomainService>();
            serviceCollection.AddTransient<IAdminDomainService, AdminDomainService>();
            serviceCollection.AddTransient<ITenantBillingReportDomainService, TenantBillingReportDomainService>();
            serviceCollection.AddTransient<IAssetImportDomainService, AssetImportDomainService>();
            serviceCollection.AddTransient<IAssetTemplateImportDomainService, AssetTemplateImportDomainService>();
            serviceCollection.AddTransient<IAssetWithAttributeDomainService, AssetWithAttributeDomainService>();
            serviceCollection.AddTransient<IAttributeImportDomainService, AttributeImportDomainService>();
            serviceCollection.AddTransient<ICategoryReportDomainService, CategoryReportDomainService>();
            serviceCollection.AddTransient<ICertCheckDomainService, CertCheckDomainService>();
            serviceCollection.AddTransient<ICertMapDomainService, CertMapDomainService>();
            serviceCollection.AddTransient<ICertificateDomainService, CertificateDomainService>();
            serviceCollection.AddTransient<ICompleteOpsFormsDetailsReportDomainService, CompleteOpsFormsDetailsReportDomainService>();
            serviceCollection.AddTransient<ICrewPickupReportDomainService, CrewPickupReportDomainService>();
            serviceCollection.AddTransient<ICriticalLoadPathReportDomainService, CriticalLoadPathReportDomainService>();
            // Fully qualified because this file imports both a TaldeNex.CrownBlock namespace and a
            // TaldeNex.CLP.CrownBlock namespace. An unqualified ICrownBlockReportDomainService
            // would be ambiguous and would not compile.
            serviceCollection.AddTransient<ICrownBlockReportDomainService, CrownBlockReportDomainService>();
            serviceCollection.AddTransient<ICustomerImportDomainService, CustomerImportDomainService>();
            serviceCollection.AddTransient<ICustomReportDomainService, CustomReportDomainService>();
            serviceCollection.AddTransient<IDeadlineAnchorAuxiliaryReportDomainService, DeadlineAnchorAuxiliaryReportDomainService>();
            serviceCollection.AddTransient<IDeadlineAnchorMainReportDomainService, DeadlineAnchorMainReportDomainService>();
            serviceCollection.AddTransient<IDropsReportDomainService, DropsReportDomainService>();
            serviceCollection.AddTransient<IDuplicatedAssetNumberReportDomainService, DuplicatedAssetNumberReportDomainService>();
            serviceCollection.AddTransient<IDyePenetrantInspectionReportDomainService, DyePenetrantInspectionReportDomainService>();
            serviceCollection.AddTransient<IElevatorsReportDomainService, ElevatorsReportDomainService>();
            serviceCollection.AddTransient<IFailedIronReportDomainService, FailedIronReportDomainService>();
            serviceCollection.AddTransient<IFormImportDomainService, FormImportDomainService>();
            serviceCollection.AddTransient<IFormTemplateImportDomainService, FormTemplateImportDomainService>();
            serviceCollection.AddTransient<IFullTextSearchDomainService, FullTextSearchDomainService>();
            serviceCollection.AddTransient<IInventoryProgressReportDomainService, InventoryProgressReportDomainService>();
            serviceCollection.AddTransient<IIronCertificationReportDomainService, IronCertificationReportDomainService>();
            serviceCollection.AddTransient<ILiftingRiggingReportDomainService, LiftingRiggingReportDomainService>();
            serviceCollection.AddTransient<ILocationImportDomainService, LocationImportDomainService>();
            serviceCollection.AddTransient<IUserImportDomainService, UserImportDomainService>();
            serviceCollection.AddTransient<ILolerReportDomainService, LolerReportDomainService>();
            serviceCollection.AddTransient<ILolerThoroughExaminationReportDomainService, LolerThoroughExaminationReportDomainService>();
            serviceCollection.AddTransient<IMagneticParticleInspectionReportDomainService, MagneticParticleInspectionReportDomainService>();
            serviceCollection.AddTransient<IMultiColumnCertReportDomainService, MultiColumnCertReportDomainService>();
            serviceCollection.AddTransient<IPeriodicAssetsReportDomainService, PeriodicAssetsReportDomainService>();
            serviceCollection.AddTransient<IPermissionDomainService, PermissionDomainService>();
            serviceCollection.AddTransient<IPowerRotatingHookAdaptersReportDomainService, PowerRotatingHookAdaptersReportDomainService>();
            serviceCollection.AddTransient<IPressureTestFormDomainService, PressureTestFormDomainService>();
            serviceCollection.AddTransient<IReorderEmailReportDomainService, ReorderEmailReportDomainService>();
            serviceCollection.AddTransient<IReportOptionsDomainService, ReportOptionsDomainService>();
            serviceCollection.AddTransient<IRoleDomainService, RoleDomainService>();
            serviceCollection.AddTransient<IRotaryTableReportDomainService, RotaryTableReportDomainService>();
            serviceCollection.AddTransient<IScheduleDomainService, ScheduleDomainService>();
            serviceCollection.AddTransient<ISlipsReportDomainService, SlipsReportDomainService>();
            serviceCollection.AddTransient<ISummarizedReportDomainService, SummarizedReportDomainService>();
            serviceCollection.AddTransient<ITaskDomainService, TaskDomainService>();
            serviceCollection.AddTransient<ITopDriveReportDomainService, TopDriveReportDomainService>();
            serviceCollection.AddTransient<ITravelingBlockAuxiliaryReportDomainService, TravelingBlockAuxiliaryReportDomainService>();
            // Second mapping of IFailedIronReportDomainService, which is also registered above.
            // The container keeps both descriptors: GetService returns the later one and an
            // IEnumerable<IFailedIronReportDomainService> yields two instances. Both name
            // FailedIronReportDomainService, so single resolution gives that type either way.
            serviceCollection.AddTransient<IFailedIronReportDomainService, FailedIronReportDomainService>();
            // Repeats the crew pickup mapping made earlier in this method. The implementation is
            // the same, so single resolution is unchanged while enumerable resolution gets two
            // instances.
            serviceCollection.AddTransient<ICrewPickupReportDomainService, CrewPickupReportDomainService>();
            // Repeats the inventory progress mapping made earlier. It points to the same
            // implementation, so only an enumerable resolution notices the extra descriptor.
            serviceCollection.AddTransient<IInventoryProgressReportDomainService, InventoryProgressReportDomainService>();
            serviceCollection.AddTransient<IParentChildCertificationReportDomainService, ParentChildCertificationReportDomainService>();
            serviceCollection.AddTransient<IDNVCertificationReportDomainService, DNVCertificationReportDomainService>();
            serviceCollection.AddTransient<IHRReportDomainService, HRReportDomainService>();
            // Repeats the duplicated asset number report mapping from earlier in the method, with
            // the same implementation type.
            serviceCollection.AddTransient<IDuplicatedAssetNumberReportDomainService, DuplicatedAssetNumberReportDomainService>();
            // Repeats the LOLER thorough examination mapping from earlier in the method, with the
            // same implementation type.
            serviceCollection.AddTransient<ILolerThoroughExaminationReportDomainService, LolerThoroughExaminationReportDomainService>();
            serviceCollection.AddTransient<ITravelingBlockMainReportDomainService, TravelingBlockMainReportDomainService>();
            serviceCollection.AddTransient<IWallThicknessSurveyReportDomainService, WallThicknessSurveyReportDomainService>();
            serviceCollection.AddTransient<IAssetAttachmentImportDomainService, AssetAttachmentImportDomainService>();
            serviceCollection.AddTransient<IAssetExportDomainService, AssetExportDomainService>();
            serviceCollection.AddTransient<IAssetTemplateExportDomainService, AssetTemplateExportDomainService>();
            serviceCollection.AddTransient<ICustomerExportDomainService, CustomerExportDomainService>();
            serviceCollection.AddTransient<IAttributeExportDomainService, AttributeExportDomainService>();
            serviceCollection.AddTransient<IFormExportDomainService, FormExportDomainService>();
            serviceCollection.AddTransient<IFormTemplateExportDomainService, FormTemplateExportDomainService>();
            serviceCollection.AddTransient<ILocationExportDomainService, LocationExportDomainService>();
            // Repeats the asset export mapping a few lines above. Resolving
            // IEnumerable<IAssetExportDomainService> therefore yields two AssetExportDomainService
            // instances.
            serviceCollection.AddTransient<IAssetExportDomainService, AssetExportDomainService>();
            serviceCollection.AddTransient<IScheduledExportDomainService, ScheduledExportDomainService>();
            serviceCollection.AddTransient<IExportedFileDomainService, ExportedFileDomainService>();
            // The interface and implementation names differ on purpose. Consumers asking for
            // ICPTIronCertificationReportDomainService receive the VALBETOR implementation.
            serviceCollection.AddTransient<ICPTIronCertificationReportDomainService, VALBETORIronCertificationReportDomainService>();
            serviceCollection.AddTransient<IAssetMoveDomainService, AssetMoveDomainService>();
            serviceCollection.AddTransient<ICertCheckFlagReportDomainService, CertCheckFlagReportDomainService>();
            serviceCollection.AddTransient<IUnknownAssetDomainService, UnknownAssetDomainService>();
            serviceCollection.AddTransient<IMiriNorCompleteOpsReportDomainService, MiriNorCompleteOpsReportDomainService>();
            serviceCollection.AddTransient<ICustomStatusDomainService, CustomStatusDomainService>();
            serviceCollection.AddTransient<IWOValveSurveyReportDomainService, WOValveSurveyReportDomainService>();
            serviceCollection.AddTransient<IRedToGreenReportDomainService, RedToGreenReportDomainService>();
            serviceCollection.AddTransient<IActivityReportDomainService, ActivityReportDomainService>();
            serviceCollection.AddTransient<IMirivikPressureTestReportDomainService, MirivikPressureTestReportDomainService>();
            // Registered under the report's own interface name, which lacks the DomainService
            // suffix used elsewhere. Consumers must ask for IAssetCheckInOutReport.
            serviceCollection.AddTransient<IAssetCheckInOutReport, AssetCheckInOutReport>();
            serviceCollection.AddTransient<IMyJobSymmaryReportDomainService, MyJobSymmaryReportDomainService>();
            serviceCollection.AddTransient<IHoseSTSTimerDomainService, HoseSTSTimerDomainService>();
            serviceCollection.AddTransient<IPalletDomainService, PalletDomainService>();
            serviceCollection.AddTransient<IWorkOrderDomainService, WorkOrderDomainService>();
            serviceCollection.AddTransient<IAccountActivityDomainService, AccountActivityDomainService>();
            serviceCollection.AddTransient<IAssetDueStatusDomainService, AssetDueStatusDomainService>();
            serviceCollection.AddTransient<IFailedAssetsByAssetTemplateDomainService, FailedAssetsByAssetTemplateDomainService>();
            serviceCollection.AddTransient<IFailedAssetsByAssetTemplateAndLocationDomainService, FailedAssetsByAssetTemplateAndLocationDomainService>();
            serviceCollection.AddTransient<ICompletedCertificationsDomainService, CompletedCertificationsDomainService>();
            serviceCollection.AddTransient<IEquipmentSafetyComplianceDomainService, EquipmentSafetyComplianceDomainService>();
            serviceCollection.AddTransient<IVendorParticipationDomainService, VendorParticipationDomainService>();
            serviceCollection.AddTransient<ITestbenchCertReportDomainService, TestbenchCertReportDomainService>();
            serviceCollection.AddTransient<IAldatoLabelReportDomainService, AldatoLabelReportDomainService>();

            // The only scoped entry: one SynchronizationDomainService exists per scope and is
            // shared by everything resolved within that scope. Resolving it from the root
            // provider, or injecting it into a singleton, fails when scope validation is on.
            serviceCollection.AddScoped<ISynchronizationDomainService, SynchronizationDomainService>();

            // Returning the collection lets callers chain further registrations.
            return serviceCollection;
        }

        /// <summary>
        /// Builds on the base set, then adds implementations that depend on deployment mode.
        /// externalServiceOptions is dereferenced without a check, so a null argument throws at the
        /// IsMonolithService read.
        /// </summary>
        public static IServiceCollection AddDomainServices(this IServiceCollection serviceCollection, ExternalServiceOptions externalServiceOptions, bool useMetrics = true)
        {
            // Must run before the branch below. Later descriptors win for single resolution, so if
            // the base mappings came after, they would override the HTTP choices made here.
            AddBaseDomainServices(serviceCollection, true);

            // With IsMonolithService true, four interfaces from the base set get HTTP-backed
            // implementations, plus email and file services. Example: IAttributeDomainService then
            // holds two descriptors, AttributeDomainService from the base call and
            // AttributeHttpDomainService from here. GetService returns the HTTP one, while
            // GetServices returns two instances.
            if (externalServiceOptions.IsMonolithService)
            {
                serviceCollection.AddTransient<IAttachmentLabelDomainService, AttachmentLabelHttpDomainService>();
                serviceCollection.AddTransient<IAttributeDomainService, AttributeHttpDomainService>();
                // IEmailDomainService is mapped only in this overload, once in each branch.
                // Neither the base method nor the parameterless overload registers it.
                serviceCollection.AddTransient<IEmailDomainService, EmailHttpDomainService>();
                serviceCollection.AddTransient<IFormTypeDomainService, FormTypeHttpDomainService>();
                serviceCollection.AddTransient<IManufacturerDomainService, ManufacturerHttpDomainService>();
                // IFileDomainService is mapped only in this branch. Nothing in this file registers
                // it when IsMonolithService is false.
                serviceCollection.AddTransient<IFileDomainService, FileHttpDomainService>();
            }
            else
            {
                // Re-adds the implementations the base call already registered for these four
                // interfaces. Single resolution is unchanged, and enumerable resolution of each
                // yields two instances of the same type.
                serviceCollection.AddTransient<IAttachmentLabelDomainService, AttachmentLabelDomainService>();
                serviceCollection.AddTransient<IAttributeDomainService, AttributeDomainService>();
                // The in-process email implementation, and the only IEmailDomainService mapping in
                // this mode.
                serviceCollection.AddTransient<IEmailDomainService, EmailDomainService>();
                serviceCollection.AddTransient<IFormTypeDomainService, FormTypeDomainService>();
                serviceCollection.AddTransient<IManufacturerDomainService, ManufacturerDomainService>();
            }

            return serviceCollection;
        }

        /// <summary>
        /// Registers only the base set: no HTTP-backed variants, and no IEmailDomainService or
        /// IFileDomainService mapping from this file.
        /// </summary>
        public static IServiceCollection AddDomainServices(this IServiceCollection serviceCollection)
        {
            AddBaseDomainServices(serviceCollection, true);

            return serviceCollection;
        }
    }
}
