/*
 * Persists metrics and queries them through the repository inherited from DomainService. CreateNew
 * copies the incoming metric into a new entity stamped with the given tenant before adding it.
 * Both Search overloads end in the same repository query, with no page size or page number.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Domain.Metrics
{
    public class MetricDomainService : DomainService<Metric>, IMetricDomainService
    {
        public MetricDomainService(IOptions<ApplicationOptions> applicationOptions, IMemoryCache memoryCache, IRepository<Metric> repository, IInstrumentation instrumentation)
            : base(applicationOptions, memoryCache, repository, instrumentation)
        {
        }

        public async Task CreateNew(string tenantId, IMetric metric)
        {
            // The copy takes its tenant from the argument, not from the incoming metric, and
            // recomputes the request and response sizes.
            var newMetric = Metric.CreateNew(tenantId, metric);
            await Repository.Add(tenantId, newMetric);
        }

        /// <summary>
        /// Searches for metrics
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public async Task<IMetric[]> Search(Expression<Func<Metric, bool>> expression)
        {
            // Delegates to the tenant-scoped overload with a null tenant id.
            return await Search(null, expression);
        }

        /// <summary>
        /// Searches for metrics
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        public async Task<IMetric[]> Search(string tenantId, Expression<Func<Metric, bool>> expression)
        {
            // Passing null page size and page number asks the repository for an unpaged query.
            return await Repository.Find(tenantId, expression, pageSize: null, pageNumber: null);
        }
    }
}
