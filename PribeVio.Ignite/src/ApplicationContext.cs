/*
 * Extends the default application context with a metric domain service, and rejects null for it
 * just as the base rejects null for its own dependencies.
 */
namespace PribeVio.Ignite
{
    using PribeVio.Ignite.Domain.Metrics;
    using Microsoft.Extensions.Caching.Memory;
    using Microsoft.Extensions.Options;

    public class ApplicationContext : DefaultApplicationContext
    {
        #region Constructors

        public ApplicationContext(IUnitOfWork unitOfWork, IMemoryCache memoryCache, IOptions<ApplicationOptions> options,
            ICurrentUser currentUser, IMetricDomainService metricDomainService, IInstrumentation instrumentation)
            : base(unitOfWork, memoryCache, options, currentUser, instrumentation)
        {
            MetricDomainService = metricDomainService ?? throw new IgniteException("metricDomainService");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Static, so each constructed context replaces the value shared by every instance and by
        /// code that reads it without any context.
        /// </summary>
        public static IMetricDomainService MetricDomainService;

        #endregion
    }
}
