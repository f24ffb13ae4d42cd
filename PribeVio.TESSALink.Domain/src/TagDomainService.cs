using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Tags;
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;

namespace PribeVio.TESSALink.Domain
{
    public class TagDomainService : DomainService<Tag>, ITagDomainService
    {
        private readonly ITenantDomainService _tenantDomainService;

        public TagDomainService
        (
            IApplicationContext applicationContext,
            ITenantDomainService tenantDomainService
        )
        : base(applicationContext)
        {
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
        }

        /// <summary>
        /// Clears the domain service's cache
        /// </summary>
        public void ClearCache() 
        {
            ClearItemFromCache();
        }

        /// <summary>
        /// Adds a new tag to the global system. 
        /// </summary>
        /// <param name="tag">The new tag to add</param>
        /// <returns>The newly created tag</returns>
        public async Task<ITag> CreateNew(ITag tag)
        {
            Tag newTag = Tag.CreateNew(tag);

            //Make sure this tag doesn't already exist
            var exists = await Repository.Find(x => x.Name.ToLower().Trim() == tag.Name.ToLower().Trim(), null, null, "CreateNew");
            // A tag that already exists is not duplicated; the current tenant is opted in to it
            // and the existing tag is returned as is.
            if (exists.Length > 0)
            {
                //If it already exists add the tag to the tenant's collection as an opt in
                await _tenantDomainService.OptInTag(CurrentUser.TenantId, exists.First().Id);
                return exists.First();
            }

            newTag = await Repository.Add(newTag, "CreateNew");

            // A brand-new tag is opted in for the creating tenant before the cache is cleared, so
            // the next GetAll already includes it.
            await _tenantDomainService.OptInTag(CurrentUser.TenantId, newTag.Id);
            ClearItemFromCache();

            return newTag;
        }

        /// <summary>
        /// Gets all tags. 
        /// </summary>
        /// <param name="onlyOptIn">True for tenant specific tags</param>
        public async Task<ITag[]> GetAll(bool onlyOptIn = true)
        {
            // The full tag list is cached under the large caching time and ordered by lowercased
            // name; every lookup below reads from it.
            var allTags = await GetResultFromCache(ApplicationOptions.MemoryCacheOptions.CachingTimeinMinutesLarge, async () => 
            { 
                return await Repository.GetAll<string>(x => x.Name.ToLower(), "GetAll"); 
            });

            if (onlyOptIn)
            {
                // With onlyOptIn set, a tenant that cannot be found yields an empty array, never
                // the full list.
                var tenant = await _tenantDomainService.GetById(CurrentUser.TenantId);

                if (tenant is not null)
                {
                    var ids = tenant.Tags != null ? tenant.Tags.ToList() : new List<string>();

                    if (tenant.CustomerOf != null && tenant.CustomerOf.Any())
                    {
                        var customerTenants = await _tenantDomainService.GetByIds(tenant.CustomerOf);

                        foreach (var sourceTenant in customerTenants)
                        {
                            if (sourceTenant is not null)
                            {
                                if (sourceTenant.Tags != null && sourceTenant.Tags.Any())
                                {
                                    ids.AddRange(sourceTenant.Tags);
                                }
                            }
                        }
                    }

                    // Ids from the tenant and its customer-of tenants are merged, so a tag opted
                    // in by both appears once; a tag missing from the cached list is silently
                    // dropped.
                    return allTags.Where(n => ids.Distinct().Contains(n.Id)).ToArray();
                }

                return Array.Empty<ITag>();
            }

            return allTags;
        }

        /// <summary>
        /// Gets a tag by id
        /// </summary>
        /// <param name="id">The id of the tag</param>
        public async Task<ITag> GetById(string id)
        {
            // Id, ids and name lookups ignore opt-in and search every tag; the name match here is
            // exact and case-sensitive, unlike the duplicate checks.
            return (await GetAll(onlyOptIn: false)).FirstOrDefault(n => n.Id == id);
        }

        /// <summary>
        /// Gets tags by ids
        /// </summary>
        /// <param name="ids">The ids of the tags</param>
        public async Task<ITag[]> GetByIds(string[] ids)
        {
            return (await GetAll(onlyOptIn: false)).Where(n => ids.Contains(n.Id)).ToArray();
        }

