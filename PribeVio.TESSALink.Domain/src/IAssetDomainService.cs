/*
 * Declares the asset domain contract: creation, lookup, search, projection, removal and bulk
 * edits. Every member returns a Task, and nearly all take a tenant id as the first argument. Six
 * members take no tenant id at all: GetByBarcode, GetByChipId, the one-argument GetById,
 * GetByIdentifiers, ResolveSchedulerStatus and Transfer. Search and projection members come as
 * overloads that take either an ISearchCriteria or a LINQ expression tree. Many of them carry
 * several optional booleans, so callers should pass those by name to avoid mixing them up.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Dashboard;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tasks;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public interface IAssetDomainService: IDomainService
    {
        Task AddToEcoCircle(string tenantId, string ecoCircleId, string[] assetIds);
        Task ApplyTemplate(string tenantId, string templateId, string[] assetIds);
        /// <summary>
        /// There are two overloads: this one gets only an id, while the next also receives an
        /// IAsset instance.
        /// </summary>
        Task CheckForDuplicates(string tenantId, string assetId);
        Task CheckForDuplicates(string tenantId, string assetId, IAsset asset);
        Task<IAsset[]> CheckProtectedAssetsByIds(string tenantId, string[] assetIds);
        Task<IAsset> Clone(string tenantId, string id, string number);
        Task<IAsset> CreateNew(string tenantId, IAsset asset);
        Task<IAsset[]> CreateNew(string tenantId, IAsset[] assets);
        /// <summary>
        /// One BasicAssetProperties value is paired with an array of asset ids, and
        /// updateOwnerRelationship defaults to false.
        /// </summary>
        Task EditProperties(string tenantId, BasicAssetProperties simpleAsset, string[] assetIds, bool updateOwnerRelationship = false);
        Task<bool> Exists(string tenantId, string id);
        /// <summary>
        /// The predicate is written against the concrete Asset type rather than IAsset.
        /// </summary>
        Task<bool> Exists(string tenantId, Expression<Func<Asset, bool>> prediacte);
        Task<IAsset[]> GetAll(string tenantId);
        Task<AssetFeed> GetAssetFeed(string tenantId);
        Task<IAsset[]> GetAssetsByStringQuery(string tenantId, bool resolveDependecies = true);
        Task<AssetTrends> GetAssetTrends(string tenantId);
        Task<IAsset[]> GetByBarcode(string barcode);
        Task<IAsset[]> GetByChipId(string chipId);
        /// <summary>
        /// resolveChildDependencies defaults to false; the overload below takes only an id and no
        /// tenant id.
        /// </summary>
        Task<IAsset> GetById(string tenantId, string id, bool resolveChildDependencies = false);
        Task<IAsset> GetById(string id);
        Task<IAsset[]> GetByIdentifiers(string query);
        /// <summary>
        /// There are three optional booleans for dependency resolution; only resolveDependecies
        /// defaults to true, the attribute and form ones to false.
        /// </summary>
        Task<IAsset[]> GetByIds(string tenantId, string[] ids, bool resolveDependecies = true, bool resolveAttributesDependecies = false, bool resolveFormDependencies = false);
        Task<IAsset[]> GetChildrenById(string tenantId, string id, bool isRecursive = false);
        Task<IAsset[]> GetComponentsById(string tenantId, string id);
        /// <summary>
        /// Unlike its neighbours, this returns concrete Asset[] rather than IAsset[]. Immediate
        /// children are included by default, and parent children are not.
        /// </summary>
        Task<Asset[]> GetRelationship(string tenantId, string id, bool includeParentChildren = false, bool includeImediateChildren = true);
        Task<bool> HasProtectedAssetsByIds(string tenantId, string[] assetIds);

        Task<AssetSchedule[]> MergeSchedules(string tenantId, string assetTemplateId, string customerId, string assetId);
        /// <summary>
        /// The Project overloads take either an expression or criteria over AssetProjection, and
        /// resolveDependecies defaults to true in all of them.
        /// </summary>
        Task<IAssetProjection[]> Project(string tenantId, Expression<Func<AssetProjection, bool>> expression, bool resolveDependecies = true);
        Task<IAssetProjection[]> Project(string tenantId, ISearchCriteria<AssetProjection> searchCriteria, bool resolveDependecies = true, bool recursive = false, bool orderBy = true);
        /// <summary>
        /// This overload adds a second criteria over FormProjection next to the asset criteria,
        /// keeping the same optional switches.
        /// </summary>
        Task<IAssetProjection[]> Project(string tenantId, ISearchCriteria<AssetProjection> searchCriteria, ISearchCriteria<FormProjection> formSearchCriteria, bool resolveDependecies = true, bool recursive = false, bool orderBy = true);
        /// <summary>
        /// Takes an array of criteria and has no optional switches.
        /// </summary>
        Task<IAssetProjection[]> ProjectMultipleCriterias(string tenantId, ISearchCriteria<AssetProjection>[] searchCriterias);
        Task RemoveBarcode(string tenantId, string[] ids);
        Task RemoveById(string tenantId, string id);
        Task RemoveByIds(string tenantId, string[] ids);
        Task RemoveChipIds(string tenantId, string[] ids);
        Task RemoveChipIdsAndScrap(string tenantId, string[] ids);
        /// <summary>
        /// Takes and returns asset arrays without a tenant id.
        /// </summary>
        Task<IAsset[]> ResolveSchedulerStatus(IAsset[] assets);
        Task<IAsset[]> Search(string tenantId, ISearchCriteria<Asset> searchCriteria, bool resolveDependecies = true, bool resolveFormsDependencies = false, bool recursive = false, bool resolveChildDependencies = false);
        Task<IAsset[]> Search(string tenantId, Expression<Func<Asset, bool>> expression, bool resolveDependecies = true, bool resolveFormsDependencies = false, bool recursive = false);
        /// <summary>
        /// One overload takes number and serial number separately, the other a single combined
        /// string. Both take nullable page number and size, and useContains defaults to true.
        /// </summary>
        Task<IAsset[]> SearchByNumberOrSerialNumber(string tenantId, string number, string serialNumber, int? pageNumber, int? pageSize, bool resolveDependecies = true, bool resolveFormsDependencies = false, bool recursive = false, bool useContains = true);
        Task<IAsset[]> SearchByNumberOrSerialNumber(string tenantId, string numberOrSerialNumber, int? pageNumber, int? pageSize, bool resolveDependecies = true, bool resolveFormsDependencies = false, bool recursive = false, bool useContains = true);
        /// <summary>
        /// Counts against the same AssetProjection criteria type that the Project overloads use.
        /// </summary>
        Task<int> SearchCount(string tenantId, ISearchCriteria<AssetProjection> searchCriteria, bool recursive = false);
        /// <summary>
        /// This is the only member whose first argument is an id array; it has no tenant id.
        /// </summary>
        Task Transfer(string[] ids, string ownerId, string locationId);
        /// <summary>
        /// Of the optional booleans, updateOwnerRelationship defaults to false, while
        /// resolveDependencies and validateDuplicates default to true.
        /// </summary>
        Task<IAsset> Update(string tenantId, string id, IAsset asset, bool updateOwnerRelationship = false, bool resolveDependencies = true, bool validateDuplicates = true);
        Task<bool> UpdateAllSchedules(string tenantId);
        Task<bool> ValidateMassActionFillForm(string tenantId, string formTemplateId, string[] assetIds);
        /// <summary>
        /// Receives the file as a raw byte array with its name and returns a string.
        /// </summary>
        Task<String> ApplyAttachmentBySerialNumber(String tenantId, string serialNumber, string fileName, byte[] file);
        Task ApplyAttachments(String tenantId, Attachment[] attachments, String[] assetIds);
        /// <summary>
        /// resolveChildDependencies defaults to false here, as it does in the tenant-scoped
        /// GetById.
        /// </summary>
        Task<IAsset> CreateFromTemplate(string tenantId, string templateId, bool resolveChildDependencies = false);
    }
}
