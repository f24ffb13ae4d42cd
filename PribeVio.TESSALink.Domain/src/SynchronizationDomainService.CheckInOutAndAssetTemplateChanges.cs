using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.WorkflowTemplates;

namespace PribeVio.TESSALink.Domain
{
    /// <summary>
    /// Provides services for processing the
    /// synchronization domain.
    /// </summary>
    public partial class SynchronizationDomainService : DomainService, ISynchronizationDomainService
    {
        #region ISynchronizationDomainService

        #region Implemented
        #region Private Scope

        #region GetAssetCheckInOutChange
        /// <summary>
        /// Returns a new change related to the indicated asset check in
        /// outs, which contains various revision changes.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="assetCheckInOuts">The asset check ins outs.</param>
        /// <param name="assets">The assets.</param>
        /// <returns></returns>
        private Change GetAssetCheckInOutChange(string tenantId,
            AssetCheckInOut[] assetCheckInOuts, Asset[] assets)
        {
            // If no asset check in out is provided
            if (assetCheckInOuts == null ||
                !assetCheckInOuts.Any())
                return null;

            // The new change
            Change newChange = null;

            #region Phase I: Build New Change and Process It

            // Set next value
            List<DocumentVersion> documentVersions =
                new List<DocumentVersion>();

            // Get a list of assigned asset identifiers
            var assetIds = assetCheckInOuts.Where(x => !string.IsNullOrEmpty(x.AssetId))
                .Select(x => x.AssetId).Distinct();

            // If there are any assets
            if (assets != null && assets.Any())
            {
                // Get all asset revisions
                var documentRevisions = assetCheckInOuts
                    .Where(x => !string.IsNullOrEmpty(x.AssetId) &&
                        assetIds.Contains(x.AssetId))
                    .Select(x => DocumentVersion.CreateNew(x,
                        assets.FirstOrDefault(y => y.Id == x.AssetId)?.GetMetadata())).ToArray();

                // Add to revisions
                if (documentRevisions != null &&
                    documentRevisions.Any())
                    documentVersions.AddRange(documentRevisions);
            }

            // If there are any documents revisions on the new change
            if (documentVersions.Any())
                // Create a new change
                newChange = Change.CreateNew(
                    tenantId: tenantId,
                    documentRevisions: documentVersions);

            #endregion Phase I: Build New Change and Process It

            // Return changes
            return newChange;
        }
        #endregion GetAssetCheckInOutChange

        #region GetAssetFilesInternalName
        /// <summary>
        /// Gets a list of all file revisions in the indicated 
        /// collection of assets.
        /// </summary>
        /// <param name="assets">The asset to search.</param>
        /// <returns></returns>
        private FileVersion[] GetAssetFilesInternalName(Asset[] assets)
        {
            // The new list
            List<FileVersion> fileVersions =
                new List<FileVersion>();

            // Add all image file revisions
            var imageFiles = assets
                .Where(x => x.Image != null &&
                    !string.IsNullOrEmpty(x.Image.InternalName))
                .Select(x => FileVersion.CreateNew(x, x.TenantId,
                    x.Image.InternalName));

            // If there are any files
            if (imageFiles != null && imageFiles.Any())
                fileVersions.AddRange(imageFiles);

            // Add all diagram file revisions
            var diagramFiles = assets
                .Where(x => x.Diagram != null &&
                    !string.IsNullOrEmpty(x.Diagram.InternalName))
                .Select(x => FileVersion.CreateNew(x, x.TenantId,
                    x.Diagram.InternalName));

            // If there are any files
            if (diagramFiles != null && diagramFiles.Any())
                fileVersions.AddRange(diagramFiles);

            // Add all attachment file revisions
            var attachmentFiles = assets
                .Where(x => x.Attachments != null &&
                    x.Attachments.Any())
                .SelectMany(asset => asset.Attachments.Where(y =>
                        !string.IsNullOrEmpty(y.AttachmentLabelId) &&
                        !string.IsNullOrEmpty(y.InternalName))
                    .Select(attachment => FileVersion.CreateNew(asset,
                        string.IsNullOrEmpty(attachment.TenantId) ?
                            asset.TenantId : attachment.TenantId,
                        attachment.InternalName)));

            // If there are any files
            if (attachmentFiles != null && attachmentFiles.Any())
                fileVersions.AddRange(attachmentFiles);

            // Return result
            return fileVersions.ToArray();
        }
        #endregion GetAssetFilesInternalName

