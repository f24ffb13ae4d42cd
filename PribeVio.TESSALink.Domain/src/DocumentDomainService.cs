/*
 * Manages documents and their revisions per tenant through the base repository, and pushes a
 * published revision's attachment out to the asset templates it references and, optionally, to
 * assets with matching part numbers. Create and update reject a document whose current revision
 * repeats another's trimmed, case-insensitive attachment name and revision number. Publish merges
 * the incoming data into the stored document and saves it. It then replaces or appends the
 * attachment in each linked template, keyed by document id, and saves that template before
 * touching its assets. Listing and search both return the most recent current status date first.
 */
namespace PribeVio.TESSALink.Domain
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using System.Threading.Tasks;
	using PribeVio.Ignite;
	using PribeVio.Ignite.Domain.Files;
	using PribeVio.Ignite.Search;
	using PribeVio.Ignite.Sorting;
	using PribeVio.TESSALink.Model.AssetTemplates;
	using PribeVio.TESSALink.Model.Assets;
	using PribeVio.TESSALink.Model.Documents;

	public class DocumentDomainService : DomainService<Document>, IDocumentDomainService
	{
		/// <summary>
		/// These collaborators serve publishing: templates and assets receive the attachment, and
		/// the file service checks for and copies stored files.
		/// </summary>
		private readonly IAssetDomainService _assetDomainService;
		private readonly IAssetTemplateDomainService _assetTemplateDomainService;
		private readonly IFileDomainService _fileDomainService;

		public DocumentDomainService(IApplicationContext applicationContext, IAssetTemplateDomainService assetTemplateDomainService, IAssetDomainService assetDomainService, IFileDomainService fileDomainService) : base(applicationContext)
		{
			// Each collaborator is required; a null argument fails construction with a
			// TESSALinkException carrying that name.
			this._assetTemplateDomainService = assetTemplateDomainService ?? throw new TESSALinkException("assetTemplateDomainService");
			this._assetDomainService = assetDomainService ?? throw new TESSALinkException("assetDomainService");
			this._fileDomainService = fileDomainService ?? throw new TESSALinkException("FileDomainService");
		}

		public async Task<IDocument> ChangeCurrentRevision(string tenantId, string id, DocumentRevision currentRevision)
		{
			// Overwrites the current revision and saves it; unlike CreateNew and Update, no
			// duplicate check runs here.
			var existingDocument = await base.Repository.FindById(tenantId, id, nameof(ChangeCurrentRevision));

			existingDocument.CurrentRevision = currentRevision;

			await base.Repository.Update(tenantId, id, existingDocument, "ChangeCurrentRevision");

			return existingDocument;
		}

		public async Task<IDocument> CreateNew(string tenantId, IDocument document)
		{
			// Names and numbers are compared lower-cased and trimmed, so "Manual.pdf " revision
			// "A" collides with an existing "manual.pdf" revision "a".
			if (await base.Repository.Exists(tenantId, x => x.CurrentRevision.Attachment.Name.ToLower().Trim() == document.CurrentRevision.Attachment.Name.ToLower().Trim() && x.CurrentRevision.Number.ToLower().Trim() == document.CurrentRevision.Number.ToLower().Trim()))
			{
				throw new TESSALinkException($"Document {document.CurrentRevision.Attachment.Name} revision {document.CurrentRevision.Number} already exists");
			}

			// The persisted and returned object is the one built by the factory, not the argument.
			var newDocument = Document.CreateNew(tenantId, document);
			await base.Repository.Add(tenantId, newDocument, nameof(CreateNew));

			return newDocument;
		}

		public async Task<IDocument[]> GetAll(string tenantId)
		{
			return await base.Repository.GetAll(tenantId, this.GetSortCriteria(), nameof(GetAll));
		}

		public async Task<IAssetTemplate[]> GetAssetTemplates(string tenantId, string id, string revisionId)
		{
			// An empty array comes back when the selected revision has no template ids, or when
			// revisionId matches no revision.
			List<IAssetTemplate> assetTempates = new List<IAssetTemplate>();

			var document = await this.GetById(tenantId, id);

			// A null or empty revisionId selects the current revision; otherwise the revision is
			// looked up by id in Revisions.
			if (string.IsNullOrEmpty(revisionId))
			{
				if (document.CurrentRevision.AssetTemplateIds == null || document.CurrentRevision.AssetTemplateIds.Length == 0)
				{
					return assetTempates.ToArray();
				}

				var arrayOfTemplates = await _assetTemplateDomainService.GetByIds(tenantId, document.CurrentRevision.AssetTemplateIds);

				assetTempates = arrayOfTemplates.ToList();
			}
			else
			{
				// SingleOrDefault yields null when no revision has this id and throws if more than
				// one does.
				var revision = document.Revisions.SingleOrDefault(n => n.Id == revisionId);

				if (revision == null)
				{
					return assetTempates.ToArray();
				}

				if (revision.AssetTemplateIds == null || revision.AssetTemplateIds.Length == 0)
				{
					return assetTempates.ToArray();
				}

				var arrayOfTemplates = await _assetTemplateDomainService.GetByIds(tenantId, revision.AssetTemplateIds);

				assetTempates = arrayOfTemplates.ToList();
			}

			return assetTempates.ToArray();
		}

		public async Task<IDocument> GetById(string tenantId, string id)
		{
			return await base.Repository.FindById(tenantId, id, nameof(GetById));
		}

		public async Task<IDocument> Publish(string tenantId, string id, bool updateAssets, IDocument document)
		{
			var existingDocument = await base.Repository.FindById(tenantId, id, nameof(Publish));

			// Update returns the merged document, and this reassigned instance is the one saved
			// and then applied to templates.
			existingDocument = existingDocument.Update(document);

			await base.Repository.Update(tenantId, id, existingDocument, nameof(Publish));

			document.CurrentRevision.Attachment.DocumentId = existingDocument.Id;
			document.CurrentRevision.Attachment.RevisionNumber = existingDocument.CurrentRevision.Number;

			// Templates and assets change only after the document is saved; updateAssets decides
			// whether assets of each template's part number also receive the attachment.
			await this.ApplyDocumentToAssetTemplate(tenantId, updateAssets, existingDocument);

			return existingDocument;
		}

		public async Task RemoveById(string tenantId, string id)
		{
			var existingDocument = await base.Repository.FindById(tenantId, id, nameof(RemoveById));

			// A document is removable only if neither its current revision nor any entry in
			// Revisions is Published.
			if (existingDocument.CurrentRevision.Status == DocumentRevisionStatusType.Published || existingDocument.Revisions.Any(n => n.Status == DocumentRevisionStatusType.Published))
			{
				throw new TESSALinkException($"Document {existingDocument.CurrentRevision.Attachment.Name} cannot be removed. There are pusblished revisions");
			}

			await base.Repository.Remove(tenantId, existingDocument.Id, nameof(RemoveById));
		}

		public async Task<IDocument[]> Search(string tenantId, ISearchCriteria<Document> searchCriteria)
		{
			// The caller's criteria become a single filter expression, while paging comes from the
			// same criteria object.
			var criteria = new SearchCriteriaExpressionBuilder<Document>()
				.AddSearchCriteria(searchCriteria)
				.Build();

			var documents = await base.Repository.Find(tenantId, criteria, this.GetSortCriteria(), searchCriteria.PageSize, searchCriteria.PageNumber, "Search");

			return documents;
		}

		public async Task<IDocument> Update(string tenantId, string id, IDocument document)
		{
			// Same name and revision rule as CreateNew, but the repository also receives the id of
			// the document being updated.
			if (await base.Repository.CheckForDuplicates(tenantId, id, x => x.CurrentRevision.Attachment.Name.ToLower().Trim() == document.CurrentRevision.Attachment.Name.ToLower().Trim() && x.CurrentRevision.Number.ToLower().Trim() == document.CurrentRevision.Number.ToLower().Trim(), nameof(Update)))
			{
				throw new TESSALinkException($"Document {document.CurrentRevision.Attachment.Name} revision {document.CurrentRevision.Number} already exists");
			}

			var existingDocument = await base.Repository.FindById(tenantId, id, nameof(Update));

			// The stored document is loaded only after the duplicate check passes, so a rejected
			// update reads nothing.
			existingDocument = existingDocument.Update(document);

			await base.Repository.Update(tenantId, id, existingDocument, nameof(Update));

			return existingDocument;
		}

		private async Task ApplyDocumentToAssets(string tenantId, Document existingDocument, AssetTemplate assetTemplate)
		{
			// Assets match when the caller's tenant is their tenant or owner and their part number
			// equals the template's.
			var assets = await _assetDomainService.Search(
				tenantId,
				n => (n.TenantId == tenantId || n.OwnerId == tenantId) && n.PartNumber == assetTemplate.PartNumber,
				false,
				true,
				true
				);

			foreach (var asset in assets)
			{
				var attachments = asset.Attachments.ToList();
				// The index comes from the original array, and the list copy keeps the same order,
				// so it addresses the same slot; only the first attachment with this DocumentId is
				// replaced.
				var documentIndex = Array.FindIndex(asset.Attachments, n => n.DocumentId == existingDocument.Id);

				// An existing attachment for this document is overwritten in place; otherwise the
				// attachment is appended.
				if (documentIndex >= 0)
				{
					attachments[documentIndex] = existingDocument.CurrentRevision.Attachment;
					((Asset)asset).SetAttachments(attachments.ToArray());
				}
				else
				{
					attachments.Add(existingDocument.CurrentRevision.Attachment);
					((Asset)asset).SetAttachments(attachments.ToArray());
				}

				// Each asset is saved separately, so a failure part way leaves the earlier assets
				// already updated.
				await _assetDomainService.Update(tenantId, asset.Id, asset, false, true, true);
			}
		}

		private async Task ApplyDocumentToAssetTemplate(string tenantId, bool updateAssets, Document existingDocument)
		{
			// The templates come from the current revision of the document as it was just saved.
			var retVal = await _assetTemplateDomainService.GetByIds(tenantId, existingDocument.CurrentRevision.AssetTemplateIds);

			foreach (var assetTemplate in retVal)
			{
				var attachments = assetTemplate.Attachments.ToList();
				var documentIndex = Array.FindIndex(assetTemplate.Attachments, n => n.DocumentId == existingDocument.Id);

				if (documentIndex >= 0)
				{
					attachments[documentIndex] = existingDocument.CurrentRevision.Attachment;

					// Templates with an empty TenantId receive a copied attachment instead of the
					// document's own instance.
					if (string.IsNullOrEmpty(assetTemplate.TenantId))
					{
						var copiedAttachment = await this.CopyAttachment(tenantId, assetTemplate.TenantId, assetTemplate.Id, attachments[documentIndex]);
						// If the source file is missing, CopyAttachment returns null and the
						// template keeps the attachment it already had at that slot.
						attachments[documentIndex] = copiedAttachment ?? assetTemplate.Attachments[documentIndex];
					}

					((AssetTemplate)assetTemplate).SetAttachments(attachments.ToArray());
				}
				else
				{
					if (string.IsNullOrEmpty(assetTemplate.TenantId))
					{
						// When no copy can be made, nothing is appended, but the template is still
						// saved below.
						Attachment retAttachment = await this.CopyAttachment(tenantId, assetTemplate.TenantId, assetTemplate.Id, existingDocument.CurrentRevision.Attachment);
						if (retAttachment != null)
						{
							attachments.Add(retAttachment);
						}
					}
					else
					{
						attachments.Add(existingDocument.CurrentRevision.Attachment);
					}

					((AssetTemplate)assetTemplate).SetAttachments(attachments.ToArray());
				}

				// The template is saved under its own TenantId, not the caller's tenant.
				await _assetTemplateDomainService.Update(assetTemplate.TenantId, assetTemplate.Id, assetTemplate);

				if (updateAssets)
				{
					await this.ApplyDocumentToAssets(tenantId, existingDocument, (AssetTemplate)assetTemplate);
				}
			}
		}

		/// <summary>
		/// Returns null when the attachment names a file that does not exist in the source tenant,
		/// so the caller must not store it. Without an InternalName, the attachment is
		/// returned unchanged.
		/// </summary>
		private async Task<Attachment> CopyAttachment(string sourceTenantId, string targetTenantId, string documentId, Attachment attachment)
		{
			// The file check and any copy read from sourceTenantId; documentId is passed through
			// to CopyFile unchanged.
			if (attachment != null && attachment.InternalName != null)
			{
				if (!await _fileDomainService.Exists(sourceTenantId, attachment.InternalName))
				{
					return null;
				}
				else
				{
					var newAttachment = new Attachment
					{
						AttachmentLabelId = attachment.AttachmentLabelId,
						ContentType = attachment.ContentType,
						Description = attachment.Description,
						EffectiveDate = attachment.EffectiveDate,
						InternalName = attachment.InternalName,
						Name = attachment.Name,
						RevisionNumber = attachment.RevisionNumber,
						DocumentId = attachment.DocumentId,
					};

					// Only an attachment without a revision number gets a new file; with
					// RevisionNumber "2", the copy keeps the original InternalName.
					if (string.IsNullOrEmpty(newAttachment.RevisionNumber))
					{
						newAttachment.InternalName = await _fileDomainService.CopyFile(sourceTenantId, targetTenantId, documentId, newAttachment.InternalName);
					}

					return newAttachment;
				}
			}

			// A null attachment, or one without InternalName, is returned as the same instance.
			return attachment;
		}

		private ISortingCriteria<Document> GetSortCriteria()
		{
			var retVal = SortingCriteria<Document>.CreateNew();
			// A single descending key, so the most recently changed current revision sorts first.
			retVal.AddSortingCriteriaItem(SortingType.OrderByDescending, n => n.CurrentRevision.CurrentStatusDate);

			return retVal;
		}
	}
}
