/*
 * Gates every public license operation on a branch-hierarchy check from the tenant domain service,
 * then reads and writes License entities through the inherited Repository. Licenses move between
 * tenants through Distribute and are bound to users and machines by AssignToUser, RegisterLicense
 * and ValidateLicense. Creating the first license or removing the last one switches the tenant's
 * licensed state. Most results pass through ResolveDependencies, which keeps only licenses owned
 * by a branch of the requested tenant and stamps each with that branch's corporate contact name.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Model.Licenses;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Users;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain;

/// <summary>
/// Repository used throughout comes from the DomainService&lt;License&gt; base, which receives the
/// application context in the constructor.
/// </summary>
public class LicenseDomainService : DomainService<License>, ILicenseDomainService
{
    /// <summary>
    /// Captured once at construction; AssignToUser uses its TenantId as the fallback pool of free
    /// licenses.
    /// </summary>
    private readonly ICurrentUser _currentUser;
    private readonly ITenantDomainService _tenantDomainService;

    public LicenseDomainService(IApplicationContext applicationContext, ITenantDomainService tenantDomainService) : base(applicationContext)
    {
        // A null tenant service is rejected here, because every public method calls it before
        // touching the repository.
        _tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
        _currentUser = applicationContext.CurrentUser;
    }

    /// <summary>
    /// Assigns the given license to a given user.
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="permission"></param>
    /// <param name="user"></param>
    /// <returns></returns>
    public async Task<ILicense> AssignToUser(string tenantId, string permission, User user)
    {
        // Every method except Search passes false as the second argument; Search forwards its own
        // recursive flag instead.
        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        // Branches of the caller's own tenant, fetched recursively, decide whether the target
        // tenant may borrow a free license from the caller's pool.
        var tenants = await _tenantDomainService.GetBranches(_currentUser.TenantId, true);

        // A license is free when it carries the requested permission and no UserId.
        var licenses = await this.Repository.Find(tenantId, n => n.Permission == permission && n.UserId == null, callerMethodName: nameof(AssignToUser));

        // The fallback runs only when the target has no free license and is among the caller's
        // branches. For example, with the caller in tenant A and target branch B holding no free
        // license, the first free license in A is moved to B. If B is not a branch and has none,
        // licenses stays empty and First() below throws InvalidOperationException.
        if (licenses.Length == 0 && tenants.Any(n => ((Tenant)n).Id == tenantId))
        {
            licenses = await this.Repository.Find(_currentUser.TenantId, n => n.Permission == permission && n.UserId == null, callerMethodName: nameof(AssignToUser));

            if (licenses.Length == 0)
            {
                throw new TESSALinkException("There are no licenses avaliable for this feature.");
            }

            // Distribute repeats the access check for the caller's tenant, changes the license's
            // TenantId to the target and returns the moved license, so First() below picks it.
            licenses = await this.Distribute(_currentUser.TenantId, tenantId, new[] { licenses.First().Id });
        }

        // SetUserId returns the license itself, so the fluent result can be stored directly.
        License license = licenses.First()
                                  .SetUserId(user);

        await this.Repository.Update(tenantId, license.Id, license, nameof(AssignToUser));

        // FirstOrDefault yields null when ResolveDependencies finds no branch of tenantId matching
        // the license's TenantId.
        return (await this.ResolveDependencies(tenantId, license)).FirstOrDefault();
    }

    /// <summary>
    /// Counts records
    /// </summary>
    /// <param name="tenantId">Tenant identifier</param>
    /// <returns></returns>
    public async Task<int> Count(string tenantId)
    {
        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        // The x != null predicate matches every record, so this counts all licenses of the tenant.
        return await this.Repository.Count(tenantId, x => x != null);
    }

    /// <summary>
    /// Creates a new License.
    /// </summary>
    /// <param name="tenantId">Tenant identifier</param>
    /// <param name="license">License</param>
    /// <param name="quantity">number of licenses to create based on this license</param>
    /// <returns></returns>
    public async Task<ILicense> CreateNew(string tenantId, ILicense license, int quantity)
    {
        // Holds the last license added by the loop, which is the only one returned.
        License offending_license = null;

        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        // Taken before any insert, so the tenant is switched to licensed only when these are its
        // first licenses.
        int existingCount = await this.Repository.Count(tenantId, x => x != null);

        for (int counter = 0; counter < quantity; counter++)
        {
            // Each pass builds a fresh License from the same template, so every copy gets its own
            // identity.
            License currentLicense = License.CreateNew(tenantId, license);

            // Testbench licenses receive a random GUID key at creation; other permissions get
            // their key later in RegisterLicense.
            if (currentLicense.Permission == "add-on:testbench")
            {
                currentLicense.SetLicenseKey(Guid.NewGuid().ToString());
            }

            // Because the check runs on every pass, a template carrying a UserId yields at most
            // one stored license before this throws. Testbench templates skip the check.
            if (!string.IsNullOrEmpty(license.UserId) && license.Permission != "add-on:testbench" &&
                await this.Repository.Exists(tenantId, x => x.UserId == license.UserId))
            {
                throw new TESSALinkException("User " + license.UserId + " already has a license.");
            }

            await this.Repository.Add(tenantId, currentLicense, nameof(CreateNew));

            offending_license = currentLicense;
        }

        if (existingCount == 0)
        {
            //update tenant to be not a trial and licensed
            await _tenantDomainService.SetAsLicensed(tenantId);
        }

        return (await ResolveDependencies(tenantId, offending_license)).FirstOrDefault();
    }

    /// <summary>
    /// Distributes a license to a given tenant branch.
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="branchId"></param>
    /// <param name="licenseIds"></param>
    /// <returns></returns>
    public async Task<License[]> Distribute(string tenantId, string branchId, string[] licenseIds)
    {
        // Collects the licenses in the order returned by FindByIds, after each has been moved.
        List<License> distributedLicenses = new List<License>();

        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        // The lookup is scoped to the source tenant, so IDs owned by another tenant are not found.
        License[] licenses = await this.Repository.FindByIds<License>(tenantId, licenseIds, nameof(Distribute));

        // Any missing ID makes the counts differ, and nothing moves because this check runs before
        // the updates.
        if (licenses.Length != licenseIds.Length)
        {
            throw new TESSALinkNotFoundException("One or more of the Licenses provided were not found.");
        }

        foreach (License license in licenses)
        {
            // Changing TenantId hands ownership to the branch, while the update below is still
            // keyed by the source tenant.
            license.SetTenantId(branchId);
            await this.Repository.Update(tenantId, license.Id, license, nameof(Distribute));
            distributedLicenses.Add(license);
        }

        return distributedLicenses.ToArray();
    }

    /// <summary>
    /// Gets ALL Licenses
    /// </summary>
    /// <param name="tenantId"></param>
    /// <returns></returns>
    public async Task<ILicense[]> GetAll(string tenantId)
    {
        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        // IDs of every branch in the hierarchy below tenantId; the query below spans all tenants
        // and filters by them.
        string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

        License[] licenses = await this.Repository.Find(Tenant.Any, x => hierarchyBranchIds.Contains(x.TenantId), GetSortCriteria(),
                                                        callerMethodName: nameof(GetAll));
        // ResolveDependencies further drops any license whose tenant is not a recursive branch of
        // tenantId.
        return await ResolveDependencies(tenantId, licenses);

    }

    /// <summary>
    /// Gets all allocated licenses
    /// </summary>
    /// <param name="tenantId"></param>
    /// <returns></returns>
    public async Task<ILicense[]> GetAllocated(string tenantId)
    {
        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        // A license counts as allocated when its UserId is non-null, whatever its HardwareId.
        License[] licenses = await this.Repository.Find(tenantId, x => x.UserId != null, callerMethodName: nameof(GetAllocated));

        return await ResolveDependencies(tenantId, licenses);
    }

    /// <summary>
    /// Gets a license by ID.
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<ILicense> GetById(string tenantId, string id)
    {
        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        // The lookup spans all tenants; the license is returned only if ResolveDependencies finds
        // its tenant among the branches of tenantId, and otherwise the result is null.
        License license = await this.Repository.FindById(Tenant.Any, id, nameof(GetById));

        return (await ResolveDependencies(tenantId, license)).FirstOrDefault();
    }

    /// <summary>
    /// Gets a license based on the User Id
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="userId"></param>
    /// <returns></returns>
    /// <exception cref="TESSALinkException"></exception>
    public async Task<ILicense[]> GetByUser(string tenantId, string userId)
    {
        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        License[] licenses = await this.Repository.Find(tenantId, x => x.UserId == userId, callerMethodName: nameof(GetByUser));

        // An empty result raises a not-found exception rather than returning an empty array.
        if (licenses == null || licenses.Length == 0)
        {
            throw new TESSALinkNotFoundException("There are no Licenses for User " + userId);
        }

        return await ResolveDependencies(tenantId, licenses);
    }

    /// <summary>
    /// Gets all available licenses.
    /// </summary>
    /// <param name="tenantId"></param>
    /// <returns></returns>
    public async Task<ILicense[]> GetUnAllocated(string tenantId)
    {
        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        // Unallocated means UserId is null; the licenses AssignToUser picks from are the subset
        // that also carry the requested permission.
        License[] licenses = await this.Repository.Find(tenantId, x => x.UserId == null, callerMethodName: nameof(GetUnAllocated));

        return await ResolveDependencies(tenantId, licenses);
    }

    /// <summary>
    /// Checks if the specified tenant has at least one license associated.
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="permission"></param>
    /// <returns></returns>
    public async Task<bool> HasAnyInUse(string tenantId, string permission)
    {
        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        // Matches any license with the permission, allocated or not.
        bool exists = await this.Repository.Exists(tenantId, n => n.Permission == permission);
        return exists;
    }

    /// <summary>
    /// Registers a new license or if one already exists for the given hardwareId, updates last phone home
    /// and returns that license.
    /// </summary>
    /// <param name="tenantId">Tenant id.</param>
    /// <param name="user">User making the request.</param>
    /// <param name="permission">AddOn permission for the request.</param>
    /// <param name="hardwareId">HardwareId for unique machine identification.</param>
    /// <returns></returns>
    public async Task<ILicense> RegisterLicense(string tenantId, User user, string permission, string hardwareId)
    {
        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        // The user must hold the add-on permission itself before any license is touched.
        if (!user.AddOnPermissions.Any(n => n == permission))
        {
            throw new TESSALinkException(user.FirstName + " " + user.LastName + " does not have the AddOn Permission");
        }

        // All licenses of the permission in the tenant; the steps below choose among them in
        // memory.
        License[] licenses = await this.Repository.Find(tenantId, n => n.Permission == permission, callerMethodName: nameof(RegisterLicense));

        if (licenses == null)
        {
            throw new TESSALinkException("There are no licenses avaliable for this permission: " + permission + ".");
        }

        // First preference is an exact user-and-machine match, returned unchanged, without a new
        // phone-home time or tenant name.
        License license = licenses.FirstOrDefault(n => n.HardwareId == hardwareId && n.UserId == user.Id);

        if (license != null)
        {
            return license;
        }

        // Next comes a license already bound to the user with no machine, then any license free of
        // both user and machine. A license freed by RevokeFromUser qualifies here.
        license = licenses.FirstOrDefault(n => n.HardwareId == null && n.UserId == user.Id) ??
                  licenses.FirstOrDefault(n => n.HardwareId == null && n.UserId == null);

        if (license != null)
        {
            // Binding issues a new GUID key every time, so a key obtained earlier for another
            // machine no longer validates.
            license = license.SetUserId(user)
                             .SetHardwareId(hardwareId)
                             .SetLastPhoneHome(DateTime.UtcNow)
                             .SetLicenseKey(Guid.NewGuid().ToString());

            await this.Repository.Update(Tenant.Any, license.Id, license, nameof(RegisterLicense));
            return license;
        }
        else
        {
            // With no reusable license, a new one is created for the user and machine and counted
            // through CreateNew, which may set the tenant as licensed.
            License newLicense = License.CreateNew(tenantId, user, permission, null, hardwareId, DateTime.UtcNow, []);
            ILicense createdLicense = await this.CreateNew(tenantId, newLicense, 1);

            // CreateNew already resolved tenant names; this pass resolves them again for the same
            // branches.
            return (await this.ResolveDependencies(tenantId, createdLicense)).FirstOrDefault();
        }
    }

    /// <summary>
    /// Removes a Licnese by ID.
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="id"></param>
    /// <returns></returns>
    /// <exception cref="TESSALinkNotFoundException"></exception>
    public async Task RemoveById(string tenantId, string id)

    {
        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        License license = await this.Repository.FindById(tenantId, id, nameof(RemoveById));

        // Licenses bound to a user must be revoked with RevokeFromUser before they can be removed.
        if (!string.IsNullOrEmpty(license.UserId))
        {
            throw new TESSALinkException("This License cannot be deleted because it is associated with a user.");
        }

        await this.Repository.Remove(tenantId, id, nameof(RemoveById));

        // Removing the last head-office license clears the tenant's branches; the count runs after
        // Remove, so it excludes this license.
        if ("add-on:head-office" == license.Permission)
        {
            if (await this.Repository.Count(tenantId, x => x.Permission == "add-on:head-office") == 0)
            {
                await _tenantDomainService.ClearBranches(tenantId);
            }
        }


        // Once no license remains, the tenant is switched back to unlicensed, mirroring CreateNew.
        if (await this.Repository.Count(tenantId, x => x != null) == 0)
        {
            await _tenantDomainService.SetAsUnlicensed(tenantId);
        }
    }

    /// <summary>
    /// Revoke a License from a User
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="permission"></param>
    /// <param name="userId"></param>
    /// <returns></returns>
    public async Task<ILicense> RevokeFromUser(string tenantId, string permission, string userId)
    {
        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        // Every license of the permission held by this user is revoked, not just the first.
        License[] licenses = await this.Repository.Find(tenantId, n => n.Permission == permission && n.UserId == userId, callerMethodName: nameof(RevokeFromUser));

        if (licenses.Length != 0)
        {
            foreach (License license in licenses)
            {
                license.RevokeUser();
                // Clearing HardwareId with the user leaves the license free in both respects, so
                // RegisterLicense can hand it to any user on any machine.
                license.SetHardwareId(null);
                await this.Repository.Update(tenantId, license.Id, license, nameof(RevokeFromUser));
            }

            return (await this.ResolveDependencies(tenantId, licenses)).FirstOrDefault();
        }

        // Null signals that the user held no license for this permission.
        return null;
    }

    /// <summary>
    /// Searches Licenses
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="searchCriteria"></param>
    /// <returns></returns>
    public async Task<ILicense[]> Search(string tenantId, ISearchCriteria<License> searchCriteria, bool recursive = false)
    {
        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        // The branch set follows the same recursive flag used for the access check.
        string[] tenantIds = (await _tenantDomainService.GetBranches(tenantId, recursive)).Select(x => ((DomainEntity)x).Id).ToArray();

        // Restricts results to the branch tenants, and is merged with the caller's criteria into
        // one expression.
        SearchCriteriaItem<License> searchCriteriaItem =  SearchCriteriaItem<License>.CreateNew("tenantId", SearchCriteriaOperation.In, tenantIds);
        
        Expression<Func<License, bool>> combinedExpression = new SearchCriteriaExpressionBuilder<License>()
                                                             .AddSearchCriteriaItem(searchCriteriaItem)
                                                             .AddSearchCriteria(searchCriteria)
                                                             .Build();

        // The query spans all tenants, relying on the tenantId criterion for scoping; paging
        // values come from the caller's criteria.
        License[] licenses = await this.Repository.Find(Tenant.Any, combinedExpression, GetSortCriteria(), searchCriteria.PageSize,
                                                        searchCriteria.PageNumber, callerMethodName: nameof(Search));

        return await ResolveDependencies(tenantId, licenses);
    }

    /// <summary>
    /// Overload with no access check, no tenant-name resolution and no paging; results are only
    /// scoped to tenantId and sorted.
    /// </summary>
    public async Task<ILicense[]> Search(string tenantId, Expression<Func<License, bool>> expression)
    {
        ILicense[] licenses = (await this.Repository.Find(tenantId, expression, GetSortCriteria(), null, null,
                                                          nameof(Search)));


        return licenses;
    }

    /// <summary>
    /// Updates a License.
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="id"></param>
    /// <param name="license"></param>
    /// <returns></returns>
    public async Task<ILicense> Update(string tenantId, string id, ILicense license)
    {
        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        License existinglicense = await this.Repository.FindById(tenantId, id, nameof(Update));

        // Update returns the merged entity, which is what gets stored and returned.
        existinglicense = existinglicense.Update(license);

        await this.Repository.Update(tenantId, existinglicense.Id, existinglicense, nameof(Update));

        return (await this.ResolveDependencies(tenantId, existinglicense)).FirstOrDefault();
    }

    /// <summary>
    /// Determine if the the given key is a valid license for the machine of the specified user.
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="licenseId"></param>
    /// <returns>The license matching <paramref name="user"/>, <paramref name="hardwareId"/> and <paramref name="licenseId"/>, with its last phone home updated</returns>
    public async Task<ILicense> ValidateLicense(string tenantId, User user, string hardwareId, string licenseId)
    {
        if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, false))
        {
            throw new TESSALinkException("You do not have access to this tenant's data.");
        }

        // User, hardware ID and license key must all match for a license to be found.
        License[] licenses = await this.Repository.Find(tenantId,
                                                        n => n.HardwareId == hardwareId && n.LicenseKey == licenseId &&
                                                             n.UserId == user.Id, callerMethodName: nameof(ValidateLicense));

        if (licenses == null || !licenses.Any())
        {
            throw new TESSALinkException("License not found");
        }

        License license = licenses.FirstOrDefault();
        // Each successful validation refreshes the phone-home time to the current UTC moment.
        license = license?.SetLastPhoneHome(DateTime.UtcNow);
        await this.Repository.Update(tenantId, license?.Id, license, nameof(ValidateLicense));

        return (await this.ResolveDependencies(tenantId, license)).FirstOrDefault();
    }

    // ----------------------------- Private Methods ----------------------------- //
    private ISortingCriteria<License> GetSortCriteria()
    {
        // Orders by permission, lowercased and trimmed, ascending, then by TenantId descending.
        // For example, "add-on:a" sorts before " Add-on:B", and equal permissions list tenant "t2"
        // before "t1".
        SortingCriteria<License> SortCriteria = SortingCriteria<License>.CreateNew();

        SortCriteria.AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.Permission.ToLower()
                                                                         .Trim());
        SortCriteria.AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.TenantId);

        return SortCriteria;
    }

    /// <summary>
    /// An inner join of licenses to the recursive branches of tenantId: licenses from other tenants
    /// are dropped, and each kept license is stamped with its branch's corporate contact name.
    /// Output keeps the input order of licenses.
    /// </summary>
    private async Task<ILicense[]> ResolveDependencies(string tenantId, params ILicense[] licenses)
    {
        ITenant[] branches = await _tenantDomainService.GetBranches(tenantId, true);

        licenses = licenses.Join(branches,
                                 license => ((License)license).TenantId,
                                 tenant => ((DomainEntity)tenant).Id,
                                 (license, tenant) => (License)((License)license).SetTenantName(tenant.CorporateContact.Name)).ToArray();


        return licenses;
    }
}
