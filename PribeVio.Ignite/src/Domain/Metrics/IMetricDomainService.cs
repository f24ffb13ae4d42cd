/*
 * Declares storing a metric under a tenant and searching metrics with a LINQ expression over the
 * concrete Metric type, either within one tenant or without a tenant argument.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.Ignite.Domain.Metrics
{
    public interface IMetricDomainService
    {
        Task CreateNew(string tenantId, IMetric metric);

        Task<IMetric[]> Search(Expression<Func<Metric, bool>> expression);

        Task<IMetric[]> Search(string tenantId, Expression<Func<Metric, bool>> expression);
    }
}
