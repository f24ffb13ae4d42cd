/*
 * Finds the client branch stored for a tenant and creates and stores one when the tenant has none,
 * so later calls return the same branch.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Services
{
    public class BranchService : IBranchService
    {
        private readonly IRepository<ClientBranch> _branchRepository;
        private readonly IServiceProvider _serviceProvider;

        public BranchService(IServiceProvider serviceProvider, IRepository<ClientBranch> branchRepository)
        {
            _serviceProvider = serviceProvider ?? throw new TESSALinkException(nameof(serviceProvider));
            _branchRepository = branchRepository ?? throw new TESSALinkException(nameof(branchRepository));
        }

        /// <summary>
        /// Queries the repository for the tenant and takes the first match; when several exist, the
        /// others are ignored. A missing branch is built from a fresh server branch for the tenant
        /// and added before returning, so the next call finds it.
        /// </summary>
        public async Task<IClientBranch> GetOrCreateLocalBranch(string tenantId)
        {
            ClientBranch[] branches = await _branchRepository.Find(tenantId, x => x.TenantId == tenantId, callerMethodName: nameof(GetOrCreateLocalBranch));
            ClientBranch branch = branches.FirstOrDefault();

            if (branch == default)
            {
                branch = ServerBranch.CreateNew(tenantId).CreateClientBranch();
                await _branchRepository.Add(tenantId, branch, nameof(GetOrCreateLocalBranch));
            }

            return branch;
        }
    }
}
