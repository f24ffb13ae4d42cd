/*
 * Manages tenant-scoped user records and keeps the local repository in step with an external
 * authentication provider, assigning or revoking add-on licences as permissions change. Most
 * public methods first check that the target tenant lies on the caller's branch hierarchy. They
 * then read or write the repository and mirror the change to the provider. Results pass through
 * ResolveDependencies, which stamps each user with its tenant's corporate contact name. Creating
 * or updating a user either creates a provider account or links one found by email, and new
 * accounts get a welcome email built from an embedded HTML template.
 */
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Results;
using PribeVio.Ignite;
using PribeVio.Ignite.AuthenticationProviders.Auth0;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Security;
using PribeVio.Ignite.Sorting;
using PribeVio.Ignite.Services.EmailService;
using PribeVio.TESSALink.Model.Users;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Tenants;
using IO = System.IO;
using PribeVio.Ignite.Search;

namespace PribeVio.TESSALink.Domain
{
  /// <summary>
  /// Relies on the base DomainService&lt;User&gt; for Repository and CurrentUser; repository calls
  /// take a tenant id, Tenant.Any, or no tenant at all for lookups across every tenant.
  /// </summary>
  public class UserDomainService : DomainService<User>, IUserDomainService
  {
    /// <summary>
    /// Read only by GetUserInfo, which builds the OIDC authority URL and client id from it.
    /// </summary>
    private readonly IOptions<Auth0AuthenticationProviderOptions> _auth0AuthenticationProviderOptions;
    private readonly IAuthenticationProvider _authenticationProvider;     
    /// <summary>
    /// Taken from the application context once, at construction; it drives the admin check in
    /// CreateNew and the self-removal guard in RemoveById.
    /// </summary>
    private readonly ICurrentUser _currentUser;    
    private readonly IEmailService _emailService;
    private readonly IFileDomainService _fileDomainService;
    private readonly ILicenseDomainService _licenseDomainService;
    private readonly ITenantDomainService _tenantDomainService;

    public UserDomainService(IAuthenticationProvider authenticationProvider, IApplicationContext applicationContext,
      IEmailService emailService, IFileDomainService fileDomainService, ILicenseDomainService licenseDomainService,
      ITenantDomainService tenantDomainService, IOptions<Auth0AuthenticationProviderOptions> auth0AuthenticationProviderOptions) : base(applicationContext)
    {
      _authenticationProvider = authenticationProvider ?? throw new ArgumentNullException(nameof(authenticationProvider));
      _emailService = emailService ?? throw new ArgumentNullException(nameof(emailService));
      _fileDomainService = fileDomainService ?? throw new TESSALinkException(nameof(fileDomainService));
      _licenseDomainService = licenseDomainService ?? throw new TESSALinkException(nameof(licenseDomainService));
      _tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
      _currentUser = applicationContext.CurrentUser;
      _auth0AuthenticationProviderOptions = auth0AuthenticationProviderOptions;
    }

    /// <summary>
    /// Sets the blocked flag and saves it locally. The provider is updated only when the user is
    /// linked to a provider account, so unlinked users are blocked locally only. Returns null if
    /// the user's tenant is not among the branches ResolveDependencies joins against.
    /// </summary>
    public async Task<IUser> Block(string tenantId, string id, bool isBlocked)
    {
      if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
      {
        throw new TESSALinkException("You do not have access to this tenant's data.");
      }

      // Reads the repository directly rather than through GetById, so no provider permission
      // lookup is made here.
      var user = await Repository.FindById(tenantId, id);
      if (user == null)
      {
        throw new TESSALinkNotFoundException(nameof(id));
      }
      user.SetIsBlocked(isBlocked);
      await Repository.Update(tenantId, id, user);
      if (!string.IsNullOrEmpty(user.AuthenticationProviderUserId))
      {
        await _authenticationProvider.UpdateUser(tenantId, user);
      }

      return (await ResolveDependencies(tenantId, user)).FirstOrDefault();
    }

