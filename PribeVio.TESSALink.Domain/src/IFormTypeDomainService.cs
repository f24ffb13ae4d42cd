/*
 * Declares the tenant-scoped contract for form types: create, lookup by id or ids, listing, name
 * lookup, criteria search, update, remove, an expression-based existence check, and distribution
 * to branch tenants.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.FormTypes;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain {
    public interface IFormTypeDomainService : IDomainService {
        Task<IFormType> CreateNew(string tenantId, IFormType assetTemplate);
        Task<IFormType> GetById(string tenantId, String id);
        Task<IFormType[]> GetByIds(string tenantId, String[] ids);
        Task<IFormType[]> GetAll(string tenantId);
        /// <summary>
        /// The lookup parameter is named modelNumber, but the method itself is GetByName.
        /// </summary>
        Task<IFormType[]> GetByName(string tenantId, String modelNumber);
        Task<IFormType[]> Search(string tenantId, ISearchCriteria<FormType> searchCriteria, bool recursive = false);
        Task<IFormType> Update(string tenantId, String id, IFormType assetTemplate);
        Task RemoveById(string tenantId, String id);
        Task<bool> Exists(string tenantId, Expression<Func<FormType, bool>> predicate);
        /// <summary>
        /// Distribution takes arrays of branch ids and form type ids, and returns no data.
        /// </summary>
        Task Distribute(string tenantId, string[] branchIds, string[] formTypeIds);
    }
}
