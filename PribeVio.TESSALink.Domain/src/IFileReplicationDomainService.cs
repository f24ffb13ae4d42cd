using PribeVio.Ignite.DataReplication;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain {
    public interface IFileReplicationDomainService {
        /// <summary>
        /// Raised to report replication status while replication runs.
        /// </summary>
        event DataReplicationStatusReportedEventHandler OnFileReplicationStatusReported;

        /// <summary>
        /// Starts to replicate the files of the given tenants
        /// </summary>
        Task StartReplication(string[] tenantIds);

        /// <summary>
        /// Stops all replication tasks that are running
        /// </summary>
        Task StopReplication();
    }
}