    /// <summary>
    /// The new password goes only to the provider, addressed by the stored provider id; the local
    /// record is not touched.
    /// </summary>
    public async Task ChangePassword(string tenantId, string id, string newPassword)
    {
      if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
      {
        throw new TESSALinkException("You do not have access to this tenant's data.");
      }

      var user = await GetById(tenantId, id);
      if (user == null)
      {
        throw new TESSALinkNotFoundException(nameof(id));
      }

      await _authenticationProvider.ChangePassword(user.AuthenticationProviderUserId, newPassword);
    }

    /// <summary>
    /// Steps run in this order: access check, duplicate-email check, customer add-on restriction,
    /// provider create-or-link, repository add, licence assignment. When the new entity has no
    /// email, nothing is stored or sent to the provider, but the built entity is still returned.
    /// </summary>
    public async Task<IUser> CreateNew(string tenantId, IUser user, bool verifyEmail = false, bool sendWellcomeEmail = true)
    {
      if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
      {
        throw new TESSALinkException("You do not have access to this tenant's data.");
      }

      var result = await GetByEmail(tenantId, user.Email);
      if (result != null)
      {
        throw new TESSALinkException("User with email " + user.Email + " already exists.");
      }

      // For non-admin callers, a target tenant that is not a direct branch of the caller's tenant
      // but is one of its customers may not receive add-on permissions. Example: caller tenant has
      // Branches [B1] and customers [C1]; creating in C1 with AddOnPermissions ["add-on:x"]
      // throws, while creating in B1, or in C1 with an empty array, passes.
      if (!await _authenticationProvider.IsUserAdmin(_currentUser.AuthenticationProviderId))
      {
        var tenant = await _tenantDomainService.GetById(_currentUser.TenantId);
        if(!tenant.Branches.Any(n => n == tenantId))
        {
          var customers = await _tenantDomainService.GetCustomers(_currentUser.TenantId);
          if(customers.Any(n => n.Id == tenantId) && user.AddOnPermissions.Length > 0)
          {
            throw new TESSALinkException("Customer Users only can have limited features.");
          }
        }
      }

      var newUser = User.CreateNew(tenantId, user);
      if (!string.IsNullOrEmpty(newUser.Email))
      {
        // The email is lowercased before the lookup, so an existing provider account is reused
        // rather than duplicated.
        var authUser = await _authenticationProvider.GetUserByEmail(newUser.Email.ToLower());
        if (authUser == null)
        {
          // A welcome email is sent only when a new provider account is created; its link is the
          // provider's reset-password link, so the user sets their own password.
          var authenticationProviderUserId = await _authenticationProvider.CreateUser(tenantId, newUser, verifyEmail);
          if (sendWellcomeEmail)
          {
            await SendWellcomeEmail(newUser.Email);
          }
          newUser.SetAuthenticationProviderUserId(authenticationProviderUserId);
        }
        else
        {
          // An existing account holding "admin:pribevio" or "execute:impersonate" may be linked
          // only within its own tenant; for any other tenant it must be reached through
          // Impersonate.
          if(authUser.Permissions.Any(n => n == "admin:pribevio") || authUser.Permissions.Any(n => n == "execute:impersonate"))
          {
            if(authUser.TenantId != tenantId)
            {
              throw new TESSALinkException("This user has Impersoate permission. Use Impersonate feature instead.");
            }
          }
          newUser.SetAuthenticationProviderUserId(authUser.AuthenticationProviderUserId);
          await _authenticationProvider.UpdateUser(tenantId, newUser);
        }
        // Licences are assigned after the record is stored, with one call per add-on permission.
        // The permissions come from the input user, not from the new entity.
        await Repository.Add(tenantId, newUser);

        foreach (var permission in user.AddOnPermissions)
        {
          await _licenseDomainService.AssignToUser(tenantId, permission, newUser);
        }
      }

      return (await ResolveDependencies(tenantId, newUser)).FirstOrDefault();
    }

    /// <summary>
    /// Returns users of every tenant in the hierarchy of tenantId, ordered by GetSortCriteria.
    /// ResolveDependencies then keeps only users whose tenant appears in GetBranches(tenantId,
    /// true).
    /// </summary>
    public async Task<IUser[]> GetAll(string tenantId)
    {      
      if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
      {
        throw new TESSALinkException("You do not have access to this tenant's data.");
      }      

      IUser[] users;      
      var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);            
      users = await Repository.Find(n => hierarchyBranchIds.Contains(n.TenantId), GetSortCriteria());      

