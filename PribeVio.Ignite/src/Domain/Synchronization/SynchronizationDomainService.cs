/*
 * Base class for synchronization services that work on one branch type. It passes its
 * dependencies, optionally with a unit of work or as a whole application context, to
 * DomainService. Subclasses must implement adding a change, either prebuilt or built from document
 * revisions, and fetching or creating a tenant's branch.
 */
using PribeVio.Ignite.Domain.Synchronization;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Domain.Synchronization
{
    public abstract class SynchronizationDomainService<T> : DomainService, ISynchronizationDomainService<T>
        where T : Branch
    {
        public SynchronizationDomainService(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, IInstrumentation instrumentation)
            : base(applicationOptions, memoryCache, instrumentation)
        {
        }

        public SynchronizationDomainService(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, IUnitOfWork unitOfWork, IInstrumentation instrumentation)
            : base(applicationOptions, memoryCache, unitOfWork, instrumentation)
        {
        }

        public SynchronizationDomainService(IApplicationContext applicationContext)
            : base(applicationContext)
        {
        }

        public abstract Task AddChange(string tenantId, Change newChange);

        public abstract Task AddChange(string tenantId, List<DocumentVersion> documentRevisions);

        /// <summary>
        /// pullAllDataIfNew defaults to true; what it does for a newly created branch is decided by
        /// the subclass.
        /// </summary>
        public abstract Task<T> GetOrCreateBranch(string tenantId, bool pullAllDataIfNew = true);
    }
}
