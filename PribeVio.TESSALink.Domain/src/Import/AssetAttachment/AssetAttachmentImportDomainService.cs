/*
 * Imports attachments onto existing assets from a spreadsheet and a set of files. VerifyImport
 * loads the data stream and the zip entries, drops blank rows and looks up every listed asset
 * number and all attachment labels once. For each distinct number it gathers the attachments of
 * all rows with that number, checks them and publishes their files; it then returns the rows as
 * Added or Excluded with messages. Import is run straight after verification when requested and
 * there are no messages. Import appends the gathered attachments to each asset and saves it; both
 * steps find assets through SearchAsset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AttachmentLabels;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Domain.Import.AssetAttachment
{
    public class
        AssetAttachmentImportDomainService : ImportDomainService<AssetAttachmentImport>,
        IAssetAttachmentImportDomainService
    {
        private readonly IImportRepository<AssetAttachmentImport> _assetAttachmentImportRepository;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;
        private readonly IFileDomainService _fileDomainService;

        public AssetAttachmentImportDomainService(IImportRepository<AssetAttachmentImport> assetAttachmentImportRepository,
            IApplicationContext applicationContext, IFileDomainService fileDomainService, ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode)
            : base(applicationContext, fileDomainService, currentUser, domainServiceProxy, applicationMode)

        {
            // The file service used for publishing comes from the proxy for the current
            // application mode, not from the constructor parameter, which goes only to the base
            // class.
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
            _attachmentLabelDomainService = domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>();

            _fileDomainService =
                domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode);

            // A missing repository fails construction at once with TESSALinkException, rather than
            // failing at the first read.
            _assetAttachmentImportRepository = assetAttachmentImportRepository ??
                                               throw new TESSALinkException(nameof(assetAttachmentImportRepository));
        }

        #region IAssetAttachmentDomainService Members

        /// <summary>
        /// The stream is given to the repository as state rather than as an argument, so it must be
        /// assigned before GetAll reads it.
        /// </summary>
        public override async Task<AssetAttachmentImport[]> GetAll(System.IO.Stream stream)
        {
            _assetAttachmentImportRepository.FileStream = stream;

            return await _assetAttachmentImportRepository.GetAll(nameof(GetAll));
        }

        /// <summary>
        /// Expects the Added rows of a verification: each has Attachments filled and an asset
        /// number found by SearchAsset, which the lookup below relies on.
        /// </summary>
        public override async Task<ImportResult<AssetAttachmentImport>> Import(string tenantId, ImportResult<AssetAttachmentImport> imports)
        {
            var addedAttachments = new List<AssetAttachmentImport>();
            var processStart = DateTime.UtcNow;

            IAsset[] existentAssets = await SearchAsset(imports.Added.Select(n => n.Number).ToArray(), tenantId);

            foreach (AssetAttachmentImport asset in imports.Added)
            {
                asset.SetModifiedDate(DateTime.UtcNow);

                var existingAsset = existentAssets.FirstOrDefault(c => c.Number.Equals(asset.Number));

                // Existing attachments are kept and the new ones are appended; an asset with 2
                // attachments and a row with 3 ends with 5.
                var attachments = existingAsset.Attachments.ToList();
                attachments.AddRange(asset.Attachments);

                ((Asset)existingAsset).SetAttachments(attachments.ToArray());

                await _assetDomainService.Update(tenantId, ((Asset)existingAsset).Id, existingAsset, false, true, true);
                addedAttachments.Add(asset);
            }

            var importResult = new ImportResult<AssetAttachmentImport>
            {
                Added = addedAttachments.ToArray(),
                Excluded = imports.Excluded.ToArray(),
                ImportResultType = ImportResultType.Import
            };

            if (importResult.ErrorMessages != null && importResult.ErrorMessages.Any())
            {
                // Records the number of messages, the excluded count, the total rows handled
                // (added plus excluded) and the start time.
                this.TrackDataValidationEvent(tenantId, "Asset Template - Data Import", importResult.ErrorMessages.Length,
                    importResult.ExcludedCount, importResult.AddedCount + importResult.ExcludedCount, processStart);
            }

            return importResult;
        }


        public override async Task<ImportResult<AssetAttachmentImport>> VerifyImport(string tenantId, object importFile, bool importAfterVerify = false, bool isZipFile = false)
        {
            System.IO.Stream stream = null;
            var attachments = new List<System.IO.Compression.ZipArchiveEntry>();
            var processStart = DateTime.UtcNow;

            // LoadFiles fills both the data stream and the list of zip entries through the ref
            // arguments.
            this.LoadFiles(importFile, ref stream, ref attachments, "assetattachment", isZipFile);

            // With no entries there is nothing to match file names against, so an error result is
            // returned instead of throwing.
            if (attachments == null || !attachments.Any())
            {
                return this.SetLoadingErrorMessages(new TESSALinkException("No attachment to import"));
            }

            AssetAttachmentImport[] assetAttachments;

            // Failures while reading rows are returned as a loading error result rather than
            // propagated.
            try
            {
                assetAttachments = await GetAll(stream);
            }
            catch (Exception ex)
            {
                return this.SetLoadingErrorMessages(ex);
            }

            if (assetAttachments == null || assetAttachments.Length == 0)
            {
                return this.SetLoadingErrorMessages(new TESSALinkException("No data to import"));
            }

            // Keeps a row only if it has a number, an attachment name or a label name, so fully
            // blank rows disappear before numbering.
            assetAttachments = RemoveGhostAssetAttachment(assetAttachments);



            var errorMessages = new List<string>();
            // Holds the asset numbers already handled. The first row of a number gathers the
            // attachments of every row with that number, so later rows with it are skipped and
            // land in neither Added nor Excluded: rows A, A, B give one entry for A with two
            // attachments.
            var iteratedTemplates = new List<string>();

            var newAttachments = new List<AssetAttachmentImport>();
            var excludedAttachments = new List<AssetAttachmentImport>();

            // One search covers every number in the file, duplicates included, instead of one
            // query per row.
            IAsset[] existentAssets = await SearchAsset(assetAttachments.Select(n => n.Number).ToArray(), tenantId);
            IAttachmentLabel[] allAttachmentLabels = await _attachmentLabelDomainService.GetAll(tenantId);

            // Row numbers are 1-based positions after blank rows are removed, so they can differ
            // from the line in the source sheet.
            var row = 0;

            foreach (AssetAttachmentImport assetAttachment in assetAttachments)
            {
                row++;
                var hasError = false;

                // Checked before the duplicate test, so each row without a number is excluded and
                // gets its own message.
                if (string.IsNullOrEmpty(assetAttachment.Number))
                {
                    excludedAttachments.Add(assetAttachment);
                    errorMessages.Add($"Asset Number on row '{row}' is required.");

                    continue;
                }

                if (iteratedTemplates.Any(x => x == assetAttachment.Number))
                {
                    continue;
                }

                iteratedTemplates.Add(assetAttachment.Number);

                // validate if the asset number exists.
                if (!existentAssets.Any(x => x.Number == assetAttachment.Number))
                {
                    excludedAttachments.Add(assetAttachment);
                    errorMessages.Add($"Asset '{assetAttachment.Number}' on row '{row}' not exists.");

                    continue;
                }

                // The tenant of the matched asset is kept on the row because CheckAttachments
                // publishes files under it.
                assetAttachment.TenantId = existentAssets.Where(x => x.Number.Equals(assetAttachment.Number))
                    .FirstOrDefault().TenantId;

                hasError = await CheckAttachments(assetAttachment, assetAttachments, allAttachmentLabels, attachments, errorMessages, hasError, row);

                if (hasError)
                {
                    excludedAttachments.Add(assetAttachment);
                }
                else
                {
                    newAttachments.Add(assetAttachment);
                }
            }

            var importResult = new ImportResult<AssetAttachmentImport>
            {
                Added = newAttachments.ToArray(),
                Excluded = excludedAttachments.ToArray(),
                ErrorMessages = errorMessages.ToArray(),
                ImportResultType = ImportResultType.Verify
            };

            // Any single message, on any row, blocks the whole import; the verify result is then
            // returned for review.
            if (importAfterVerify && importResult.ErrorMessages.Length == 0)
            {
                return await Import(tenantId, importResult);
            }

            if (importResult.ErrorMessages != null && importResult.ErrorMessages.Any())
            {
                this.TrackDataValidationEvent(tenantId, "Asset Template - Data Import Verification", importResult.ErrorMessages.Length,
                    importResult.ExcludedCount, importResult.AddedCount + importResult.ExcludedCount, processStart);
            }

            return importResult;
        }

        /// <summary>
        /// The &amp;&amp; binds tighter than ||, so the last two conditions form one test: a label
        /// object with a non-empty name.
        /// </summary>
        private static AssetAttachmentImport[] RemoveGhostAssetAttachment(AssetAttachmentImport[] assetAttachmentImport)
        {
            return assetAttachmentImport
                .Where(x => !string.IsNullOrEmpty(x.Number) ||
                    (x.Attachment != null && !string.IsNullOrEmpty(x.Attachment?.Name)) ||
                    x.Attachment?.AttachmentLabel != null &&
                    !string.IsNullOrEmpty(x.Attachment?.AttachmentLabel?.Name))
                .ToArray();
        }

        /// <summary>
        /// Builds and validates the attachment list for one asset number and publishes each file
        /// when no error has been seen. It returns the accumulated error flag, starting from
        /// hasError, and appends every problem to errorMessages.
        /// </summary>
        private async Task<bool> CheckAttachments(AssetAttachmentImport assetAttachment,
            AssetAttachmentImport[] assetAttachments, IAttachmentLabel[] allAttachmentLabels,
            List<System.IO.Compression.ZipArchiveEntry> attachments, List<string> errorMessages, bool hasError, int row)
        {
            var error = hasError;

            try
            {
                // Each attachment gets an internal name of a new GUID plus the original extension,
                // e.g. "report.PDF" becomes "<guid>.PDF". The label is carried by name with an
                // empty id until it is resolved below.
                assetAttachment.Attachments = assetAttachments
                    .Where(x => x.Number == assetAttachment.Number &&
                                x.Attachment != null && !string.IsNullOrEmpty(x.Attachment.Name))
                    .Select(x => new Attachment
                    {
                        Name = x.Attachment.Name,
                        InternalName = Guid.NewGuid().ToString() + System.IO.Path.GetExtension(x.Attachment.Name),
                        Description = x.Attachment.Description,
                        EffectiveDate = DateTime.UtcNow,
                        AttachmentLabel = x.Attachment.AttachmentLabel != null
                            ? IdNameValueObject.CreateNew("", x.Attachment.AttachmentLabel.Name)
                            : null
                    }).ToArray();
            }
            catch (Exception ex)
            {
                // A failure while building the list skips all further checks for this asset and
                // marks it as an error.
                errorMessages.Add($"Asset attachment: {assetAttachment.Number}. An error occurred while listing the attachments. Error: {ex.Message}");
                return true;
            }

            // No row for this number has an attachment name, so the loop below does nothing and
            // the asset is excluded.
            if (!assetAttachment.Attachments.Any())
            {
                errorMessages.Add($"Asset number: {assetAttachment.Number} on row '{row}'. Attachment.Name is required.");
                error = true;
            }

            foreach (Attachment attachment in assetAttachment.Attachments)
            {
                if (string.IsNullOrEmpty(attachment.Name))
                {
                    errorMessages.Add(
                        $"Asset number: {assetAttachment.Number} on row '{row}'. Attachment.Name is required.");
                    error = true;
                    continue;
                }

                // File names match without regard to case; when several entries match, the first
                // one is used.
                var attach = attachments.FirstOrDefault(x => x.Name.ToLower() == attachment.Name.ToLower());

                // A missing file sets the flag but the label is still checked, so one pass can
                // report both problems.
                if (attach == null)
                {
                    errorMessages.Add($"File name: {attachment.Name} on row '{row}' not found.");
                    error = true;
                }

                if (attachment.AttachmentLabel != null && !string.IsNullOrEmpty(attachment.AttachmentLabel.Name))
                {
                    // Labels match without regard to case; when one is found, its id is written to
                    // both the attachment and its label object.
                    IAttachmentLabel attachmentLabel = allAttachmentLabels.FirstOrDefault(x =>
                        x.Name.ToLower() == attachment.AttachmentLabel?.Name.ToLower());

                    if (attachmentLabel == null)
                    {
                        errorMessages.Add($"The Attachment.AttachmentLabel.Name on row '{row}' not found.");
                        error = true;
                    }
                    else
                    {
                        attachment.AttachmentLabelId = (attachmentLabel as AttachmentLabel).Id;
                        attachment.AttachmentLabel.Id = (attachmentLabel as AttachmentLabel).Id;
                    }
                }

                // The flag carries over between attachments, so after one attachment of this asset
                // fails, the later ones are not published, while earlier ones have already been
                // published.
                if (!error)
                {
                    try
                    {
                        // The zip entry is copied into memory and sent as a byte array under the
                        // attachment's internal name for the asset's tenant.
                        using (System.IO.Stream fileStream = new System.IO.MemoryStream())
                        {
                            attach.Open().CopyTo(fileStream);
                            await _fileDomainService.PublishFile(assetAttachment.TenantId, attachment.InternalName,
                                fileStream.ToByteArray());
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMessages.Add($"Asset attachment: {assetAttachment.Number}. Attachment: {attachment.Name}. An error ocurred while publishing attachment. Error: {ex.Message}");
                        error = true;
                    }
                }
            }

            return error;
        }

        /// <summary>
        /// Finds assets whose number is in the given list with a single "In" criterion; numbers
        /// that match nothing are absent from the result.
        /// </summary>
        private async Task<IAsset[]> SearchAsset(string[] assetNumbers, string tenantId)
        {
            var criteria = new SearchCriteria<Asset>();
            criteria.AddItem("number", SearchCriteriaOperation.In, assetNumbers);

            return await _assetDomainService.Search(tenantId, criteria,
                false, false, true, false);
        }

        #endregion
    }
}
