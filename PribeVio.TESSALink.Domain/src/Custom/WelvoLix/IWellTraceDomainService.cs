using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Custom.WelvoLix;

namespace PribeVio.TESSALink.Domain.Custom.WelvoLix
{
    /// <summary>
    /// The well trace domain service.
    /// </summary>
    public interface IWellTraceDomainService : IDomainService
    {
        /// <summary>
        /// Creates the new.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="wellTraceData">The well trace data.</param>
        Task CreateNew(string tenantId, IWellTraceData wellTraceData);
    }
}
