using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Http;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.FormTemplates;

namespace PribeVio.TESSALink.Domain.Admin
{
    /// <summary>
    /// The admin domain service.
    /// </summary>
    public interface IAdminDomainService : IDomainService
    {
        /// <summary>
        /// Clears the server cache.
        /// </summary>
        /// <param name="cacheKey">The cache key.</param>
        void ClearServerCache(string cacheKey);

        /// <summary>
        /// Clears the user permissions.
        /// </summary>
        /// <param name="authenticationProviderId">The authenticationProviderId.</param>
        Task ClearUserPermissions(string authenticationProviderId);

        /// <summary>
        /// Creates the assets changes.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="onlyConsulting">if set to <c>true</c> [only consulting].</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <returns></returns>
        Task<string[]> CreateAssetsChanges(string tenantId, bool onlyConsulting, ISearchCriteria<Asset> searchCriteria);

        /// <summary>
        /// Removes the duplicate form templates.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="formTemplateName">The form template name.</param>
        Task RemoveDuplicateFormTemplates(string tenantId, string formTemplateName = "");

        /// <summary>
        /// Removes the duplicate tags.
        /// </summary>
        /// <param name="deleteTag">if set to <c>true</c> [delete tag].</param>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns></returns>
        Task RemoveDuplicateTags(bool deleteTag, string tenantId);

        /// <summary>
        /// Updates the asset last completion status.
        /// </summary>
        /// <param name="tenantIds">The tenant identifiers.</param>
        Task UpdateAssetLastCompletionStatus(string[] tenantIds);

        /// <summary>
        /// Updates the form template.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The form template identifier.</param>
        /// <param name="formTemplate">The form template.</param>
        Task<IFormTemplate> UpdateFormTemplate(string tenantId, string id, IFormTemplate formTemplate);

        /// <summary>
        /// Updates the licensed tenants.
        /// </summary>
        Task UpdateLicensedTenants();

        /// <summary>
        /// Updates the user permissions by role.
        /// </summary>
        /// <param name="roleId">The role identifier.</param>
        /// <param name="authenticationProviderId">The authentication provider identifier.</param>
        Task UpdateUserPermissionsByRole(string roleId, string authenticationProviderId);

        /// <summary>
        /// Updates the user permissions.
        /// </summary>
        /// <param name="permissions">The permissions.</param>
        /// <param name="authenticationProviderIds">The authentication provider identifiers.</param>
        Task UpdateUsersPermissions(string permissions, string[] authenticationProviderIds);
    }
}
