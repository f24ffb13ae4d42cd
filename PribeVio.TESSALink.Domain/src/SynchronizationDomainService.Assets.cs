/*
 * Builds one synchronization Change for a set of assets. It collects document versions for the
 * assets and the records tied to them, and file versions for their files. Work runs in one pass:
 * the assets, then their locations, the location histories and check-in/outs passed in, attachment
 * labels, schedule templates with their form types, and then the forms and workflows of those
 * assets. Labels, locations, templates and form types are fetched through UnitOfWork repositories.
 * Histories, check-ins, forms and workflows come from arrays the caller loaded and are only
 * filtered here.
 */
using IdentityModel;

using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.AssetLocationHistories;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.WebApi.Messages;
using PribeVio.TESSALink.WebApi.Messages.AssetCheckInOuts;
using PribeVio.TESSALink.WebApi.Messages.Forms;

using Microsoft.Extensions.Options;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public partial class SynchronizationDomainService : DomainService, ISynchronizationDomainService
    {

#nullable enable
        /// <summary>
        /// Returns null for a null or empty asset list, otherwise a Change for tenantId. The four
        /// related arrays are queried with LINQ without a null check, so they must be non-null
        /// (empty is fine).
        /// </summary>
        private async Task<Change?> GetAssetChange(string? tenantId, AssetLocationHistory[] assetLocationHistories, AssetCheckInOut[] assetCheckInOuts, Form[] allForms, Model.Workflows.Workflow[] allWorkflows, params Asset[] assets)
        {
            if (assets == null || !assets.Any())
            {
                return null;
            }

            // Stays null unless the final check finds something to sync.
            Change? change = null;

            var documentRevisions = new List<DocumentVersion>();
            var fileInternalNames = new List<FileVersion>();

            // Adds one DocumentVersion per asset, in input order; AddRange runs the deferred
            // Select once.
            var inferredObjects = assets.Select(x => DocumentVersion.CreateNew(x));
            documentRevisions.AddRange(inferredObjects);

            // A null or empty file list from GetAssetFilesInternalName is skipped rather than
            // added.
            var assetFilesInternalName = GetAssetFilesInternalName(assets);
            if (assetFilesInternalName != null && assetFilesInternalName.Any())
            {
                fileInternalNames.AddRange(assetFilesInternalName);
            }

            //get new version of location of the asset(s)
            var tenantIds = assets.Select(n => n.TenantId).Distinct().ToList();
            // Location ids are deduplicated, so three assets in two locations give two lookups.
            // Tenant.Any means the lookup is not narrowed to tenantId.
            var assetLocationIds = assets.Select(n => n.LocationId).Distinct().ToArray();
            var locations = await UnitOfWork.GetRepository<Location>().FindByIds<Location>(Tenant.Any, assetLocationIds, nameof(GetAssetChange));
            if (locations != null && locations.Any())
            {
                documentRevisions.AddRange(locations.Select(x => DocumentVersion.CreateNew(x)));
            }

            string[] assetIds = assets.Select(x => x.Id).Distinct().ToArray();

            // Each history's version carries the metadata of its asset. The filter on assetIds
            // guarantees a matching asset, so the null-conditional only matters if ids repeat with
            // different data (the first match wins).
            var filteredAssetLocationHistories = assetLocationHistories.Where(x => assetIds.Contains(x.AssetId));
            if (filteredAssetLocationHistories != null && filteredAssetLocationHistories.Any())
            {
                documentRevisions.AddRange(filteredAssetLocationHistories.Select(x => DocumentVersion.CreateNew(x, assets.FirstOrDefault(y => y.Id == x.AssetId)?.GetMetadata())));
            }

            var filteredAssetCheckInOuts = assetCheckInOuts.Where(x => assetIds.Contains(x.AssetId));
            if (filteredAssetCheckInOuts != null && filteredAssetCheckInOuts.Any())
            {
                documentRevisions.AddRange(filteredAssetCheckInOuts.Select(x => DocumentVersion.CreateNew(x, assets.FirstOrDefault(y => y.Id == x.AssetId)?.GetMetadata())));
            }

            // Attachments are flattened across all assets; null attachments and empty label ids
            // are dropped before the distinct label lookup.
            var assetAttachments = assets.Where(x => x.Attachments != null && x.Attachments.Any()).SelectMany(x => x.Attachments).ToArray();
            if (assetAttachments != null && assetAttachments.Any())
            {
                var attachmentLabelids = assetAttachments.Where(x => x != null && !string.IsNullOrEmpty(x.AttachmentLabelId)).Select(x => x.AttachmentLabelId).Distinct().ToArray();
                if (attachmentLabelids != null && attachmentLabelids.Any())
                {
                    // Labels are fetched with a null tenant, and only those with IsGlobal false
                    // are synced, so shared global labels never enter the change.
                    var attachmentLabels = await UnitOfWork.GetRepository<AttachmentLabel>().FindByIds<AttachmentLabel>(null, attachmentLabelids, nameof(GetAssetChange));
                    if (attachmentLabels != null && attachmentLabels.Any())
                    {
                        documentRevisions.AddRange(attachmentLabels.Where(x => x.IsGlobal == false).Select(x => DocumentVersion.CreateNew(x)));
                    }
                }
            }

            var allSchedules = assets.Where(x => x.Schedules != null && x.Schedules.Any()).SelectMany(x => x.Schedules).ToArray();
            if (allSchedules != null && allSchedules.Any())
            {
                // Template ids are routed by prefix: "formTemplate::a" goes to the form branch,
                // "workflowTemplate::b" to the workflow branch, and any other prefix is ignored.
                var templateIds = allSchedules.Where(x => !string.IsNullOrEmpty(x.TemplateId)).Select(x => x.TemplateId).Distinct().ToArray();

                var formTemplateIds = templateIds.Where(x => x.StartsWith("formTemplate::")).Distinct().ToArray();
                if (formTemplateIds != null && formTemplateIds.Any())
                {
                    var formTemplates = await UnitOfWork.GetRepository<FormTemplate>().FindByIds<FormTemplate>(null, formTemplateIds, nameof(GetAssetChange));
                    // Only non-global templates become documents, but file versions and form type
                    // ids below are taken from every fetched template, global ones included.
                    documentRevisions.AddRange(formTemplates.Where(x => x.IsGlobal == false).Select(x => DocumentVersion.CreateNew(x)));
                    var fileVersions = GetFormTemplateFilesInternalName(formTemplates);
                    if (fileVersions != null && fileVersions.Any())
                    {
                        fileInternalNames.AddRange(fileVersions);
                    }

                    // A global form template can still bring in its form type here, which is added
                    // only if that type is itself non-global.
                    var formTypeIds = formTemplates.Select(x => x.FormTypeId).Distinct().ToArray();
                    if (formTypeIds != null && formTypeIds.Any())
                    {
                        var formTypes = await UnitOfWork.GetRepository<FormType>().FindByIds<FormType>(null, formTypeIds, nameof(GetAssetChange));
                        documentRevisions.AddRange(formTypes.Where(x => x.IsGlobal == false).Select(x => DocumentVersion.CreateNew(x)));
                    }
                }

                var workflowTemplateIds = templateIds.Where(x => x.StartsWith("workflowTemplate::")).Distinct().ToArray();
                if (workflowTemplateIds != null && workflowTemplateIds.Any())
                {
                    var workflowTemplates = await UnitOfWork.GetRepository<WorkflowTemplate>().FindByIds<WorkflowTemplate>(null, workflowTemplateIds, nameof(GetAssetChange));
                    documentRevisions.AddRange(workflowTemplates.Where(x => x.IsGlobal == false).Select(x => DocumentVersion.CreateNew(x)));
                }
            }

            // Forms must match both one of the assets' tenants and one of the asset ids; each
            // carries its asset's metadata, and its files are gathered from the assets and these
            // forms together.
            var forms = allForms.Where(x => tenantIds.Contains(x.TenantId) && assetIds.Contains(x.Asset.Id)).ToArray();
            if (forms != null && forms.Any())
            {
                documentRevisions.AddRange(forms.Select(x => DocumentVersion.CreateNew(x, assets.FirstOrDefault(y => y.Id == x.Asset.Id)?.GetMetadata())));

                var formAssetsInternalName = GetFormFilesInternalName(assets, forms);
                if (formAssetsInternalName != null && formAssetsInternalName.Any())
                {
                    fileInternalNames.AddRange(formAssetsInternalName);
                }
            }

            // Workflows are filtered the same way as forms but add no file versions.
            var workflows = allWorkflows.Where(x => tenantIds.Contains(x.TenantId) && assetIds.Contains(x.Asset.Id)).ToArray();
            if (workflows != null && workflows.Any())
            {
                documentRevisions.AddRange(workflows.Select(x => DocumentVersion.CreateNew(x, assets.FirstOrDefault(y => y.Id == x.Asset.Id)?.GetMetadata())));
            }

            // Because every asset contributes a version above, this holds whenever the asset list
            // was non-empty, so a Change is returned in that case.
            if (documentRevisions.Any() || fileInternalNames.Any())
            {
                change = Change.CreateNew(tenantId, documentRevisions, fileInternalNames);
            }

            return change;
        }
#nullable disable
    }
}
