/*
 * Declares tenant-scoped license operations. They cover creation in bulk, distribution to a
 * branch, allocation queries, assignment and revocation by permission, hardware-bound registration
 * and validation, criteria and expression search, update and removal.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Licenses;
using PribeVio.TESSALink.Model.Users;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System;

namespace PribeVio.TESSALink.Domain {

    public interface ILicenseDomainService : IDomainService {
        /// <summary>
        /// Assignment and revocation are keyed by a permission string. Assignment takes a whole
        /// User, while revocation needs only a user id.
        /// </summary>
        Task<ILicense> AssignToUser(string tenantId, string permission, User user);
        Task<int> Count(string tenantId);
        /// <summary>
        /// CreateNew takes a quantity alongside the license, yet still returns a single ILicense.
        /// </summary>
        Task<ILicense> CreateNew(string tenantId, ILicense license, int quantity);
        /// <summary>
        /// Distribute sends the given license ids to one branch and returns concrete License
        /// objects, not ILicense.
        /// </summary>
        Task<License[]> Distribute(string tenantId, string branchId, string[] licenseIds);
        Task<ILicense[]> GetAll(string tenantId);
        Task<ILicense[]> GetAllocated(string tenantId);
        Task<ILicense> GetById(string tenantId, String id);
        Task<ILicense[]> GetByUser(string tenantId, string userId);
        Task<ILicense[]> GetUnAllocated(string tenantId);
        Task<bool> HasAnyInUse(string tenantId, string permission);
        /// <summary>
        /// Registration and validation both take a hardwareId. Validation also takes a specific
        /// license id.
        /// </summary>
        Task<ILicense> RegisterLicense(string tenantId, User user, string permission, string hardwareId);
        Task RemoveById(string tenantId, string id);
        Task<ILicense> RevokeFromUser(string tenantId, string permission, string userId);
        Task<ILicense[]> Search(string tenantId, ISearchCriteria<License> searchCriteria, bool recursive = false);
        Task<ILicense[]> Search(string tenantId, Expression<Func<License, bool>> expression);
        Task<ILicense> Update(string tenantId, String id, ILicense license);
        Task<ILicense> ValidateLicense(string tenantId, User user, string hardwareId, string licenseId);
    }
}
