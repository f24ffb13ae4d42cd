/*
 * Implements the attachment label use cases. Every public method first asks the tenant domain
 * service whether the caller may reach the given tenant, and throws if not, before it queries or
 * changes the inherited repository. Reads collect the tenant's hierarchy branch ids and keep
 * labels whose TenantId is null or one of those ids, sorted by GetSortCriteria. Creation and
 * update reject a name that the same tenant already has, compared after trimming and lower-casing.
 * Removal is refused while an undeleted asset or asset template still refers to the label, and
 * most results pass through ResolveDependencies to receive their owning branch's name.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.Tenants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Provides methods that act as use cases and define application behavior for
    /// AttachmentLabel object types.
    /// </summary>
    public class AttachmentLabelDomainService : DomainService<AttachmentLabel>, IAttachmentLabelDomainService 
    {
        #region Member Variables 

        /// <summary>
        /// Tenant service used for the access check, for the hierarchy branch ids that scope reads,
        /// and for the branch list that supplies tenant names.
        /// </summary>
        private readonly ITenantDomainService _tenantDomainService;
        
        #endregion Member Variables 

        #region Constructors 

        /// <summary>
        /// Create a new AttachmentLabelDomainService 
        /// </summary>
        public AttachmentLabelDomainService(IApplicationContext applicationContext, ITenantDomainService tenantDomainService) 
            : base(applicationContext)
        {
            // A null service is rejected here, so the other methods use the field without checking
            // it.
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException("tenantDomainService");
        }

        #endregion Constructors 

        #region Interface Implementations 
        
        /// <summary>
        /// Creates a new AttachmentLabel.
        /// </summary>
        public async Task<IAttachmentLabel> CreateNew(string tenantId, string name)
        {
            // Builds the label from the name alone and hands it to the overload below, so the
            // access check and the duplicate-name rule live in one place.
            AttachmentLabel attachmentLabel = AttachmentLabel.CreateNew(tenantId, name);
            return await CreateNew(tenantId, attachmentLabel);
        }

        /// <summary>
        /// Creates a new AttachmentLabel.
        /// </summary>
        public async Task<IAttachmentLabel> CreateNew(string tenantId, IAttachmentLabel attachmentLabel)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) throw new TESSALinkException("You do not have access to this tenant's data.");

            // A fresh entity is built for the tenant from the given label, so the caller's
            // instance is not the one stored.
            AttachmentLabel newAttachmentLabel = AttachmentLabel.CreateNew(tenantId, attachmentLabel);

            // The duplicate test looks only at labels of this same tenant and ignores case and
            // surrounding spaces. With "Photos" stored, " photos " is rejected, while the same
            // name under another tenant or with a null TenantId does not match this query.
            if(await this.Repository.Exists(x => x.TenantId == tenantId && x.Name.ToLower().Trim() == attachmentLabel.Name.ToLower().Trim()))
            {
                throw new TESSALinkException($"Attachment Label {attachmentLabel.Name} already exists.");
            }

            await Repository.Add(tenantId, newAttachmentLabel);
            // The single-item array from ResolveDependencies yields the stored label with its
            // tenant name set.
            return (await ResolveDependencies(tenantId, newAttachmentLabel)).FirstOrDefault();
        }

        /// <summary>
        /// Distributes the specified AttachmentLabels from the calling tenant to the specified branches.
        /// </summary>
        public async Task Distribute(string tenantId, string[] branchIds, string[] attachmentLabelIds)
        {
            // Only the source tenant is checked here; each target branch is checked again when
            // CreateNew runs for it below.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) throw new TESSALinkException("You do not have access to this tenant's data.");

            // Tenant.Any finds labels whatever their owner, and the next line keeps only the
            // shared ones and those owned by the calling tenant.
            AttachmentLabel[] attachmentLabels = await Repository.FindByIds<AttachmentLabel>(Tenant.Any, attachmentLabelIds);
            attachmentLabels = attachmentLabels.Where(x => x.TenantId == null || x.TenantId == tenantId).ToArray();
            // An id that is not found or belongs to another tenant makes the counts differ, so the
            // call fails before any copy is made. Example: three ids requested, one owned by
            // another branch, two kept, exception thrown.
            if (attachmentLabels.Length != attachmentLabelIds.Length) throw new TESSALinkNotFoundException($"One or more of the Attachment Labels provided were not found.");

            foreach (string branchId in branchIds)
            {
                // Only labels whose IsGlobal is false are copied; each copy keeps the name and the
                // asset, form and sync flags but takes the branch as its owner.
                foreach (var globalAttachmentLabel in attachmentLabels.Where(x => x.IsGlobal == false))
                {
                    var branchAttachmentLabel = AttachmentLabel.CreateNew(branchId, globalAttachmentLabel.Name, globalAttachmentLabel.IsForAsset, globalAttachmentLabel.IsForForm, globalAttachmentLabel.IsSync);
                    // CreateNew throws when the branch already has a label with that name, which
                    // ends the loop and skips the remaining branches and labels.
                    await this.CreateNew(branchId, branchAttachmentLabel);
                }
            }
        }

        /// <summary>
        /// Determines whether a AttachmentLabel exists.
        /// </summary>
        public async Task<bool> Exists(string tenantId, Expression<Func<AttachmentLabel, bool>> predicate)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) throw new TESSALinkException("You do not have access to this tenant's data.");

            // The tenant id goes straight to the repository here instead of being widened to the
            // branch hierarchy as the reads below do.
            return await Repository.Exists(tenantId, predicate);
        }

        /// <summary>
        /// Gets all AttachmentLabels.
        /// </summary>
        public async Task<IAttachmentLabel[]> GetAll(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) throw new TESSALinkException("You do not have access to this tenant's data.");

            // Ids of the tenant's branch hierarchy; labels with a null TenantId are shared and are
            // returned for every tenant.
            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            var attachmentLabels = await Repository.Find(Tenant.Any, x => x.TenantId == null || hierarchyBranchIds.Contains(x.TenantId), GetSortCriteria());
            return await ResolveDependencies(tenantId, attachmentLabels);
        }

        /// <summary>
        /// Gets AttachmentLabels that are for Assets.
        /// </summary>
        public async Task<IAttachmentLabel[]> GetByForAsset(string tenantId)
        {
            // Shorthand for the overload below with isForAsset set to true.
            return await GetByForAsset(tenantId, true);
        }

        /// <summary>
        /// Gets AttachmentLabels that are for Assets.
        /// </summary>
        public async Task<IAttachmentLabel[]> GetByForAsset(string tenantId, bool isForAsset)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) throw new TESSALinkException("You do not have access to this tenant's data.");

            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            // The flag must match exactly, so passing false returns the labels in scope that are
            // not for assets.
            var attachmentLabels = await Repository.Find(Tenant.Any, x => (x.TenantId == null || hierarchyBranchIds.Contains(x.TenantId)) && x.IsForAsset == isForAsset, GetSortCriteria());
            return await ResolveDependencies(tenantId, attachmentLabels);
        }

        /// <summary>
        /// Gets AttachmentLabels that are for Forms.
        /// </summary>
        public async Task<IAttachmentLabel[]> GetByForForm(string tenantId)
        {
            // Shorthand for the overload below with isForForm set to true.
            return await GetByForForm(tenantId, true);
        }
        /// <summary>
        /// Gets AttachmentLabels that are for Forms.
        /// </summary>
        public async Task<IAttachmentLabel[]> GetByForForm(string tenantId, bool isForForm)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) throw new TESSALinkException("You do not have access to this tenant's data.");

            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            // Same scope as the asset variant, with the exact match taken on IsForForm.
            var attachmentLabels = await Repository.Find(Tenant.Any, x => (x.TenantId == null || hierarchyBranchIds.Contains(x.TenantId)) && x.IsForForm == isForForm, GetSortCriteria());
            return await ResolveDependencies(tenantId, attachmentLabels);
        }

        /// <summary>
        /// Gets an AttachmentLabel by unique identifier.
        /// </summary>
        public async Task<IAttachmentLabel> GetById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) throw new TESSALinkException("You do not have access to this tenant's data.");

            // Loaded without a tenant filter and scoped by hand afterwards; null means either not
            // found or not visible.
            var attachmentLabel = await Repository.FindById(Tenant.Any, id);
            if (attachmentLabel == null) return null;
            // Shared labels with a null TenantId are returned to any caller, and an empty tenantId
            // skips the hierarchy test, so every label found by id is then returned.
            if (attachmentLabel != null && attachmentLabel.TenantId != null && !string.IsNullOrEmpty(tenantId))
            {
                string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
                // Returns null rather than throwing when the owner is outside the hierarchy, so a
                // hidden label looks the same as a missing one.
                if (!hierarchyBranchIds.Any(y => y == attachmentLabel.TenantId)) return null;
            }

            return (await ResolveDependencies(tenantId, attachmentLabel)).FirstOrDefault();
        }

        /// <summary>
        /// Gets AttachmentLabels by ids.
        /// </summary>
        public async Task<IAttachmentLabel[]> GetByIds(string tenantId, string[] ids)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) throw new TESSALinkException("You do not have access to this tenant's data.");

            var attachmentLabels = await Repository.FindByIds<AttachmentLabel>(Tenant.Any, ids);
            if (!string.IsNullOrEmpty(tenantId))
            {
                string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
                // Ids that are not found or lie outside the hierarchy are dropped without error,
                // so the result can be shorter than ids; an empty tenantId leaves the list
                // unfiltered.
                attachmentLabels = attachmentLabels.Where(x => x.TenantId == null || hierarchyBranchIds.Any(y => y == x.TenantId)).ToArray();
            }

            return await ResolveDependencies(tenantId, attachmentLabels);
        }

        /// <summary>
        /// Gets AttachmentLabels by name.
        /// </summary>
        public async Task<IAttachmentLabel[]> GetByName(string tenantId, string name)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) throw new TESSALinkException("You do not have access to this tenant's data.");

            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            // The name must match exactly, including case and spaces, unlike the trimmed
            // lower-case comparison used by the duplicate checks.
            var attachmentLabels = await this.Repository.Find(Tenant.Any, x => (x.TenantId == null || hierarchyBranchIds.Any(y => y == x.TenantId)) && x.Name == name, GetSortCriteria());

            // An empty result throws a not-found exception, where the other list getters return an
            // empty array.
            if (attachmentLabels == null || attachmentLabels.Length == 0)
                throw new TESSALinkNotFoundException($"Attachment Label {name} was not found.");

            return await ResolveDependencies(tenantId, attachmentLabels);
        }


        /// <summary>
        /// Gets AttachmentLabels that are for Sync.
        /// </summary>
        public async Task<IAttachmentLabel[]> GetBySync(string tenantId)
        {
            // Shorthand for the overload below with isSync set to true.
            return await GetBySync(tenantId, true);
        }

        /// <summary>
        /// Gets AttachmentLabels that are for Sync.
        /// </summary>
        public async Task<IAttachmentLabel[]> GetBySync(string tenantId, bool isSync)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) throw new TESSALinkException("You do not have access to this tenant's data.");

            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            // Same hierarchy scope as the asset and form variants, with the exact match taken on
            // IsSync.
            var attachmentLabels = await Repository.Find(Tenant.Any, x => (x.TenantId == null || hierarchyBranchIds.Any(y => y == x.TenantId)) & x.IsSync == isSync, GetSortCriteria());
            return await ResolveDependencies(tenantId, attachmentLabels);
        }

        /// <summary>
        /// Remove an AttachmentLabel from the data store by unique identifier.
        /// </summary>
        public async Task RemoveById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) throw new TESSALinkException("You do not have access to this tenant's data.");

            // Either the Asset Template or the Asset must still be using the Attachment Label.
            bool attachmentLabelIsUsedOnAsset = await this.UnitOfWork.GetRepository<Asset>().Exists(n => !n.IsDeleted && n.Attachments.Select(x => x.AttachmentLabelId).Contains(id));
            // The asset template repository is queried only when no undeleted asset uses the
            // label; a hit in either blocks removal.
            if(!attachmentLabelIsUsedOnAsset)
            {
                attachmentLabelIsUsedOnAsset = await this.UnitOfWork.GetRepository<AssetTemplate>().Exists(n => !n.IsDeleted && n.Attachments.Select(x => x.AttachmentLabelId).Contains(id));
            }

            // Deleted assets and templates are ignored, so a label referenced only by them can
            // still be removed.
            if (attachmentLabelIsUsedOnAsset)
            {
                throw new TESSALinkException("This Attachment Label cannot be deleted because it is associated with one or more dependent records.");
            }

            await Repository.Remove(tenantId, id);
        }

        /// <summary>
        /// Gets a collection of AttachmentLabels by search criteria (and optionally recurse child business affiliates).
        /// </summary>
        public async Task<IAttachmentLabel[]> Search(string tenantId, ISearchCriteria<AttachmentLabel> searchCriteria, bool recursive = false)
        {
            // The recursive flag reaches the access check as well as the branch lookup below.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive)) throw new TESSALinkException("You do not have access to this tenant's data.");

            // The caller's criteria get an And item requiring a null tenantId; when a tenant is
            // given, an Or item adds its branch ids. How these items group is decided by
            // SearchCriteriaExpressionBuilder.
            var expression = new SearchCriteriaExpressionBuilder<AttachmentLabel>().AddSearchCriteria(searchCriteria)
                .AddSearchCriteriaItem("tenantId", SearchCriteriaOperation.IsNull, SearchCriteriaCondition.And);

            if (!string.IsNullOrEmpty(tenantId))
            {
                // Branch ids come from GetBranches with the same recursive flag that was given to
                // the access check.
                string[] tenantIds = (await _tenantDomainService.GetBranches(tenantId, recursive)).Select(x => x.Id).ToArray();
                expression = expression.AddSearchCriteriaItem("tenantId", SearchCriteriaOperation.In, tenantIds, SearchCriteriaCondition.Or);
            }

            // Page size and number come from the criteria, and the fixed sort keeps the page order
            // stable across calls.
            var attachmentLabels = await Repository.Find(expression.Build(), GetSortCriteria(), searchCriteria.PageSize, searchCriteria.PageNumber);
            return await ResolveDependencies(tenantId, attachmentLabels);
        }

        /// <summary>
        /// Gets a collection of AttachmentLabels by a predicate linq expression.
        /// </summary>
        public async Task<IAttachmentLabel[]> Search(string tenantId, Expression<Func<AttachmentLabel, bool>> expression)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) throw new TESSALinkException("You do not have access to this tenant's data.");

            // Returns the repository result as it is, without the hierarchy widening, the standard
            // sort or ResolveDependencies, so no tenant name is set.
            return await Repository.Find(tenantId, expression);
        }

        /// <summary>
        /// Update an AttachmentLabel.
        /// </summary>
        public async Task<IAttachmentLabel> Update(string tenantId, string id, IAttachmentLabel attachmentLabel)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) throw new TESSALinkException("You do not have access to this tenant's data.");

            // The id is handed to CheckForDuplicates together with a predicate on this tenant's
            // trimmed lower-case names, and a match throws before the stored label is loaded.
            if (await Repository.CheckForDuplicates(Tenant.Any, id, x => x.TenantId == tenantId && x.Name.ToLower().Trim() == attachmentLabel.Name.ToLower().Trim()))
            {
                throw new TESSALinkException($"Attachment Label {attachmentLabel.Name} already exists.");
            }

            AttachmentLabel existingAttachmentLabel = (await Repository.FindById(tenantId, id));
            // The value returned by Update on the stored entity is what gets written back and
            // returned.
            existingAttachmentLabel = existingAttachmentLabel.Update(attachmentLabel);
            await Repository.Update(tenantId, id, existingAttachmentLabel);
            return (await ResolveDependencies(tenantId, existingAttachmentLabel)).FirstOrDefault();
        }

        /// <summary>
        /// Gets the standard sort criteria for attachmentLabels.
        /// </summary>
        private ISortingCriteria<AttachmentLabel> GetSortCriteria()
        {
            var sortingCriteria = SortingCriteria<AttachmentLabel>.CreateNew();
            // Names are compared trimmed and lower-cased, so "Photos" and " photos" sort together.
            sortingCriteria.AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.Name.ToLower().Trim());
            // Among equal names, TenantId in descending order decides which label comes first.
            sortingCriteria.AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.TenantId);

            return sortingCriteria;
        }

        /// <summary>
        /// Resolves the dependencies.
        /// </summary>
        private async Task<IAttachmentLabel[]> ResolveDependencies(string tenantId, params IAttachmentLabel[] attachmentLabels)
        {
            // Branches are fetched recursively, so a label owned anywhere below the tenant can be
            // matched to its owner.
            var tenants = await _tenantDomainService.GetBranches(tenantId, true);
            // Group join on TenantId: a label with no matching branch, including a shared one with
            // a null TenantId, is returned unchanged; a match gets that branch's corporate contact
            // name. Every element must be an AttachmentLabel because each is cast, and Single
            // throws if two branches share an id.
            attachmentLabels = (from attachmentLabel in attachmentLabels
                       join tenant in tenants on ((AttachmentLabel)attachmentLabel).TenantId equals tenant.Id into outer
                       select !outer.Any() ? attachmentLabel : (AttachmentLabel)((AttachmentLabel)attachmentLabel).SetTenantName(outer.Single().CorporateContact.Name)).ToArray();
            return attachmentLabels;
        }

        #endregion Interface Implementations 
    }
}
