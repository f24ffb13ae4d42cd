/*
 * Declares the tenant-scoped contract for form templates. It covers create, lookup, listing,
 * search, update, remove and an existence check. It also covers cloning a template and
 * distributing templates to branch tenants. Search has a second form that also reaches parent
 * tenants.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Workflows;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain {
    public interface IFormTemplateDomainService : IDomainService {
        Task<IFormTemplate> CreateNew(string tenantId, IFormTemplate formTemplate);
        Task<IFormTemplate> GetById(string tenantId, String id);
        Task<IFormTemplate[]> GetByIds(string tenantId, string[] ids);
        /// <summary>
        /// There are two GetAll overloads. This one has a recursive flag that defaults to false;
        /// the other filters by an owner id and has no recursive flag.
        /// </summary>
        Task<IFormTemplate[]> GetAll(string tenantId, bool recursive = false);
        Task<IFormTemplate[]> GetAll(string tenantId, string ownerId);
        /// <summary>
        /// Returns the formTemplates that match the given name.
        /// </summary>
        Task<IFormTemplate[]> GetByName(string tenantId, string name);
        Task<IFormTemplate[]> Search(string tenantId, ISearchCriteria<FormTemplate> searchCriteria, bool recursive = false);
        /// <summary>
        /// Same parameters as Search, but a separate entry point for lookups that include parent
        /// tenants.
        /// </summary>
        Task<IFormTemplate[]> SearchIncludingParents(string tenantId, ISearchCriteria<FormTemplate> searchCriteria, bool recursive = false);
        Task<IFormTemplate> Update(string tenantId, String id, IFormTemplate formTemplate);
        Task RemoveById(string tenantId, String id);
        /// <summary>
        /// The existence check takes a LINQ expression over FormTemplate rather than search
        /// criteria.
        /// </summary>
        Task<bool> Exists(string tenantId, Expression<Func<FormTemplate, bool>> expression);
        /// <summary>
        /// Clone needs a source id and a new name. formTypeId and isDistributeAction are optional
        /// and default to null and false.
        /// </summary>
        Task<IFormTemplate> Clone(string tenantId, string id, string name, string formTypeId = null, bool isDistributeAction = false);
        /// <summary>
        /// Distribute takes an array of branch ids and an array of template ids, and returns no
        /// data.
        /// </summary>
        Task Distribute(string tenantId, string[] branchIds, string[] formTemplateIds);
        /// <summary>
        /// Takes the caller's tenant, a target tenant and a source template id, and returns a
        /// single template for the target tenant.
        /// </summary>
        Task<IFormTemplate> GetOrDistributeFormTemplate(string tenantId, string targetTenantId, string sourceTemplateId);
    }
}
