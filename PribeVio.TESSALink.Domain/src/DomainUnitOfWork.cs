/*
 * Builds the unit of work the domain layer uses to reach each entity repository and to commit its
 * writes. The constructor passes the context, file, branch and change repositories, service
 * provider, message sender and instrumentation to SynchronizationUnitOfWork. It then files each
 * injected repository in the shared Repositories map under its entity type, and assigns the
 * authentication repository to its own property. Next, each Repository in the map that has no
 * owner yet is tied to this instance. Complete saves the shared repository context in one call.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Messaging;
using PribeVio.Ignite.Synchronization;
using PribeVio.TESSALink.Model.AddOns;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.AssetLists;
using PribeVio.TESSALink.Model.AssetLocationHistories;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Categories;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.CustomReports;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Dashboards;
using PribeVio.TESSALink.Model.Documents;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Export;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.HoseStrings;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Licenses;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Pallets;
using PribeVio.TESSALink.Model.ReorderContacts;
using PribeVio.TESSALink.Model.Reorders;
using PribeVio.TESSALink.Model.ReportOptions;
using PribeVio.TESSALink.Model.Roles;
using PribeVio.TESSALink.Model.ScheduledExports;
using PribeVio.TESSALink.Model.ScheduledReports;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.UnknownAssets;
using PribeVio.TESSALink.Model.UserPreferences;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.Model.WorkOrders;
using PribeVio.TESSALink.WebApi.Messages;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Concurrent;
using System.Linq;
using ListStates = PribeVio.TESSALink.Model.ListStates.ListState;


namespace PribeVio.TESSALink.Domain
{
	//  Abstraction of one data access
	public class DomainUnitOfWork : SynchronizationUnitOfWork
	{
		/// <summary>
		/// Kept so that Complete can save it; the base constructor also receives this same context.
		/// </summary>
		private readonly IRepositoryContext _repositoryContext;
		/// <summary>
		/// Built by dependency injection, with each parameter one registered service. Of the
		/// repositories, only the file, server branch, client branch and change ones also go to the
		/// base constructor. The authentication repository is kept outside the map.
		/// </summary>
		public DomainUnitOfWork(
			IOptions<ApplicationOptions> applicationOptions,
			IRepositoryContext repositoryContext,
			IFileRepository<Ignite.Domain.Files.File> fileRepository,
			IHttpRepository authenticationRepository,
			IRepository<AddOn> addOnRepository,
			IRepository<Asset, AssetProjection> assetRepository,
			IRepository<AssetCheckInOut> assetCheckInOutRepository,
			IRepository<AssetList> assetListRepository,
			IRepository<AssetLocationHistory> assetLocationHistoryRepository,
			IRepository<AssetTemplate, AssetTemplateProjection> assetTemplateRepository,
			IRepository<AttachmentLabel> attachmentLabelRepository,
			IRepository<Model.Attributes.Attribute> attributeRepository,
			IRepository<Category> categoryRepository,
			IRepository<CertCheckFlag> certCheckFlagRepository,
			IRepository<CustomReport> customReport,
			IRepository<CustomStatus> customStatus,
			IRepository<Dashboard> dashboardRepository,
			IRepository<DashboardResult> dashboardResultRepository,
			IRepository<Document> documentRepository,
			IRepository<EcoCircle> ecoCircleRepository,
			IRepository<Model.Export.ExportedFile> exportedFileRepository,
			IRepository<Form, FormProjection> formRepository,
			IRepository<FormTemplate> formTemplatepRepository,
			IRepository<FormType> formTypeRepository,
			IRepository<License> licenseRepository,
			IRepository<Location> locationRepository,
			IRepository<Manufacturer> manufacturerRepository,
			IRepository<Ignite.Domain.Metrics.Metric> metricRepository,
			IRepository<MyJob> jobsRepository,
			IRepository<MyJobTask> jobTasksRepository,
			IRepository<Pallet> palletRepository,
			IRepository<Reorder> reorderRepository,
			IRepository<ReorderContact> reorderContactRepository,
			IRepository<ReportOption> reportOptionRepository,
			IRepository<Role> roleRepository,
			IRepository<ScheduledExport> scheduledExportRepository,
			IRepository<ScheduledReport> scheduledReportRepository,
			IRepository<Tag> tagRepository,
			IRepository<Tenant, TenantProjection> tenantRepository,
			IRepository<TenantPreferences> tenantPreferencesRepository,
			IRepository<Theme> themeRepository,
			IRepository<User> userRepository,
			IRepository<UserPreferences> userPreferencesRepository,
			IRepository<Workflow> workflowRepository,
			IRepository<WorkflowTemplate> workflowTemplateRepository,
			IRepository<WorkOrder> workOrderRepository,
			IRepository<ServerBranch> serverBranchRepository,
			IRepository<ClientBranch> clientBranchRepository,
			IRepository<DatabaseSnapshot> databaseSnapshotRepository,
			IRepository<ListStates> listStateRepository,
			IRepository<Change, ChangeProjection> changeRepository,
			IRepository<SyncOptions> syncOptionsRepository,
			IRepository<Ignite.Jobs.Job> jobRepository,
			IRepository<UnknownAsset> unknownAssetRepository,
			IRepository<HoseString> hoseStringRepository,
			IServiceProvider serviceProvider,
			IMessageSender messageSender,
			IInstrumentation instrumentation,
			ILogger<SynchronizationUnitOfWork> logger) : base(applicationOptions, logger, repositoryContext, fileRepository, serverBranchRepository, clientBranchRepository, changeRepository, serviceProvider, messageSender, instrumentation)
		{
			// This check runs after the base constructor, which has already received the context.
			// A null value ends construction with a TESSALinkException carrying the parameter
			// name.
			_repositoryContext = repositoryContext ?? throw new TESSALinkException(nameof(repositoryContext));
			//  Add all repositories to the unit of work
			Repositories.GetOrAdd(typeof(AddOn), addOnRepository);
			// Keys are entity types, not repository interfaces, so a lookup by Asset yields the
			// repository that also serves AssetProjection; AssetTemplate, Form, Tenant and Change
			// work the same way. GetOrAdd keeps any entry already stored under a key and ignores
			// the new argument, so if one of these types was filed earlier, the earlier instance
			// stays.
			Repositories.GetOrAdd(typeof(Asset), assetRepository);
			Repositories.GetOrAdd(typeof(AssetCheckInOut), assetCheckInOutRepository);
			Repositories.GetOrAdd(typeof(AssetLocationHistory), assetLocationHistoryRepository);
			Repositories.GetOrAdd(typeof(AssetList), assetListRepository);
			Repositories.GetOrAdd(typeof(AssetTemplate), assetTemplateRepository);
			Repositories.GetOrAdd(typeof(AttachmentLabel), attachmentLabelRepository);
			Repositories.GetOrAdd(typeof(Model.Attributes.Attribute), attributeRepository);
			Repositories.GetOrAdd(typeof(Category), categoryRepository);
			Repositories.GetOrAdd(typeof(CertCheckFlag), certCheckFlagRepository);
			Repositories.GetOrAdd(typeof(CustomReport), customReport);
			Repositories.GetOrAdd(typeof(CustomStatus), customStatus);
			Repositories.GetOrAdd(typeof(DatabaseSnapshot), databaseSnapshotRepository);
			Repositories.GetOrAdd(typeof(ReportOption), reportOptionRepository);
			Repositories.GetOrAdd(typeof(Dashboard), dashboardRepository);
			Repositories.GetOrAdd(typeof(DashboardResult), dashboardResultRepository);
			Repositories.GetOrAdd(typeof(Document), documentRepository);
			Repositories.GetOrAdd(typeof(EcoCircle), ecoCircleRepository);
			Repositories.GetOrAdd(typeof(Model.Export.ExportedFile), exportedFileRepository);
			// The file repository sits here under its entity type and is also held by the base
			// constructor, so both paths reach the same instance unless the base filed a different
			// one first.
			Repositories.GetOrAdd(typeof(Ignite.Domain.Files.File), fileRepository);
			Repositories.GetOrAdd(typeof(Form), formRepository);
			Repositories.GetOrAdd(typeof(FormTemplate), formTemplatepRepository);
			Repositories.GetOrAdd(typeof(FormType), formTypeRepository);
			Repositories.GetOrAdd(typeof(HoseString), hoseStringRepository);
			// MyJob and the Ignite Job registered at the end are distinct keys, so the two job
			// repositories don't collide.
			Repositories.GetOrAdd(typeof(MyJob), jobsRepository);
			Repositories.GetOrAdd(typeof(MyJobTask), jobTasksRepository);
			Repositories.GetOrAdd(typeof(License), licenseRepository);
			Repositories.GetOrAdd(typeof(Location), locationRepository);
			Repositories.GetOrAdd(typeof(Manufacturer), manufacturerRepository);
			Repositories.GetOrAdd(typeof(Ignite.Domain.Metrics.Metric), metricRepository);
			Repositories.GetOrAdd(typeof(Reorder), reorderRepository);
			Repositories.GetOrAdd(typeof(ReorderContact), reorderContactRepository);
			Repositories.GetOrAdd(typeof(Role), roleRepository);
			Repositories.GetOrAdd(typeof(ScheduledExport), scheduledExportRepository);
			Repositories.GetOrAdd(typeof(ScheduledReport), scheduledReportRepository);
			Repositories.GetOrAdd(typeof(Tag), tagRepository);
			Repositories.GetOrAdd(typeof(Tenant), tenantRepository);
			Repositories.GetOrAdd(typeof(TenantPreferences), tenantPreferencesRepository);
			Repositories.GetOrAdd(typeof(Theme), themeRepository);
			Repositories.GetOrAdd(typeof(UnknownAsset), unknownAssetRepository);
			Repositories.GetOrAdd(typeof(UserPreferences), userPreferencesRepository);
			Repositories.GetOrAdd(typeof(User), userRepository);
			Repositories.GetOrAdd(typeof(Workflow), workflowRepository);
			Repositories.GetOrAdd(typeof(WorkflowTemplate), workflowTemplateRepository);
			Repositories.GetOrAdd(typeof(Pallet), palletRepository);
			Repositories.GetOrAdd(typeof(WorkOrder), workOrderRepository);
			// The branch and change repositories given to the base are filed here too, so
			// type-based lookups reach them like any other repository.
			Repositories.GetOrAdd(typeof(ServerBranch), serverBranchRepository);
			Repositories.GetOrAdd(typeof(ClientBranch), clientBranchRepository);
			// ListStates is the alias for Model.ListStates.ListState declared in the using
			// directives.
			Repositories.GetOrAdd(typeof(ListStates), listStateRepository);
			// The key is the fully qualified Ignite synchronization Change type, and its
			// repository also serves ChangeProjection.
			Repositories.GetOrAdd(typeof(Ignite.Domain.Synchronization.Change), changeRepository);
			Repositories.GetOrAdd(typeof(SyncOptions), syncOptionsRepository);
			Repositories.GetOrAdd(typeof(Ignite.Jobs.Job), jobRepository);
			// Assigned after the map is filled, but never stored in Repositories. Type-based
			// lookups don't find it, and the ownership loop below doesn't touch it.
			AuthenticationRepository = authenticationRepository ?? throw new TESSALinkException(nameof(authenticationRepository));
			// Ties each repository back to this unit of work, through which alone it tracks its
			// writes as changes for the next push (Repository.AddChange); the first one keeps them.
			foreach (var repository in Repositories.Values.OfType<Repository>().Where(x => x.UnitOfWork == null))
				repository.UnitOfWork = this;
		}

		/// <summary>
		/// Get-only, so it stays fixed for the life of this unit of work once the constructor
		/// assigns it.
		/// </summary>
		public override IHttpRepository AuthenticationRepository { get; }

		/// <summary>
		/// Overrides the base Complete without calling it, so committing here means only saving the
		/// repository context.
		/// </summary>
		public override void Complete()
		{
			// Whatever the context has pending is written in this one call. Any exception from
			// SaveChanges reaches the caller unchanged, because nothing here catches it.
			_repositoryContext.SaveChanges();
		}
	}
}
