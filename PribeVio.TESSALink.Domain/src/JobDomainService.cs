using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Jobs;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using PribeVio.TESSALink.Model.Tenants;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Exposes server-side services related to jobs.
    /// </summary>
    public class JobDomainService : DomainService<MyJob>, IJobDomainService
    {
        private readonly IAssetDomainService _assetDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly ILocationDomainService _locationDomainService;
        private readonly ITenantDomainService _tenantDomainService;

        /// <summary>
        /// Create a new instance of <see cref="JobDomainService"/>.
        /// </summary>
        /// <param name="applicationContext"></param>
        /// <param name="domainServiceProxy"></param>
        /// <param name="applicationMode"></param>
        public JobDomainService(IApplicationContext applicationContext, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext)
        {
            // The asset, location and tenant services are reached through proxies from
            // domainServiceProxy rather than injected directly. applicationMode is not used.
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>();
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>();
            _currentUser = applicationContext.CurrentUser;
        }

        /// <summary>
        /// Get the count of open jobs assigned to a user.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<int> CountByUser(string tenantId, string userId)
        {
            // Every public method checks tenant access first and throws before any repository
            // access.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var taskRepository = UnitOfWork.GetRepository<MyJobTask>();
            var jobTaskResults = await taskRepository.Find(tenantId, x => x.AssignedTo.Any(y => y.Id == userId));
            // One job with several tasks assigned to the user would appear once per task. Distinct
            // makes each job count once, e.g. tasks on jobs A, A, B give 2.
            var jobIds = jobTaskResults.Select(x => x.JobId).Distinct().ToArray();
            // Only task-referenced job ids that still exist as jobs are counted. Orphaned task
            // JobIds add nothing to the total.
            var jobs = await Repository.FindByIds<MyJob>(tenantId, jobIds);
            // Unlike GetByUser, this count has no customer join.
            return jobs.Length;
        }

        /// <summary>
        /// Create a new job.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="newJob"></param>
        /// <returns></returns>
        public async Task<IMyJob> CreateNew(string tenantId, IMyJob newJob)
        {
            if(!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var job = MyJob.CreateNew(tenantId, newJob);
            return await Repository.Add(tenantId, job);
        }

        /// <summary>
        /// Create a new task 
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="id"></param>
        /// <param name="newTask"></param>
        /// <returns></returns>
        public async Task<IMyJobTask> CreateNewTask(string tenantId, string id, IMyJobTask newTask)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var repository = UnitOfWork.GetRepository<MyJobTask>();
            // The id argument is not passed on. The job link comes only from whatever newTask
            // carries into MyJobTask.CreateNew.
            var task = MyJobTask.CreateNew(tenantId, newTask);
            // The task takes its job's customer as the owner its changes are synchronized by.
            task.OwnerId = (await Repository.FindById(tenantId, task.JobId))?.CustomerId;
            return await repository.Add(tenantId, task);
        }

        /// <summary>
        /// Get a job by its unique id.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<IMyJob> GetById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var job = await Repository.FindById(tenantId, id);
            // FindById returns one job; FirstOrDefault unwraps the params array.
            return (await ResolveDependencies(job)).FirstOrDefault();
        }

        /// <summary>
        /// Get all jobs assigned to a user.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async Task<IMyJob[]> GetByUser(string tenantId, string userId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var taskRepository = UnitOfWork.GetRepository<MyJobTask>();
            var jobTaskResults = await taskRepository.Find(tenantId, x => x.AssignedTo.Any(y => y.Id == userId));
            var jobIds = jobTaskResults.Select(x => x.JobId).Distinct().ToArray();
            var jobs = await Repository.FindByIds<MyJob>(tenantId, jobIds);
            // Newest first. The cast to DomainEntity assumes every resolved job derives from it.
            return (await ResolveDependencies(jobs)).OrderByDescending(x => ((DomainEntity)x).CreatedDate).ToArray();
        }

        /// <summary>
        /// Get a job task by its unique id.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="id"></param>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public async Task<IMyJobTask> GetTaskById(string tenantId, string id, string taskId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var taskRepository = UnitOfWork.GetRepository<MyJobTask>();
            var task = await taskRepository.FindById(tenantId, taskId);
            // The job id argument is not used. The task is found by taskId within the tenant only.
            return (await ResolveDependencies(tenantId, task)).FirstOrDefault();
        }

        /// <summary>
        /// Get all tasks of a job.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<IMyJobTask[]> GetTasksByJobId(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var taskRepository = UnitOfWork.GetRepository<MyJobTask>();
            var tasks = await taskRepository.Find(tenantId, x => x.JobId == id);
            // The cast to DomainEntity for ordering assumes every task derives from it.
            return (await ResolveDependencies(tenantId, tasks)).OrderByDescending(x => ((DomainEntity)x).CreatedDate).ToArray();
        }

        /// <summary>
        /// Delete a job.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task RemoveById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // Tasks are removed before the job, one by one. If a task removal fails partway, the
            // job and its remaining tasks are still stored. The task list also resolves locations,
            // which the removal itself does not use.
            var tasks = await GetTasksByJobId(tenantId, id);

            foreach(MyJobTask task in tasks)
            {
                // The tenant comes from the stored task, not the tenantId argument. The access
                // check runs again for each task.
                await RemoveTaskById(task.TenantId, task.JobId, task.Id);
            }

            // Jobs with no tasks go straight to this removal.
            await Repository.Remove(tenantId, id);
        }

        /// <summary>
        /// Delete a job task.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="jobId">Job id</param>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task RemoveTaskById(string tenantId, string jobId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var taskRepository = UnitOfWork.GetRepository<MyJobTask>();
            // The jobId argument is not used; removal goes by task id within the tenant.
            await taskRepository.Remove(tenantId, id);
        }

        /// <summary>
        /// Update a job.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="id"></param>
        /// <param name="job"></param>
        /// <returns></returns>
        public async Task<IMyJob> Update(string tenantId, string id, IMyJob job)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var existingJob = await Repository.FindById(tenantId, id);
            if (existingJob == null)
            {
                return null;
            }

            // Update returns the instance to store, so the result is reassigned rather than
            // assuming an in-place change.
            existingJob = existingJob.Update(job);
            //existingJob manages its own Id
            await Repository.Update(tenantId, existingJob.Id, existingJob);
            return (await ResolveDependencies(existingJob)).FirstOrDefault();
        }

        /// <summary>
        /// Update a job task.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="id"></param>
        /// <param name="taskId"></param>
        /// <param name="jobTask"></param>
        /// <returns></returns>
        public async Task<IMyJobTask> UpdateTask(string tenantId, string id, string taskId, IMyJobTask jobTask, bool resolveDependencies = true)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var jobTaskRepository = UnitOfWork.GetRepository<MyJobTask>();
            var existingJobTask = await jobTaskRepository.FindById(tenantId, taskId);
            // The result of Update is reassigned for the same reason as in Update. The id argument
            // is not used; the lookup goes by taskId.
            existingJobTask = existingJobTask.Update(jobTask);
            //existingJobTask manages its own Id
            await jobTaskRepository.Update(tenantId, existingJobTask.Id, existingJobTask);

            // Callers can skip the location lookup when they only need the stored task. In that
            // case the location is not filled in.
            if (resolveDependencies)
            {
                return (await ResolveDependencies(tenantId, existingJobTask)).FirstOrDefault();
            }

            return existingJobTask;
        }

        #region Private

        /// <summary>
        /// Resolve job dependencies.
        /// </summary>
        /// <param name="jobs"></param>
        /// <returns></returns>
        private async Task<IMyJob[]> ResolveDependencies(params IMyJob[] jobs)
        {
            // Distinct ids keep the customer lookup to one entry per customer, even when many jobs
            // share it. With no customers, an empty array is still passed to GetByIds.
            var customers = jobs.Where(n => !string.IsNullOrEmpty(n.CustomerId)).Select(n => n.CustomerId).Distinct();
            var customerIds = customers.ToList();
            var customerProfiles = await _tenantDomainService.GetByIds(customerIds.ToArray());

            // Group join, so every job is kept; a job whose CustomerId is empty, or matches no
            // returned tenant, is returned without its customer set.
            jobs = (from job in jobs
                    join tenant in customerProfiles on ((MyJob)job).CustomerId equals ((DomainEntity)tenant).Id into lj
                    let customer = lj.FirstOrDefault()
                    select customer == null ? job : ((MyJob)job).SetCustomer(((DomainEntity)customer).Id, customer.CorporateContact.Name)).ToArray();

            // Task counts are filled in after the customer join. Each job costs one more task
            // query, and that query checks tenant access again.
            foreach (var job in jobs)
            {
                if (job is MyJob myJob)
                {
                    //set job task counts.
                    var tasks = await GetTasksByJobId(myJob.TenantId, myJob.Id);
                    myJob.TaskCount = tasks.Count();
                    // Any status other than Completed counts as pending. A job with zero tasks has
                    // HasPendingTasks false.
                    myJob.HasPendingTasks = tasks.Count(x => x.Status != MyJobTaskStatus.Completed) > 0;
                }
            }

            return jobs;
        }

        /// <summary>
        /// Resolve job task dependencies.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="jobTasks"></param>
        /// <returns></returns>
        private async Task<IMyJobTask[]> ResolveDependencies(string tenantId, params IMyJobTask[] jobTasks)
        {
            var locations = jobTasks.Where(n => !string.IsNullOrEmpty(n.LocationId)).Select(n => n.LocationId).Distinct();

            var locationIds = locations.ToList();

            // Locations are looked up with Tenant.Any rather than tenantId, so a task may refer to
            // a location outside the task's own tenant.
            var locationProfiles = await _locationDomainService.GetByIds(Tenant.Any, locationIds.ToArray(), true);

            // Group join, so every task is kept; a task with no matching location gets
            // SetLocation(null). SingleOrDefault throws if the location lookup returns the same id
            // twice.
            jobTasks = (from jobTask in jobTasks
                        join location in locationProfiles on jobTask.LocationId equals ((DomainEntity)location).Id into lj
                        select ((MyJobTask)jobTask).SetLocation(lj.SingleOrDefault())).ToArray();

            // Each task asset takes its asset (number, description...) and each task its counts.
            var assetIds = jobTasks.SelectMany(n => n.Assets).Select(n => n.AssetId).Distinct().ToArray();
            var assets = assetIds.Any() ? await _assetDomainService.GetByIds(tenantId, assetIds) : new IAsset[0];
            foreach (MyJobTask jobTask in jobTasks)
            {
                foreach (var taskAsset in jobTask.Assets)
                    taskAsset.SetAsset(assets.FirstOrDefault(x => x.Id == taskAsset.AssetId));
                jobTask.AssetCount = jobTask.Assets.Length;
                jobTask.FormCount = jobTask.Forms?.Length ?? 0;
            }

            return jobTasks;
        }

        #endregion
    }
}
