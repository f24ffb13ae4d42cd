/*
 * Stores, reads and copies workflow templates for tenants, keeping each caller inside its own
 * branch hierarchy. Most public methods first ask the tenant domain service whether the tenant is
 * on the caller's branch hierarchy, then use the base-class Repository, and treat a template as
 * visible when it is global (null TenantId) or owned by a hierarchy branch. Reads pass their
 * results through ResolveDependencies, which fills in the owning tenant's name and attaches tag
 * objects. Distribute and GetOrDistributeWorkflowTemplate build on CreateNew, Exists and
 * GetByName. UpdateFormTemplate copies form template changes into the copies embedded in workflow
 * nodes and then saves each affected template through Update.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Repository and UnitOfWork, used throughout, come through the
    /// DomainService&lt;WorkflowTemplate&gt; base, which is built from the application context.
    /// </summary>
    public class WorkflowTemplateDomainService : DomainService<WorkflowTemplate>, IWorkflowTemplateDomainService
    {
        /// <summary>
        /// Supplies the template ids that GetFracLogTemplateByLevel looks up.
        /// </summary>
        private readonly TESSALinkApplicationOptions _applicationOptions;
        private readonly ITagDomainService _tagDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        /// <summary>
        /// The tag and tenant services throw TESSALinkException when null, but the options are read
        /// as given.
        /// </summary>
        public WorkflowTemplateDomainService(IApplicationContext applicationContext, ITagDomainService tagDomainService, ITenantDomainService tenantDomainService, IOptions<TESSALinkApplicationOptions> applicationOptions) : base(applicationContext)
        {
            _applicationOptions = applicationOptions.Value;
            _tagDomainService = tagDomainService ?? throw new TESSALinkException("tagDomainService");
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException("tenantDomainService");
        }

        /// <summary>
        /// The checks run in a fixed order: access to the target, a name clash in the target,
        /// loading the source, access to the source, then the scope rule. The copy is added before
        /// tags and tenant name are resolved, so the returned object reflects the stored clone.
        /// </summary>
        public async Task<IWorkflowTemplate> Clone(string targetTenantId, string id, string name)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(targetTenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // Both names are lowercased and trimmed, so "Pump Check " and "pump check" clash
            // within the same tenant.
            if (await Repository.Exists(x => x.TenantId == targetTenantId && x.Name.ToLower().Trim() == name.ToLower().Trim()))
            {
                throw new TESSALinkException("Workflow Template " + name + " already exists");
            }

            WorkflowTemplate originalWorkflowTemplate = await Repository.FindById(null, id, nameof(Clone));
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(originalWorkflowTemplate.TenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // A clone may move down or sideways but not up into global scope. For example, a
            // source with TenantId "A" and an empty target throws, while a global source cloned
            // into tenant "B" is allowed.
            if (string.IsNullOrEmpty(targetTenantId) && !string.IsNullOrEmpty(originalWorkflowTemplate.TenantId))
            {
                throw new TESSALinkException("You cannot clone a tenant specific Workflow Template into a Global one.");
            }

            WorkflowTemplate clonedWorkflowTemplate = WorkflowTemplate.CreateNew(targetTenantId, originalWorkflowTemplate).SetName(name);

            await Repository.Add(targetTenantId, clonedWorkflowTemplate, nameof(Clone));
            return (await ResolveDependencies(targetTenantId, clonedWorkflowTemplate)).First();
        }

        /// <summary>
        /// Unlike most methods here, the new entity is returned without ResolveDependencies, so its
        /// tenant name and tag objects are not filled in.
        /// </summary>
        public async Task<IWorkflowTemplate> CreateNew(string tenantId, IWorkflowTemplate workflowTemplate)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            if (await Repository.Exists(x=> x.TenantId == tenantId && x.Name.ToLower().Trim() == workflowTemplate.Name.ToLower().Trim()))
            {
                throw new TESSALinkException("Workflow template " + workflowTemplate.Name + " already exists.");
            }

            // Rejects nodes whose completed, fail or pass links point outside the submitted set;
            // see CheckWorkflowNodes.
            if (!CheckWorkflowNodes(workflowTemplate.WorkflowTemplateNodes))
            {
                throw new TESSALinkException("Invalid Workflow Nodes. If the error persists, please contact support.");
            }

            WorkflowTemplate newWorkflowTemplate = WorkflowTemplate.CreateNew(tenantId, workflowTemplate);

            await Repository.Add(tenantId, newWorkflowTemplate, nameof(CreateNew));
            return newWorkflowTemplate;
        }

        /// <summary>
        /// Copies each listed template into every target branch. The source templates must all
        /// belong to tenantId or to one of its hierarchy branches.
        /// </summary>
        public async Task Distribute(string tenantId, string[] branchIds, string[] workflowTemplateIds)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // Loads across all tenants; the tenant scoping comes from the filter below.
            WorkflowTemplate[] workflowTemplates = await Repository.FindByIds<WorkflowTemplate>(Tenant.Any, workflowTemplateIds, nameof(Distribute));
            // With an empty tenantId, no hierarchy is fetched, so only templates whose TenantId
            // equals tenantId survive the filter.
            string[] hierarchyBranchIds = string.IsNullOrEmpty(tenantId) ? new string[0] : await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            workflowTemplates = workflowTemplates.Where(x => x.TenantId == tenantId || hierarchyBranchIds.Contains(x.TenantId)).ToArray();
            // For example, three ids where one belongs to an unrelated tenant leave two templates,
            // 2 != 3, and nothing is distributed.
            if (workflowTemplates.Length != workflowTemplateIds.Length)
            {
                throw new TESSALinkNotFoundException("One or more of the Workflow Templates provided were not found.");
            }

            foreach (string branchId in branchIds)
            {
                // Global templates are skipped, so they are never copied into branches.
                foreach (var template in workflowTemplates.Where(x => !x.IsGlobal))
                {
                    // Each copy goes through CreateNew, which checks access, name clashes and
                    // nodes again. A name clash in a branch throws and ends the loop, and copies
                    // added before it stay stored.
                    var x = WorkflowTemplate.CreateNew(branchId, template.WorkflowTemplateNodes, template.Name, template.TagIds, template.DiagramState);
                    await CreateNew(branchId, x);
                }
            }
        }

        /// <summary>
        /// The predicate runs inside the repository's tenant scope for tenantId after the access
        /// check.
        /// </summary>
        public async Task<bool> Exists(string tenantId, System.Linq.Expressions.Expression<Func<WorkflowTemplate, bool>> predicate)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            return await Repository.Exists(tenantId, predicate);
        }

        /// <summary>
        /// Returns global templates plus those owned by the branches returned for tenantId. With
        /// recursive set, both the access check and the branch lookup go deeper.
        /// </summary>
        public async Task<IWorkflowTemplate[]> GetAll(string tenantId, bool recursive = false)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            ITenant[] branches = await _tenantDomainService.GetBranches(tenantId, recursive);
            string[] tenantIds = branches.Select(x => x.Id).ToArray();

            return await ResolveDependencies(tenantId, await Repository.Find(Tenant.Any, x => x.TenantId == null || tenantIds.Contains(x.TenantId), GetSortCriteria(), null, null, nameof(GetAll)));
        }

        /// <summary>
        /// Widens the usual global-plus-hierarchy scope with templates owned by ownerId, even when
        /// ownerId is outside the hierarchy.
        /// </summary>
        public async Task<IWorkflowTemplate[]> GetAll(string tenantId, string ownerId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            return await ResolveDependencies(tenantId, await Repository.Find(Tenant.Any, x => x.TenantId == null || hierarchyBranchIds.Contains(x.TenantId) || x.TenantId == ownerId, GetSortCriteria(), null, null, nameof(GetAll)));
        }

        /// <summary>
        /// Returns null when the id does not exist. A template owned by another tenant outside the
        /// hierarchy gives a not-found error.
        /// </summary>
        public async Task<IWorkflowTemplate> GetById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            WorkflowTemplate found = await Repository.FindById(Tenant.Any, id, nameof(GetById));
            // The hierarchy is fetched only in the cross-tenant case. Global templates, an empty
            // caller tenantId, or a template owned by tenantId itself skip it.
            if (found != null && !string.IsNullOrEmpty(tenantId) && found.TenantId != null && found.TenantId != tenantId)
            {
                string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
                if (!hierarchyBranchIds.Any(y => y == found.TenantId))
                {
                    throw new TESSALinkNotFoundException("Workflow Template was not found.");
                }
            }

            // ResolveDependencies gets the found template as a one-element params array;
            // FirstOrDefault takes it back out.
            return found == null ? null : (await ResolveDependencies(tenantId, found)).FirstOrDefault();
        }

        /// <summary>
        /// Ids that are missing or out of scope are dropped without error, unlike Distribute, which
        /// counts them. With an empty tenantId no filtering is applied at all.
        /// </summary>
        public async Task<IWorkflowTemplate[]> GetByIds(string tenantId, string[] ids)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            WorkflowTemplate[] workflowTemplates = await Repository.FindByIds<WorkflowTemplate>(Tenant.Any, ids, nameof(GetByIds));
            if (!string.IsNullOrEmpty(tenantId))
            {
                string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

                workflowTemplates = workflowTemplates.Where(x => x.TenantId == null || hierarchyBranchIds.Any(y => y == x.TenantId)).ToArray();
            }
            
            return await ResolveDependencies(tenantId, workflowTemplates);
        }

        /// <summary>
        /// The name must match exactly, including case and spacing, unlike the lowercased and
        /// trimmed duplicate checks. Matches are returned without ResolveDependencies. An empty
        /// result throws instead of returning an empty array.
        /// </summary>
        public async Task<IWorkflowTemplate[]> GetByName(string tenantId, string name)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            IWorkflowTemplate[] workflowTemplate = await Repository.Find(Tenant.Any, x => (x.TenantId == null || hierarchyBranchIds.Contains(x.TenantId)) && x.Name == name, GetSortCriteria(), null, null, nameof(GetByName));
            if (workflowTemplate == null || workflowTemplate.Length == 0)
            {
                throw new TESSALinkNotFoundException("Workflow Template " + name + " was not found.");
            }

            return workflowTemplate;
        }

        /// <summary>
        /// Levels 1 and 2 map to their own option. Every other value, including 0, negative numbers
        /// and anything above 2, uses the level 3 id.
        /// </summary>
        public async Task<IWorkflowTemplate> GetFracLogTemplateByLevel(int level)
        {
            string id = null;
            switch (level)
            {
                case 1:
                    id = _applicationOptions.FracLogWorkflowLevel1;
                    break;
                case 2:
                    id = _applicationOptions.FracLogWorkflowLevel2;
                    break;
                default:
                    id = _applicationOptions.FracLogWorkflowLevel3;
                    break;
            }

            // Lookup and resolution both use Tenant.Any, so no caller tenant limits which template
            // is returned.
            IWorkflowTemplate template = await Repository.FindById(Tenant.Any, id, nameof(GetFracLogTemplateByLevel));
            return (await ResolveDependencies(Tenant.Any, template)).FirstOrDefault();
        }

        /// <summary>
        /// A global source (empty TenantId) is returned as is. A tenant-owned source is matched by
        /// exact name in the target. If none exists, the source is first distributed into the
        /// target and then read back by name.
        /// </summary>
        public async Task<IWorkflowTemplate> GetOrDistributeWorkflowTemplate(string tenantId, string targetTenantId, string sourceTemplateId)
        {
            IWorkflowTemplate workflowTemplate = await GetById(tenantId, sourceTemplateId);
            IWorkflowTemplate template = workflowTemplate;
            if (!string.IsNullOrEmpty(template.TenantId))
            {
                // The lambda uses the template local so the exact-name predicate refers to the
                // loaded source template.
                if (await Exists(targetTenantId, n => n.Name == template.Name))
                {
                    return (await GetByName(targetTenantId, template.Name)).FirstOrDefault();
                }    

                // Distribute is called with tenantId as the owner, so the source must belong to
                // tenantId or its hierarchy, or the call throws not-found.
                await Distribute(tenantId, new string[] { targetTenantId }, new string[] { sourceTemplateId });
                return (await GetByName(targetTenantId, template.Name)).FirstOrDefault();
            }
            return template;
        }

        /// <summary>
        /// Deletion is blocked while a non-deleted Asset or AssetTemplate in the same tenant has a
        /// schedule whose TemplateId is this id. Dependents in other tenants are not checked.
        /// </summary>
        public async Task RemoveById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            if (await UnitOfWork.GetRepository<Asset>().Exists(n =>
                n.TenantId == tenantId &&
                n.IsDeleted == false &&
                n.Schedules.Select(x => x.TemplateId).Contains(id)))
            {
                throw new TESSALinkException("This Workflow Template cannot be deleted because it is associated with one or more dependent records.");
            }

            if (await UnitOfWork.GetRepository<AssetTemplate>().Exists(n =>
                n.TenantId == tenantId &&
                n.IsDeleted == false &&
                n.Schedules.Select(x => x.TemplateId).Contains(id)))
            {
                throw new TESSALinkException("This Workflow Template cannot be deleted because it is associated with one or more dependent records.");
            }

            await Repository.Remove(tenantId, id, nameof(RemoveById));
        }

        /// <summary>
        /// Paging comes from searchCriteria. The results are sorted by GetSortCriteria and then
        /// resolved like the other reads.
        /// </summary>
        public async Task<IWorkflowTemplate[]> Search(string tenantId, ISearchCriteria<WorkflowTemplate> searchCriteria, bool recursive = false)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // The caller's criteria are combined by And with a "tenantId is null" item, which
            // brings global templates into the search.
            SearchCriteriaExpressionBuilder<WorkflowTemplate> expression = new SearchCriteriaExpressionBuilder<WorkflowTemplate>()
                .AddSearchCriteria(searchCriteria)
                .AddSearchCriteriaItem("tenantId", SearchCriteriaOperation.IsNull, SearchCriteriaCondition.And);
            if (!string.IsNullOrEmpty(tenantId))
            {
                string[] tenantIds = (await _tenantDomainService.GetBranches(tenantId, recursive)).Select(x => x.Id).ToArray();

                // For a non-empty tenantId, an Or item also admits templates owned by the tenant's
                // branches. How the And and Or items group is up to
                // SearchCriteriaExpressionBuilder.
                expression = expression.AddSearchCriteriaItem("tenantId", SearchCriteriaOperation.In, tenantIds, SearchCriteriaCondition.Or);
            }

            return await ResolveDependencies(tenantId, await Repository.Find(expression.Build(), GetSortCriteria(), searchCriteria.PageSize, searchCriteria.PageNumber, nameof(Search)));
        }

        /// <summary>
        /// The duplicate check ignores the record with this id, so saving a template under its own
        /// name passes. The stored entity is loaded within tenantId and merged through its own
        /// Update before saving.
        /// </summary>
        public async Task<IWorkflowTemplate> Update(string tenantId, string id, IWorkflowTemplate workflowTemplate)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            if (await Repository.CheckForDuplicates(null, id, n => n.TenantId == tenantId && n.Name.ToLower().Trim() == workflowTemplate.Name.ToLower().Trim(), nameof(Update)))
            {
                throw new TESSALinkException("Workflow template " + workflowTemplate.Name + " already exists.");
            }

            if (!CheckWorkflowNodes(workflowTemplate.WorkflowTemplateNodes))
            {
                throw new TESSALinkException("Invalid Workflow Nodes. If the error persists, please contact support.");
            }

            WorkflowTemplate existingWorkflowTemplate = await Repository.FindById(tenantId, id, nameof(Update));
            existingWorkflowTemplate = existingWorkflowTemplate.Update(workflowTemplate);

            await Repository.Update(tenantId, id, existingWorkflowTemplate, nameof(Update));
            return (await ResolveDependencies(tenantId, existingWorkflowTemplate)).FirstOrDefault();
        }

        /// <summary>
        /// Only templates whose TenantId equals tenantId are scanned. Each one with a node
        /// embedding this form template gets its diagram label and its embedded form settings
        /// refreshed, and is then saved through Update, which checks access, duplicates and nodes
        /// again.
        /// </summary>
        public async Task UpdateFormTemplate(string tenantId, FormTemplate formTemplate)
        {
            WorkflowTemplate[] templates = (await Repository.Find(n => n.TenantId == tenantId)).Where(x => x.WorkflowTemplateNodes.Any(z => z.FormTemplate.Id == formTemplate.Id)).ToArray();
            foreach (WorkflowTemplate template in templates)
            {
                // DiagramState is stored as Base64 of UTF-8 text, so it is decoded here for text
                // replacement and encoded again below.
                byte[] base64EncodedBytes = Convert.FromBase64String(template.DiagramState);
                string diagramState = Encoding.UTF8.GetString(base64EncodedBytes);

                foreach (WorkflowTemplateNode node in template.WorkflowTemplateNodes.Where(x => x.FormTemplate.Id == formTemplate.Id))
                {
                    // Renames labels that end in " - " plus the form name followed by the ","
                    // separator. For example, old name Inspection and new name Inspection v2 turn
                    // - Inspection"," into - Inspection v2",". This must run before Name is
                    // overwritten below, because it searches for the old name.
                    diagramState = diagramState.Replace(" - " + node.FormTemplate.Name + "\",\"", " - " + formTemplate.Name + "\",\"");
                    node.FormTemplate.AllowPassFormIfAttributeIsOutOfRange = formTemplate.AllowPassFormIfAttributeIsOutOfRange;
                    node.FormTemplate.CreateAssetAttributesIfNotExist = formTemplate.CreateAssetAttributesIfNotExist;
                    node.FormTemplate.FailFormIfOneFieldFails = formTemplate.FailFormIfOneFieldFails;
                    node.FormTemplate.FormDiagram = formTemplate.FormDiagram;
                    node.FormTemplate.FormTemplateSections = formTemplate.FormTemplateSections;
                    node.FormTemplate.FormTypeId = formTemplate.FormTypeId;
                    node.FormTemplate.IsPassFail = formTemplate.IsPassFail;
                    node.FormTemplate.IsTestBenchForm = formTemplate.IsTestBenchForm;
                    node.FormTemplate.Name = formTemplate.Name;
                    node.FormTemplate.PassFormIfAllFieldsPass = formTemplate.PassFormIfAllFieldsPass;
                    node.FormTemplate.ReportTitle = formTemplate.ReportTitle;
                }

                template.DiagramState = Convert.ToBase64String(Encoding.UTF8.GetBytes(diagramState));
                await Update(tenantId, template.Id, template);
            }
        }

        /// <summary>
        /// With zero or one node, the result is always true. Otherwise every non-empty completed,
        /// fail or pass target id must equal the Id of some node in the same array. For example,
        /// nodes {a→b, b→c} fail because c is missing, and the loop stops at the first dangling
        /// link.
        /// </summary>
        private bool CheckWorkflowNodes(WorkflowTemplateNode[] nodes)
        {
            bool isValid = true;

            if (nodes.Length > 1)
            {
                for (int i = 0; i < nodes.Length; i++)
                {
                    if ((!string.IsNullOrEmpty(nodes[i].WorfklowCompletedNodeId) && !nodes.Any(n => n.Id == nodes[i].WorfklowCompletedNodeId)) ||
                        (!string.IsNullOrEmpty(nodes[i].WorkflowFailNodeId) && !nodes.Any(n => n.Id == nodes[i].WorkflowFailNodeId)) ||
                        (!string.IsNullOrEmpty(nodes[i].WorkflowPassNodeId) && !nodes.Any(n => n.Id == nodes[i].WorkflowPassNodeId)))
                    {
                        isValid = false;
                        break;
                    }
                }
            }

            string json = JsonConvert.SerializeObject(nodes);

            return isValid;
        }

        /// <summary>
        /// Sorts by lowercased, trimmed name, then by TenantId, so "alpha" and "Alpha " sit
        /// together, and same-named templates from different tenants are ordered by tenant id.
        /// </summary>
        private ISortingCriteria<WorkflowTemplate> GetSortCriteria()
        {
            SortingCriteria<WorkflowTemplate> sortCriteria = SortingCriteria<WorkflowTemplate>.CreateNew();
            sortCriteria.AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.Name.ToLower().Trim());
            sortCriteria.AddSortingCriteriaItem(SortingType.ThenByAscending, n => n.TenantId);

            return sortCriteria;
        }
        /// <summary>
        /// Loads every referenced tag in one call and all branches of tenantId recursively. Each
        /// template then gets its tenant name and tags attached.
        /// </summary>
        private async Task<IWorkflowTemplate[]> ResolveDependencies(string tenantId, params IWorkflowTemplate[] workflowTemplates)
        {
            var tagList = await _tagDomainService.GetByIds(workflowTemplates.Where(n => n.TagIds != null && n.TagIds.Length > 0).SelectMany(a => a.TagIds).ToArray());
            var tenantNames = await _tenantDomainService.GetBranches(tenantId, true);

            // GroupJoin matches TenantId to branch Id. A match sets the tenant name from the
            // branch's CorporateContact, and templates with no matching branch (such as global
            // ones) pass through unchanged. SingleOrDefault throws if two branches share one Id.
            workflowTemplates = workflowTemplates
                .GroupJoin(tenantNames, workflowTemplate => workflowTemplate.TenantId, tenant => tenant.Id, (workflowTemplate, tenants) => tenants.Any() ? (IWorkflowTemplate)((DomainEntity)workflowTemplate).SetTenantName(tenants.SingleOrDefault().CorporateContact.Name) : workflowTemplate)
                .ToArray();

            // Join is lazy, so the ToArray below is what actually runs AddTag for each tag id
            // found in tagList. Ids with no loaded tag are skipped.
            foreach (var workflowTemplate in workflowTemplates.Where(n => n.TagIds != null && n.TagIds.Length > 0))
            {
                workflowTemplate.TagIds
                    .Join(tagList, assetTemplateTag => assetTemplateTag, tag => tag.Id, (assetTemplateTag, tag) => { return workflowTemplate.AddTag(tag); })
                    .ToArray();
            }

            return workflowTemplates;
        }
    }
}
