/*
 * Declares the asset template contract, with every member asynchronous. CreateNew, GetById,
 * RemoveById and Update each come as a pair: one overload scoped by a tenant id and one without
 * it. Callers therefore pick tenant-scoped or unscoped access by choosing the overload. Searches
 * and projections accept either ISearchCriteria or a LINQ expression over the concrete
 * AssetTemplate or AssetTemplateProjection types.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.AssetTemplates;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.Domain
{
    public interface IAssetTemplateDomainService : IDomainService
    {
        Task ApplyAttachments(string tenantId, Attachment[] attachments, String[] assetTemplateIds);

        Task<IAssetTemplate> Clone(string tenantId, string id, string partNumber);
        /// <summary>
        /// Takes an IAsset, which ties this contract to the asset model.
        /// </summary>
        Task<IAssetTemplate> CreateFromAsset(string tenantId, IAsset asset);
        Task<IAssetTemplate> CreateNew(string tenantId, IAssetTemplate assetTemplate);
        Task<IAssetTemplate> CreateNew(IAssetTemplate assetTemplate);
        /// <summary>
        /// Takes an array of branch ids together with an array of template ids.
        /// </summary>
        Task Distribute(string tenantId, string[] branchIds, string[] assetTemplateIds);
        Task EditProperties(string tenantId, BasicAssetTemplateProperties simpleAssetTemplate, string[] assetTemplateIds);
        Task<bool> Exists(string tenantId, Expression<Func<AssetTemplate, bool>> expression);
        Task<IAssetTemplate[]> GetAll(string tenantId);
        Task<IAssetTemplate> GetById(string tenantId, string id);
        Task<IAssetTemplate> GetById(string id);
        Task<IAssetTemplate[]> GetByIds(string tenantId, string[] ids);
        Task<IAssetTemplate[]> GetByModelNumber(string tenantId, string modelNumber);
        /// <summary>
        /// resolveDependencies defaults to true; the criteria overload below adds recursive and
        /// orderBy, defaulting to false and true.
        /// </summary>
        Task<IAssetTemplateProjection[]> Project(string tenantId, Expression<Func<AssetTemplateProjection, bool>> expression, bool resolveDependencies = true);
        Task<IAssetTemplateProjection[]> Project(string tenantId, ISearchCriteria<AssetTemplateProjection> searchCriteria, bool resolveDependencies = true, bool recursive = false, bool orderBy = true);
        Task RemoveById(string tenantId, string id);
        Task RemoveById(string id);
        /// <summary>
        /// Both Search overloads default resolveDependencies to true and recursive to false.
        /// </summary>
        Task<IAssetTemplate[]> Search(string tenantId, ISearchCriteria<AssetTemplate> searchCriteria, bool resolveDependencies = true, bool recursive = false);
        Task<IAssetTemplate[]> Search(string tenantId, Expression<Func<AssetTemplate, bool>> expression, bool resolveDependencies = true, bool recursive = false);
        Task<IAssetTemplate> Update(string tenantId, string id, IAssetTemplate assetTemplate);
        Task<IAssetTemplate> Update(string id, IAssetTemplate assetTemplate);
    }
}
