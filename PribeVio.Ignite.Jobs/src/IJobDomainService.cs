/*
 * Declares the per-tenant job operations: create, update, remove and search jobs, and start named
 * work either in the background (DoWork) or awaited to completion (DoWorkSync).
 */
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.Search;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Jobs
{
    public interface IJobDomainService : IDomainService
    {
        Task<IJob> CreateNew(string tenantId, IJob job);

        Task<IJob> DoWork(string tenantId, string name, object parameters);

        Task<IJob> DoWorkSync(string tenantId, string name, object parameters);

        Task RemoveById(string tenantId, string id);

        Task<IJob[]> Search(string tenantId, ISearchCriteria<Job> searchCriteria);

        Task<IJob> Update(string tenantId, string id, IJob job);
    }
}
