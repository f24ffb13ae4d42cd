/*
 * Bulk actions, creation and duplicate checks for assets, built on the repository and on
 * domain-service proxies that the constructor resolves once and keeps in readonly fields. Most
 * public methods first ask the tenant service whether the tenant lies on the caller's branch
 * hierarchy and throw before reading anything if it does not. Bulk actions read assets across
 * tenants, then save each asset under its own TenantId rather than the caller's. Bulk actions note
 * a start time and record a timing event when done, and creation paths finish by resolving
 * dependencies on the returned asset.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public partial class AssetDomainService : DomainService<Asset, AssetProjection>, IAssetDomainService
    {
        
        #region Property Definitions

        private readonly IAssetCheckInOutDomainService _assetCheckInOutDomainService;
        private readonly IAssetListDomainService _assetListDomainService;
        private readonly IAssetLocationHistoryDomainService _assetLocationHistoryDomainService;
        private readonly IAssetTemplateDomainService _assetTemplateDomainService;
        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly ICustomStatusDomainService _customStatusDomainService;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly ILocationDomainService _locationDomainService;
        private readonly IManufacturerDomainService _manufacturerDomainService;
        private readonly ITagDomainService _tagsDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IWorkflowTemplateDomainService _workflowTemplateDomainService;

        #endregion

        /// <summary>
        /// The attribute, file and manufacturer proxies are resolved with the application mode; the
        /// others use the default proxy.
        /// </summary>
        public AssetDomainService(IApplicationContext applicationContext, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext)
        {
            _assetListDomainService = domainServiceProxy.GetServiceProxy<IAssetListDomainService>();
            _assetLocationHistoryDomainService = domainServiceProxy.GetServiceProxy<IAssetLocationHistoryDomainService>();
            _assetTemplateDomainService = domainServiceProxy.GetServiceProxy<IAssetTemplateDomainService>();
            _attachmentLabelDomainService = domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>();
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            _currentUser = applicationContext.CurrentUser;
            _customStatusDomainService = domainServiceProxy.GetServiceProxy<ICustomStatusDomainService>();
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode);
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>();
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>();
            _manufacturerDomainService = domainServiceProxy.GetServiceProxy<IManufacturerDomainService>(applicationMode.Mode);
            _tagsDomainService = domainServiceProxy.GetServiceProxy<ITagDomainService>();
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>();
            _workflowTemplateDomainService = domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>();
            _tenantPreferencesDomainService = domainServiceProxy.GetServiceProxy<ITenantPreferencesDomainService>();
            _assetCheckInOutDomainService = domainServiceProxy.GetServiceProxy<IAssetCheckInOutDomainService>();
        }

        /// <summary>
        /// Every id in assetIds must be among the assets found, because Single throws when a lookup
        /// has no match.
        /// </summary>
        public async Task AddToEcoCircle(string tenantId, string ecoCircleId, string[] assetIds)
        {
            if (!(await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var processStart = DateTime.UtcNow;
            var ecoCircle = await UnitOfWork.GetRepository<EcoCircle>().FindById(Tenant.Any, ecoCircleId);

            if (ecoCircle == null)
            {
                throw new TESSALinkException("EcoCircle with id " + ecoCircleId + " not found.");
            }

            // Assets and the eco-circle are loaded across all tenants, while each update below
            // uses the asset's own TenantId.
            var assets = await Repository.FindByIds(Tenant.Any, assetIds);
            foreach(var id in assetIds)
            {
                ecoCircle.AddAssetId(id);
                
                var asset = assets.Single(n => n.Id == id);
                asset.SetEcoCircleId(ecoCircleId);
                await Update(asset.TenantId, id, asset);
            }
            // The eco-circle is saved once, after all assets; if an asset update throws, earlier
            // assets already point to the circle but the circle's asset list is not saved.
            await UnitOfWork.GetRepository<EcoCircle>().Update(ecoCircle.TenantId, ecoCircle.Id, ecoCircle);

            // The event records the number of requested ids, not the number of assets changed.
            InstrumentAssetTrackEvent("Asset - Mass Action - Add to EcoCircle", tenantId, assetIds.Length, processStart);
        }

        /// <summary>
        /// Returns null unless the serial number search finds exactly one asset; with none or
        /// several matches nothing is published or changed.
        /// </summary>
        public async Task<string> ApplyAttachmentBySerialNumber(string tenantId, string serialNumber, string fileName, byte[] file)
        { 
            var sce = new SearchCriteriaExpressionBuilder<Asset>()
                .AddSearchCriteriaItem("serialNumber", SearchCriteriaOperation.Equal, serialNumber);

            var assets = await Search(tenantId, sce.SearchCriteria, false, false, false, false);

            if (assets.Length != 1)
            {
                return null;
            }

            var asset = assets[0] as Asset;
            // The stored name is an upper-case GUID plus the original extension, so "manual.pdf"
            // becomes "<GUID>.pdf", while Name keeps "manual.pdf".
            var newAttachment = new Attachment
            {
                InternalName = Guid.NewGuid().ToString().ToUpper() + System.IO.Path.GetExtension(fileName),
                Name = fileName,
                TenantId = tenantId
            };

            // The file is published before the asset is updated, so a failed update leaves the
            // file published without a reference on the asset.
            await _fileDomainService.PublishFile(tenantId, newAttachment.InternalName, file);
            if (asset.Attachments == null)
            {
                // A null list is replaced by an empty array so the new attachment can be appended.
                asset.Attachments = new Attachment[0];
            }

            var attachments = asset.Attachments.ToList();
            attachments.Add(newAttachment);
            asset.SetAttachments(attachments.ToArray());
            await Update(asset.TenantId, asset.Id, asset);

            return asset.Id;
        }

        /// <summary>
        /// Copies each given attachment onto every listed asset, then removes the originals from
        /// tenantId once every asset has been updated.
        /// </summary>
        public async Task ApplyAttachments(string tenantId, Attachment[] attachments, string[] assetIds)
        {
            if (!(await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var processStart = DateTime.UtcNow;
            // A null tenant is passed, so assets from any tenant are returned.
            foreach (var asset in await Repository.FindByIds(null, assetIds))
            {
                var newAttachments = new List<Attachment>();

                for (int i = 0; i < attachments.Length; i++)
                {
                    // For an asset in another tenant, the attachment label is fetched or
                    // distributed before the copy.
                    if (asset.TenantId != tenantId)
                    {
                        await GetOrDistributeAttachmentLabel(tenantId, asset, attachments[i]);
                    }
                    var attachment = await CopyAttachment(tenantId, asset.TenantId, asset.Id, attachments[i]);

                    // Copies that come back null are left out rather than stored.
                    if (attachment != null)
                    {
                        newAttachments.Add(attachment);
                    }
                }

                if (asset.Attachments == null)
                {
                    asset.Attachments = new Attachment[0];
                }

                // Union drops entries that compare equal, so an attachment already present is not
                // added twice.
                var updatedAttachments = asset.Attachments.Union(newAttachments).ToArray();
                asset.SetAttachments(updatedAttachments);
                await Update(asset.TenantId, asset.Id, asset);
            }

            // The originals are removed only after all copies exist; a failure earlier leaves the
            // originals in place.
            foreach (var attachment in attachments)
            {
                await RemoveAttachment(tenantId, attachment);
            }
            InstrumentApplyAttachments("Asset - Mass Action - Add Attachments", tenantId, attachments.Length, assetIds.Length, processStart);
        }

        /// <summary>
        /// Clears each asset's image, diagram and attachments, applies the template, and for assets
        /// in other tenants first distributes the template's labels and schedule templates to that
        /// tenant.
        /// </summary>
        public async Task ApplyTemplate(string tenantId, string templateId, string[] assetIds)
        {
            if (!(await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var processStart = DateTime.UtcNow;
            IAssetTemplate template = await _assetTemplateDomainService.GetById(tenantId, templateId);

            foreach (Asset asset in await GetByIds(Tenant.Any, assetIds))
            {
                // The template is fetched again for every asset, since the loop below rewrites its
                // schedules' TenantId and TemplateId for assets in other tenants.
                template = await _assetTemplateDomainService.GetById(tenantId, templateId);
                await RemoveAttachment(asset.TenantId, asset.Diagram);
                await RemoveAttachment(asset.TenantId, asset.Image);

                if (asset.Attachments != null)
                {
                    foreach (var attachment in asset.Attachments)
                    {
                        await RemoveAttachment(asset.TenantId, attachment);
                    }
                }

                if (asset.TenantId != tenantId)
                {
                    foreach (var attachment in template.Attachments)
                    {
                        await GetOrDistributeAttachmentLabel(tenantId, asset, attachment);
                    }

                    foreach (var schedule in template.Schedules)
                    {
                        schedule.TenantId = asset.TenantId;
                        // A TemplateId starting with "formTemplate::" names a form template; any
                        // other id is treated as a workflow template.
                        if (schedule.TemplateId.StartsWith("formTemplate::"))
                        {
                            var childTempalte = await _formTemplateDomainService.GetOrDistributeFormTemplate(tenantId, asset.TenantId, schedule.TemplateId);
                            // The schedule is pointed at the copy in the asset's tenant, whose id
                            // may differ from the original.
                            schedule.TemplateId = ((DomainEntity)childTempalte).Id;
                        }
                        else
                        {
                            var childTempalte = await _workflowTemplateDomainService.GetOrDistributeWorkflowTemplate(tenantId, asset.TenantId, schedule.TemplateId);
                            schedule.TemplateId = ((DomainEntity)childTempalte).Id;
                        }
                    }
                }
                
                var assetFromTemplate = Asset.UpdateFromTemplate(asset, template);
                // Attachments are copied from the template's tenant into the asset after
                // UpdateFromTemplate has merged the template in.
                assetFromTemplate = await CopyAttachments(((AssetTemplate)template).TenantId, assetFromTemplate);

                await Update(asset.TenantId, asset.Id, assetFromTemplate);
            }
            InstrumentAssetTrackEvent("Asset - Mass Action - Add Asset Template", tenantId, assetIds.Length, processStart);

        }

        /// <summary>
        /// Numbers are compared trimmed and lower-cased, so " A-100 " and "a-100" count as the same
        /// number; a match throws.
        /// </summary>
        public async Task CheckForDuplicates(string tenantId, string assetId, IAsset asset)
        {
            if (asset == null)
            { 
                // With no asset given, it is loaded so its number can be read.
                asset = await GetById(tenantId, assetId);
            }

            var assetNumber = asset.Number.ToLower().Trim();
            if (await Repository.CheckForDuplicates(tenantId, assetId, x => x.Number.Trim().ToLower() == assetNumber))
            {
                throw new TESSALinkException("Asset " + asset.Number + " already exists.");
            }
        }

        public async Task CheckForDuplicates(string tenantId, string assetId)
        {
            // Passing null makes the other overload load the asset by id.
            await CheckForDuplicates(tenantId, assetId, null);
        }

        /// <summary>
        /// Returns the assets that an eco-circle shows and that lack public access, looked up
        /// across all tenants; the list is empty when none match.
        /// </summary>
        public async Task<IAsset[]> CheckProtectedAssetsByIds(string tenantId, string[] assetIds)
        {
            var assets = await Repository.FindByIds(Tenant.Any, assetIds);
            return (await ResolveEcoCircleDependencies(assets)).Cast<IAsset>()
                .Where(n => n.IsShownByEcoCircle && !n.HasPublicAccess).ToArray();
        }

        public async Task<IAsset> Clone(string tenantId, string id, string number)
        {
            // Cloning is limited to the caller's own tenant, checked before the hierarchy check.
            if (tenantId != _currentUser.TenantId)
            {
                throw new TESSALinkException("You cannot clone Assets from other tenant.");
            }

            if (!(await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            // The new number must not exist in the tenant, compared trimmed and lower-cased, as in
            // CheckForDuplicates.
            if (await Repository.Exists(tenantId, x => x.Number.ToLower().Trim() == number.ToLower().Trim()))
            {
                throw new TESSALinkException("Asset " + number + " already exists");
            }

            // The source asset is read only from tenantId.
            var asset = await Repository.FindById(tenantId, id);
            var clonedAsset = Asset.CreateNew(tenantId, asset)
                .SetNumber(number);

            clonedAsset = clonedAsset.SetStatus(new AssetStatus
            {
                Status = AssetStatusType.Active,
                UpdatedBy = _currentUser.Name,
                Date = DateTime.UtcNow
            });

            clonedAsset = await CopyAttachments(clonedAsset.TenantId, clonedAsset);

            // The location is looked up under the owner, not the tenant, because locations are
            // held by the asset owner.
            var location = await _locationDomainService.GetById(clonedAsset.OwnerId, clonedAsset.LocationId);
            // Location history is recorded before the clone is stored.
            await AddLocationHistory(clonedAsset, location);

            // CurrentStatus is copied from the source after SetStatus, so the clone keeps the
            // source's current status whatever SetStatus set there.
            clonedAsset.CurrentStatus = asset.CurrentStatus;
            await Repository.Add(clonedAsset.TenantId, clonedAsset);

            // The eco-circle is updated only after the clone is stored and only when the clone has
            // an EcoCircleId.
            if (!string.IsNullOrEmpty(clonedAsset.EcoCircleId))
            {
                await UpdateEcoCircle(clonedAsset.Id, clonedAsset.EcoCircleId, false);
            }

            var resolvedAssets = await ResolveDependencies(true, new[] { clonedAsset });
            // Attribute dependencies are resolved after the general ones, on the already resolved
            // array.
            resolvedAssets = await ResolveAttributesDependencies(resolvedAssets);

            return resolvedAssets.First();
        }

        /// <summary>
        /// Builds a new asset from a template with its image, diagram and attachments copied from
        /// the template's tenant; nothing is added to the repository here.
        /// </summary>
        public async Task<IAsset> CreateFromTemplate(string tenantId, string templateId, bool resolveChildDependencies = false)
        {
            if (!(await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var template = await _assetTemplateDomainService.GetById(tenantId, templateId);
            var asset = Asset.CreateNew(tenantId, template);
            asset.Image = await CopyAttachment((template as AssetTemplate).TenantId, asset.TenantId, asset.Id, template.Image);
            asset.Diagram = await CopyAttachment((template as AssetTemplate).TenantId, asset.TenantId, asset.Id, template.Diagram);

            if (asset.Attachments != null && asset.Attachments.Any())
            {
                // The array keeps one slot per template attachment; slots whose copy came back
                // null are filtered out at the end.
                var newAttachments = new Attachment[asset.Attachments.Length];
                for (int i = 0; i < asset.Attachments.Length; i++)
                {
                    newAttachments[i] = await CopyAttachment(((AssetTemplate)template).TenantId, asset.TenantId, asset.Id, asset.Attachments[i]); 
                }
                asset.SetAttachments(newAttachments.Where(n => n != null).ToArray());
            }

            var resolvedAssets = await ResolveTemplateDependencies(tenantId, resolveChildDependencies, asset);
            return resolvedAssets.First();
        }

        /// <summary>
        /// Validates a new asset before storing it: unique number within the tenant, an owner that
        /// is the tenant or one of its customers, and a location that exists under that owner.
        /// </summary>
        public async Task<IAsset> CreateNew(string tenantId, IAsset asset)
        {
            if (!(await _tenantDomainService.IsTenantOnMyBranchHierarchy(tenantId)))
            {
                throw new TESSALinkException("You do not have access to this tenant's data.");
            }

            var assetNumber = asset.Number.Trim().ToLower();
            var exists = await Repository.Exists(tenantId, x => x.Number.Trim().ToLower() == assetNumber);

            if (exists)
            {
                throw new TESSALinkException("Asset " + asset.Number + " already exists.");
            }


            // When the owner is the tenant itself, no customer lookup is made.
            if (asset.OwnerId != tenantId)
            {
                var owner = await _tenantDomainService.GetCustomerById(tenantId, asset.OwnerId);
                if (owner == null)
                {
                    throw new TESSALinkException("Invalid Asset Owner.");
                }
            }

            var location = await _locationDomainService.GetById(asset.OwnerId, asset.LocationId);
            if (location == null)
            {
                throw new TESSALinkException("Invalid Asset Location.");
            }
            
            var newAsset = Asset.CreateNew(tenantId, asset);

            // Coordinates are taken from the location only when both latitude and longitude are
            // missing; if one is set, both stay as given.
            if (!newAsset.Latitude.HasValue && !newAsset.Longitude.HasValue)
            {
                newAsset = newAsset.SetCoordinates(location.Latitude, location.Longitude);
            }

            await Repository.Add(tenantId, newAsset);

            // The eco-circle is updated after the asset is stored, and only when an EcoCircleId is
            // set.
            if (!string.IsNullOrEmpty(newAsset.EcoCircleId))
            {
                await UpdateEcoCircle(newAsset.Id, newAsset.EcoCircleId, false);
            }

            var resolvedAsset = await ResolveDependencies(true, new[] { newAsset });
            return resolvedAsset.First();
        }
    }
}
