#region

using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Permissions;

#endregion

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    ///     Business logic specific to the management of Permissions.
    /// </summary>
    public class PermissionDomainService : IPermissionDomainService
    {
        /// <summary>
        ///     Get all Permissions.
        /// </summary>
        /// <returns></returns>
        public async Task<string[]> GetAll()
        {
            return await Task.FromResult<string[]>(null);
        }

        /// <summary>
        ///     Get a Permission by name.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public async Task<string> GetByName(string name)
        {
            // SingleOrDefault throws if the name appears more than once. A missing name becomes a
            // not-found exception.
            var permission = (await GetAll()).SingleOrDefault(x => x == name);
            if (permission == null) throw new TESSALinkNotFoundException("Permission " + name + " was not found.");

            // Dispatch the results.
            return await Task.FromResult(permission);
        }
    }
}