      return await ResolveDependencies(tenantId, users);
    }

    /// <summary>
    /// Gathers the provider-side user for every local record in each listed tenant. Provider
    /// lookups that return null are skipped. The result order is not fixed because users are added
    /// in parallel.
    /// </summary>
    public async Task<IUser[]> GetAuthUsers(string[] tenantIds)
    {
      var users = new List<IUser>();
      foreach(var tenantId in tenantIds)
      {
        // Parallel.ForEach is synchronous, so each tenant finishes before the next begins. Up to
        // ProcessorCount × 5 lookups run at once, for example 40 on an 8-core machine. Each lookup
        // blocks its worker until the provider responds.
        Parallel.ForEach((await Repository.GetAll(tenantId, "")).Select(n => n.AuthenticationProviderUserId).ToList(), new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount * 5 }, (authId) =>
        {
          var u = _authenticationProvider.GetUserById(authId).GetAwaiter().GetResult();
          // List<T> is not safe for concurrent writes, so the adds are serialized by locking the
          // list itself.
          if(u != null)
            lock (users)
              users.Add(u);
        });        
      }

      return users.ToArray();
    }

    /// <summary>
    /// Without hasImpersonatePermission, only tenantId is searched. With it, every tenant is
    /// searched, and a record found in another tenant is moved into tenantId as a side effect.
    /// Returns null when nothing matches, and the first match when several do.
    /// </summary>
    public async Task<IUser> GetByAuthenticationProviderUserId(string tenantId, string authenticationProviderUserId, bool hasImpersonatePermission = false)
    {
      User[] users;
      if (hasImpersonatePermission)
      {
        users = await Repository.Find(x => x.AuthenticationProviderUserId == authenticationProviderUserId);
      }
      else
      {
        users = await Repository.Find(tenantId, x => x.AuthenticationProviderUserId == authenticationProviderUserId);
      }

      if (users == null || users.Length == 0)
      {
        return null;
      }

      var user = users.FirstOrDefault();
      if (hasImpersonatePermission && user.TenantId != tenantId)
      {
        var currentTenantId = user.TenantId;
        user.SetTenantId(tenantId);
        // The update is addressed with the tenant id the record held before SetTenantId changed
        // it.
        await Repository.Update(currentTenantId, user.Id, user);
      }

      return (await ResolveDependencies(tenantId, user)).FirstOrDefault();
    }

    /// <summary>
    /// Matching ignores case and surrounding whitespace on both sides. Returns null when there is
    /// no match or when the match is dropped by ResolveDependencies.
    /// </summary>
    public async Task<IUser> GetByEmail(string tenantId, string email)
    {
      if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
      {
        throw new TESSALinkException("You do not have access to this tenant's data.");
      }

      var users = await Repository.Find(tenantId, x => x.Email.ToLower().Trim() == email.ToLower().Trim());

      return (await ResolveDependencies(tenantId, users)).FirstOrDefault();
    }

    /// <summary>
    /// Permissions are filled from the provider using the record's own TenantId. Unlinked users get
    /// an empty array, so callers can enumerate without a null check. Returns null when the id is
    /// not found.
    /// </summary>
    public async Task<IUser> GetById(string tenantId, string id)
    {
      if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
      {
        throw new TESSALinkException("You do not have access to this tenant's data.");
      }

      var user = await Repository.FindById(tenantId, id);
      if (user == null)
      {
        return null;
      }
      if (user.AuthenticationProviderUserId != null)
        user.Permissions = await _authenticationProvider.GetPermissions(user.TenantId, user.AuthenticationProviderUserId);
      else
        user.Permissions = new string[0];
      return (await ResolveDependencies(tenantId, user)).FirstOrDefault();
    }

    /// <summary>
    /// Collects the ids of users holding an allocated licence for the given permission, then
    /// filters GetAll, so GetAll's access check applies. A caller with the "admin:pribevio" scope
    /// is always included when their exact, case-sensitive email appears in the list, even without
    /// a licence.
    /// </summary>
    public async Task<IUser[]> GetLicensedUsers(string tenantId, string permission)
    {
      var usedLicenses = await _licenseDomainService.GetAllocated(tenantId);
      List<string> userIds = usedLicenses.Where(x => x.Permission == permission).Select(x => x.UserId).ToList();
      var users = await GetAll(tenantId);
      if (CurrentUser.Scopes.Contains("admin:pribevio"))
      {
        var currentUser = users.SingleOrDefault(x => x.Email == CurrentUser.Email);
        if (currentUser != null)
        {
          if (!userIds.Contains(currentUser.Id))
          {
            userIds.Add(currentUser.Id);
          }
        }
      }
      return users.Where(x => userIds.Contains(x.Id)).ToArray();
    }

    public async Task<string[]> GetRolePermissions(string roleId)
    {
      return await _authenticationProvider.GetRolePermissions(roleId);
    }

    /// <summary>
    /// Looks the user up in tenantId only, without the impersonation flag. Returns the stored
    /// signature file's bytes, or null when the user, the image, its internal name or the file is
    /// missing.
    /// </summary>
    public async Task<byte[]> GetSignature(string tenantId, string authenticationProviderId)
    {
      var user = await GetByAuthenticationProviderUserId(tenantId, authenticationProviderId);
      if (user != null && user.SignatureImage != null && !string.IsNullOrEmpty(user.SignatureImage.InternalName))
      {
        var file = await _fileDomainService.GetFileByName(tenantId, user.SignatureImage.InternalName);
        if(file != null)
        {
          return file.Contents;
        }
      }
      return null;
    }

    public async Task<UserInfoResult> GetUserInfo(string accessToken)
    {
      var client = new OidcClient(new OidcClientOptions() { Authority = $"https://{_auth0AuthenticationProviderOptions.Value.Domain}", ClientId = _auth0AuthenticationProviderOptions.Value.ClientId });
      return await client.GetUserInfoAsync(accessToken);
    }

    /// <summary>
    /// With no local record, the provider user is updated for newTenantId and returned without
    /// being stored locally. Otherwise the record is moved to newTenantId and saved under its old
    /// tenant id, then the provider is updated with the extra flag set. The result does not go
    /// through ResolveDependencies, so no tenant name is set.
    /// </summary>
    public async Task<IUser> Impersonate(string authenticationProviderUserId, string newTenantId)
    {
      var authUsers = await Repository.Find(x => x.AuthenticationProviderUserId == authenticationProviderUserId);
      var user = authUsers.FirstOrDefault();

      if (user == null)
      {
        var authUser = await _authenticationProvider.GetUserById(authenticationProviderUserId);
        await _authenticationProvider.UpdateUser(newTenantId, authUser);
        return authUser;
      }

      // Permissions are read before the tenant changes, so they reflect the user's original
      // tenant.
      user.Permissions = await _authenticationProvider.GetPermissions(user.TenantId, user.AuthenticationProviderUserId);

      var currentTenantId = user.TenantId;
      user.SetTenantId(newTenantId);
      await Repository.Update(currentTenantId, user.Id, user);

      await _authenticationProvider.UpdateUser(newTenantId, user, true);
      return user;
    }

    /// <summary>
    /// tenantId serves only the access check; admin status is asked of the provider by provider
    /// user id alone.
    /// </summary>
    public async Task<bool> IsUserAdmin(string tenantId, string authenticationProviderUserId)
    {
      if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
      {
        throw new TESSALinkException("You do not have access to this tenant's data.");
      }

      return await _authenticationProvider.IsUserAdmin(authenticationProviderUserId);
    }

    /// <summary>
    /// Claims from the userinfo endpoint are copied onto the token returned by the provider login.
    /// </summary>
    public async Task<AuthenticationToken> Login(string email, string password)
    {
      var authenticationToken = await _authenticationProvider.Login(email, password);      
      var userInfo = await GetUserInfo(authenticationToken.AccessToken);
      authenticationToken.Claims = userInfo.Claims;
      return authenticationToken;
    }

    /// <summary>
    /// Existence is checked with a tenant-scoped lookup. The provider account is then deleted
    /// first, followed by every local record in the tenant carrying that provider id.
    /// </summary>
    public async Task RemoveByAuthenticationProviderUserId(string tenantId, string authenticationProviderUserId)
    {
      if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
      {
        throw new TESSALinkException("You do not have access to this tenant's data.");
      }

      var result = await GetByAuthenticationProviderUserId(tenantId, authenticationProviderUserId);

      if (result == null)
      {
        throw new TESSALinkNotFoundException(nameof(authenticationProviderUserId));
      }

      await _authenticationProvider.DeleteUser(tenantId, authenticationProviderUserId);
      await Repository.Remove(tenantId, x => x.AuthenticationProviderUserId == authenticationProviderUserId);
    }

    /// <summary>
    /// Guard order: not found, removing oneself, removing an admin; all three throw
    /// TESSALinkNotFoundException. Licences are then revoked for each add-on. For a linked user,
    /// UpdateUserAddonPermissions is run against an empty target set before the provider account is
    /// deleted, and the local record is removed last.
    /// </summary>
    public async Task RemoveById(string tenantId, string id)
    {
      if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
      {
        throw new TESSALinkException("You do not have access to this tenant's data.");
      }
      var user = await GetById(tenantId, id);
      if (user == null)
      {
        throw new TESSALinkNotFoundException("User " + id + " was not found.");
      }

      // Self-removal is detected by an exact email comparison with the caller.
      if((user as User).Email == _currentUser.Email)
      {
        throw new TESSALinkNotFoundException("You cannot remove yourself. Please contact the support for more information.");
      }

      var isAdmin = !string.IsNullOrEmpty(user.AuthenticationProviderUserId) && await _authenticationProvider.IsUserAdmin(user.AuthenticationProviderUserId);
      if (isAdmin)
      {
        throw new TESSALinkNotFoundException("Administrator users cannot be deleted using the system. Please contact the support for more information.");
      }

      foreach (var addOn in user.AddOnPermissions)
      {         
        await _licenseDomainService.RevokeFromUser(tenantId, addOn, id);
      }

      if (user.AuthenticationProviderUserId != null)
      {        
        await UpdateUserAddonPermissions(tenantId, id, user.AddOnPermissions, new string[] { });
        await _authenticationProvider.DeleteUser(tenantId, (user as User).AuthenticationProviderUserId);
      }

      await Repository.Remove(tenantId, id);
    }

    /// <summary>
    /// Provider accounts are deleted one by one before all of the tenant's local records are
    /// removed in a single call.
    /// </summary>
    public async Task RemoveByTenantId(string tenantId)
    {
      if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
      {
        throw new TESSALinkException("You do not have access to this tenant's data.");
      }

      var users = await Repository.Find(tenantId, x => x.TenantId == tenantId);
      foreach (var user in users)
      {
        await _authenticationProvider.DeleteUser(tenantId, user.AuthenticationProviderUserId);
      }

      await Repository.Remove(tenantId, (User user) => user.TenantId == tenantId);
    }

    /// <summary>
    /// The recursive flag widens both the access check and the branch list. The query is built as
    /// "tenantId In [ids from GetBranches]" combined with the caller's criteria. It is run against
    /// Tenant.Any with the caller's page size and page number, then sorted by GetSortCriteria.
    /// </summary>
    public async Task<IUser[]> Search(string tenantId, ISearchCriteria<User> searchCriteria, bool recursive = false)
    {
      if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive))
      {
        throw new TESSALinkException("You do not have access to this tenant's data.");
      }

      var tenantFieldSearchCriteriaItem = SearchCriteriaItem<User>.CreateNew("tenantId", SearchCriteriaOperation.In, (await _tenantDomainService.GetBranches(tenantId, recursive)).Select(x => x.Id).ToArray());
      var expressionBuilder = new SearchCriteriaExpressionBuilder<User>().AddSearchCriteriaItem(tenantFieldSearchCriteriaItem).AddSearchCriteria(searchCriteria);
      var whereClause = expressionBuilder.Build();
      var users = await Repository.Find(Tenant.Any, whereClause, GetSortCriteria(), searchCriteria.PageSize, searchCriteria.PageNumber);
      return await ResolveDependencies(tenantId, users);
    }

    public async Task SendResetPasswordEmail(string email)
    {
      string template = GetTemplate("ResetPasswordTemplate.html");
      var link = await _authenticationProvider.GenerateResetPasswordLink(email);
      // Every "|ResetPasswordLink|" placeholder in the template is replaced with the provider
      // link, and the body is sent as HTML.
      var emailBody = template.Replace("|ResetPasswordLink|", link);
      
      _emailService.Send("Password Change Request", new string[] { email }, emailBody, true);
    }

    /// <summary>
    /// Finds the local record already stored in newTenantId for this provider id and asks the
    /// provider to switch identity. Local data is not changed, and the record, or null, is returned
    /// without tenant-name resolution.
    /// </summary>
    public async Task<IUser> SwitchIdentity(string authenticationProviderUserId, string newTenantId)
    {
      var authUsers = await Repository.Find(x => x.TenantId == newTenantId && x.AuthenticationProviderUserId == authenticationProviderUserId);
      var user = authUsers.FirstOrDefault();

      await _authenticationProvider.SwitchIdentity(newTenantId, authenticationProviderUserId);
      return user;
    }

    /// <summary>
    /// The duplicate check passes the record's id, so a user keeping its own email does not clash
    /// with itself. The record is found across all tenants, and its actual tenant must also pass
    /// the access check. The merged entity is saved once before the provider sync and again
    /// afterwards.
    /// </summary>
    public async Task<IUser> Update(string tenantId, string id, IUser user, bool updatePermissions = true)
    {
      if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
      {
        throw new TESSALinkException("You do not have access to this tenant's data.");
      }

      var duplicates = await Repository.CheckForDuplicates(tenantId, id, n => n.Email.ToLower().Trim() == user.Email.ToLower().Trim());
      if (duplicates)
      {
        throw new TESSALinkException("User with email " + user.Email + " already exists.");
      }

      var currentUserData = await Repository.FindById(Tenant.Any, id);
      if (currentUserData != null && !await _tenantDomainService.IsTenantOnMyBranchHierarchy(currentUserData.TenantId))
      {
        throw new TESSALinkException("You do not have access to this tenant's data.");
      }
      if (currentUserData == null)
      {
        throw new TESSALinkNotFoundException(nameof(id));
      }
      var existingUser = currentUserData.Update(user);
      await Repository.Update(tenantId, id, existingUser);
      if (updatePermissions)
      {
        // An unlinked user with an email either gets a new provider account or is linked to one
        // found by email. All of its add-ons are then assigned from scratch.
        if (!string.IsNullOrEmpty(existingUser.Email) && string.IsNullOrEmpty(existingUser.AuthenticationProviderUserId))
        {
          var authUser = await _authenticationProvider.GetUserByEmail(existingUser.Email.ToLower());
          if (authUser == null)
          {
            var authenticationProviderUserId = await _authenticationProvider.CreateUser(tenantId, existingUser, true, true);
            existingUser.SetAuthenticationProviderUserId(authenticationProviderUserId);
          }
          else
          {
            existingUser.SetAuthenticationProviderUserId(authUser.AuthenticationProviderUserId);
            await _authenticationProvider.UpdateUser(tenantId, existingUser);
          }
          foreach (var permission in existingUser.AddOnPermissions)
          {
            await _licenseDomainService.AssignToUser(tenantId, permission, existingUser);
          }
        }
        else if (!string.IsNullOrEmpty(existingUser.AuthenticationProviderUserId))
        {
          var authUser = await _authenticationProvider.GetUserById(existingUser.AuthenticationProviderUserId);
          // Takes the permissions the provider holds for tenantId; when there are none, the set is
          // empty. Only entries starting with "add-on" form the old set. Example: provider holds
          // ["add-on:a","read"] and ["add-on:b"] is requested, so add-on:b is assigned and
          // add-on:a revoked.
          var permissions = authUser != null && authUser.AllPermissions != null && authUser.AllPermissions.Any(x => x.Key == tenantId) ? authUser.AllPermissions.FirstOrDefault(x => x.Key == tenantId).Value : new string[0];
          await UpdateUserAddonPermissions(existingUser.TenantId, id, permissions.Where(n => n.StartsWith("add-on")).ToArray(), user.AddOnPermissions);
          if (authUser != null)
          {
            existingUser.SetPermissions(user.Permissions);
            await _authenticationProvider.UpdateUser(existingUser.TenantId, existingUser);
          }
          else
          {
            authUser = await _authenticationProvider.GetUserByEmail(existingUser.Email.ToLower());
            if (authUser == null)
            {
              var authenticationProviderUserId = await _authenticationProvider.CreateUser(tenantId, existingUser, true, true);
              existingUser.SetAuthenticationProviderUserId(authenticationProviderUserId);
            }
            else
            {
              existingUser.SetAuthenticationProviderUserId(authUser.AuthenticationProviderUserId);
              await _authenticationProvider.UpdateUser(tenantId, existingUser);
            }
          }
        }
      }
      // This second save persists any provider id set during the sync above.
      await Repository.Update(tenantId, existingUser.Id, existingUser);
      return (await ResolveDependencies(tenantId, existingUser)).FirstOrDefault();
    }

    /// <summary>
    /// Sorts by first name ascending, then last name, email and tenant id descending; the text
    /// fields are lowercased and trimmed first. Example: "ann Smith" comes before "Bob Adams", and
    /// between two Anns, Smith comes before Adams.
    /// </summary>
    private ISortingCriteria<User> GetSortCriteria()
    {
      SortingCriteria<User> sortingCriteria = SortingCriteria<User>.CreateNew();
      sortingCriteria.
          AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.FirstName.ToLower().Trim()).
          AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.LastName.ToLower().Trim()).
          AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.Email.ToLower().Trim()).
          AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.TenantId);
      return sortingCriteria;
    }

    private string GetTemplate(string fileName)
    {
      string template = string.Empty;
      // Reads the embedded resource "PribeVio.TESSALink.Domain.EmailTemplates." + fileName. An
      // unknown name yields a null stream, which makes the StreamReader constructor throw.
      using (IO.StreamReader reader = new IO.StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("PribeVio.TESSALink.Domain.EmailTemplates." + fileName)))
      {
        template = reader.ReadToEnd();
      }
      return template;
    }

    /// <summary>
    /// Inner-joins the users with GetBranches(tenantId, true) on user TenantId equals tenant Id,
    /// setting each matched user's tenant name to the tenant's corporate contact name. Users whose
    /// tenant is absent are dropped. Example: users in X and Z with branches [X, Y] leaves only the
    /// X user.
    /// </summary>
    private async Task<IUser[]> ResolveDependencies(string tenantId, params IUser[] users)
    {
      var userTenants = await _tenantDomainService.GetBranches(tenantId, true);
      users = (users.Join(userTenants, user => (user as User).TenantId, tenant => (tenant as Tenant).Id, (user, tenant) => (User)(user as DomainEntity).SetTenantName((tenant as Tenant).CorporateContact.Name))).ToArray();

      return users;
    }

    /// <summary>
    /// Works like SendResetPasswordEmail, but with the welcome template and subject.
    /// </summary>
    private async Task SendWellcomeEmail(string email)
    {
      string template = GetTemplate("WellcomeTemplate.html");
      var link = await _authenticationProvider.GenerateResetPasswordLink(email);
      var emailBody = template.Replace("|ResetPasswordLink|", link);

      _emailService.Send("Welcome To TESSALink", new string[] { email }, emailBody, true);
    }

    /// <summary>
    /// Assigns the permissions that are new and revokes the ones that were removed, leaving shared
    /// ones alone. Example: old [a,b] and new [b,c] assigns c and revokes a. The user is reloaded
    /// through GetById, so the tenant access check also applies here.
    /// </summary>
    private async Task UpdateUserAddonPermissions(string tenantId, string userId, string[] permissions, string[] newPermissions)
    {
      var user = await GetById(tenantId, userId);
      foreach (string newPermission in newPermissions.Where(n => !permissions.Contains(n)))
      {
        await _licenseDomainService.AssignToUser(tenantId, newPermission, (User)user);
      }

      foreach (string permission in permissions.Where(n => !newPermissions.Contains(n)))
      {
        await _licenseDomainService.RevokeFromUser(tenantId, permission, userId);
      }
    }
  }
}
