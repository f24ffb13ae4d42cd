/*
 * Runs administrative maintenance jobs over tenant data: merging duplicate form templates and
 * duplicate tags, recomputing assets' last completion status, syncing tenant license flags, and
 * granting or clearing user permissions through the authentication provider. Most jobs read
 * entities through repositories taken from the shared unit of work, change them in memory and
 * write each one back with its own Update call, so a failure part-way leaves earlier writes in
 * place. The duplicate-removal jobs repoint every reference from a discarded id to a kept id
 * before the discarded record is deleted. The permission jobs evict the "allroles" cache entry and
 * store merged permissions as sorted unions.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Security;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Categories;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Admin
{
    public class AdminDomainService : IAdminDomainService
    {
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAuthenticationProvider _authenticationProvider;
        private readonly IEmailDomainService _emailDomainService;
        private readonly ILicenseDomainService _licenseDomainService;
        private readonly ILogger<AdminDomainService> _logger;
        private readonly IMemoryCache _memoryCache;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly IUnitOfWork _unitOfWork;
        private IApplicationContext _applicationContext;

        /// <summary>
        /// Fails fast with a TESSALinkException named after the missing dependency; the memory
        /// cache and unit of work come from the application context rather than from their own
        /// parameters, so a context that lacks either also fails here.
        /// </summary>
        public AdminDomainService(IApplicationContext applicationContext, IAuthenticationProvider authenticationProvider, ILogger<AdminDomainService> logger, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode)
        {
            _applicationContext = applicationContext ?? throw new TESSALinkException(nameof(applicationContext));
            _authenticationProvider = authenticationProvider ?? throw new TESSALinkException(nameof(authenticationProvider));
            _logger = logger ?? throw new TESSALinkException(nameof(logger));
            _memoryCache = _applicationContext.MemoryCache ?? throw new TESSALinkException(nameof(_applicationContext.MemoryCache));
            _unitOfWork = _applicationContext.UnitOfWork ?? throw new TESSALinkException(nameof(_applicationContext.UnitOfWork));
            // The email, tenant and asset proxies are resolved for the current application mode,
            // while the license proxy is resolved without a mode.
            _emailDomainService = domainServiceProxy.GetServiceProxy<IEmailDomainService>(applicationMode.Mode);
            _licenseDomainService = domainServiceProxy.GetServiceProxy<ILicenseDomainService>();
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(applicationMode.Mode);
        }

        /// <summary>
        /// Only the in-process cache held by the application context is affected, and
        /// IMemoryCache.Remove ignores a key that is not present.
        /// </summary>
        public void ClearServerCache(string cacheKey)
        {
            _memoryCache.Remove(cacheKey);
        }

        /// <summary>
        /// Does nothing when the provider has no user with this id; otherwise it overwrites the
        /// user's permissions with an empty list.
        /// </summary>
        public async Task ClearUserPermissions(string authenticationProviderId)
        {
            var user = await _authenticationProvider.GetUserById(authenticationProviderId);
            if (user != null)
            {
                // A new User is built from the existing one in the same tenant, so only the
                // permission list differs in what is sent back to the provider.
                var updatedUser = User.CreateNew(user.TenantId, user).SetPermissions(new string[] { });
                await _authenticationProvider.UpdateUser(user.TenantId, updatedUser);
            }
        }

        /// <summary>
        /// Returns the ids of the assets that match the criteria; when onlyConsulting is false,
        /// each matching asset is also written back unchanged through the repository before its id
        /// is recorded.
        /// </summary>
        public async Task<string[]> CreateAssetsChanges(string tenantId, bool onlyConsulting, ISearchCriteria<Asset> searchCriteria)
        {
            // The four false flags are passed positionally to the asset search, so the results
            // come from the asset domain service and not from the repository.
            var assets = await _assetDomainService.Search(tenantId, searchCriteria, false, false, false, false);
            var result = new List<string>();

            if (onlyConsulting)
            {
                result = assets.Select(x => ((Asset)x).Id).ToList();
            }
            else
            {
                // Items that are not Asset instances are neither saved nor listed, so the returned
                // array can be shorter than the search result.
                var assetRepository = _unitOfWork.GetRepository<Asset>();
                foreach (var asset in assets)
                {
                    if (asset is Asset)
                    {
                        await assetRepository.Update(tenantId, ((Asset)asset).Id, (Asset)asset);
                        result.Add(((Asset)asset).Id);
                    }
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Merges form templates that share an exact, case-sensitive name within one tenant, or
        /// only those named formTemplateName when it is given. The first id of each group is kept;
        /// forms, asset schedules and asset template schedules are repointed to it, and then the
        /// other ids are deleted. For example, templates named A with ids 1, 2 and 3 plus a single
        /// B with id 4 keep 1, repoint 2 and 3 to 1, delete 2 and 3, and leave B untouched.
        /// </summary>
        public async Task RemoveDuplicateFormTemplates(string tenantId, string formTemplateName = "")
        {
            var formTemplateList = new Dictionary<string, List<string>>();
            var formTemplateRepository = _unitOfWork.GetRepository<FormTemplate>();

            FormTemplate[] formTemplates;
            if (string.IsNullOrEmpty(formTemplateName))
            {
                formTemplates = await formTemplateRepository.Find((x) => x.TenantId == tenantId, (x) => x.Name);
            }
            else
            {
                formTemplates = await formTemplateRepository.Find((x) => x.TenantId == tenantId && x.Name == formTemplateName, (x) => x.Name);
            }

            // Groups with only one id are dropped here, so names without duplicates never reach
            // the update loop.
            var duplicatedFormTemplates = formTemplates.GroupBy(x => new { x.Name }).Select(x => new { Name = x.Key.Name, FormTemplateIds = x.Select(w => w.Id).ToList() }).Where(x => x.FormTemplateIds.Count() > 1).ToList();
            foreach (var duplicatedFormTemplate in duplicatedFormTemplates)
            {
                formTemplateList.Add(duplicatedFormTemplate.Name, duplicatedFormTemplate.FormTemplateIds);
            }

            var names = formTemplateList.Keys.Distinct().ToArray();
            foreach (var name in names)
            {
                // The kept id is simply the first in the group as returned by Find, and every
                // other id in that group is scheduled for replacement.
                var seletedFormTemplateId = formTemplateList.First(x => x.Key.Equals(name)).Value.FirstOrDefault();
                var formTemplateIdsToUpdate = formTemplateList.First(x => x.Key.Equals(name)).Value.Where(x => !x.Equals(seletedFormTemplateId)).ToArray();

                try
                {
                    // References are repointed before any deletion, so no form or schedule is left
                    // pointing at a template that no longer exists.
                    await this.UpdateFormTemplateFromForm(tenantId, seletedFormTemplateId, formTemplateIdsToUpdate);
                    await this.UpdateFormTemplateFromAsset(tenantId, seletedFormTemplateId, formTemplateIdsToUpdate);
                    await this.UpdateFormTemplateFromAssetTemplate(tenantId, seletedFormTemplateId, formTemplateIdsToUpdate);

                    // Deletion happens only after all three repoint steps succeed; if any of them
                    // throws, no template of this name is deleted.
                    foreach (var formTemplateId in formTemplateIdsToUpdate)
                    {
                        await formTemplateRepository.Delete(tenantId, formTemplateId);
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one name is reported by email to the current user, and the
                    // loop goes on with the next name.
                    await _emailDomainService.SendEmail(tenantId, "Error in removing duplicate formTemplate", new[] { _applicationContext.CurrentUser.Email }, "TenantId: " + tenantId + " -  FormTemplate: " + name + " - Error: " + ex.Message + " - " + ex.StackTrace);
                }
            }

            // The closing email is sent whether or not any name failed.
            await _emailDomainService.SendEmail(tenantId, "Task 1739 - Process terminated for TenantId: " + tenantId, new[] { _applicationContext.CurrentUser.Email }, "Duplicate formTemplate removal process terminated");
        }

        /// <summary>
        /// Merges tags whose names match after lowercasing and trimming. The first tag of each name
        /// group is kept, every record that carries one of the other tags is rewritten to carry the
        /// kept one, and the other tags are removed only when deleteTag is true. An empty
        /// filterTenantId searches every tenant.
        /// </summary>
        public async Task RemoveDuplicateTags(bool deleteTag, string filterTenantId)
        {
            var tagRepo = _unitOfWork.GetRepository<Tag>();

            var tags = (await tagRepo.GetAll()).ToList();
            if (!string.IsNullOrEmpty(filterTenantId))
            {
                tags = tags.Where(n => n.TenantId == filterTenantId).ToList();
            }
            // Names are compared lowercased and trimmed, so "Pump " and "pump" count as
            // duplicates. Unless a tenant is given, tags are read without a tenant filter, so
            // duplicates are found across all tenants.
            var duplicatedNames = tags.GroupBy(n => n.Name.ToLower().Trim()).Select(n => new { Count = n.Count(), Key = n.Key }).Where(n => n.Count > 1).Select(n => n.Key).ToList();
            // tagIds covers every tag in a duplicate group, kept ones included, so the later
            // queries load all records that touch any of these names.
            tags = tags.Where(n => duplicatedNames.Contains(n.Name.ToLower().Trim())).ToList();
            List<string> tagIds = tags.Select(n => n.Id).ToList();
            // When no name is duplicated the list is empty, and nothing is loaded or written.
            if (tags.Count > 1)
            {
                //Get tenants
                List<string> tenantIds = new List<string>();
                // Without a tenant filter the records are loaded tenant by tenant for every tenant
                // in the system.
                if (string.IsNullOrEmpty(filterTenantId))
                {
                    tenantIds = (await _unitOfWork.GetRepository<Tenant>().GetAll()).Select(n => n.Id).ToList();
                }
                else
                {
                    tenantIds.Add(filterTenantId);
                }

                var assets = new List<Asset>();
                var assetTemplates = new List<AssetTemplate>();
                var forms = new List<Form>();
                var formTemplates = new List<FormTemplate>();
                var workflowTemplates = new List<WorkflowTemplate>();
                var categories = new List<Category>();

                //Get assets
                foreach (var tenantId in tenantIds)
                {
                    List<Asset> assetsPage = null;
                    int pageNumber = 1;
                    int pageSize = 200;
                    // Pages of 200 are requested until a page comes back empty; nothing is changed
                    // while loading, so the filter keeps matching the same records from page to
                    // page.
                    while (assetsPage == null || assetsPage.Count() > 0)
                    {
                        var assetRepo = _unitOfWork.GetRepository<Asset>();
                        assetsPage = (await assetRepo.Find((n) => n.TenantId == tenantId && n.TagIds != null && n.TagIds.Any(x => tagIds.Contains(x.TagId)), pageSize, pageNumber)).ToList();
                        assets.AddRange(assetsPage);
                        pageNumber++;
                    }

                    //Get assetTemplates
                    List<AssetTemplate> assetTemplatesPage = null;
                    pageNumber = 1;
                    while (assetTemplatesPage == null || assetTemplatesPage.Count() > 0)
                    {
                        var assetTemplateRepo = _unitOfWork.GetRepository<AssetTemplate>();
                        assetTemplatesPage = (await assetTemplateRepo.Find((n) => n.TenantId == tenantId && n.TagIds != null && n.TagIds.Any(x => tagIds.Contains(x.TagId)), pageSize, pageNumber)).ToList();
                        assetTemplates.AddRange(assetTemplatesPage);
                        pageNumber++;
                    };

                    //Get forms
                    List<Form> formsPage = null;
                    pageNumber = 1;
                    while (formsPage == null || formsPage.Count() > 0)
                    {
                        var formRepo = _unitOfWork.GetRepository<Form>();
                        // Forms are matched by the tag objects embedded in their asset copy, not
                        // by tag ids stored on the form itself.
                        formsPage = (await formRepo.Find((n) => n.TenantId == tenantId && n.Asset.Tags != null && n.Asset.Tags.Any(x => tagIds.Contains(x.Id)), pageSize, pageNumber)).ToList();
                        forms.AddRange(formsPage);
                        pageNumber++;
                    }

                    //Get formTemplates
                    var formTemplateRepo = _unitOfWork.GetRepository<FormTemplate>();
                    // Form templates, workflow templates and categories are read in a single query
                    // per tenant without paging.
                    var taggedFormTemplates = await formTemplateRepo.Find((n) => n.TenantId == tenantId && n.TagIds != null && n.TagIds.Any(x => tagIds.Contains(x)));
                    formTemplates.AddRange(taggedFormTemplates);

                    //Get workflowTemplates
                    var workflowTemplateRepo = _unitOfWork.GetRepository<WorkflowTemplate>();
                    var taggedWorkflowTemplates = await workflowTemplateRepo.Find((n) => n.TenantId == tenantId && n.TagIds != null && n.TagIds.Any(x => tagIds.Contains(x)));
                    workflowTemplates.AddRange(taggedWorkflowTemplates);

                    //Get categories
                    var categoryRepo = _unitOfWork.GetRepository<Category>();
                    var taggedCategories = await categoryRepo.Find((n) => n.TenantId == tenantId && n.TagIds != null && n.TagIds.Any(x => tagIds.Contains(x)));
                    categories.AddRange(taggedCategories);
                }

                //Update all
                foreach (var duplicatedName in duplicatedNames)
                {
                    // The kept tag is the first with this normalized name in the order the
                    // repository returned, and every other tag with that name is a duplicate.
                    var originalTag = tags.First(n => n.Name.Trim().ToLower() == duplicatedName);
                    var duplicatedTags = tags.Where(n => n.Name.Trim().ToLower() == duplicatedName && n.Id != originalTag.Id);

                    // The helpers change the objects held in the shared in-memory lists, so a
                    // later duplicate in this loop sees ids already rewritten by an earlier one,
                    // and a record is saved once for each duplicate it carried.
                    foreach (var duplicatedTag in duplicatedTags)
                    {
                        await UpdateAssetDuplicatedTags(assets, originalTag.Id, duplicatedTag.Id);
                        await UpdateAssetTemplateDuplicatedTags(assetTemplates, originalTag.Id, duplicatedTag.Id);
                        await UpdateFormDuplicatedTags(forms, originalTag.Id, duplicatedTag.Id);
                        await UpdateFormTemplateDuplicatedTags(formTemplates, originalTag.Id, duplicatedTag.Id);
                        await UpdateWorkflowTemplateDuplicatedTags(workflowTemplates, originalTag.Id, duplicatedTag.Id);
                        await UpdateCategoryDuplicatedTags(categories, originalTag.Id, duplicatedTag.Id);

                        if (deleteTag)
                        {
                            // Tenant.Any is passed as the tenant, so the removal is not limited to
                            // one tenant.
                            await tagRepo.Remove(Tenant.Any, duplicatedTag.Id);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets each asset's last completion status, and each schedule's status, from the form with
        /// the latest CompletedDate. A null or empty tenantIds means every tenant. Errors are
        /// logged per asset and per tenant, so one failure does not stop the run.
        /// </summary>
        public async Task UpdateAssetLastCompletionStatus(string[] tenantIds)
        {
            if (tenantIds == null || !tenantIds.Any())
            {
                var tenants = await _tenantDomainService.GetAll();
                tenantIds = tenants.Select(n => ((Tenant)n).Id).ToArray();
            }

            foreach (var tenantId in tenantIds)
            {
                try
                {
                    _logger.LogWarning($"Updating Last Completion Status for Tenant {tenantId}");

                    bool load = false;
                    int limit = 10000;
                    int page = 1;

                    do
                    {
                        var assets = await _unitOfWork.GetRepository<Asset>().Find((n) => n.TenantId == tenantId, limit, page);
                        // A full page means there may be more: with 25,000 assets the pages hold
                        // 10,000, 10,000 and 5,000, and the third ends the loop. With exactly
                        // 10,000 a second, empty page is requested.
                        load = assets.Length == limit;

                        if (assets.Any())
                        {
                            var assetIds = assets.Select(n => n.Id).ToArray();
                            var forms = new List<Form>();
                            int offset = 0;
                            int take = 400;
                            int total = assetIds.Length;

                            // Forms are fetched in batches of 400 asset ids to keep each Contains
                            // query small; 1,000 ids give offsets 0, 400 and 800, so three
                            // queries.
                            while (offset < total)
                            {
                                var currentIds = assetIds.Skip(offset).Take(take);
                                var chunkForms = await _unitOfWork.GetRepository<Form>().Find((n) => n.TenantId == tenantId && n.Asset != null && currentIds.Contains(n.Asset.Id));
                                forms.AddRange(chunkForms);
                                offset += take;
                            }

                            foreach (var asset in assets)
                            {
                                var assetForms = forms.Where((n) => n.Asset != null && n.Asset.Id == asset.Id);
                                if (assetForms.Any())
                                {
                                    // The newest form by CompletedDate sets the asset status; each
                                    // schedule is set from the newest of its own forms and left
                                    // unchanged when it has none.
                                    var assetStatus = assetForms.OrderByDescending(n => n.CompletedDate).FirstOrDefault().Status;
                                    asset.SetLastCompletionStatus(assetStatus);
                                    foreach (var schedule in asset.Schedules)
                                    {
                                        var scheduleForms = assetForms.Where(n => n.ScheduleId == schedule.Id);
                                        if (scheduleForms.Any())
                                        {
                                            schedule.LastCompletionStatus = scheduleForms.OrderByDescending(n => n.CompletedDate).FirstOrDefault().Status;
                                        }
                                    }
                                }

                                // Every asset on the page is saved, including assets with no forms
                                // whose status was not changed.
                                try
                                {
                                    await _unitOfWork.GetRepository<Asset>().Update(asset.TenantId, asset.Id, asset);
                                }
                                catch (Exception ex)
                                {
                                    _logger.LogError(ex, $"Error updating Last Completion Status for Tenant {tenantId} asset {asset.Id}");
                                }
                            }
                        }

                        page++;
                    }
                    while (load);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, $"Error updating Last Completion Status for Tenant {tenantId}");
                }
            }

            _logger.LogWarning($"Last Completion Status update finished");
        }

        /// <summary>
        /// Loads the stored template, applies the incoming values through its Update method and
        /// saves the object Update returns, which is also what the caller gets back.
        /// </summary>
        public async Task<IFormTemplate> UpdateFormTemplate(string tenantId, string id, IFormTemplate formTemplate)
        {
            var repo = _unitOfWork.GetRepository<FormTemplate>();
            var existingFormTemplate = await repo.FindById(tenantId, id);
            existingFormTemplate = existingFormTemplate.Update(formTemplate);
            await repo.Update(tenantId, id, existingFormTemplate);

            return existingFormTemplate;
        }

        /// <summary>
        /// A tenant is marked licensed when it has at least one license and unlicensed otherwise,
        /// so running this repeatedly gives the same result.
        /// </summary>
        public async Task UpdateLicensedTenants()
        {
            var tenants = await _tenantDomainService.GetAll();
            foreach (var tenantItem in tenants)
            {
                // The tenant service returns interface items, which are cast to Tenant to read the
                // id.
                var tenant = tenantItem as Tenant;
                if (await _licenseDomainService.Count(tenant.Id) > 0)
                {
                    await _tenantDomainService.SetAsLicensed(tenant.Id);
                }
                else
                {
                    await _tenantDomainService.SetAsUnlicensed(tenant.Id);
                }
            }
        }

        /// <summary>
        /// Adds a role's permissions to its users, or only to the user with
        /// authenticationProviderId when one is given. Nothing is written when the role has no
        /// users, no permissions, or no user matches the filter.
        /// </summary>
        public async Task UpdateUserPermissionsByRole(string roleId, string authenticationProviderId)
        {
            // The "allroles" cache entry is evicted first, so it is dropped even when no user ends
            // up being updated.
            _memoryCache.Remove("allroles");

            var authUserIds = await _authenticationProvider.GetRoleUsers(roleId);
            if (!string.IsNullOrEmpty(authenticationProviderId))
            {
                authUserIds = authUserIds.Where(n => n == authenticationProviderId).ToArray();
            }
            var rolePermissions = await _authenticationProvider.GetRolePermissions(roleId);

            if (authUserIds != null && authUserIds.Length > 0 && rolePermissions != null && rolePermissions.Length > 0)
            {
                foreach (var authUserId in authUserIds)
                {
                    try
                    {
                        var user = await _authenticationProvider.GetUserById(authUserId);
                        // Existing permissions are kept and merged without duplicates, then
                        // sorted: a user with b and a in a role granting a and c ends up with a,
                        // b, c.
                        var newPermissions = user.Permissions.ToList().Union(rolePermissions).OrderBy(n => n).ToArray();
                        var updatedUser = User.CreateNew(user.TenantId, user).SetPermissions(newPermissions);
                        await _authenticationProvider.UpdateUser(user.TenantId, updatedUser);
                    }
                    catch (Exception ex)
                    {
                        // A failure for one user is logged and the rest of the users are still
                        // processed.
                        _logger.LogError("Error updating permissions for user provider id: {0}. Details: {1}", authUserId, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a comma-separated list of permissions to each given user, using the same
        /// sorted-union merge as the role-based update.
        /// </summary>
        public async Task UpdateUsersPermissions(string permissions, string[] authUserIds)
        {
            // Items are not trimmed, so "a, b" yields "a" and " b" as separate permissions.
            var splitPermissions = permissions.Split(',');
            _memoryCache.Remove("allroles");

            if (authUserIds != null && authUserIds.Length > 0 && splitPermissions != null && splitPermissions.Length > 0)
            {
                foreach (var authUserId in authUserIds)
                {
                    try
                    {
                        var user = await _authenticationProvider.GetUserById(authUserId);
                        // Users that are not found, or whose permission list is null, are skipped
                        // without an error.
                        if (user != null && user.Permissions != null)
                        {
                            var newPermissions = user.Permissions.ToList().Union(splitPermissions).OrderBy(n => n).ToArray();
                            var updatedUser = User.CreateNew(user.TenantId, user).SetPermissions(newPermissions);
                            await _authenticationProvider.UpdateUser(user.TenantId, updatedUser);
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError("Error updating permissions for user provider id: {0}. Details: {1}", authUserId, ex);
                    }
                }
            }
        }

        /// <summary>
        /// For each asset in the preloaded list that carries the duplicate, the first tag
        /// association with that id is switched to the original id in place, and the asset is
        /// saved.
        /// </summary>
        private async Task UpdateAssetDuplicatedTags(List<Asset> allAssets, string originalTagId, string duplicatedTagId)
        {
            var assetRepo = _unitOfWork.GetRepository<Asset>();
            var assets = allAssets.Where(n => n.TagIds.Select(x => x.TagId).Contains(duplicatedTagId));

            foreach (var asset in assets)
            {
                var tagsAssociation = asset.TagIds.ToList();
                // The association object is changed directly, so the list held by the caller sees
                // the new id as well.
                var tagAssociateionToUpdate = tagsAssociation.FirstOrDefault(n => n.TagId == duplicatedTagId);
                tagAssociateionToUpdate.TagId = originalTagId;
                asset.TagIds = tagsAssociation.ToArray();

                await assetRepo.Update(asset.TenantId, asset.Id, asset);
            }
        }

        /// <summary>
        /// Does the same for asset templates, whose tag associations have the same TagId shape as
        /// an asset's.
        /// </summary>
        private async Task UpdateAssetTemplateDuplicatedTags(List<AssetTemplate> allAssetTemplates, string originalTagId, string duplicatedTagId)
        {
            var repo = _unitOfWork.GetRepository<AssetTemplate>();
            var assetTemplates = allAssetTemplates.Where(n => n.TagIds.Select(x => x.TagId).Contains(duplicatedTagId));

            foreach (var assetTemplate in assetTemplates)
            {
                var tagsAssociation = assetTemplate.TagIds.ToList();
                var tagAssociateionToUpdate = tagsAssociation.FirstOrDefault(n => n.TagId == duplicatedTagId);
                tagAssociateionToUpdate.TagId = originalTagId;
                assetTemplate.TagIds = tagsAssociation.ToArray();

                await repo.Update(assetTemplate.TenantId, assetTemplate.Id, assetTemplate);
            }
        }

        /// <summary>
        /// Category tags are plain ids: every occurrence of the duplicate is removed and the
        /// original is appended, so [t1, dup, t3] becomes [t1, t3, orig].
        /// </summary>
        private async Task UpdateCategoryDuplicatedTags(List<Category> categories, string originalTagId, string duplicatedTagId)
        {
            var repo = _unitOfWork.GetRepository<Category>();
            var categoriesWithDuplicate = categories.Where(n => n.TagIds.Contains(duplicatedTagId));

            foreach (var category in categoriesWithDuplicate)
            {
                var tags = category.TagIds.Where(n => n != duplicatedTagId).ToList();
                tags.Add(originalTagId);
                category.TagIds = tags.ToArray();

                await repo.Update(category.TenantId, category.Id, category);
            }
        }

        /// <summary>
        /// Rewrites the id of the first matching tag inside each form's embedded asset copy and
        /// saves the form.
        /// </summary>
        private async Task UpdateFormDuplicatedTags(List<Form> forms, string originalTagId, string duplicatedTagId)
        {
            var repo = _unitOfWork.GetRepository<Form>();
            var formsWithDuplicate = forms.Where(n => n.Asset.Tags.Select(x => x.Id).Contains(duplicatedTagId));

            foreach (var form in formsWithDuplicate)
            {
                var tags = form.Asset.Tags.ToList();
                var tagsToUpdate = tags.Where(n => n.Id == duplicatedTagId).First();
                tagsToUpdate.Id = originalTagId;
                form.Asset.Tags = tags.ToArray();

                await repo.Update(form.TenantId, form.Id, form);
            }
        }

        /// <summary>
        /// Uses the same remove-and-append rewrite as categories, for form templates.
        /// </summary>
        private async Task UpdateFormTemplateDuplicatedTags(List<FormTemplate> formTemplates, string originalTagId, string duplicatedTagId)
        {
            var repo = _unitOfWork.GetRepository<FormTemplate>();
            var formTemplatesWithDuplicate = formTemplates.Where(n => n.TagIds.Contains(duplicatedTagId));

            foreach (var formTemplate in formTemplatesWithDuplicate)
            {
                var tags = formTemplate.TagIds.Where(n => n != duplicatedTagId).ToList();
                tags.Add(originalTagId);
                formTemplate.TagIds = tags.ToArray();

                await repo.Update(formTemplate.TenantId, formTemplate.Id, formTemplate);
            }
        }

        /// <summary>
        /// Repoints asset schedules from any id in formTemplateIds to the kept template id.
        /// </summary>
        private async Task UpdateFormTemplateFromAsset(string tenantId, string seletedFormTemplateId, string[] formTemplateIds)
        {
            var assetRepository = _unitOfWork.GetRepository<Asset>();

            int pageNumber = 1;
            int pageSize = 1000;

            Asset[] assets = null;
            bool isModified = false;

            while (assets == null || assets.Length > 0)
            {
                // Page 1 is requested each time: every asset returned has all matching schedules
                // rewritten and saved, so it no longer matches, the next query returns the next
                // batch, and an empty result ends the loop.
                assets = await assetRepository.Find(tenantId,
                    (x) => x.Schedules != null && x.Schedules.Any(s => formTemplateIds.Contains(s.TemplateId)), pageSize, 1);

                foreach (var asset in assets)
                {
                    foreach (AssetSchedule schedule in asset.Schedules)
                    {
                        if (formTemplateIds.Contains(schedule.TemplateId))
                        {
                            schedule.TemplateId = seletedFormTemplateId;
                            isModified = true;
                        }
                    }

                    // Only assets whose schedules actually changed are saved, and the flag is
                    // cleared so the next asset starts from false.
                    if (isModified)
                    {
                        await assetRepository.Update(tenantId, asset.Id, asset);
                        isModified = false;
                    }
                }

                pageNumber++;
            }
        }

        /// <summary>
        /// Does the same for asset template schedules, with the same page-1 loop that ends once no
        /// template still references a replaced id.
        /// </summary>
        private async Task UpdateFormTemplateFromAssetTemplate(string tenantId, string seletedFormTemplateId, string[] formTemplateIds)
        {
            var assetTemplateRepository = _unitOfWork.GetRepository<AssetTemplate>();

            int pageNumber = 1;
            int pageSize = 1000;

            AssetTemplate[] assetTemplates = null;
            bool isModified = false;

            while (assetTemplates == null || assetTemplates.Length > 0)
            {
                assetTemplates = await assetTemplateRepository.Find(tenantId,
                    (x) => x.Schedules != null && x.Schedules.Any(s => formTemplateIds.Contains(s.TemplateId)), pageSize, 1);

                foreach (var assetTemplate in assetTemplates)
                {
                    foreach (AssetTemplateSchedule schedule in assetTemplate.Schedules)
                    {
                        if (formTemplateIds.Contains(schedule.TemplateId))
                        {
                            schedule.TemplateId = seletedFormTemplateId;
                            isModified = true;
                        }
                    }

                    if (isModified)
                    {
                        await assetTemplateRepository.Update(tenantId, assetTemplate.Id, assetTemplate);
                        isModified = false;
                    }
                }

                pageNumber++;
            }
        }

        /// <summary>
        /// Repoints forms from any id in formTemplateIds to the kept template id.
        /// </summary>
        private async Task UpdateFormTemplateFromForm(string tenantId, string seletedFormTemplateId, string[] formTemplateIds)
        {
            var formRepository = _unitOfWork.GetRepository<Form>();
            
            int pageNumber = 1;
            int pageSize = 1000;

            Form[] forms = null;

            while (forms == null || forms.Length > 0)
            {
                // Each returned form is saved with the kept id and drops out of the filter, so
                // asking for page 1 again fetches the next batch until nothing is left.
                forms = await formRepository.Find(tenantId,
                    (x) => formTemplateIds.Contains(x.FormTemplateId), pageSize, 1);
                
                foreach (var form in forms)
                {
                    form.FormTemplateId = seletedFormTemplateId;
                    await formRepository.Update(tenantId, form.Id, form);
                }
       
                pageNumber++;
            }
        }

        /// <summary>
        /// Uses the same remove-and-append rewrite as categories, for workflow templates.
        /// </summary>
        private async Task UpdateWorkflowTemplateDuplicatedTags(List<WorkflowTemplate> workflowTemplates, string originalTagId, string duplicatedTagId)
        {
            var repo = _unitOfWork.GetRepository<WorkflowTemplate>();
            var workflowTemplatesWithDuplicate = workflowTemplates.Where(n => n.TagIds.Contains(duplicatedTagId));

            foreach (var workflowTemplate in workflowTemplatesWithDuplicate)
            {
                var tags = workflowTemplate.TagIds.Where(n => n != duplicatedTagId).ToList();
                tags.Add(originalTagId);
                workflowTemplate.TagIds = tags.ToArray();

                await repo.Update(workflowTemplate.TenantId, workflowTemplate.Id, workflowTemplate);
            }
        }
    }
}
