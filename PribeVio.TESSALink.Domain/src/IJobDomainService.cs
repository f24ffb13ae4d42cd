/*
 * Declares jobs per user and tenant, with tasks nested under each job. Every task method takes the
 * job id as well as the task id, so a task is always addressed through its job.
 */
using PribeVio.Ignite;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Jobs;

namespace PribeVio.TESSALink.Domain {
    public interface IJobDomainService : IDomainService {
        /// <summary>
        /// Returns only a count for the user, instead of the jobs that GetByUser loads.
        /// </summary>
        Task<int> CountByUser(string tenantId, string userId);
        Task<IMyJob> CreateNew(string tenantId, IMyJob newJob);
        Task<IMyJobTask> CreateNewTask(string tenantId, string id, IMyJobTask newTask);
        Task<IMyJob> GetById(string tenantId, string id);
        Task<IMyJob[]> GetByUser(string tenantId, string userId);
        Task<IMyJobTask> GetTaskById(string tenantId, string id, string taskId);
        Task<IMyJobTask[]> GetTasksByJobId(string tenantId, string id);
        Task RemoveById(string tenantId, string id);
        Task RemoveTaskById(string tenantId, string jobId, string id);
        Task<IMyJob> Update(string tenantId, string id, IMyJob job);
        /// <summary>
        /// UpdateTask takes a resolveDependencies flag that defaults to true; the job-level Update
        /// has no such flag.
        /// </summary>
        Task<IMyJobTask> UpdateTask(string tenantId, string id, string taskId, IMyJobTask jobTask, bool resolveDependencies = true);
    }
}
