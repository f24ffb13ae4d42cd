/*
 * Stores job records through the inherited repository and runs job work through the virtual Run
 * method. DoWork and DoWorkSync both build a job from the name, parameters, the current user's
 * name and the service's Type, save it through CreateNew, then call Run. DoWork starts Run on a
 * background task and returns at once, while DoWorkSync waits for it to finish. The base Run
 * completes without doing anything, so real work happens only in derived classes that override it.
 * RemoveById deletes any attached file before the job record, and Search returns one page sorted
 * by start date, newest first.
 */
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Sorting;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Jobs
{

    public class JobDomainService : DomainService<Jobs.Job>, IJobDomainService
    {
        private readonly ICurrentUser _currentUser;
        private readonly IFileDomainService _fileDomainService;

        /// <summary>
        /// This type is written onto each job that DoWork and DoWorkSync create; derived services
        /// can change it because the setter is protected.
        /// </summary>
        public JobType Type { get; protected set; } = JobType.LongRunningOperation;

        public JobDomainService(IApplicationContext applicationContext,
            Ignite.ICurrentUser currentUser, 
            IFileDomainService fileDomainService)
            : base(applicationContext)
        {
            // Both dependencies are required: a null argument fails construction with an
            // IgniteException carrying the parameter name.
            _currentUser = currentUser ?? throw new IgniteException(nameof(currentUser));
            _fileDomainService = fileDomainService ?? throw new IgniteException(nameof(fileDomainService));
        }

        public async Task<IJob> CreateNew(string tenantId, IJob job)
        {
            Job newJob = Job.CreateNew(tenantId, job);

            return await Repository.Add(tenantId, newJob);
        }

        public async Task<IJob> DoWork(string tenantId, string name, object parameters)
        {
            Job job = Job.CreateNew(tenantId, null, Type, name, parameters, _currentUser.Name);
            job = (Job)await CreateNew(tenantId, job);

            // The background task is not awaited, so the job returned below is the stored record
            // as it was before Run starts or finishes.
            Task.Run(async () => {  await Run(job); });

            return job;
        }

        public async Task<IJob> DoWorkSync(string tenantId, string name, object parameters)
        {
            Job job = Job.CreateNew(tenantId, null, Type, name, parameters, _currentUser.Name);
            job = (Job)await CreateNew(tenantId, job);

            await Run(job);

            return job;
        }

        public async Task RemoveById(string tenantId, string id)
        {
            // FindById may return null, in which case a missing id is skipped.
            Job existingJob = await Repository.FindById(tenantId, id);
            if (existingJob == null)
            {
                return;
            }

            //Remove file if its attached
            if (existingJob != null && existingJob.Attachment != null && !string.IsNullOrEmpty(existingJob.Attachment.InternalName))
            {
                // The attached file is removed while the job record still holds its internal name,
                // before the record itself is deleted.
                await _fileDomainService.Remove(tenantId, existingJob.Attachment.InternalName);
            }

            // Deletes under the tenant id stored on the job rather than the tenantId argument.
            await Repository.Remove(existingJob.TenantId, id);
        }

        public virtual async Task Run(IJob job)
        {
            await Task.FromResult( 0);
        }

        public async Task<IJob[]> Search(string tenantId, ISearchCriteria<Jobs.Job> searchCriteria)
        {
            Expression<Func<Job, bool>> filter = new SearchCriteriaExpressionBuilder<Job>().AddSearchCriteria(searchCriteria).Build();
            SortingCriteria<Job> sortingCriteria = SortingCriteria<Job>.CreateNew();
            // The filter comes only from searchCriteria, while the order is fixed here: latest
            // StartDate first, then paged by the criteria's PageSize and PageNumber.
            sortingCriteria.AddSortingCriteriaItem(SortingType.OrderByDescending, n => n.StartDate);

            var jobs = await Repository.Find(tenantId, filter, sortingCriteria, searchCriteria.PageSize, searchCriteria.PageNumber);

            return jobs;
        }

        public async Task<IJob> Update(string tenantId, string id, IJob job)
        {
            Job existingJob = await Repository.FindById(tenantId, id);
            if (existingJob == null)
            {
                return null;
            }

            // Job.Update returns the job to save, and that result, not the record first loaded, is
            // written back and returned.
            existingJob = existingJob.Update(job);

            await Repository.Update(existingJob.TenantId, id, existingJob);

            return existingJob;
        }
    }
}