        /// <summary>
        /// Gets a tag by name
        /// </summary>
        /// <param name="name">The name of the tag</param>
        public async Task<ITag[]> GetByName(string name)
        {
            return (await GetAll(onlyOptIn: false)).Where(n => n.Name == name).ToArray();
        }

        /// <summary>
        /// Deletes a tag that is not associated with any dependent records
        /// </summary>
        /// <param name="id">The id of the tag</param>
        public async Task RemoveById
        (
            string id
        )
        {
            // Each check after the first runs only while nothing has been found, so the first hit
            // skips the remaining queries; only records not flagged deleted count as usage.
            var assetTagFound = await UnitOfWork.GetRepository<Model.Assets.Asset>().Exists(n => n.IsDeleted == false 
                && n.TagIds.Select(x => x.TagId).Contains(id));
            var assetTemplateTagFound = assetTagFound || await UnitOfWork.GetRepository<Model.AssetTemplates.AssetTemplate>().Exists(n => n.IsDeleted == false 
                && n.TagIds.Select(x => x.TagId).Contains(id));
            var categoryTagFound = assetTemplateTagFound || await UnitOfWork.GetRepository<Model.Categories.Category>().Exists(n => n.IsDeleted == false  
                && n.TagIds.Contains(id));
            var formTemplateTagFound = categoryTagFound || await UnitOfWork.GetRepository<Model.FormTemplates.FormTemplate>().Exists(n => n.IsDeleted == false 
                && n.TagIds.Contains(id));
            var formTagFound = formTemplateTagFound || await UnitOfWork.GetRepository<Model.Forms.Form>().Exists(n => n.IsDeleted == false 
                && n.Asset.Tags.Select(x => x.Id).Contains(id));
            var workflowTagFound = formTagFound || await UnitOfWork.GetRepository<Model.WorkflowTemplates.WorkflowTemplate>().Exists(n => n.IsDeleted == false  
                && n.TagIds.Contains(id));

            if (workflowTagFound)
            {
                throw new TESSALinkException("This Tag cannot be deleted because it is associated with one or more dependent records.");
            }

            // Removal happens only after every dependent check came back empty, and the cache is
            // cleared afterwards so later reads no longer return the tag.
            await Repository.Remove(null, id, "RemoveById");
            ClearItemFromCache();
        }

        /// <summary>
        /// Searches for and returns a collection of tags
        /// </summary>
        /// <param name="searchCriteria">The search criteria</param>
        /// <param name="onlyOptIn">True for only tags the tenant has opted in</param>
        /// <returns>Collection of tags matching results</returns>
        public async Task<ITag[]> Search
        (
            ISearchCriteria<Tag> searchCriteria,
            bool onlyOptIn = true
        )
        {
            var expression = new SearchCriteriaExpressionBuilder<Tag>()
                .AddSearchCriteria(searchCriteria)
                .Build();

            // Filtering and paging run in memory over the cached tag list rather than in the
            // repository query.
            var tags = (await GetAll(onlyOptIn)).Cast<Tag>().ToArray();

            // Paging applies only when both page number and size are set, and page numbers start
            // at 1: page 3 with size 20 skips 40 tags and takes the next 20.
            return (searchCriteria.PageNumber is null || searchCriteria.PageSize is null ? tags
                .Where(expression.Compile()).ToArray()
                : tags.Where(expression.Compile()).Skip((searchCriteria.PageNumber.Value - 1) * searchCriteria.PageSize.Value).Take(searchCriteria.PageSize.Value).ToArray());
        }

        /// <summary>
        /// Updates an existing tag
        /// </summary>
        /// <param name="id">The id of the tag</param>
        /// <param name="tag">The fields to update on the tag</param>
        /// <returns>The updated tag</returns>
        public async Task<ITag> Update(string id, ITag tag)
        {
            // The duplicate check excludes the tag being updated, so saving a tag under its own
            // name does not throw.
            if (await Repository.CheckForDuplicates(
                tenantId: null,
                entityId: id,
                predicate: x => x.Name.ToLower().Trim() == tag.Name.ToLower().Trim(),
                "Update"))
            {
                throw new TESSALinkException("Tag " + tag.Name + " already exists.");
            }

            var existingTag = await Repository.FindById(null, id, "Update");

            // The update is applied to the stored tag, and the cache is cleared after the write so
            // readers see the new values.
            existingTag = existingTag.Update(tag);

            await Repository.Update(null, existingTag.Id, existingTag, "Update");

            ClearItemFromCache();

            return existingTag;
        }
    }
}
