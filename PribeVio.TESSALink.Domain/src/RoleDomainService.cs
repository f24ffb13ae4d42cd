/*
 * Stores roles per tenant, with create, list, exact-name lookup, update and remove operations that
 * each pass the tenant id to the repository. CreateNew refuses a name already used in the tenant,
 * and both list methods order their results by Name.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Roles;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// The role domain service.
    /// </summary>
    /// <seealso cref="PribeVio.Ignite.DomainService{PribeVio.TESSALink.Model.Roles.Role}" />
    /// <seealso cref="PribeVio.TESSALink.Domain.IRoleDomainService" />
    class RoleDomainService : DomainService<Role>, IRoleDomainService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoleDomainService" /> class.
        /// </summary>
        /// <param name="applicationContext">The application context.</param>
        public RoleDomainService(IApplicationContext applicationContext) : base(applicationContext)
        {
        }

        /// <summary>
        /// Creates the new role.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="role">The role.</param>
        /// <returns></returns>
        /// <exception cref="PribeVio.TESSALink.TESSALinkException">Role {role.Name} already exists for tenant {tenantId}.</exception>
        public async Task<IRole> CreateNew(string tenantId, IRole role)
        {
            // The entity is built before the duplicate check and is discarded if the check throws.
            var newRole = Role.CreateNew(tenantId, role);
            // Names are compared exactly, without the lower-casing and trimming used by the
            // reorder and scheduled export services, so 'Admin' and 'admin ' can both exist.
            if (await Repository.Exists(tenantId, x => x.Name == role.Name))
            {
                throw new TESSALinkException($"Role {role.Name} already exists for tenant {tenantId}");
            }

            await Repository.Add(tenantId, newRole);
            return newRole;
        }

        /// <summary>
        /// Gets all roles for the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns></returns>
        public async Task<IRole[]> GetAll(string tenantId)
        {
            // Returns the tenant's roles sorted by Name.
            return await Repository.GetAll(tenantId, x => x.Name);
        }

        /// <summary>
        /// Gets all roles for the specified tenant identifier and name.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public async Task<IRole[]> GetByName(string tenantId, string name)
        {
            // Matches the exact name within the tenant, ordered by Name, and returns an array
            // rather than a single role.
            return await Repository.Find(tenantId, x => x.Name == name, x => x.Name);
        }

        /// <summary>
        /// Removes the role for the specified tenant identifier and id.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <returns></returns>
        public async Task RemoveById(string tenantId, string id)
        {
            // Removal goes straight to the repository, with no existence check in this method.
            await Repository.Remove(tenantId, id);
        }

        /// <summary>
        /// Updates the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="id">The identifier.</param>
        /// <param name="newRole">The new role.</param>
        /// <returns></returns>
        public async Task<IRole> Update(string tenantId, string id, IRole newRole)
        {
            // The stored role is loaded within the tenant and merged with newRole through
            // Role.Update. The merged entity is what gets saved and returned.
            var role = await Repository.FindById(tenantId, id);

            role = role.Update(newRole);

            await Repository.Update(tenantId, id, role);

            return role;
        }
    }
}
