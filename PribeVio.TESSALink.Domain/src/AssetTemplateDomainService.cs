using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Sorting;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using Attribute = PribeVio.TESSALink.Model.Attributes.Attribute;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// This domain service is responsible for creating, distributing and maintaining asset templates.
    /// </summary>
    public class AssetTemplateDomainService : DomainService<AssetTemplate, AssetTemplateProjection>, IAssetTemplateDomainService
    {
        /// <summary>The attachment label domain service</summary>
        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;

        /// <summary>The attribute domain service</summary>
        private readonly IAttributeDomainService _attributeDomainService;

        /// <summary>The file domain service</summary>
        private readonly IFileDomainService _fileDomainService;

        /// <summary>The form template domain service</summary>
        private readonly IFormTemplateDomainService _formTemplateDomainService;

        /// <summary>The manufacturer domain service</summary>
        private readonly IManufacturerDomainService _manufacturerDomainService;

        /// <summary>The tags domain service</summary>
        private readonly ITagDomainService _tagsDomainService;

        /// <summary>The tenant domain service</summary>
        private readonly ITenantDomainService _tenantDomainService;

        /// <summary>The workflow template domain service</summary>
        private readonly IWorkflowTemplateDomainService _workflowTemplateDomainService;

        public AssetTemplateDomainService(IApplicationContext applicationContext, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext)
        {
            _attachmentLabelDomainService = domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>();
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode);
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>();
            _manufacturerDomainService = domainServiceProxy.GetServiceProxy<IManufacturerDomainService>();
            _tagsDomainService = domainServiceProxy.GetServiceProxy<ITagDomainService>();
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>();
            _workflowTemplateDomainService = domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>();
        }

        /// <summary>
        /// Applies the attachments to an asset template.
        /// </summary>
        /// <param name="tenantId">The tenant identifier of the asset templates.</param>
        /// <param name="attachments">The attachments.</param>
        /// <param name="assetTemplateIds">The asset template ids.</param>
        /// <returns>Task.</returns>
        public async Task ApplyAttachments(string tenantId, Attachment[] attachments, string[] assetTemplateIds)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var processStart = DateTime.UtcNow;

            var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId: tenantId);

            foreach (var assetTemplate in (await Repository.FindByIds<AssetTemplate>(tenantId: null, assetTemplateIds, callerMethodName: "ApplyAttachments")).Where(x => x.TenantId == null || hierarchyBranchIds.Contains(x.TenantId)))
            {
                var newAttachments = new List<Attachment>();

                for (var i = 0; i < attachments.Length; i++)
                {
                    if (assetTemplate.TenantId != tenantId)
                    {
                        await GetOrDistributeAttachmentLabel(tenantId: tenantId, assetTemplate: assetTemplate, attachment: attachments[i]);
                    }

                    var attachment = await CopyAttachment(sourceTenantId: tenantId, targetTenantId: assetTemplate.TenantId, documentId: assetTemplate.Id, attachment: attachments[i]);

                    if (attachment != null)
                    {
                        newAttachments.Add(attachment);
                    }
                }

                if (assetTemplate.Attachments == null)
                {
                    assetTemplate.Attachments = new Attachment[] { };
                }

                var newAttachmentArray = assetTemplate.Attachments.Union(newAttachments).ToArray();

                assetTemplate.SetAttachments(newAttachmentArray);

                await Update(tenantId: assetTemplate.TenantId, id: assetTemplate.Id, assetTemplate);
            }

            foreach (var attachment in attachments)
            {
                await RemoveAttachment(tenantId: tenantId, attachment: attachment);
            }

            InstrumentApplyAttachments(eventName: "Asset Template - Mass Action - Add Attachments", tenantId: tenantId, attachmentsCount: attachments.Length, assetTemplateCount: assetTemplateIds.Length, processStart: processStart);
        }

        /// <summary>
        /// Clones an existing asset template into a new asset template in a new tenant.
        /// </summary>
        /// <param name="targetTenantId">The target tenant identifier of the new asset template.</param>
        /// <param name="id">The id of the asset template to clone.</param>
        /// <param name="partNumber">The part number of the new asset template.</param>
        /// <returns>The new cloned asset template</returns>
        public async Task<IAssetTemplate> Clone(string targetTenantId, string id, string partNumber)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: targetTenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            if (await Repository.Exists(x => x.TenantId == targetTenantId && x.PartNumber.ToLower().Trim() == partNumber.ToLower().Trim()))
            {
                throw new TESSALinkException($"Asset Template {partNumber} already exists");
            }

            var assetTemplate = await Repository.FindById(tenantId: Tenant.Any, entityId: id, callerMethodName: "Clone");

            if (string.IsNullOrEmpty(targetTenantId) && !string.IsNullOrEmpty(assetTemplate.TenantId))
            {
                throw new TESSALinkException($"You cannot clone a tenant specific Asset Template into a Global one.");
            }

            var clonedAssetTemplate = AssetTemplate.CreateNew(tenantId: targetTenantId, assetTemplate).SetPartNumber(partNumber).SetIsMasterTemplate(false);

            clonedAssetTemplate = await CopyAttachments(tenantId: assetTemplate.TenantId, clonedAssetTemplate);

            await Repository.Add(tenantId: targetTenantId, entity: clonedAssetTemplate, callerMethodName: "Clone");

            return (await ResolveAttributesDependencies(await ResolveDependencies(targetTenantId, clonedAssetTemplate))).First();
        }

        /// <summary>
        /// Creates a new asset template from an existing asset.
        /// </summary>
        /// <param name="tenantId">The tenant identifier of the new asset template.</param>
        /// <param name="asset">The existing asset.</param>
        /// <returns>The new asset template</returns>
        public async Task<IAssetTemplate> CreateFromAsset(string tenantId, IAsset asset)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var assetTemplate = AssetTemplate.CreateNew(tenantId: tenantId, asset);

            if (await Repository.Exists(x => x.TenantId == tenantId && x.PartNumber.ToLower().Trim() == asset.PartNumber.ToLower().Trim()))
            {
                throw new TESSALinkException($"Asset Template {asset.PartNumber} already exists");
            }

            assetTemplate = await CopyAttachments(tenantId: tenantId, assetTemplate);

            await Repository.Add(tenantId: tenantId, entity: assetTemplate, callerMethodName: "CreateFromAsset");

            return (await ResolveAttributesDependencies(await ResolveDependencies(tenantId, assetTemplate))).First();
        }

        /// <summary>
        /// Create a new Model tempalte via dto object.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="assetTemplate">The asset template dto object.</param>
        /// <returns>The new model template</returns>
        public async Task<IAssetTemplate> CreateNew(string tenantId, IAssetTemplate assetTemplate)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            if (!string.IsNullOrEmpty(assetTemplate.PartNumber) && await Repository.Exists(x => x.TenantId == tenantId && x.PartNumber != null && x.PartNumber.ToLower().Trim() == assetTemplate.PartNumber.ToLower().Trim()))
            {
                throw new TESSALinkException($"Asset Template {assetTemplate.PartNumber} already exists");
            }

            var newAssetTemplate = AssetTemplate.CreateNew(tenantId: tenantId, assetTemplate);

            await Repository.Add(tenantId: tenantId, entity: newAssetTemplate, callerMethodName: "CreateNew");

            await ResolveDependencies(tenantId, newAssetTemplate);

            return (await ResolveAttributesDependencies(newAssetTemplate)).First();
        }

        /// <summary>
        /// Create a new Asset Template via dto object within the global tenant.
        /// </summary>
        /// <param name="assetTemplate">The model dto object.</param>
        /// <returns>The new asset template</returns>
        public async Task<IAssetTemplate> CreateNew(IAssetTemplate assetTemplate)
        {
            return await CreateNew(Tenant.Any, assetTemplate);
        }

        /// <summary>
        /// Distributes asset templates to branches.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="branchIds">The branch ids.</param>
        /// <param name="assetTemplateIds">The asset template ids.</param>
        /// <returns>Task.</returns>
        public async Task Distribute(string tenantId, string[] branchIds, string[] assetTemplateIds)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var assetTemplates = await Repository.FindByIds<AssetTemplate>(tenantId: tenantId, assetTemplateIds, callerMethodName: "Distribute");

            if (assetTemplates.Length != assetTemplateIds.Length)
            {
                throw new TESSALinkNotFoundException("One or more of the Asset Templates provided were not found.");
            }

            foreach (var branchId in branchIds)
            {
                foreach (var existingAssetTemplate in assetTemplates.Where(x => !x.IsGlobal))
                {
                    var assetTemplate = (await Repository.Find(x => x.TenantId == branchId && x.PartNumber != null && x.PartNumber.ToLower().Trim() == existingAssetTemplate.PartNumber.ToLower().Trim(), callerMethodName: "Distribute")).FirstOrDefault();

                    var newAssetTemplate = AssetTemplate.CreateNew(branchId, existingAssetTemplate);

                    var labelIds = existingAssetTemplate.Attachments?.Where(x => !string.IsNullOrEmpty(x.AttachmentLabelId)).Select(x => x.AttachmentLabelId).Distinct().ToArray();

                    if (labelIds?.Any() == true)
                    {
                        var labels = await _attachmentLabelDomainService.GetByIds(Tenant.Any, labelIds);

                        foreach (var attachment in newAssetTemplate.Attachments)
                        {
                            var attachmentLabel = labels.FirstOrDefault(x => x.Id == attachment.AttachmentLabelId);

                            if (attachmentLabel != null)
                            {
                                var exists = await _attachmentLabelDomainService.Exists(branchId, x => x.Name.ToLower().Trim() == attachmentLabel.Name.ToLower().Trim());

                                if (!exists)
                                {
                                    await _attachmentLabelDomainService.Distribute(tenantId, new[] { branchId }, new[] { attachmentLabel.Id });
                                }

                                attachmentLabel = (await _attachmentLabelDomainService.GetByName(tenantId: branchId, name: attachmentLabel.Name)).FirstOrDefault();

                                attachment.AttachmentLabelId = attachmentLabel != null ? attachmentLabel.Id : string.Empty;
                            }
                        }
                    }

                    var formTemplateIds = existingAssetTemplate.Schedules?.Where(n => n.TemplateId.StartsWith("formTemplate")).Select(x => x.TemplateId).Distinct().ToArray();

                    var workflowTemplateIds = existingAssetTemplate.Schedules?.Where(n => n.TemplateId.StartsWith("workflowTemplate")).Select(x => x.TemplateId).Distinct().ToArray();

                    var formTemplates = Array.Empty<IFormTemplate>();

                    var workflowTemplates = Array.Empty<IWorkflowTemplate>();

                    if (formTemplateIds?.Any() == true)
                    {
                        formTemplates = await _formTemplateDomainService.GetByIds(tenantId, formTemplateIds);
                    }

                    if (workflowTemplateIds?.Any() == true)
                    {
                        workflowTemplates = await _workflowTemplateDomainService.GetByIds(tenantId, workflowTemplateIds);
                    }

                    foreach (var schedule in newAssetTemplate.Schedules)
                    {
                        if (schedule.TemplateId.StartsWith("formTemplate"))
                        {
                            var formTemplate = formTemplates.FirstOrDefault(n => n.Id == schedule.TemplateId);

                            if (formTemplate != null)
                            {
                                var exists = await _formTemplateDomainService.Exists(branchId, x => x.Name.ToLower().Trim() == formTemplate.Name.ToLower().Trim());

                                if (!exists)
                                {
                                    await _formTemplateDomainService.Distribute(formTemplate.TenantId, new[] { branchId }, new[] { formTemplate.Id });
                                }

                                var newFormTemplate = await _formTemplateDomainService.GetByName(branchId, formTemplate.Name);

                                schedule.TemplateId = newFormTemplate.Any() ? newFormTemplate.FirstOrDefault().Id : string.Empty;
                            }
                        }
                        else
                        {
                            var workflowTemplate = workflowTemplates.FirstOrDefault(n => n.Id == schedule.TemplateId);

                            if (workflowTemplate != null)
                            {
                                var exists = await _workflowTemplateDomainService.Exists(branchId, x => x.Name.ToLower().Trim() == workflowTemplate.Name.ToLower().Trim());

                                if (!exists)
                                {
                                    await _workflowTemplateDomainService.Distribute(workflowTemplate.TenantId, new[] { branchId }, new[] { workflowTemplate.Id });
                                }

                                var newWorkflowTemplate = await _workflowTemplateDomainService.GetByName(branchId, workflowTemplate.Name);

                                schedule.TemplateId = newWorkflowTemplate.Any() ? newWorkflowTemplate.FirstOrDefault().Id : string.Empty;
                            }
                        }
                    }

                    newAssetTemplate = await CopyAttachments(tenantId: existingAssetTemplate.TenantId, newAssetTemplate);

                    if (assetTemplate != null)
                    {
                        await RemoveAttachments(tenantId: assetTemplate.TenantId, assetTemplate: assetTemplate);
                        await Update(tenantId: assetTemplate.TenantId, id: assetTemplate.Id, assetTemplate: newAssetTemplate);
                    }
                    else
                    {
                        await Repository.Add(tenantId: newAssetTemplate.TenantId, entity: newAssetTemplate, callerMethodName: "Distribute");
                    }
                }
            }
        }

        /// <summary>
        /// Updates an existing Asset Template.
        /// </summary>
        /// <param name="tenantId">The tenant identifier of the asset template.</param>
        /// <param name="simpleAssetTemplate">The simple asset template.</param>
        /// <param name="assetTemplateIds">The asset template IDs to update.</param>
        /// <returns>Task.</returns>
        public async Task EditProperties(string tenantId, BasicAssetTemplateProperties simpleAssetTemplate, string[] assetTemplateIds)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var processStart = DateTime.UtcNow;

            var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId: tenantId);

            var assetTemplates = (await Repository.FindByIds<Asset>(tenantId: null, assetTemplateIds, callerMethodName: "EditProperties")).Where(x => x.TenantId == null || hierarchyBranchIds.Contains(x.TenantId)).ToArray();

            foreach (var id in assetTemplateIds)
            {
                var assetTemplate = assetTemplates.Single(n => n.Id == id);
                var assetTemplateProperties = simpleAssetTemplate.DeepClone();

                if (assetTemplate.TenantId != tenantId && assetTemplateProperties.Schedules != null && assetTemplateProperties.Schedules.Any())
                {
                    foreach (var schedule in assetTemplateProperties.Schedules)
                    {
                        schedule.TenantId = assetTemplate.TenantId;

                        if (schedule.TemplateId.StartsWith("formTemplate::"))
                        {
                            var formTemplate = await _formTemplateDomainService.GetOrDistributeFormTemplate(tenantId: tenantId, targetTenantId: assetTemplate.TenantId, schedule.TemplateId);

                            schedule.TemplateId = formTemplate.Id;
                        }
                        else
                        {
                            var workflowTemplate = await _workflowTemplateDomainService.GetOrDistributeWorkflowTemplate(tenantId: tenantId, targetTenantId: assetTemplate.TenantId, schedule.TemplateId);

                            schedule.TemplateId = workflowTemplate.Id;
                        }
                    }
                }

                var updatedAssetTemplate = AssetTemplate.UpdateFromBasicAssetTemplate(assetTemplate, assetTemplateProperties);

                if (assetTemplate.Image != null && !string.IsNullOrEmpty(assetTemplate.Image.Name))
                {
                    await CopyAttachment(sourceTenantId: tenantId, targetTenantId: assetTemplate.TenantId, documentId: assetTemplate.Id, attachment: assetTemplate.Image);
                }

                await UpdateProperties(tenantId: assetTemplate.TenantId, id: id, assetTemplate: updatedAssetTemplate);
            }

            InstrumentEditProperties(eventName: "Asset Template - Mass Action - Edit Properties", tenantId: tenantId, simpleAssetTemplate: simpleAssetTemplate, assetTemplateCount: assetTemplateIds.Length, processStart: processStart);
        }

        /// <summary>
        /// Checks whether or not an Asset Template exists based on a search criteria.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="predicate">The predicate.</param>
        /// <returns>True or false if asset template exists</returns>
        public async Task<bool> Exists(string tenantId, Expression<Func<AssetTemplate, bool>> predicate)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            return await Repository.Exists(tenantId: tenantId, predicate);
        }


        /// <summary>
        /// Retrieves all asset templates.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns>All asset templates</returns>
        public async Task<IAssetTemplate[]> GetAll(string tenantId)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId: tenantId);

            return await ResolveDependencies(tenantId,
                (await Repository.Find(tenantId: Tenant.Any, x => x.TenantId == null || hierarchyBranchIds.Contains(x.TenantId), GetSortCriteria(), callerMethodName: "GetAll")).ToArray());
        }

        /// <summary>
        /// Retrieves an Asset Template based on the assigned tenant and id.
        /// </summary>
        /// <param name="tenantId">The tenant identifier of the asset template</param>
        /// <param name="id">The asset template id.</param>
        /// <exception cref="TESSALinkException">You do not have access to this tenant's data.</exception>
        public async Task<IAssetTemplate> GetById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var assetTemplate = await Repository.FindById(tenantId: Tenant.Any, entityId: id, callerMethodName: "GetById");

            if (assetTemplate != null && !string.IsNullOrEmpty(tenantId) && !string.IsNullOrEmpty(assetTemplate.TenantId))
            {
                var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId: tenantId);

                if (!hierarchyBranchIds.Any(x => x == assetTemplate.TenantId))
                {
                    throw new TESSALinkException("You do not have access to this tenant's data.");
                }
            }

            var assetTemplateArray = await ResolveDependencies(tenantId, assetTemplate);

            return (await ResolveAttributesDependencies(assetTemplateArray)).First();
        }

        /// <summary>
        /// Retrieves an Asset Template temaplte based on the id.
        /// </summary>
        /// <param name="id">The asset template id.</param>
        /// <returns>The asset template</returns>
        public async Task<IAssetTemplate> GetById(string id)
        {
            return await GetById(tenantId: Tenant.Any, id: id);
        }

        /// <summary>
        /// Retrieves a collection of asset templates via the tenant identifier and an array of IDs.
        /// </summary>
        /// <param name="tenantId">The tenant to retrieve the asset templates.</param>
        /// <param name="ids">The array of asset template identifiers.</param>
        /// <returns>The asset templates.</returns>
        /// <exception cref="TESSALinkException">You do not have access to this tenant's data.</exception>
        public async Task<IAssetTemplate[]> GetByIds(string tenantId, string[] ids)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var assetTemplates = await Repository.FindByIds<AssetTemplate>(tenantId: Tenant.Any, ids, callerMethodName: "GetByIds");

            var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId);

            assetTemplates = assetTemplates.Where(x => x.TenantId == null || hierarchyBranchIds.Any(y => y == x.TenantId)).ToArray();

            return await ResolveDependencies(tenantId, assetTemplates);
        }

        /// <summary>
        /// Retreives an asset template via a given tenant and model number.
        /// </summary>
        /// <param name="tenantId">The tenant identifier of the asset template.</param>
        /// <param name="modelNumber">The model number.</param>
        /// <exception cref="TESSALinkException">You do not have access to this tenant's data.</exception>
        public async Task<IAssetTemplate[]> GetByModelNumber(string tenantId, string modelNumber)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var assetTemplate = await Repository.Find(tenantId, x => x.ModelNumber == modelNumber, GetSortCriteria(), callerMethodName: "GetByModelNumber");

            var assetTemplateArray = await ResolveDependencies(tenantId, assetTemplate.ToArray());

            return await ResolveAttributesDependencies(assetTemplateArray);
        }

        /// <summary>
        /// Retrieves a read only projection of asset templates based on an expression.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="expression">The expression.</param>
        /// <param name="resolveDependencies">if set to <c>true</c> [resolve dependencies].</param>
        /// <returns>A collection of asset template projections</returns>
        public async Task<IAssetTemplateProjection[]> Project(string tenantId, Expression<Func<AssetTemplateProjection, bool>> expression, bool resolveDependencies = true)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            IAssetTemplateProjection[] assetTemplates = await Repository.Project(tenantId: tenantId, expression, callerMethodName: "Project");

            if (resolveDependencies)
            {
                assetTemplates = await ResolveDependencies(tenantId, assetTemplates);
            }

            return assetTemplates.OrderByDescending(n => n.ModelNumber).ToArray();
        }

        /// <summary>
        /// Retrieves a read only projection of asset templates based on a given search criteria.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <param name="resolveDependencies">if set to <c>true</c> [resolve dependencies].</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <param name="orderBy">if set to <c>true</c> [order by].</param>
        /// <returns>
        /// A collection of asset template projections
        /// </returns>
        /// <exception cref="TESSALinkException">You do not have access to this tenant's data.</exception>
        public async Task<IAssetTemplateProjection[]> Project(string tenantId, ISearchCriteria<AssetTemplateProjection> searchCriteria,
            bool resolveDependencies = true, bool recursive = false, bool orderBy = true)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId, recursive: recursive))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var expression = new SearchCriteriaExpressionBuilder<AssetTemplateProjection>().
                AddSearchCriteria(searchCriteria).
                AddSearchCriteriaItem(propertyName: "tenantId",
                    SearchCriteriaOperation.IsNull);

            if (!string.IsNullOrEmpty(tenantId))
            {
                var branchIds = (await _tenantDomainService.GetBranches(tenantId, recursive: recursive)).Select(x => x.Id).ToArray();

                expression = expression.AddSearchCriteriaItem(propertyName: "tenantId",
                    SearchCriteriaOperation.In, branchIds, searchCriteriaCondition: SearchCriteriaCondition.Or);
            }

            var assetTemplates = await Repository.Project(expression.Build(), GetProjectionSortCriteria(),
                searchCriteria.PageSize, searchCriteria.PageNumber, callerMethodName: "Project");

            return resolveDependencies
                ? await ResolveDependencies(tenantId, assetTemplates) : assetTemplates;
        }

        /// <summary>
        /// Removes an asset template by identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier of the asset template.</param>
        /// <param name="id">The asset template id to remove.</param>
        /// <exception cref="TESSALinkException">You do not have access to this tenant's data.</exception>
        public async Task RemoveById(string tenantId, string id)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            await Repository.Remove(tenantId: tenantId, entityId: id, callerMethodName: "RemoveById");
        }

        /// <summary>
        /// Removes an Asset Template by identifier in the global tenant.
        /// </summary>
        /// <param name="id">The Asset Template id to remove.</param>
        public async Task RemoveById(string id)
        {
            await RemoveById(tenantId: Tenant.Any, id: id);
        }

        /// <summary>
        /// Retrieves asset templates based on a search criteria.
        /// </summary>
        /// <param name="tenantId">The tenant identifier of the session.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <param name="resolveDependencies">if set to <c>true</c> [resolve dependencies].</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>>
        /// <exception cref="TESSALinkException">You do not have access to this tenant's data.</exception>
        public async Task<IAssetTemplate[]> Search(string tenantId, ISearchCriteria<AssetTemplate> searchCriteria, bool resolveDependencies = true, bool recursive = false)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId, recursive: recursive))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var expression = new SearchCriteriaExpressionBuilder<AssetTemplate>().
                AddSearchCriteria(searchCriteria).
                AddSearchCriteriaItem(propertyName: "tenantId", SearchCriteriaOperation.IsNull);

            if (!string.IsNullOrEmpty(tenantId))
            {
                var branchIds = (await _tenantDomainService.GetBranches(tenantId, recursive: recursive)).Select(x => x.Id).ToArray();

                expression = expression.AddSearchCriteriaItem(propertyName: "tenantId",
                    SearchCriteriaOperation.In, branchIds, searchCriteriaCondition: SearchCriteriaCondition.Or);
            }

            var assetTemplates = await Repository.Find(expression.Build(), GetSortCriteria(), searchCriteria.PageSize, searchCriteria.PageNumber, callerMethodName: "Search");

            return resolveDependencies
                ? await ResolveDependencies(tenantId, assetTemplates) : assetTemplates;
        }

        /// <summary>
        /// Retrieves asset templates based on a expression.
        /// </summary>
        /// <param name="tenantId">The tenant identifier of the session.</param>
        /// <param name="expression">The expression.</param>
        /// <param name="resolveDependencies">if set to <c>true</c> [resolve dependencies].</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <exception cref="TESSALinkException">You do not have access to this tenant's data.</exception>
        public async Task<IAssetTemplate[]> Search(string tenantId, Expression<Func<AssetTemplate, bool>> expression, bool resolveDependencies = true, bool recursive = false)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId, recursive: recursive))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var hierarchyBranchIds = await _tenantDomainService.GetHierarchyBranchIds(tenantId: tenantId);

            var assetTemplates = (await Repository.Find(expression, GetSortCriteria(), callerMethodName: "Search")).Where(x => x.TenantId == null || hierarchyBranchIds.Contains(x.TenantId)).ToArray();

            return resolveDependencies
                ? await ResolveDependencies(tenantId, assetTemplates) : assetTemplates;
        }

        /// <summary>
        /// Updates an existing asset template.
        /// </summary>
        /// <param name="tenantId">The tenant identifier of the asset template.</param>
        /// <param name="id">The id of the asset template.</param>
        /// <param name="assetTemplate">The asset template dto object.</param>
        /// <exception cref="TESSALinkException">
        /// You do not have access to this tenant's data, or
        /// Asset Template {assetTemplate.PartNumber} already exists
        /// </exception>

        public async Task<IAssetTemplate> Update(string tenantId, string id, IAssetTemplate assetTemplate)
        {
            if (!await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId: tenantId))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            if (await Repository.CheckForDuplicates(tenantId: null, entityId: id, predicate: x => x.TenantId == tenantId &&
                x.PartNumber.ToLower().Trim() == assetTemplate.PartNumber.ToLower().Trim(), callerMethodName: "Update"))
            {
                throw new TESSALinkException($"Asset Template {assetTemplate.PartNumber} already exists");
            }

            var existingAssetTemplate = await GetById(tenantId, id: id) as AssetTemplate;

            existingAssetTemplate = existingAssetTemplate.Update(assetTemplate);

            await Repository.Update(tenantId: existingAssetTemplate.TenantId, entityId: existingAssetTemplate.Id,
                entity: existingAssetTemplate, callerMethodName: "Update");

            return (await ResolveAttributesDependencies(await ResolveDependencies(existingAssetTemplate.TenantId, existingAssetTemplate))).First();
        }

        /// <summary>
        /// Updates an existing asset template in the global tenant.
        /// </summary>
        /// <param name="id">The id of the asset template.</param>
        /// <param name="assetTemplate">The asset template dto object.</param>
        /// <exception cref="TESSALinkException">
        /// You do not have access to this tenant's data, or
        /// Asset Template {assetTemplate.PartNumber} already exists
        /// </exception>

        public async Task<IAssetTemplate> Update(string id, IAssetTemplate assetTemplate)
        {
            return await Update(tenantId: Tenant.Any, id: id, assetTemplate: assetTemplate);
        }

        /// <summary>
        /// Copies the attachment across tenants and updates the Internalname property.
        /// </summary>
        /// <param name="sourceTenantId">The source tenant id.</param>
        /// <param name="targetTenantId">The target tenant id.</param>
        /// <param name="documentId">The document id.</param>
        /// <param name="attachment">The attachment to process.</param>
        /// <returns>The attachment with the internal name updated.</returns>
        private async Task<Attachment> CopyAttachment(string sourceTenantId, string targetTenantId, string documentId, Attachment attachment)
        {
            if (attachment != null && attachment.InternalName != null)
            {
                var fileExists = await _fileDomainService.Exists(sourceTenantId, attachment.InternalName);

                if (!fileExists)
                {
                    return null;
                }

                var newAttachment = new Attachment

                {
                    AttachmentLabelId = attachment.AttachmentLabelId,
                    ContentType = attachment.ContentType,
                    Description = attachment.Description,
                    EffectiveDate = attachment.EffectiveDate,
                    InternalName = attachment.InternalName,
                    Name = attachment.Name,
                    RevisionNumber = attachment.RevisionNumber
                };

                if (string.IsNullOrEmpty(newAttachment.RevisionNumber))
                {
                    newAttachment.InternalName = await _fileDomainService.CopyFile(sourceTenantId: sourceTenantId, targetTenantId: targetTenantId, documentId: documentId, fileName: newAttachment.InternalName);
                }

                return newAttachment;
            }

            return attachment;
        }

        /// <summary>
        /// Copies all attachments from the source asset template to the specified tenant
        /// </summary>
        /// <param name="tenantId">The tenant identifier to move the attachments to</param>
        /// <param name="assetTemplate">The asset template to copy the attachments from</param>
        /// <returns>The original asset template with the correct, updated, attachment file names.</returns>
        private async Task<AssetTemplate> CopyAttachments(string tenantId, AssetTemplate assetTemplate)
        {
            assetTemplate.SetImage(image: await CopyAttachment(sourceTenantId: tenantId, targetTenantId: assetTemplate.TenantId, documentId: assetTemplate.Id, attachment: assetTemplate.Image));
            assetTemplate.SetDiagram(diagram: await CopyAttachment(sourceTenantId: tenantId, targetTenantId: assetTemplate.TenantId, documentId: assetTemplate.Id, attachment: assetTemplate.Diagram));

            var newAttachments = new Attachment[assetTemplate.Attachments.Length];

            for (var i = 0; i < assetTemplate.Attachments.Length; i++)
            {
                newAttachments[i] = await CopyAttachment(sourceTenantId: tenantId, targetTenantId: assetTemplate.TenantId, documentId: assetTemplate.Id, attachment: assetTemplate.Attachments[i]);
            }

            return assetTemplate.SetAttachments(newAttachments.Where(n => n != null).ToArray());
        }

        /// <summary>
        /// Returns the attachment name depending on the environment.
        /// </summary>
        /// <param name="attachmentId">The attachment identifier.</param>
        /// <param name="name">The name of the attachment.</param>
        /// <returns>
        /// The core attachment file name
        /// </returns>
        private string GetAttachmentFileName(string attachmentId, string name)
        {
            return $"attachment_{attachmentId}_{name}";
        }

        /// <summary>
        /// Returns the Icon image file name depending on the environment.
        /// </summary>
        /// <param name="id">The asset template id.</param>
        /// <returns>
        /// The asset template diagram file name
        /// </returns>
        private string GetDiagramFileName(string id)
        {
            return $"Diagram_{id}.png";
        }

        /// <summary>
        /// Returns the Image image file name depending on the environment.
        /// </summary>
        /// <param name="id">The item identifier.</param>
        /// <returns>
        /// The asset template image file name
        /// </returns>
        private string GetImageFileName(string id)
        {
            return $"Image_{id}.png";
        }

        /// <summary>
        /// Retrieves or distributes the attachment label to the target tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier to retrieve the original label.</param>
        /// <param name="assetTemplate">The asset template.</param>
        /// <param name="attachment">The attachment containing the label.</param>
        private async Task GetOrDistributeAttachmentLabel(string tenantId, AssetTemplate assetTemplate, Attachment attachment)
        {
            attachment.TenantId = assetTemplate.TenantId;

            var label = await _attachmentLabelDomainService.GetById(tenantId, attachment.AttachmentLabelId);

            if (!string.IsNullOrEmpty(label.TenantId))
            {
                if (await _attachmentLabelDomainService.Exists(assetTemplate.TenantId, n => n.Name == label.Name))
                {
                    var newLabel = await _attachmentLabelDomainService.GetByName(assetTemplate.TenantId, label.Name);

                    attachment.AttachmentLabelId = newLabel.FirstOrDefault().Id;
                }
                else
                {
                    await _attachmentLabelDomainService.Distribute(tenantId, new[] { assetTemplate.TenantId }, new[] { attachment.AttachmentLabelId });

                    label = (await _attachmentLabelDomainService.GetByName(assetTemplate.TenantId, label.Name)).FirstOrDefault();

                    attachment.AttachmentLabelId = label.Id;
                }
            }
        }

        /// <summary>
        /// Returns the sort criteria
        /// </summary>
        /// <returns>The sorting criteria object</returns>
        private ISortingCriteria<AssetTemplateProjection> GetProjectionSortCriteria()
        {
            var sortCriteria = SortingCriteria<AssetTemplateProjection>.CreateNew();

            sortCriteria.AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.PartNumber.ToLower().Trim());
            sortCriteria.AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.ModelNumber.ToLower().Trim());
            sortCriteria.AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.TenantId);

            return sortCriteria;
        }

        /// <summary>
        /// Returns the sort criteria
        /// </summary>
        /// <returns>The sorting criteria object</returns>
        private ISortingCriteria<AssetTemplate> GetSortCriteria()
        {
            var sortCriteria = SortingCriteria<AssetTemplate>.CreateNew();

            sortCriteria.AddSortingCriteriaItem(SortingType.OrderByAscending, n => n.PartNumber.ToLower().Trim());
            sortCriteria.AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.ModelNumber.ToLower().Trim());
            sortCriteria.AddSortingCriteriaItem(SortingType.ThenByDescending, n => n.TenantId);

            return sortCriteria;
        }

        /// <summary>
        /// Instruments the apply attachments.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="attachmentsCount">The attachments count.</param>
        /// <param name="assetTemplateCount">The asset template count.</param>
        /// <param name="processStart">The process start.</param>
        private void InstrumentApplyAttachments(string eventName, string tenantId, int attachmentsCount, int assetTemplateCount, DateTime processStart)
        {
            IDictionary<string, string> properties = new Dictionary<string, string> { { "Tenant Id", tenantId } };
            IDictionary<string, double> metrics = new Dictionary<string, double> { { $"{eventName} - Attachment Count", attachmentsCount },
                    { $"{eventName} - Asset Template Count", assetTemplateCount }, { $"{eventName} - Duration In Seconds", Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds, 2) } };

            Instrumentation.TrackEvent(eventName: eventName, properties, metrics);
        }

        /// <summary>
        /// Instruments the edit properties.
        /// </summary>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="simpleAssetTemplate">The simple asset template.</param>
        /// <param name="assetTemplateCount">The asset template count.</param>
        /// <param name="processStart">The process start.</param>
        private void InstrumentEditProperties(string eventName, string tenantId, BasicAssetTemplateProperties simpleAssetTemplate, int assetTemplateCount, DateTime processStart)
        {
            IDictionary<string, string> properties = new Dictionary<string, string> { { "Tenant Id", tenantId } };
            IDictionary<string, double> metrics = new Dictionary<string, double> { { $"{eventName} - Inserted Tag Count", simpleAssetTemplate.TagIdsToInsert != null ? simpleAssetTemplate.TagIdsToInsert.Length : 0 },
                    { $"{eventName} - Removed Tag Count", simpleAssetTemplate.TagIdsToRemove != null ? simpleAssetTemplate.TagIdsToRemove.Length : 0 }, { $"{eventName} - Attribute Count", simpleAssetTemplate.Attributes != null ? simpleAssetTemplate.Attributes.Length : 0 },
                    { $"{eventName} - Schedule Count", simpleAssetTemplate.Schedules != null ? simpleAssetTemplate.Schedules.Length : 0 }, { $"{eventName} - Asset Template Count", assetTemplateCount }, { $"{eventName} - Duration In Seconds", Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds, 2) } };

            Instrumentation.TrackEvent(eventName: eventName, properties, metrics);
        }

        /// <summary>
        /// Removes the specified attachment.
        /// </summary>
        /// <param name="tenantId">The tenant identifier to remove the attachment from.</param>
        /// <param name="attachment">The attachment to remove.</param>
        private async Task RemoveAttachment(string tenantId, Attachment attachment)
        {
            if (attachment != null && attachment.InternalName != null)
            {
                await _fileDomainService.Remove(tenantId, attachment.InternalName);
            }
        }

        /// <summary>
        /// Removes all attachments associated with the asset template
        /// </summary>
        /// <param name="tenantId">The tenant id of the asset template</param>
        /// <param name="assetTemplate">The asset template to remove the attachments from</param>
        private async Task RemoveAttachments(string tenantId, IAssetTemplate assetTemplate)
        {
            if (assetTemplate.Image != null && !string.IsNullOrEmpty(assetTemplate.Image.InternalName))
            {
                await _fileDomainService.Remove(tenantId, assetTemplate.Image.InternalName);
            }

            if (assetTemplate.Diagram != null && !string.IsNullOrEmpty(assetTemplate.Diagram.InternalName))
            {
                await _fileDomainService.Remove(tenantId, assetTemplate.Diagram.InternalName);
            }

            foreach (var attachment in assetTemplate.Attachments)
            {
                await _fileDomainService.Remove(tenantId, attachment.InternalName);
            }
        }

        /// <summary>
        /// Resolves the assigned attributes.
        /// set to the assigned asset templates.
        /// </summary>
        /// <param name="assetTemplates">The associated asset templates.</param>
        /// <returns>The asset templates with the attribute objects.</returns>
        private async Task<IAssetTemplate[]> ResolveAttributesDependencies(params IAssetTemplate[] assetTemplates)
        {
            var attributeIds = new List<string>();

            foreach (var attributes in assetTemplates.Where(x => x.Attributes != null && x.Attributes.Length > 0).Select(n => n.Attributes))
            {
                attributeIds.AddRange(attributes.Select(n => n.Id));
            }

            var attribs = await _attributeDomainService.GetByIds(attributeIds.ToArray());

            foreach (var asset in assetTemplates.Where(x => x.Attributes != null && x.Attributes.Length > 0))
            {
                foreach (var assetAttribute in asset.Attributes)
                {
                    var attr = attribs.FirstOrDefault(n => ((Attribute)n).Id == assetAttribute.Id);

                    if (attr != null)
                    {
                        assetAttribute.Attribute = attr;
                    }
                }
            }

            return assetTemplates;
        }

        /// <summary>
        /// Resolves the dependencies.
        /// set to the assigned asset templates.
        /// </summary>
        /// <param name="tenantId">The tenant identifier</param>
        /// <param name="assets">The associated asset templates.</param>
        /// <returns>The asset templates with the tags and manufacturer objects.</returns>
        private async Task<IAssetTemplate[]> ResolveDependencies(string tenantId, params IAssetTemplate[] assets)
        {
            return (await ResolveDependencies(tenantId, assets.Cast<IAssetTemplateProjection>().ToArray())).Cast<IAssetTemplate>().ToArray();
        }

        /// <summary>
        /// Resolves the dependencies.
        /// set to the assigned asset templates.
        /// </summary>
        /// <param name="tenantId">The tenant identifier</param>
        /// <param name="assetTemplates">The associated asset templates.</param>
        /// <returns>The asset templates with the tags and manufacturer objects.</returns>
        private async Task<IAssetTemplateProjection[]> ResolveDependencies(string tenantId, params IAssetTemplateProjection[] assetTemplates)
        {
            var manufacturers = await _manufacturerDomainService.GetByIds(assetTemplates.Where(n => !string.IsNullOrEmpty(n.ManufacturerId)).Select(n => n.ManufacturerId).Distinct().ToArray());

            var tagList = await _tagsDomainService.GetByIds(assetTemplates.Where(n => n.TagIds != null && n.TagIds.Length > 0).SelectMany(a => a.TagIds).Select(n => n.TagId).Distinct().ToArray());

            var tenants = await _tenantDomainService.GetBranches(tenantId, true);

            assetTemplates = assetTemplates.
                    GroupJoin(tenants, assetTemplate => assetTemplate.TenantId, tenant => tenant.Id, (assetTemplate, tenants) => !tenants.Any() ? assetTemplate :
                    (IAssetTemplateProjection)((DomainEntity)assetTemplate).SetTenantName(tenants.SingleOrDefault().CorporateContact.Name)).ToArray();

            foreach (var assetTemplate in assetTemplates.Where(n => n.TagIds != null && n.TagIds.Length > 0))
            {
                assetTemplate.TagIds.Join(tagList, assetTemplateTag => assetTemplateTag.TagId,
                    tag => tag.Id, (assetTemplateTag, tag) => ((AssetTemplateProjection)assetTemplate).AddTag(tag)).ToArray();
            }

            return assetTemplates.GroupJoin(manufacturers, asset => asset.ManufacturerId,
                manufacturer => manufacturer.Id, (assetTemplate, manufacturer) => (IAssetTemplateProjection)((AssetTemplateProjection)assetTemplate).SetManufacturer(manufacturer.SingleOrDefault())).ToArray();
        }

        /// <summary>
        /// Updates the asset template simple properties.
        /// </summary>
        /// <param name="tenantId">The tenant identifier of the asset template.</param>
        /// <param name="id">The asset template identifier.</param>
        /// <param name="assetTemplate">The asset template.</param>
        /// <returns>Task.</returns>
        private async Task<IAssetTemplate> UpdateProperties(string tenantId, string id, IAssetTemplate assetTemplate)
        {
            AssetTemplate existingAssetTemplate = await Repository.FindById(entityId: id, tenantId: null, callerMethodName: "UpdateProperties");

            existingAssetTemplate = existingAssetTemplate.Update(assetTemplate);

            await Repository.Update(tenantId: existingAssetTemplate.TenantId, entityId: id, existingAssetTemplate, callerMethodName: "UpdateProperties");

            return existingAssetTemplate;
        }
    }
}
