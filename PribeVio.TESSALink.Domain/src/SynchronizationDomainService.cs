/*
 * Builds version records for synchronized documents and routes changed entities to type-specific
 * synchronization helpers. GetCustomDocumentVersion sorts documents by their Type string and
 * attaches a different kind of metadata to each group. Asset documents get owner and location,
 * documents linked to an asset get that asset's metadata, and types marked with
 * SynchronizationMetadataAttribute get a metadata flag. Initialize, Synchronize and
 * ReportChangeOnMetadata first turn JSON or dynamic input into domain objects, then call the
 * synchronization helpers in a fixed order. Change tracking goes through
 * SynchronizationUnitOfWork, which is set only when the injected unit of work also implements
 * ISynchronizationUnitOfWork.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Extensions;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Reorders;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.Model.Workflows;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public partial class SynchronizationDomainService : DomainService, ISynchronizationDomainService
    {
        private readonly ILogger<SynchronizationDomainService> _logger;
        /// <summary>
        /// In the code shown, this is used only by Synchronize, to send an email for a new offline
        /// Reorder.
        /// </summary>
        private readonly IReorderDomainService _reorderDomainService;

        public SynchronizationDomainService(ILogger<SynchronizationDomainService> logger, IOptions<ApplicationOptions> applicationOptions,
            IMemoryCache memoryCache, IUnitOfWork unitOfWork, IReorderDomainService reorderDomainService, IInstrumentation instrumentation)
            : base(applicationOptions, memoryCache, unitOfWork, instrumentation)
        {
            // A null logger or reorder service fails construction with TESSALinkException,
            // carrying the parameter name.
            _logger = logger ?? throw new TESSALinkException(nameof(logger));

            // If the unit of work does not implement ISynchronizationUnitOfWork,
            // SynchronizationUnitOfWork stays null. AddChange calls through it, so change tracking
            // needs a unit of work that does.
            if (unitOfWork is ISynchronizationUnitOfWork syncUnitOfWork)
                SynchronizationUnitOfWork = syncUnitOfWork;

            _reorderDomainService = reorderDomainService ?? throw new TESSALinkException(nameof(reorderDomainService));
        }

        /// <summary>
        /// The public setter lets the synchronization unit of work be assigned or replaced after
        /// construction.
        /// </summary>
        public ISynchronizationUnitOfWork SynchronizationUnitOfWork { get; set; }

        public async Task<DocumentVersion[]> GetCustomDocumentVersion(string tenantId, params ExpandoObject[] documents)
        {
            // Wraps each dynamic document in an IgniteDocument and hands the array to the typed
            // overload, so both overloads produce the same result.
            var igniteDocuments = documents.Select(x => new IgniteDocument(x)).ToArray();

            return await GetCustomDocumentVersion(tenantId, igniteDocuments);
        }

        /// <summary>
        /// Builds one version record per document.
        /// Missing major or minor versions become 0. The result is grouped by type, not kept in
        /// input order.
        /// </summary>
        public async Task<DocumentVersion[]> GetCustomDocumentVersion(string tenantId, params IgniteDocument[] documents)
        {
            var documentVersions = new List<DocumentVersion>();

            // Type matching here is exact and case-sensitive. A document typed "Asset" does not
            // take this branch and falls through to the generic branch below.
            var assetDocuments = documents.Where(x => x.Type == "asset");

            // Asset metadata comes straight from the document's OwnerId and LocationId, with no
            // repository lookup.
            if (assetDocuments != null && assetDocuments.Any())
                documentVersions.AddRange(assetDocuments.Select(x => DocumentVersion.CreateNew(x.Id, x.MajorVersion.GetValueOrDefault(), x.MinorVersion.GetValueOrDefault(), new Dictionary<string, object> { { "ownerId", x.OwnerId }, { "locationId", x.LocationId } })));

            var assetLocationHistoryDocuments = documents.Where(x => x.Type == "assetLocationHistory");

            if (assetLocationHistoryDocuments != null && assetLocationHistoryDocuments.Any())
            {
                // Assets are looked up across all tenants (Tenant.Any) and not only in tenantId.
                var assets = await UnitOfWork.GetRepository<Asset>().FindByIds<Asset>(Tenant.Any, assetLocationHistoryDocuments.Select(x => x.AssetId).Distinct().ToArray(), nameof(GetCustomDocumentVersion));

                {
                    // Each history document takes the metadata of the asset whose Id equals its
                    // AssetId. When no such asset was loaded, the metadata argument is null.
                    var result = assetLocationHistoryDocuments.Select(x => DocumentVersion.CreateNew(x.Id, x.MajorVersion.GetValueOrDefault(), x.MinorVersion.GetValueOrDefault(), assets?.FirstOrDefault(y => y.Id == x.AssetId)?.GetMetadata()));

                    if (result != null && result.Any())
                        documentVersions.AddRange(result);
                }
            }

            var formDocuments = documents.Where(x => x.Type == "form");

            if (formDocuments != null && formDocuments.Any())
            {
                // Forms without an AssetId are left out of the lookup. Forms whose asset is not
                // found get only completedDate as metadata.
                var assets = await UnitOfWork.GetRepository<Asset>().FindByIds<Asset>(Tenant.Any, formDocuments.Where(x => !string.IsNullOrEmpty(x.AssetId)).Select(x => x.AssetId).Distinct().ToArray(), nameof(GetCustomDocumentVersion));

                {
                    // Union compares whole key/value pairs, so ToDictionary needs the keys to stay
                    // unique. For example, asset metadata {ownerId, locationId} plus completedDate
                    // gives three keys.
                    var result = formDocuments.Select(x => DocumentVersion.CreateNew(x.Id, x.MajorVersion.GetValueOrDefault(), x.MinorVersion.GetValueOrDefault(), assets?.FirstOrDefault(y => y.Id == x.AssetId) == null
                                                ? new Dictionary<string, object>() { { "completedDate", x.CompletedDate } }
                                                : assets.FirstOrDefault(y => y.Id == x.AssetId).GetMetadata().Union(new Dictionary<string, object>() { { "completedDate", x.CompletedDate } }).ToDictionary(k => k.Key, v => v.Value)));

                    if (result != null && result.Any())
                        documentVersions.AddRange(result);
                }
            }

            var workflowDocuments = documents.Where(x => x.Type == "workflow");

            if (workflowDocuments != null && workflowDocuments.Any())
            {
                // Workflows follow the same rules as forms: asset metadata plus completedDate, and
                // only completedDate when the referenced asset is not found.
                var assets = await UnitOfWork.GetRepository<Asset>().FindByIds<Asset>(Tenant.Any, workflowDocuments.Where(x => !string.IsNullOrEmpty(x.AssetId)).Select(x => x.AssetId).Distinct().ToArray(), nameof(GetCustomDocumentVersion));

                {
                    var result = workflowDocuments.Select(x => DocumentVersion.CreateNew(x.Id, x.MajorVersion.GetValueOrDefault(), x.MinorVersion.GetValueOrDefault(), assets?.FirstOrDefault(y => y.Id == x.AssetId) == null
                                                ? new Dictionary<string, object>() { { "completedDate", x.CompletedDate } }
                                                : assets.FirstOrDefault(y => y.Id == x.AssetId).GetMetadata().Union(new Dictionary<string, object>() { { "completedDate", x.CompletedDate } }).ToDictionary(k => k.Key, v => v.Value)));

                    if (result != null && result.Any())
                        documentVersions.AddRange(result);
                }
            }

            // These four types were handled above. Every other type, including case variants such
            // as "Form", is handled generically.
            string[] documentTypesWithCustomLogic = new string[] { "asset", "assetLocationHistory", "form", "workflow" };

            var genericDocuments = documents.Where(x => !documentTypesWithCustomLogic.Contains(x.Type));

            if (genericDocuments != null && genericDocuments.Any())
            {
                // The assembly that defines Tenant is scanned by reflection on every call that has
                // generic documents.
                var types = typeof(Tenant).Assembly.GetTypes().Where(x => x.GetCustomAttribute<PribeVio.Ignite.Attributes.SynchronizationMetadataAttribute>() != null);

                // Matching uses lowercased class names. Document types "formtemplate" and
                // "FormTemplate" both match a class named FormTemplate.
                var metadataTypeNames = types.Select(x => x.Name.ToLowerInvariant());

                var metadataDocuments = genericDocuments.Where(x => metadataTypeNames.Contains(x.Type.ToLowerInvariant()));

                // Metadata documents carry only the flag isMetadata = true.
                if (metadataDocuments != null && metadataDocuments.Any())
                    documentVersions.AddRange(metadataDocuments.Select(x => DocumentVersion.CreateNew(x.Id, x.MajorVersion.GetValueOrDefault(), x.MinorVersion.GetValueOrDefault(), new Dictionary<string, object> { { "isMetadata", true } })));

                var nonMetadataDocuments = genericDocuments.Where(x => !metadataTypeNames.Contains(x.Type.ToLowerInvariant()));

                // Documents of any other type get a version record with no metadata dictionary.
                if (nonMetadataDocuments != null && nonMetadataDocuments.Any())
                    documentVersions.AddRange(nonMetadataDocuments.Select(x => DocumentVersion.CreateNew(x.Id, x.MajorVersion.GetValueOrDefault(), x.MinorVersion.GetValueOrDefault())));
            }

            // The result follows the group order asset, assetLocationHistory, form, workflow,
            // metadata, non-metadata, not the input order.
            return documentVersions.ToArray();
        }

        public async Task<bool> Initialize(string tenantId, IgniteDocument[] documents)
        {
            // A null or empty batch does nothing and returns false. Any other batch returns true
            // once the synchronization calls complete.
            if (documents == null || !documents.Any())
                return false;

            // Duplicate ids are collapsed before being passed to the id-based synchronizers.
            var documentIds = documents.Select(n => n.Id).Distinct().ToArray();

            // With a tenant, synchronization runs in this order: tenants and locations, asset
            // templates, form templates, themes, users, assets, forms, eco circles. Assets receive
            // the full documents rather than ids.
            if (!string.IsNullOrEmpty(tenantId))
            {
                await SynchronizeTenantsAndLocations(tenantId);

                await SynchronizeAssetTemplates(tenantId, documentIds);

                await SynchronizeEntity<FormTemplate>(tenantId, documentIds, "formTemplate::", GetFormTemplateFilesInternalName);

                await SynchronizeEntity<Theme>(tenantId, documentIds, "theme::", GetThemeFilesInternalName);

                await SynchronizeEntity<User>(tenantId, documentIds, "user::", GetUserFilesInternalName);

                await SynchronizeAssets(tenantId, true, documents);

                await SynchronizeForms(tenantId, true, documentIds);

                await SynchronizeEcoCircles(tenantId, documentIds);
            }
            else
            {
                // Without a tenant, only asset templates and form templates are synchronized.
                await SynchronizeAssetTemplates(tenantId, documentIds);

                await SynchronizeEntity<FormTemplate>(tenantId, documentIds, "formTemplate::", GetFormTemplateFilesInternalName);
            }

            return true;
        }

        public async Task ReportChangeOnMetadata(string tenantId, string entityId, object entityBeforeChange)
        {
            // A null previous state means nothing to report.
            if (entityBeforeChange == null)
                return;

            // JSON is turned into an ExpandoObject first, so the conversion below only has to
            // handle dynamic objects.
            if (entityBeforeChange is JObject jObject)
                entityBeforeChange = jObject.ToExpandoObject();

            if (entityBeforeChange is ExpandoObject)
            {
                entityBeforeChange = ConvertExpandoObjectToObject(entityId, entityBeforeChange);

                // If the dynamic object cannot be converted to a domain object, the call ends
                // without reporting.
                if (entityBeforeChange == null)
                    return;
            }

            // Only assets and forms are re-synchronized from their previous state. Entities of
            // other types are ignored.
            if (entityBeforeChange is Asset asset)
            {
                // The parent tenants of tenantId are resolved and passed to the internal
                // synchronizer together with the previous asset.
                var tenants = await GetParentTenants(tenantId);

                await InternalSynchronizeAssets(tenantId, new Asset[] { asset }, true, true, tenants, null);
            }

            if (entityBeforeChange is Form form)
            {
                var tenants = await GetParentTenants(tenantId);

                await InternalSynchronizeForms(tenantId, true, tenants, new Form[] { form });
            }
        }

        /// <summary>
        /// Normalizes the entity in the same way as ReportChangeOnMetadata, then dispatches on its
        /// runtime type. For asset through tenant, the first match returns immediately.
        /// </summary>
        public async Task Synchronize(string tenantId, string entityId, object entity)
        {
            if (entity == null)
                return;

            //explicit casting for first class citizen domain objects that we want to track changes
            if (entity is JObject)
                entity = ((JObject)entity).ToExpandoObject();

            if (entity is ExpandoObject)
            {
                // If conversion yields null, no synchronization happens.
                entity = ConvertExpandoObjectToObject(entityId, entity);

                if (entity == null)
                    return;
            }

            if (entity is Asset asset)
            {
                await SynchronizeAssets(tenantId, true, new Asset[] { asset });
                return;
            }

            if (entity is AssetTemplate)
            {
                // Asset templates are synchronized by entityId; the entity's own contents are not
                // passed on.
                await SynchronizeAssetTemplates(tenantId, new string[] { entityId });
                return;
            }

            if (entity is Form form)
            {
                await SynchronizeForms(tenantId, true, new Form[] { form });
                return;
            }

            if (entity is FormTemplate)
            {
                await SynchronizeEntity<FormTemplate>(tenantId, new string[] { entityId }, "formTemplate::", GetFormTemplateFilesInternalName);
                return;
            }

            if (entity is Workflow)
            {
                await SynchronizeWorkflows(tenantId, new string[] { entityId });
                return;
            }

            if (entity is EcoCircle)
            {
                await SynchronizeEcoCircles(tenantId, new EcoCircle[] { entity as EcoCircle });
                return;
            }

            if (entity is Location)
            {
                await SynchronizeLocation(tenantId, new Location[] { entity as Location });
                return;
            }

            if (entity is Tenant)
            {
                // When no tenantId is given, the tenant's own entityId serves as the tenant scope.
                await SynchronizeTenants(tenantId ?? entityId, entity as Tenant);
                return;
            }

            if (entity is Theme theme)
            {
                // Unlike the branches above, this one does not return, so the checks below still
                // run.
                await SynchronizeTheme(tenantId, theme);
            }

            if (entity is Reorder reorder)
            {
                // Reorders in online mode, and reorders that already have a ModifiedDate, cause no
                // action here.
                if (!reorder.OnlineMode)
                {
                    if (!reorder.ModifiedDate.HasValue)
                    {
                        // when the reorder created into the system (not online)
                        await _reorderDomainService.SendReorderEmail(tenantId, new string[] { reorder.AssetId }, reorder);
                    }
                }
            }

            if (entity is AssetCheckInOut)
            {
                // The check-in/out entity is wrapped in a one-element array for the batch
                // synchronizer.
                await SynchronizeAssetCheckInOut(tenantId, new AssetCheckInOut[] { entity as AssetCheckInOut });
            }
        }

        private async Task AddChange(string tenantId, Change change)
        {
            // Forwards the change to the synchronization unit of work; tenantId is not passed
            // along.
            await SynchronizationUnitOfWork.TrackChanges(change);
        }
    }
}
