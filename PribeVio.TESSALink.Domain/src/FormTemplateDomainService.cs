/*
 * Manages form templates per tenant: creating, cloning, distributing copies to branch tenants,
 * reading, searching, updating and removing them. Each public entry point, directly or through the
 * methods it calls, first asks the tenant service whether the given tenant is on the caller's
 * branch hierarchy and throws a TESSALinkException if not. Reads return templates with no tenant
 * (global) alongside the branch's own, then pass them through ResolveDependencies, which fills in
 * tenant name, tags and form type from batched lookups. Distribute makes sure each branch has the
 * form type and then calls Clone as an upsert. Clone copies diagram files through the file service
 * before saving, and deletes the files of any template it overwrites.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public class FormTemplateDomainService : DomainService<FormTemplate>, IFormTemplateDomainService
    {
        /// <summary>
        /// Collaborating services are fetched once from the proxy in the constructor and reused by
        /// every method; none of them is replaced afterwards.
        /// </summary>
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormTypeDomainService _formTypesDomainService;
        private readonly ITagDomainService _tagDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly IWorkflowTemplateDomainService _workflowTemplateDomainService;

        public FormTemplateDomainService(IApplicationContext applicationContext, IApplicationMode applicationMode, IDomainServiceProxy domainServiceProxy) : base(applicationContext)
        {
            // The file and form type proxies are requested with the current application mode,
            // while the tag, tenant and workflow template proxies below are always requested with
            // false.
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode);
            _formTypesDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode.Mode);
            _tagDomainService = domainServiceProxy.GetServiceProxy<ITagDomainService>(false);
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(false);
            _workflowTemplateDomainService = domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>(false);
        }

        /// <summary>
        /// Copies template id into targetTenantId under a new name, optionally with a different
        /// form type; with isDistributeAction a same-named template in the target is overwritten
        /// instead of causing an error.
        /// </summary>
        public async Task<IFormTemplate> Clone(string targetTenantId, string id, string name, string formTypeId = null, bool isDistributeAction = false)
        {
            // Both the target tenant here and the source template's tenant below must pass the
            // hierarchy check, so copying works only between tenants the caller can reach.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(targetTenantId)) { throw new TESSALinkException("You do not have access to this tenant's data."); }

            // Check if the name is already in use
            FormTemplate[] foundFormTemplates = await Repository.Find(Tenant.Any, x => x.TenantId == targetTenantId && x.Name.ToLower().Trim() == name.ToLower().Trim(), callerMethodName: "Clone");
            // The match ignores case and surrounding spaces, so "Pump Check" collides with an
            // existing " pump check ".
            FormTemplate existingFormTemplate = foundFormTemplates.FirstOrDefault();

            // If this is a distribute action and there is already a Form Template with the new name try and overwrite it
            // Throw an exception otherwise
            if (existingFormTemplate != null && !isDistributeAction)
            {
                throw new TESSALinkException($"Form Template {name} already exists");
            }

            // The source is looked up across all tenants; access is enforced by the check on its
            // TenantId on the next line.
            FormTemplate sourceFormTemplate = await Repository.FindById(Tenant.Any, id, callerMethodName: "Clone");
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(sourceFormTemplate.TenantId)) { throw new TESSALinkException("You do not have access to this tenant's data."); }

            // An empty target means a global template, so only a global source may be cloned to
            // global.
            if (string.IsNullOrEmpty(targetTenantId) && !string.IsNullOrEmpty(sourceFormTemplate.TenantId)) { throw new TESSALinkException("You cannot clone a tenant specific Form Template into a Global one."); }

            // The copy takes the target tenant and the new name from here; its attachments still
            // point at the source's files until CopyAttachments runs.
            FormTemplate clonedFormTemplate = FormTemplate.CreateNew(targetTenantId, sourceFormTemplate).SetName(name);

            // Make copies of the form diagram and field diagram attachments, since they are deleted when their form template gets deleted
            // Assets reference them
            clonedFormTemplate = await CopyAttachments(sourceFormTemplate.TenantId, clonedFormTemplate);

            if (!string.IsNullOrEmpty(formTypeId))
            {
                // Without a formTypeId the clone keeps the source's form type, which Distribute
                // overrides with the branch's own form type.
                clonedFormTemplate.FormTypeId = formTypeId;
            }

            if (existingFormTemplate != null)
            {
                // The old template's files are deleted before its record is overwritten; the
                // clone's files were already copied, so they are not affected.
                await RemoveAttachments(existingFormTemplate.TenantId, existingFormTemplate);
                // Going through Update rather than the repository runs its duplicate-name check
                // (which skips this record's own id) and notifies workflow templates of the
                // changed content.
                await Update(existingFormTemplate.TenantId, existingFormTemplate.Id, clonedFormTemplate);
            }
            else
            {
                await Repository.Add(targetTenantId, clonedFormTemplate, callerMethodName: "Clone");
            }

            // Returns the clone with tenant name, tags and form type filled in.
            return (await ResolveDependencies(clonedFormTemplate)).First();
        }

        public async Task<IFormTemplate> CreateNew(string tenantId, IFormTemplate formTemplate)
        {
            // The duplicate check is limited to templates of this tenant and compares names
            // trimmed and lower-cased; a global template with the same name does not block
            // creation.
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) { throw new TESSALinkException("You do not have access to this tenant's data."); }

            // Confirm that we are not creating a duplicate
            if (await Repository.Exists(Tenant.Any, x => x.TenantId == tenantId && x.Name.ToLower().Trim() == formTemplate.Name.ToLower().Trim())) { throw new TESSALinkException($"Form template {formTemplate.Name} already exists."); }

            FormTemplate newFormTemplate = FormTemplate.CreateNew(tenantId, formTemplate);
            await Repository.Add(tenantId, newFormTemplate, callerMethodName: "CreateNew");

            return newFormTemplate;
        }

        /// <summary>
        /// For every branch in branchIds, copies each listed tenant-owned template, first making
        /// sure the branch has a matching form type; existing same-named templates in a branch are
        /// overwritten.
        /// </summary>
        public async Task Distribute(string tenantId, string[] branchIds, string[] formTemplateIds)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) { throw new TESSALinkException("You do not have access to this tenant's data."); }

            // The templates are read within tenantId, so ids of templates held by other tenants
            // are not found.
            FormTemplate[] formTemplates = await Repository.FindByIds<FormTemplate>(tenantId, formTemplateIds, callerMethodName: "Distribute");

            // Any id that did not load aborts the whole operation before any branch is touched.
            if (formTemplates.Length != formTemplateIds.Length) { throw new TESSALinkNotFoundException("One or more of the Form Templates provided were not found."); }

            foreach (string branchId in branchIds)
            {
                // Templates with no tenant are skipped; the queries in this class already return
                // templates with a null TenantId to every tenant.
                foreach (FormTemplate formTemplate in formTemplates.Where(x => !x.IsGlobal))
                {
                    // The form type is read across all tenants because it may belong to the source
                    // tenant or be global.
                    IFormType formTypeToAssociate = await _formTypesDomainService.GetById(Tenant.Any, formTemplate.FormTypeId);

                    // If the Form Type isn't a global one, make sure the branch has one with it's values and make the association
                    if (!((FormType)formTypeToAssociate).IsGlobal)
                    {
                        // Distribute the form type if the branch doesn't already have one with the same name
                        if (!await _formTypesDomainService.Exists(branchId, x => x.Name == formTypeToAssociate.Name))
                        {
                            // Only this one form type is distributed, from the source tenant to
                            // this one branch.
                            await _formTypesDomainService.Distribute(tenantId, new[] { branchId }, new[] { formTemplate.FormTypeId });
                        }

                        // Make the association to the appropriate Form Type
                        formTypeToAssociate = (await _formTypesDomainService.GetByName(branchId, formTypeToAssociate.Name)).First();
                    }

                    // Clone the template to the branch. Passing distribute action as true, if the branch already has a form
                    // template with the same name, we will do and upsert, which is desired for a distribute operation
                    await Clone(branchId, formTemplate.Id, formTemplate.Name, formTypeToAssociate.Id, isDistributeAction:true);
                }
            }
        }

        /// <summary>
        /// Scoped to tenantId only; global templates and other branches are not checked, and the
        /// predicate is applied as given, with no name normalisation.
        /// </summary>
        public async Task<bool> Exists(string tenantId, Expression<Func<FormTemplate, bool>> predicate)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) { throw new TESSALinkException("You do not have access to this tenant's data."); }
            return await Repository.Exists(tenantId, predicate);
        }

        /// <summary>
        /// Lists global templates plus those of the branches returned by GetBranches; recursive is
        /// passed both to the access check and to the branch lookup.
        /// </summary>
        public async Task<IFormTemplate[]> GetAll(string tenantId, bool recursive = false)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive)) { throw new TESSALinkException("You do not have access to this tenant's data."); }

            ITenant[] branches = await _tenantDomainService.GetBranches(tenantId, recursive);
            // Only the branch ids are needed for the query's Contains filter.
            string[] tenantIds = branches.Select(x => x.Id).ToArray();

            FormTemplate[] formTemplates = await Repository.Find(Tenant.Any, x => x.TenantId == null || tenantIds.Contains(x.TenantId), GetSortCriteria(), callerMethodName: "GetAll");

            return await ResolveDependencies(formTemplates);
        }

        /// <summary>
        /// Lists global templates, those of tenantId's hierarchy branches, and those whose TenantId
        /// equals ownerId.
        /// </summary>
        public async Task<IFormTemplate[]> GetAll(string tenantId, string ownerId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) { throw new TESSALinkException("You do not have access to this tenant's data."); }

            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            //We need to ensure that we get all FormTemplate for a specific branch including any global Form Templates
            FormTemplate[] formTemplates = await Repository.Find(Tenant.Any, x => x.TenantId == null || hierarchyBranchIds.Contains(x.TenantId) || x.TenantId == ownerId, GetSortCriteria(), callerMethodName: "GetAll");

            return await ResolveDependencies(formTemplates);
        }

        /// <summary>
        /// Returns null, rather than throwing, when the id does not exist or the template belongs
        /// to a tenant outside tenantId's hierarchy.
        /// </summary>
        public async Task<IFormTemplate> GetById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) { throw new TESSALinkException("You do not have access to this tenant's data."); }
            FormTemplate formTemplate = await Repository.FindById(Tenant.Any, id, callerMethodName: "GetById");
            // The record was loaded across all tenants, so visibility is checked only after it is
            // found.
            if (formTemplate == null) { return null; }

            // Ensure only a template from the branch hierarchy or a Global one is returned
            if (!string.IsNullOrEmpty(tenantId) && formTemplate.TenantId != null)
            {
                string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
                // With an empty tenantId or a global template the hierarchy filter is skipped and
                // the template is returned.
                if (!hierarchyBranchIds.Any(y => y == formTemplate.TenantId)) { return null; }
            }

            return (await ResolveDependencies(formTemplate)).FirstOrDefault();
        }

        /// <summary>
        /// Ids that do not exist or belong to tenants outside the hierarchy are dropped silently,
        /// so the result can be shorter than ids.
        /// </summary>
        public async Task<IFormTemplate[]> GetByIds(string tenantId, string[] ids)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) { throw new TESSALinkException("You do not have access to this tenant's data."); }

            FormTemplate[] formTemplates = await Repository.FindByIds<FormTemplate>(Tenant.Any, ids, callerMethodName: "GetByIds");

            // Ensure only templates from branch hierarchy and Globals are returned further down
            if (!string.IsNullOrEmpty(tenantId))
            {
                string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
                // Global templates (null TenantId) are always kept; others only if their tenant is
                // one of the hierarchy branch ids.
                formTemplates = formTemplates.Where(x => x.TenantId == null || hierarchyBranchIds.Any(y => y == x.TenantId)).ToArray();
            }

            return await ResolveDependencies(formTemplates);
        }

        /// <summary>
        /// Finds global or hierarchy templates whose name equals name exactly, so case and spaces
        /// matter here, unlike the duplicate checks.
        /// </summary>
        public async Task<IFormTemplate[]> GetByName(string tenantId, string name)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) { throw new TESSALinkException("You do not have access to this tenant's data."); }
            string[] hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);
            FormTemplate[] formTemplates = await Repository.Find(Tenant.Any, x => (x.TenantId == null || hierarchyBranchIds.Contains(x.TenantId)) && x.Name == name, GetSortCriteria(), callerMethodName: "GetByName");

            // An empty result throws TESSALinkNotFoundException; callers can take the first
            // element without a null check. The result is not passed through ResolveDependencies.
            if (formTemplates == null || formTemplates.Length == 0) { throw new TESSALinkNotFoundException($"Form Template {name} was not found."); }
            return formTemplates;
        }

        /// <summary>
        /// Returns the template targetTenantId should use for sourceTemplateId: the global template
        /// itself, the target's same-named template, or a freshly distributed copy.
        /// </summary>
        public async Task<IFormTemplate> GetOrDistributeFormTemplate(string tenantId, string targetTenantId, string sourceTemplateId)
        {
            //Lookup Form Template by Id
            IFormTemplate template = await GetById(tenantId, sourceTemplateId);

            // Global templates (no TenantId) are usable by every tenant, so they are returned
            // without looking at the target.
            if (!string.IsNullOrEmpty(((FormTemplate)template).TenantId))
            {
                //Verify if the target has an instance of the Form Template, if so use it
                if (await Exists(targetTenantId, n => n.Name == template.Name))
                {
                    // An existing template with the same exact name in the target is reused rather
                    // than distributed again.
                    return (await GetByName(targetTenantId, template.Name)).FirstOrDefault();
                }

                //If the target does not have an instance of Form Template then distribute it and use it
                await Distribute(tenantId, new[] { targetTenantId }, new[] { sourceTemplateId });
                // Distribute copies the template under its own name, so the lookup by that name
                // finds the new copy.
                return (await GetByName(targetTenantId, template.Name)).FirstOrDefault();
            }
            else { return template; }
        }

        /// <summary>
        /// Deletes a template only when no non-deleted Asset or AssetTemplate in the same tenant
        /// still schedules it; its diagram files are not removed here.
        /// </summary>
        public async Task RemoveById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) { throw new TESSALinkException("You do not have access to this tenant's data."); }

            // A schedule refers to a template through TemplateId, so any asset holding id in one
            // of its schedules blocks the delete.
            if (await UnitOfWork.GetRepository<Asset>().Exists(n => n.TenantId == tenantId && !n.IsDeleted && n.Schedules.Select(x => x.TemplateId).Contains(id)))
            {
                throw new TESSALinkException("This Form Template cannot be deleted because it is associated with one or more dependent records.");
            }

            // Same dependency rule as above, applied to asset templates.
            if (await UnitOfWork.GetRepository<AssetTemplate>().Exists(n => n.TenantId == tenantId && !n.IsDeleted && n.Schedules.Select(x => x.TemplateId).Contains(id)))
            {
                throw new TESSALinkException("This Form Template cannot be deleted because it is associated with one or more dependent records.");
            }

            await Repository.Remove(tenantId, id, callerMethodName: "RemoveById");
        }

        /// <summary>
        /// Pages through templates matching the caller's criteria, using the page size and number
        /// carried by searchCriteria, and sorts with GetSortCriteria.
        /// </summary>
        public async Task<IFormTemplate[]> Search(string tenantId, ISearchCriteria<FormTemplate> searchCriteria, bool recursive = false)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive)) { throw new TESSALinkException("You do not have access to this tenant's data."); }

            // After the caller's criteria, adds an And condition for templates with no tenant; the
            // branch condition below is joined with Or.
            SearchCriteriaExpressionBuilder<FormTemplate> expression = new SearchCriteriaExpressionBuilder<FormTemplate>().AddSearchCriteria(searchCriteria).AddSearchCriteriaItem("tenantId", SearchCriteriaOperation.IsNull, SearchCriteriaCondition.And);

            if (!string.IsNullOrEmpty(tenantId))
            {
                // With an empty tenantId no branch condition is added, so only the null-tenant
                // condition applies on top of the caller's criteria.
                string[] tenantIds = (await _tenantDomainService.GetBranches(tenantId, recursive)).Select(x => x.Id).ToArray();
                expression = expression.AddSearchCriteriaItem("tenantId", SearchCriteriaOperation.In, tenantIds, SearchCriteriaCondition.Or);
            }

            FormTemplate[] formTemplates = await Repository.Find(expression.Build(), GetSortCriteria(), searchCriteria.PageSize, searchCriteria.PageNumber, callerMethodName: "Search");

            return await ResolveDependencies(formTemplates);
        }

        /// <summary>
        /// Like Search, but the tenant list also includes the tenants listed in the given tenant's
        /// CustomerOf.
        /// </summary>
        public async Task<IFormTemplate[]> SearchIncludingParents(string tenantId, ISearchCriteria<FormTemplate> searchCriteria, bool recursive = false)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId, recursive)) { throw new TESSALinkException("You do not have access to this tenant's data."); }

            SearchCriteriaExpressionBuilder<FormTemplate> expression = new SearchCriteriaExpressionBuilder<FormTemplate>().AddSearchCriteria(searchCriteria).AddSearchCriteriaItem("tenantId", SearchCriteriaOperation.IsNull, SearchCriteriaCondition.And);

            if (!string.IsNullOrEmpty(tenantId))
            {
                ITenant parent = await _tenantDomainService.GetById(tenantId);
                string[] tenantIds = (await _tenantDomainService.GetBranches(tenantId, recursive)).Select(x => x.Id).ToArray();
                // Union removes duplicates: branches [B1, B2] and CustomerOf [P1, B1] give [B1,
                // B2, P1].
                expression = expression.AddSearchCriteriaItem("tenantId", SearchCriteriaOperation.In, tenantIds.Union(parent.CustomerOf).ToArray(), SearchCriteriaCondition.Or);
            }

            FormTemplate[] formTemplates = await Repository.Find(expression.Build(), GetSortCriteria(), searchCriteria.PageSize, searchCriteria.PageNumber, callerMethodName: "SearchIncludingParents");

            return await ResolveDependencies(formTemplates);
        }

        /// <summary>
        /// Merges formTemplate into the stored record of tenantId, saves it, then passes the saved
        /// template to the workflow template service.
        /// </summary>
        public async Task<IFormTemplate> Update(string tenantId, string id, IFormTemplate formTemplate)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)) { throw new TESSALinkException("You do not have access to this tenant's data."); }

            // Confirm that the new name passed in doesn't match duplicates if it's name is different then the original
            if (await Repository.CheckForDuplicates(Tenant.Any, id, newEntity => newEntity.TenantId == tenantId && newEntity.Name.ToLower().Trim() == formTemplate.Name.ToLower().Trim(), callerMethodName: "Update"))
            {
                throw new TESSALinkException($"Form template {formTemplate.Name} already exists.");
            }

            // Unlike the read methods, this lookup is scoped to tenantId, so templates of other
            // tenants are not loaded for updating.
            FormTemplate existingFormTemplate = await Repository.FindById(tenantId, id, callerMethodName: "Update");
            existingFormTemplate = existingFormTemplate.Update(formTemplate);
            await Repository.Update(tenantId, id, existingFormTemplate, callerMethodName: "Update");

            // Runs after the save so the workflow template service receives the stored version.
            await _workflowTemplateDomainService.UpdateFormTemplate(tenantId, existingFormTemplate);

            return (await ResolveDependencies(existingFormTemplate)).FirstOrDefault();
        }

        /// <summary>
        /// Builds a copy of attachment for targetTenantId; null attachments or ones without
        /// InternalName are returned unchanged, and ones whose file is missing in the source tenant
        /// become null.
        /// </summary>
        private async Task<Attachment> CopyAttachment(string sourceTenantId, string targetTenantId, string documentId, Attachment attachment)
        {
            if (attachment != null && attachment.InternalName != null)
            {
                // Returning null here drops the diagram from the clone instead of keeping a
                // reference to a file that does not exist.
                if (!await _fileDomainService.Exists(sourceTenantId, attachment.InternalName)) { return null; }

                Attachment newAttachment = new Attachment()
                {
                    AttachmentLabelId = attachment.AttachmentLabelId,
                    ContentType = attachment.ContentType,
                    Description = attachment.Description,
                    EffectiveDate = attachment.EffectiveDate,
                    InternalName = attachment.InternalName,
                    Name = attachment.Name,
                    RevisionNumber = attachment.RevisionNumber
                };

                //We should only copy an attachment if it's a "current revision" if it's explicitly marked as a revision, those are static and don't need to be copied
                if (string.IsNullOrEmpty(newAttachment.RevisionNumber))
                {
                    // Only the current revision (no RevisionNumber) gets a new file; a revisioned
                    // attachment keeps the source's InternalName and shares that file.
                    newAttachment.InternalName = await _fileDomainService.CopyFile(sourceTenantId, targetTenantId, documentId, newAttachment.InternalName);
                }

                return newAttachment;
            }
            else { return attachment; }
        }

        /// <summary>
        /// Replaces the form diagram and each field diagram of the clone with copies for the
        /// clone's tenant, using the clone's Id as the document id.
        /// </summary>
        private async Task<FormTemplate> CopyAttachments(string sourceTenantId, FormTemplate clonedFormTemplate)
        {
            // Copies the form diagram attachment to a new file
            clonedFormTemplate = clonedFormTemplate.SetFormDiagram(await CopyAttachment(sourceTenantId, clonedFormTemplate.TenantId, clonedFormTemplate.Id, clonedFormTemplate.FormDiagram));

            // Copies the field diagram attachments to new files
            foreach (FormTemplateSection section in clonedFormTemplate.FormTemplateSections)
            {
                // Field entries are assigned by index, so the clone's own sections are changed in
                // place while the returned reference is the one passed in after SetFormDiagram.
                for (int i = 0; i < section.FormTemplateFields.Length; i++)
                {
                    if (section.FormTemplateFields[i].FieldDiagram != null && !string.IsNullOrEmpty(section.FormTemplateFields[i].FieldDiagram.InternalName))
                    {
                        // A field diagram whose source file is missing becomes null on the clone.
                        section.FormTemplateFields[i].FieldDiagram = await CopyAttachment(sourceTenantId, clonedFormTemplate.TenantId, clonedFormTemplate.Id, section.FormTemplateFields[i].FieldDiagram);
                    }
                }
            }

            return clonedFormTemplate;
        }

        /// <summary>
        /// Builds the ordering used by every list and search query in this class.
        /// </summary>
        private ISortingCriteria<FormTemplate> GetSortCriteria()
        {
            SortingCriteria<FormTemplate> sortCriteria = SortingCriteria<FormTemplate>.CreateNew();
            // Sorting by the trimmed, lower-cased name puts "alpha" and " Alpha" together.
            sortCriteria.AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.Name.ToLower().Trim());
            // Templates with the same name, such as a global one and a branch copy, are then
            // ordered by tenant id descending.
            sortCriteria.AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.TenantId);

            return sortCriteria;
        }

        /// <summary>
        /// Deletes from tenantId's file store the form diagram file and every field diagram file
        /// that has an InternalName.
        /// </summary>
        private async Task RemoveAttachments(string tenantId, IFormTemplate formTemplate)
        {
            //Check to see if the form diagram has an attachment
            if (formTemplate.FormDiagram != null && !string.IsNullOrEmpty(formTemplate.FormDiagram.InternalName))
            {
                await _fileDomainService.Remove(tenantId, formTemplate.FormDiagram.InternalName);
            }

            //Check to see if the any of the fields have an attachment
            foreach (FormTemplateField formTemplateField in formTemplate.FormTemplateSections.SelectMany(n => n.FormTemplateFields))
            {
                if (formTemplateField.FieldDiagram != null && !string.IsNullOrEmpty(formTemplateField.FieldDiagram.InternalName))
                {
                    await _fileDomainService.Remove(tenantId, formTemplateField.FieldDiagram.InternalName);
                }
            }
        }

        /// <summary>
        /// Fills in related data for a batch of templates with three lookups, one each for tags,
        /// form types and tenants, rather than one per template.
        /// </summary>
        private async Task<IFormTemplate[]> ResolveDependencies(params IFormTemplate[] formTemplates)
        {
            // All tag ids of all templates are fetched together; ids are not de-duplicated before
            // the call.
            ITag[] tagList = await _tagDomainService.GetByIds(formTemplates.Where(n => n.TagIds != null && n.TagIds.Length > 0).SelectMany(a => a.TagIds).ToArray());
            IFormType[] formTypes = await _formTypesDomainService.GetByIds(Tenant.Any, formTemplates.Where(n => !string.IsNullOrEmpty(n.FormTypeId)).Select(n => n.FormTypeId).Distinct().ToArray());
            // Templates with no TenantId are left out, so global templates get no tenant name.
            ITenant[] tenants = await _tenantDomainService.GetByIds(formTemplates.Where(n => !string.IsNullOrEmpty(((FormTemplate)n).TenantId)).Select(n => ((FormTemplate)n).TenantId).Distinct().ToArray());

            // A template whose tenant was found gets that tenant's corporate contact name as its
            // tenant name; others pass through unchanged.
            formTemplates = formTemplates.GroupJoin(
                tenants,
                formTemplate => ((FormTemplate)formTemplate).TenantId,
                tenant => tenant.Id,
                (formTemplate, tenants) => tenants.Any()
                    ? (IFormTemplate) ((FormTemplate) formTemplate).SetTenantName(tenants.SingleOrDefault().CorporateContact.Name)
                    : formTemplate).ToArray();

            //Resolve FormTemplate Tags
            foreach (IFormTemplate formTemplate in formTemplates.Where(n => n.TagIds != null && n.TagIds.Length > 0))
            {
                // Each tag id is matched against the fetched tags and AddTag is called for each
                // match; ids with no fetched tag add nothing.
                FormTemplate[] formTemplatesWithTags = formTemplate.TagIds.Join(
                    tagList,
                    tagId => tagId,
                    tag => tag.Id,
                    (assetTemplateTag, tag) => ((FormTemplate)formTemplate).AddTag(tag)).ToArray();
            }

            //Resolve FormTypes; a template whose form type is not found is kept without one
            FormTemplate[] formTemplatesWithFormTypes = formTemplates.GroupJoin(
                formTypes,
                formTemplate => formTemplate.FormTypeId,
                formType => formType.Id,
                (formTemplate, matchingFormTypes) => matchingFormTypes.Any() ? ((FormTemplate)formTemplate).SetFormType(matchingFormTypes.First()) : (FormTemplate)formTemplate).ToArray();

            // The array returned keeps the input order, since GroupJoin yields one element per
            // template in sequence.
            formTemplates = formTemplatesWithFormTypes;
            return formTemplates;
        }
    }
}
