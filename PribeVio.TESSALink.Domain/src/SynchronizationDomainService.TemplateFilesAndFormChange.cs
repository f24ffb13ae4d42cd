/*
 * Turns asset templates, eco circles and forms into the document versions and file versions that
 * synchronization works with. Asset templates yield file versions for their images, diagrams and
 * labeled attachments. Eco circles yield document versions for their assets, the related tenants
 * and the circles themselves. Forms are packed into a single Change for a tenant that holds form
 * documents with asset metadata, form files, non-global attachment labels and non-global form
 * types.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Tenants;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public partial class SynchronizationDomainService : DomainService, ISynchronizationDomainService
    {
        #region Private Methods...

        /// <summary>
        /// Collects file versions in three passes: images, then diagrams, then attachments. A
        /// template with an image, a diagram and two attachments that each have both a label id and
        /// an internal name gives four entries.
        /// </summary>
        private FileVersion[] GetAssetTemplateFilesInternalName(AssetTemplate[] assetTemplates)
        {
            List<FileVersion> files = new List<FileVersion>();

            IEnumerable<FileVersion> assetTemplateImagesInternalName = assetTemplates
                .Where(x => x.Image != null && !string.IsNullOrEmpty(x.Image.InternalName))
                .Select(x => FileVersion.CreateNew(x, x.TenantId, x.Image.InternalName));

            // The Where/Select sequence is deferred, so Any runs the filter once and AddRange runs
            // it again.
            if (assetTemplateImagesInternalName != null && assetTemplateImagesInternalName.Any())
            {
                files.AddRange(assetTemplateImagesInternalName);
            }

            IEnumerable<FileVersion> assetTemplateDiagramsInternalName = assetTemplates
                .Where(x => x.Diagram != null && !string.IsNullOrEmpty(x.Diagram.InternalName))
                .Select(x => FileVersion.CreateNew(x, x.TenantId, x.Diagram.InternalName));

            if (assetTemplateDiagramsInternalName != null && assetTemplateDiagramsInternalName.Any())
            {
                files.AddRange(assetTemplateDiagramsInternalName);
            }

            // Attachments need both a label id and an internal name; one with no tenant id of its
            // own takes the template's tenant.
            IEnumerable<FileVersion> assetTemplateAttachmentsInternalName = assetTemplates
                .Where(x => x.Attachments != null && x.Attachments.Any())
                .SelectMany(x => x.Attachments.Where(y => !string.IsNullOrEmpty(y.AttachmentLabelId) && !string.IsNullOrEmpty(y.InternalName)).Select(z => FileVersion.CreateNew(x, string.IsNullOrEmpty(z.TenantId) ? x.TenantId : z.TenantId, z.InternalName)));

            if (assetTemplateAttachmentsInternalName != null && assetTemplateAttachmentsInternalName.Any())
            {
                files.AddRange(assetTemplateAttachmentsInternalName);
            }

            return files.ToArray();
        }

        /// <summary>
        /// The result is ordered as assets, then tenants, then the circles. Asset ids are flattened
        /// across circles without removing duplicates.
        /// </summary>
        private async Task<DocumentVersion[]> GetEcoCircleDocuments(params EcoCircle[] ecoCircles)
        {
            string[] assetIds = ecoCircles.SelectMany(n => n.AssetIds).ToArray();

            Asset[] assets = await this.UnitOfWork.GetRepository<Asset>().FindByIds(Tenant.Any, assetIds, "GetEcoCircleDocuments");

            List<DocumentVersion> documentRevisions = assets.Select(x => DocumentVersion.CreateNew(x)).ToList();

            // Asset tenant A with owner B, in a circle of tenant A associated with C, gives the
            // tenant ids A, B and C.
            string[] tenantIds = assets.Select(x => x.TenantId)
                .Union(assets.Select(x => x.OwnerId))
                .Union(ecoCircles.Select(x => x.TenantId))
                .Union(ecoCircles.SelectMany(x => x.TenantAssociations.Select(y => y.TenantId)))
                .Distinct().ToArray();

            Tenant[] tenants = await this.UnitOfWork.GetRepository<Tenant>().FindByIds(Tenant.Any, tenantIds, "GetEcoCircleDocuments");

            // Tenants are optional in the result; assets and circles are added either way.
            if (tenants != null && tenants.Any())
            {
                documentRevisions.AddRange(tenants.Select(x => DocumentVersion.CreateNew(x)));
            }

            documentRevisions.AddRange(ecoCircles.Select(x => DocumentVersion.CreateNew(x)));

            return documentRevisions.ToArray();
        }

        /// <summary>
        /// Returns null when there are no forms, or when nothing at all was collected for them.
        /// </summary>
        private async Task<Change> GetFormChange(string tenantId, FormType[] allFormTypes, params Form[] forms)
        {
            if (forms == null || !forms.Any())
            {
                return null;
            }

            Change change = null;
            List<DocumentVersion> documentRevisions = new List<DocumentVersion>();
            List<FileVersion> fileInternalNames = new List<FileVersion>();

            // A form without an Asset or asset id is left out of the asset lookup.
            IEnumerable<string> assetIds = forms.Where(x => !string.IsNullOrEmpty(x.Asset?.Id))
                .Select(x => x.Asset.Id).Distinct();

            // assetIds is deferred; ToArray evaluates it here, and it is evaluated again for each
            // Contains below.
            Asset[] assets = await this.UnitOfWork.GetRepository<Asset>().FindByIds(Tenant.Any, assetIds.ToArray(), "GetFormChange");

            if (assets != null && assets.Any())
            {
                // Only forms with an asset id get a document version, and only when at least one
                // asset was found. A form whose asset is not among the fetched ones still gets
                // one, with null metadata through the ?. operator.
                IEnumerable<DocumentVersion> assetDocumentRevisions = forms
                    .Where(x => !string.IsNullOrEmpty(x.Asset?.Id) && assetIds.Contains(x.Asset.Id))
                    .Select(x => DocumentVersion.CreateNew(x, assets.FirstOrDefault(y => y.Id == x.Asset.Id)?.GetMetadata()));

                if (assetDocumentRevisions != null && assetDocumentRevisions.Any())
                {
                    documentRevisions.AddRange(assetDocumentRevisions);
                }
            }

            // Called with the fetched assets even when that array is empty or null.
            FileVersion[] formFilesInternalName = GetFormFilesInternalName(assets, forms);

            if (formFilesInternalName != null && formFilesInternalName.Any())
            {
                fileInternalNames.AddRange(formFilesInternalName);
            }

            Attachment[] attachments = forms.Where(x => x.Attachments != null && x.Attachments.Any())
                .SelectMany(x => x.Attachments).ToArray();

            if (attachments != null && attachments.Any())
            {
                // Null attachment entries and ones without a label are skipped; labels are fetched
                // once per distinct id.
                string[] attachmentLabelIds = attachments.Where(x => x != null && !string.IsNullOrEmpty(x.AttachmentLabelId))
                        .Select(x => x.AttachmentLabelId).Distinct().ToArray();

                if (attachmentLabelIds != null && attachmentLabelIds.Any())
                {
                    AttachmentLabel[] attachmentLabels = await this.UnitOfWork.GetRepository<AttachmentLabel>().FindByIds(null, attachmentLabelIds, "GetFormChange");

                    if (attachmentLabels != null && attachmentLabels.Any())
                    {
                        // Global attachment labels are left out of the change.
                        documentRevisions.AddRange
                        (
                            attachmentLabels
                                .Where(x=>!x.IsGlobal)
                                .Select(x => DocumentVersion.CreateNew(x))
                        );
                    }
                }
            }

            // A form type is included only when some form uses it and it is not global;
            // allFormTypes must not be null.
            documentRevisions.AddRange(allFormTypes.Where(x => forms.Any(n => n.FormTypeId == x.Id) && !x.IsGlobal).Select(x => DocumentVersion.CreateNew(x)));

            // A change is created only when it carries at least one document or file.
            if (documentRevisions.Any() || fileInternalNames.Any())
            {
                change = Change.CreateNew(tenantId, documentRevisions, fileInternalNames);
            }

            return change;
        }

        #endregion
    }
}
