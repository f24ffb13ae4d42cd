/*
 * Declares adding a change for a tenant, either as a Change or as a list of document versions, and
 * a generic variant that also gets or creates a branch of a Branch-derived type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Domain.Synchronization
{
    public interface ISynchronizationDomainService
    {
        Task AddChange(string tenantId, Change newChange);

        Task AddChange(string tenantId, List<DocumentVersion> documentRevisions);
    }

    public interface ISynchronizationDomainService<T> : ISynchronizationDomainService
        where T : Branch
    {
        /// <summary>
        /// pullAllDataIfNew defaults to true when the caller omits it.
        /// </summary>
        Task<T> GetOrCreateBranch(string tenantId, bool pullAllDataIfNew = true);
    }
}
