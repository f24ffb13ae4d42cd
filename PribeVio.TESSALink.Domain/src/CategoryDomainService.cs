/*
 * Serves category records with tenant-based access rules: the public operations check, through the
 * tenant service, that the caller can reach the given tenant, then read or write through the
 * inherited Repository. Overloads without a tenant id pass Tenant.Any to their tenant-aware
 * counterpart. Most reads finish in ResolveDependencies, which adds branch names and parent
 * categories and then tags through ResolveTagsDependencies. Some reads call
 * ResolveTagsDependencies directly, so their results carry tags but no tenant name or parent
 * object. Creates and updates reject a name that already exists under the same parent before
 * writing.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Model.Categories;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public class CategoryDomainService : DomainService<Category>, ICategoryDomainService
    {
        private readonly ITagDomainService _tagDomainService;
        private readonly ITenantDomainService _tenantDomainService;

        public CategoryDomainService(IApplicationContext applicationContext,
            ITagDomainService tagDomainService, ITenantDomainService tenantDomainService) : base(applicationContext)
        {
            // A missing collaborator fails at construction with a TESSALinkException whose message
            // is just the parameter name.
            _tagDomainService = tagDomainService ?? throw new TESSALinkException(nameof(tagDomainService));
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
        }

        public async Task<ICategory[]> CreateDefaults(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive: false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // The names come from application options, so the set of defaults is
            // configuration-driven rather than fixed here.
            var defaultCategories = base.ApplicationOptions.DefaultCategories;

            var newCategories = new List<ICategory>();
            foreach (var defaultCategory in defaultCategories)
            {
                var newCategory = Category.CreateNew(tenantId, null, defaultCategory, null, new string[] { });

                // The duplicate check runs per name inside the loop, so categories added in
                // earlier iterations stay stored when a later configured name already exists and
                // the exception stops the loop.
                if (await Repository.Exists(tenantId, x => x.Name == defaultCategory))
                    throw new TESSALinkException($"Category  {defaultCategory} already exists.");

                await Repository.Add(tenantId, newCategory, "CreateDefaults");

                newCategories.Add(newCategory);
            }

            return newCategories.ToArray();
        }

        public async Task<ICategory> CreateNew(string? tenantId, ICategory category)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive: false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            Category newCategory = Category.CreateNew(tenantId, category);

            // Names are compared lower-cased and trimmed, and only among siblings under the same
            // ParentCategoryId. For example, " Books" and "books" under the same parent collide,
            // while the same name under a different parent is allowed.
            if (await Repository.Exists(tenantId, x => x.Name.ToLower().Trim() == category.Name.ToLower().Trim() && x.ParentCategoryId == category.ParentCategoryId))
                throw new TESSALinkException($"Category {category.Name} already exists for this tenant");

            await Repository.Add(newCategory, "CreateNew");

            // ResolveDependencies returns an array; it is built from the single new category, so
            // First returns that category with its tenant name, parent and tags attached.
            return (await ResolveDependencies(tenantId, newCategory)).First();
        }

        public async Task<ICategory> CreateNew(ICategory category)
        {
            return await CreateNew(Tenant.Any, category);
        }

        /// <summary>
        /// Copies the categories into each listed branch.
        /// </summary>
        public async Task Distribute(string tenantId, string[] branchIds, string[] categoryIds)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive: false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            Category[] categories = await Repository.FindByIds<Category>(Tenant.Any, categoryIds, "Distribute");
            // Only global categories (no tenant) or ones owned by the given tenant may be
            // distributed. For example, if 3 ids are requested and one belongs to another tenant,
            // 2 remain and the count check below throws.
            categories = categories.Where(x => x.TenantId == null || x.TenantId == tenantId).ToArray();
            if (categories.Length != categoryIds.Length) throw new TESSALinkNotFoundException("One or more of the Categories provided were not found.");

            foreach (string branchId in branchIds)
            {
                // Categories flagged IsGlobal are skipped. Each remaining one is copied into every
                // branch through CreateNew, which repeats the access and duplicate checks for that
                // branch. An existing sibling name in any branch therefore throws and stops the
                // rest of the distribution.
                foreach (var category in categories.Where(x => x.IsGlobal == false))
                {
                    await CreateNew(branchId, Category.CreateNew(branchId, category));
                }
            }
        }

        public async Task<ICategory[]> GetAll(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive: false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            // Only categories whose TenantId is one of the hierarchy branch ids are returned,
            // sorted by GetSortCriteria.
            var result = await Repository.Find(Tenant.Any, x => hierarchyBranchIds.Contains(x.TenantId), GetSortCriteria(), callerMethodName: "GetAll");
            return await ResolveDependencies(tenantId, result);
        }

        public async Task<ICategory[]> GetAll()
        {
            return await GetAll(Tenant.Any);
        }

        public async Task<ICategory> GetById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive: false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var result = await Repository.FindById(Tenant.Any, id, "GetById");

            // A category without a tenant skips the hierarchy check. A tenant-owned category must
            // belong to one of the caller's hierarchy branches, otherwise access is refused even
            // though it was found.
            if (result != null && !string.IsNullOrEmpty(result.TenantId))
            {
                var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

                if (!hierarchyBranchIds.Any(y => y == result.TenantId))
                {
                    throw new TESSALinkException("You do not have access to this tenant's data.");
                }
            }

            // Returns null when no category has the id, instead of throwing.
            return result == null ? null : (await ResolveDependencies(tenantId, result)).First();
        }

        public async Task<ICategory> GetById(string id)
        {
            return await GetById(Tenant.Any, id);
        }

        public async Task<ICategory[]> GetByIds(string tenantId, string[] ids)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive: false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var categories = await Repository.FindByIds<Category>(Tenant.Any, ids, "GetByIds");

            var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            // Unlike GetById, ids that are not found or fall outside the hierarchy are dropped
            // silently rather than raising an error. A category without a tenant is kept only if
            // the hierarchy id list holds that same value.
            categories = categories.Where(x => hierarchyBranchIds.Any(y => y == x.TenantId)).ToArray();

            var result = await ResolveDependencies(tenantId, categories);

            return result;
        }

        public async Task<ICategory[]> GetByName(string tenantId, string name)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive: false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            Category[] result;
            // With no tenant, only global categories match. With a tenant, that tenant's
            // categories and the global ones both match. Names are compared by plain equality
            // here, unlike the lower-cased, trimmed duplicate checks.
            if (string.IsNullOrEmpty(tenantId))
            {
                result = await Repository.Find(x => x.Name == name && x.TenantId == null, GetSortCriteria(), callerMethodName: "GetByName");
                return await ResolveDependencies(tenantId, result);
            }
            result = await Repository.Find(x => x.Name == name && (x.TenantId == tenantId || x.TenantId == null), GetSortCriteria(), callerMethodName: "GetByName");
            return await ResolveDependencies(tenantId, result);
        }

        public async Task<ICategory[]> GetByName(string name)
        {
            return await GetByName(Tenant.Any, name);
        }

        public async Task<ICategory[]> GetChildCategoriesById(string id)
        {
            return await GetChildCategoriesById(Tenant.Any, id);
        }

        public async Task<ICategory[]> GetChildCategoriesById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive: false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // The two paths differ: without a tenant the tenant-scoped find is used and full
            // dependencies are resolved. With a tenant, tenant and global children are returned
            // with tags only, lacking tenant names and parent objects.
            if (string.IsNullOrEmpty(tenantId))
            {
                var branchResult = await Repository.Find(tenantId, x => x.ParentCategoryId == id, GetSortCriteria(), callerMethodName: "GetChildCategoriesById");
                return await ResolveDependencies(tenantId, branchResult);
            }
            var result = await Repository.Find(x => x.ParentCategoryId == id && (x.TenantId == null || x.TenantId == tenantId), GetSortCriteria(), callerMethodName: "GetChildCategoriesById");
            return await ResolveTagsDependencies(result);
        }

        public async Task<ICategory[]> GetParentCategoriesById(string id)
        {
            // The category is loaded with Tenant.Any only to learn its owning tenant, which then
            // becomes the tenantId for the access check.
            var category = await Repository.FindById(Tenant.Any, id, "GetParentCategoriesById"); ;
            return await GetParentCategoriesById(category.TenantId, id);
        }

        public async Task<ICategory[]> GetParentCategoriesById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive: false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var category = await Repository.FindById(tenantId, id, "GetParentCategoriesById");
            // Returns the categories that share this category's ParentCategoryId, including the
            // category itself, limited to the tenant's and global ones.
            var result = await Repository.Find(x => x.ParentCategoryId == category.ParentCategoryId && (x.TenantId == null || x.TenantId == tenantId), GetSortCriteria(), callerMethodName: "GetParentCategoriesById");
            return await ResolveTagsDependencies(result);
        }

        public async Task<ICategory[]> GetRootCategories(string tenantId, bool recursive = false)
        {
            // The recursive flag is applied both to the access check and to the branch listing
            // below, so both widen or narrow together.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive: recursive))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var tenants = await _tenantDomainService.GetBranches(tenantId, recursive: recursive);

            string[] tenantIds = tenants.Select(x => x.Id).ToArray();

            // Top-level categories of the listed branches plus global ones, ordered by Name alone
            // rather than by GetSortCriteria.
            var result = await Repository.Find(x => x.ParentCategoryId == null && (tenantIds.Contains(x.TenantId) || x.TenantId == null), x => x.Name, callerMethodName: "GetRootCategories");

            return await ResolveTagsDependencies(result);
        }

        public async Task RemoveById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive: false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            await Repository.Remove(tenantId, id, "RemoveById");
        }

        public async Task RemoveById(string id)
        {
            await RemoveById(Tenant.Any, id);
        }

        public async Task<ICategory[]> Search(ISearchCriteria<Category> searchCriteria, bool recursive = false)
        {
            return await Search(Tenant.Any, searchCriteria, recursive);
        }

        public async Task<ICategory[]> Search(string tenantId, ISearchCriteria<Category> searchCriteria, bool recursive = false)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive: recursive))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // The expression starts from the global-category condition (tenantId null or
            // whitespace). When a tenant is given, it ORs in the tenant ids of its branches, then
            // appends the caller's criteria. Paging comes from the caller's PageSize and
            // PageNumber.
            var expression = new SearchCriteriaExpressionBuilder<Category>()
                .AddSearchCriteriaItem("tenantId", SearchCriteriaOperation.IsNullOrWhiteSpace, SearchCriteriaCondition.And);

            if (!string.IsNullOrEmpty(tenantId))
            {
                var allBranchIds = (await _tenantDomainService.GetBranches(tenantId, recursive)).Select(x => x.Id).ToArray();
                expression = expression.AddSearchCriteriaItem("tenantId", SearchCriteriaOperation.In, allBranchIds, SearchCriteriaCondition.Or);
            }

            expression = expression.AddSearchCriteria(searchCriteria);

            var result =
                await Repository.Find(expression.Build(), GetSortCriteria(), searchCriteria.PageSize,
                    searchCriteria.PageNumber, "Search");
            return await ResolveDependencies(tenantId, result);
        }

        public async Task<ICategory> Update(string? tenantId, string id, ICategory category)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive: false))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // The existing record is looked up within the given tenant. The incoming values are
            // applied through Update, whose return value replaces the local reference.
            var existingCategory = await Repository.FindById(tenantId, id, "Update");

            existingCategory = existingCategory.Update(category);

            // The duplicate test uses the incoming name and parent with the same lower-case,
            // trimmed comparison as CreateNew. It also passes the id of the record being updated.
            if (await Repository.CheckForDuplicates(tenantId, id, x => x.Name.ToLower().Trim() == category.Name.ToLower().Trim() && x.ParentCategoryId == category.ParentCategoryId, "Update"))
                throw new TESSALinkException($"Category {category.Name} already exists for this tenant");

            // The write is issued with a null tenant, and the updated entity is returned without
            // resolving dependencies.
            await Repository.Update(null, existingCategory.Id, existingCategory, "Update");
            return existingCategory;
        }

        public async Task<ICategory> Update(string id, ICategory category)
        {
            return await Update(Tenant.Any, id, category);
        }

        /// <summary>
        /// Sorting is by lower-cased, trimmed name ascending, with ties broken by TenantId
        /// descending.
        /// </summary>
        private ISortingCriteria<Category> GetSortCriteria()
        {
            var sortCriteria = SortingCriteria<Category>.CreateNew();
            sortCriteria.AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.Name.ToLower().Trim());
            sortCriteria.AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.TenantId);

            return sortCriteria;
        }

        private async Task<ICategory[]> ResolveDependencies(string? tenantId, params ICategory[] categories)
        {
            // Parent ids are collected without empties or repeats, so all parents load in one
            // call. For example, two categories under parent P cause a single fetch of P.
            Category[] allCategories = await Repository.FindByIds<Category>(tenantId, categories.Where(n => !string.IsNullOrEmpty(n.ParentCategoryId)).Select(n => n.ParentCategoryId).Distinct().ToArray(), "ResolveDependencies");

            // Branches are listed recursively so tenant names can be supplied for categories owned
            // anywhere below tenantId.
            var branches = await _tenantDomainService.GetBranches(tenantId, recursive: true);

            // GroupJoin acts as a left outer join: a category whose tenant is not among the
            // branches, including a global one, passes through unchanged.
            categories = categories.GroupJoin(branches,
                category => category.TenantId,
                tenant => tenant.Id,
                (category, tenants) =>
                {
                    if (!tenants.Any())
                        return category;

                    // SingleOrDefault throws if two branches share the same id. The tenant name is
                    // taken from the branch's corporate contact.
                    ICategory result = (ICategory)((DomainEntity)category).SetTenantName(tenants.SingleOrDefault().CorporateContact.Name);
                    return result;

                }).ToArray();

            // A category whose parent id has no loaded match, or has no parent, gets
            // SetParentCategory(null).
            categories = categories.GroupJoin(allCategories,
                category => category.ParentCategoryId,
                parent => parent.Id,
                (category, parents) =>
                ((Category)category).SetParentCategory(parents.SingleOrDefault())
                ).ToArray();

            return await ResolveTagsDependencies(categories);
        }

        private async Task<ICategory[]> ResolveTagsDependencies(params ICategory[] categories)
        {
            // Tag ids from all categories are gathered into one GetByIds call, so tags load in a
            // single request.
            ITag[] tags = await _tagDomainService.GetByIds((categories.Where(n => n.TagIds != null && n.TagIds.Length > 0).SelectMany(a => a.TagIds).ToArray()));

            foreach (var category in categories.Where(n => n.TagIds != null && n.TagIds.Length > 0))
            {
                // ToArray forces the lazy Join to run so AddTag is called for each tag id that
                // matched a loaded tag. Ids with no matching tag are skipped, the join's result
                // array is discarded, and the same categories array is returned.
                category.TagIds.Join(tags, categoryTag => categoryTag, tag => tag.Id,
                    (categoryTag, tag) => ((Category)category).AddTag(tag)).ToArray();
            }

            return categories;
        }
    }
}
