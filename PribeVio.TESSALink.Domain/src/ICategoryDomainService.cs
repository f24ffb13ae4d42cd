/*
 * Declares the category contract, where most operations exist twice: once with a tenant id and
 * once without. The category hierarchy can be walked through the child, parent and root lookups.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Categories;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public interface ICategoryDomainService : IDomainService
    {
        /// <summary>
        /// Takes only a tenant id and no category input, and returns an array.
        /// </summary>
        Task<ICategory[]> CreateDefaults(string tenantId);
        Task<ICategory> CreateNew(string tenantId, ICategory category);
        Task<ICategory> CreateNew(ICategory category);
        Task Distribute(string tenantId, string[] branchIds, string[] categoryIds);
        Task<ICategory[]> GetAll(string tenantId);
        Task<ICategory[]> GetAll();
        Task<ICategory> GetById(string tenantId, string id);
        Task<ICategory> GetById(string id);
        Task<ICategory[]> GetByIds(string tenantId, string[] ids);
        Task<ICategory[]> GetByName(string tenantId, string name);
        Task<ICategory[]> GetByName(string name);
        /// <summary>
        /// The child and parent lookups each have a tenant-free overload and a tenant-scoped one.
        /// </summary>
        Task<ICategory[]> GetChildCategoriesById(string id);
        Task<ICategory[]> GetChildCategoriesById(string tenantId, string id);
        Task<ICategory[]> GetParentCategoriesById(string id);
        Task<ICategory[]> GetParentCategoriesById(string tenantId, string id);
        /// <summary>
        /// The root lookup exists only in tenant-scoped form, and recursive defaults to false.
        /// </summary>
        Task<ICategory[]> GetRootCategories(string tenantId, bool recursive = false);
        Task RemoveById(string tenantId, string id);
        Task RemoveById(string id);
        Task<ICategory[]> Search(ISearchCriteria<Category> searchCriteria, bool recursive = false);
        Task<ICategory[]> Search(string tenantId, ISearchCriteria<Category> searchCriteria, bool recursive = false);
        Task<ICategory> Update(string tenantId, string id, ICategory category);
        Task<ICategory> Update(string id, ICategory category);
    }
}
