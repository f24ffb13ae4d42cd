/*
 * GetOrCreateLocalBranch asynchronously returns an IClientBranch for a tenant id.
 */
using System.Threading.Tasks;
using PribeVio.Ignite.Domain.Synchronization;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public interface IBranchService
    {
        Task<IClientBranch> GetOrCreateLocalBranch(string tenantId);
    }
}