        #region GetAssetTemplateChange
        /// <summary>
        /// Returns a new change related to the indicated asset template,
        /// which contains various revision changes.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="assetTemplates">The asset templates.</param>
        /// <returns></returns>
        private async Task<Change> GetAssetTemplateChange(string tenantId,
            AssetTemplate[] assetTemplates)
        {
            // If no asset template is provided
            if (assetTemplates == null ||
                !assetTemplates.Any())
                return null;

            // The new change
            Change newChange = null;

            #region Phase I: Build New Change and Process It

            // Set next value
            List<DocumentVersion> documentVersions =
                new List<DocumentVersion>();

            // Set next value
            List<FileVersion> fileVersions =
                new List<FileVersion>();

            // Add all revisions
            var assetTemplateRevisions = assetTemplates
                .Select(x => DocumentVersion.CreateNew(x, null));
            // Every asset template always yields a document version, even with no files,
            // attachments or schedules, so a non-empty input always produces a non-null change;
            // the null second argument means no metadata is attached, unlike check-in/out records
            // which carry their asset metadata.
            documentVersions.AddRange(assetTemplateRevisions);

            // Add all file revisions
            var assetTemplateFileRevisions = GetAssetTemplateFilesInternalName(
                assetTemplates);
            // File versions come from a helper that may return null or an empty array; only a
            // non-empty result is added, so templates without files contribute documents alone.
            if (assetTemplateFileRevisions != null &&
                assetTemplateFileRevisions.Any())
                fileVersions.AddRange(assetTemplateFileRevisions);

            // Add all schedules attachment label revision
            var templateAttachments = assetTemplates
                .Where(x => x.Attachments != null && 
                    x.Attachments.Any()).SelectMany(x => x.Attachments).ToArray();
            // Attachments from all templates are flattened first so that a label shared by several
            // templates is fetched once; duplicate label identifiers are removed by Distinct
            // before the lookup, e.g. three attachments pointing at two labels give two
            // identifiers.
            if (templateAttachments != null &&
                templateAttachments.Any())
            {
                // Get a lits of valid attachment label identifiers
                var attachmentLabelIds = templateAttachments
                    .Where(x => x != null && 
                        !string.IsNullOrEmpty(x.AttachmentLabelId))
                    .Select(x => x.AttachmentLabelId).Distinct().ToArray();

                // If there are any attachment labels to check
                if (attachmentLabelIds != null &&
                    attachmentLabelIds.Any())
                {
                    // Get attachment labels
                    var attachmentLabels = await UnitOfWork.GetRepository<AttachmentLabel>()
                        .FindByIds(null, attachmentLabelIds, "GetAssetTemplateChange");

                    // If there are any attachment labels to add
                    if (attachmentLabels != null &&
                        attachmentLabels.Any())
                        documentVersions.AddRange(attachmentLabels
                            .Where(x => x.IsGlobal == false)
                            .Select(x => DocumentVersion.CreateNew(x, null)));
                }
            }

            // Add all schedules revision
            var schedules = assetTemplates
                .Where(x => x.Schedules != null && 
                    x.Schedules.Any()).SelectMany(x => x.Schedules).ToArray();
            // Schedules across all templates are flattened, and their template identifiers are
            // then split by prefix; an identifier starting with neither "formTemplate::" nor
            // "workflowTemplate::" is silently ignored, and the prefix match is case-sensitive.
            if (schedules != null &&
                schedules.Any())
            {
                // Get a lits of valid template identifiers
                var templateIds = schedules
                    .Where(x => !string.IsNullOrEmpty(x.TemplateId))
                    .Select(x => x.TemplateId).Distinct().ToArray();

                // Get a lits of valid form template identifiers
                var formTemplatesIds = templateIds
                    .Where(x => x.StartsWith("formTemplate::"))
                    .Distinct().ToArray();

                // If there are any form templates to check
                if (formTemplatesIds != null &&
                    formTemplatesIds.Any())
                {
                    // Get form templates
                    var formTemplates = await UnitOfWork.GetRepository<FormTemplate>()
                        .FindByIds(null, formTemplatesIds, "GetAssetTemplateChange");

                    // Add all schedules template revisions
                    documentVersions.AddRange(formTemplates
                        .Where(x => x.IsGlobal == false)
                        .Select(x => DocumentVersion.CreateNew(x, null)));

                    // Add all schedules template file revisions
                    var formTemplateFileRevisions = GetFormTemplateFilesInternalName(
                        formTemplates);
                    // Form template files are added to the same file list as asset template files,
                    // so one change carries every file a client needs to render the scheduled
                    // forms.
                    if (formTemplateFileRevisions != null &&
                        formTemplateFileRevisions.Any())
                        fileVersions.AddRange(formTemplateFileRevisions);

                    // Get a list of other form types that need to be updated when form template gets updated
                    var otherFormTypeIds = formTemplates
                        .Select(x => x.FormTypeId).Distinct().ToArray(); 
                    // A form template change also requires its form type to be resent, since the
                    // client needs the type to interpret the template; identifiers are distinct,
                    // so several templates sharing one form type trigger a single lookup, and only
                    // non-global form types are added, matching the rule applied to labels and
                    // templates.
                    if (otherFormTypeIds != null && otherFormTypeIds.Any())
                    {
                        // Get form types
                        var formTypes = await UnitOfWork.GetRepository<FormType>()
                            .FindByIds(null, otherFormTypeIds, "GetAssetTemplateChange");

                        // Add all schedules form type revisions
                        documentVersions.AddRange(formTypes
                            .Where(x => x.IsGlobal == false)
                            .Select(x => DocumentVersion.CreateNew(x, null)));
                    }
                }

                // Get a lits of valid workflow template identifiers
                var workflowTemplatesIds = templateIds
                    .Where(x => x.StartsWith("workflowTemplate::"))
                    .Distinct().ToArray();

                // If there are any workflow templates to check
                if (workflowTemplatesIds != null &&
                    workflowTemplatesIds.Any())
                {
                    // Get workflow templates
                    var workflowTemplates = await UnitOfWork.GetRepository<WorkflowTemplate>()
                        .FindByIds(null, workflowTemplatesIds, "GetAssetTemplateChange");

                    // Add all schedules template revisions
                    documentVersions.AddRange(workflowTemplates
                        .Where(x => x.IsGlobal == false)
                        .Select(x => DocumentVersion.CreateNew(x, null)));
                }

            }

            // If there are any documents revisions or file revisions on the new change
            if (documentVersions.Any() || fileVersions.Any())
                // Create a new change
                newChange = Change.CreateNew(
                    tenantId: tenantId,
                    documentVersions: documentVersions,
                    fileInternalNames: fileVersions);

            #endregion Phase I: Build New Change and Process It

            // Return changes
            return newChange;
        }
        #endregion GetAssetTemplateChange
        #endregion Private Scope
        #endregion Implemented
        #endregion ISynchronizationDomainService
    }
}
