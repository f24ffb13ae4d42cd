/*
 * Reads asset rows from an uploaded spreadsheet or zip, checks each row against the tenant's
 * customers, locations, tags, attributes, templates, statuses, labels and existing assets, and
 * splits the rows into ones to save and ones to exclude, with messages. VerifyImport drives the
 * flow. It loads the file, reads rows through GetAll, drops blank rows, and fetches every lookup
 * list once. Each kept row then runs through the Check methods, which share one error-message list
 * and an error flag. Files found in the zip are collected per row and can be published right away.
 * When importing straight after verification with no messages at all, the result goes to Import,
 * which creates each accepted asset.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Intervals;
using PribeVio.Ignite.Measurements;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Import.Assets
{
    /// <summary>
    /// Import service for asset rows; the base class supplies file loading, loading-error results,
    /// tracking events and the current user used here.
    /// </summary>
    public class AssetImportDomainService : ImportDomainService<AssetImport>, IAssetImportDomainService
    {
        /// <summary>
        /// Collaborators used to resolve names in the file to stored records; each is a proxy taken
        /// from the domain service proxy, not a constructor argument.
        /// </summary>
        private readonly IAssetDomainService _assetDomainService;
        private readonly IImportRepository<AssetImport> _assetImportRepository;
        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly ICustomStatusDomainService _customStatusDomainService;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly ILocationDomainService _locationDomainService;
        private readonly IManufacturerDomainService _manufacturerDomainService;
        private readonly ITagDomainService _tagDomainService;
        private readonly ITenantDomainService _tenantDomainService;

        /// <summary>
        /// Only the repository is kept from the arguments; the file service argument goes to the
        /// base, while the field of the same type is filled with a proxy below.
        /// </summary>
        public AssetImportDomainService(
            IImportRepository<AssetImport> assetImportRepository,
            IApplicationContext applicationContext,
            IFileDomainService fileDomainService,
            ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy,
            IApplicationMode applicationMode)
            : base(applicationContext, fileDomainService, currentUser, domainServiceProxy, applicationMode)
        {
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
            _attachmentLabelDomainService = domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>();
            // Some proxies are requested with the application mode and some without; the calls are
            // kept as they are so each service resolves the same way.
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode);
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>();
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>();
            _manufacturerDomainService = domainServiceProxy.GetServiceProxy<IManufacturerDomainService>(applicationMode.Mode);
            _tagDomainService = domainServiceProxy.GetServiceProxy<ITagDomainService>();
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
            _customStatusDomainService = domainServiceProxy.GetServiceProxy<ICustomStatusDomainService>(applicationMode.Mode);
            // The repository is checked last, so a null repository throws TESSALinkException with
            // the argument name after all proxies have been resolved.
            _assetImportRepository = assetImportRepository ?? throw new TESSALinkException("assetImportRepository");
        }

        /// <summary>
        /// The repository reads rows from its FileStream property, so the stream must be assigned
        /// before GetAll is called; the string argument is passed through unchanged.
        /// </summary>
        public override async Task<AssetImport[]> GetAll(Stream stream)
        {
            _assetImportRepository.FileStream = stream;

            return await _assetImportRepository.GetAll("GetAll");
        }

        /// <summary>
        /// Creates every row in imports.Added through the asset domain service and returns them as
        /// an Import-type result; the incoming exclusions are carried over unchanged, but error
        /// messages are not copied.
        /// </summary>
        public override async Task<ImportResult<AssetImport>> Import(string tenantId, ImportResult<AssetImport> imports)
        {
            var addedAssets = new List<AssetImport>();
            // Taken before the loop so the tracked event covers the time spent creating all
            // assets.
            var processStart = DateTime.UtcNow;

            foreach (var oAsset in imports.Added)
            {
                // The creator is the current user's tenant, not the tenantId argument that the
                // asset is created under.
                oAsset.CreatorId = CurrentUser.TenantId;
                oAsset.SetModifiedDate(DateTime.UtcNow);

                var asset = await _assetDomainService.CreateNew(tenantId, oAsset);

                // The returned asset is cast with "as", so any result that is not an AssetImport
                // becomes a null entry in Added.
                addedAssets.Add(asset as AssetImport);
            }

            var result = new ImportResult<AssetImport>
            {
                Added = addedAssets.ToArray(),
                Excluded = imports.Excluded.ToArray(),
                ImportResultType = ImportResultType.Import
            };

            // The import event is tracked only when at least one asset was created, with the
            // created count as the record count.
            if (result.Added != null && result.Added.Any())
            {
                TrackDataImportEvent(tenantId, "Asset - Data Import", "Record Count", result.Added.Length, processStart);
            }

            return result;
        }

        /// <summary>
        /// Verifies an import file and, if asked, imports it. A load or read failure returns a
        /// loading-error result at once; otherwise every row is checked and the row ends up in
        /// Added, in Excluded, or in neither when it repeats an earlier row's number.
        /// </summary>
        public override async Task<ImportResult<AssetImport>> VerifyImport(string tenantId, object importFile, bool importAfterVerify = false, bool isZipFile = false)
        {
            var stream = default(Stream);
            var filesContent = new List<ZipArchiveEntry>();
            var filesToUpload = new List<Attachment>();
            var processStart = DateTime.UtcNow;

            // Fills the stream to read and the list of zip entries that image, diagram and
            // attachment checks search by file name; for a plain file the entry list can stay
            // empty.
            LoadFiles(importFile, ref stream, ref filesContent, "asset", isZipFile);

            AssetImport[] assets;

            // Any exception while reading rows becomes an error result, so no row-level checks run
            // for an unreadable file.
            try
            {
                assets = await GetAll(stream);
            }
            catch (Exception ex)
            {
                return SetLoadingErrorMessages(ex);
            }

            // An empty or null row set is reported through the same loading-error path as a read
            // failure.
            if (assets == null || assets.Length == 0)
            {
                return SetLoadingErrorMessages(new TESSALinkException("No data to import"));
            }

            //Remove empty rows that are sometimes generated by the excel reader
            assets = RemoveGhostAssets(assets);

            var assetsToSave = new List<AssetImport>();
            var assetsToBeIgnored = new List<AssetImport>();
            var errorMessages = new List<string>();
            // All lookups are loaded once before the loop, so each per-row check is an in-memory
            // search. Owners are matched against these customer tenants, and locations are limited
            // to those customers.
            var tenants = await _tenantDomainService.SearchCustomers(tenantId, new SearchCriteria<Tenant>());
            var locationList = await _locationDomainService.GetAllCustomersLocations(tenants);
            var manufacturerList = await _manufacturerDomainService.GetAll();
            var templateList = await _formTemplateDomainService.GetAll(tenantId);
            var tagList = await _tagDomainService.GetAll();
            var attributeList = await _attributeDomainService.GetAll();
            var attachmentLabelList = await _attachmentLabelDomainService.GetAll(tenantId);

            // Rows without a parent add null entries to this array. Parents are looked up only
            // among stored assets returned by this search, never among other rows of the same
            // file.
            var parentNumbers = assets.Select(n => n.ParentNumber).ToArray();
            var parentList = await _assetDomainService.Search(tenantId, c => c.TenantId == tenantId && parentNumbers.Contains(c.Number));
            var numbers = assets.Select(n => n.Number).ToArray();
            // Stored assets whose number also appears in the file; matching rows are rejected as
            // already existing.
            var assetNumbers = await _assetDomainService.Search(tenantId, c => c.TenantId == tenantId && numbers.Contains(c.Number));
            // Numbers already handled in this run, used to pick out repeated rows below.
            var tempNumbers = new List<string>();
            var allStatuses = await _customStatusDomainService.GetAll();

            foreach (var asset in assets)
            {
                // Fully blank rows were removed earlier, so this catches rows that hold other data
                // but no number; the message cannot name the asset.
                if (string.IsNullOrEmpty(asset.Number))
                {
                    assetsToBeIgnored.Add(asset);
                    errorMessages.Add($"Asset number is required.");
                    continue;
                }

                // A later row with an already seen number is skipped with no message and counts
                // nowhere. The attribute, schedule and attachment checks gather entries from every
                // row with the same number, so such rows act as continuation rows. For example,
                // two rows numbered A1 with attributes X and Y give the first A1 row both
                // attributes.
                if (tempNumbers.Any(x => x == asset.Number))
                {
                    continue;
                }

                tempNumbers.Add(asset.Number);

                // Set before the checks because the file checks copy asset.TenantId into upload
                // entries and CheckTags stamps it on each tag association.
                asset.TenantId = tenantId;

                if (assetNumbers.Any(x => x.Number == asset.Number))
                {
                    assetsToBeIgnored.Add(asset);
                    errorMessages.Add($"Asset '{asset.Number}' already exists.");
                    continue;
                }


                // Every check runs even after one fails, so a single row can report several
                // problems. The flag only records whether any check failed.
                var hasError = false;

                CheckDescription(asset, errorMessages, ref hasError);
                CheckNumber(asset, errorMessages, ref hasError);
                CheckSerialNumber(asset, errorMessages, ref hasError);
                CheckModelNumber(asset, errorMessages, ref hasError);
                CheckPartNumber(asset, errorMessages, ref hasError);
                CheckLatLong(asset, errorMessages, ref hasError);
                CheckBarCode(asset, errorMessages, ref hasError);
                // CheckOwner must run before CheckLocation because it sets OwnerId. The location
                // is then matched within that owner's tenant, and an unknown owner makes the
                // location fail too.
                CheckOwner(asset, errorMessages, tenants, ref hasError);
                CheckParent(asset, errorMessages, parentList, ref hasError);
                CheckLocation(asset, errorMessages, locationList, ref hasError);
                CheckTags(asset, errorMessages, tagList, ref hasError);
                CheckChips(asset, errorMessages, ref hasError);
                CheckStatus(asset, errorMessages, allStatuses, ref hasError);
                // The whole row array is passed so that attributes from continuation rows with the
                // same number are merged into this asset.
                CheckAttributes(asset, assets, errorMessages, attributeList, ref hasError);
                CheckManufacturer(asset, errorMessages, manufacturerList, ref hasError);
                CheckSchedules(asset, assets, errorMessages, templateList, ref hasError);
                // The async checks take the flag by value and return it combined with their own
                // failures, which keeps the running state intact.
                hasError = await CheckImage(asset, filesContent, filesToUpload, errorMessages, hasError);
                hasError = await CheckDiagram(asset, filesContent, filesToUpload, errorMessages, hasError);
                hasError = await CheckattAchments(asset, assets, attachmentLabelList, filesContent, filesToUpload, errorMessages, hasError);

                // Rows that failed any check are excluded; their messages are already in
                // errorMessages.
                if (hasError)
                {
                    assetsToBeIgnored.Add(asset);
                }
                else
                {
                    assetsToSave.Add(asset);
                }

                // Files are published only on an import run for a row that passed. This happens as
                // soon as the row is checked, before later rows are verified.
                if (importAfterVerify && !hasError && filesToUpload.Any())
                {
                    foreach (var file in filesToUpload)
                    {
                        try
                        {
                            await _fileDomainService.PublishFile(file.TenantId, file.InternalName, file.FileBytes);
                        }
                        catch (Exception ex)
                        {
                            // A publish failure adds a message, and that message alone is enough
                            // to stop the import step after the loop.
                            errorMessages.Add($"Asset: {asset.Number}. Attachment: {file.Name}. An error ocurred while publishing attachment. Error: {ex.Message}");
                            hasError = true;
                            continue;
                        }
                    }
                }

                // Cleared after every row so files gathered for an excluded row, or already
                // published ones, are not carried over to the next row.
                filesToUpload.Clear();
            }

            var result = new ImportResult<AssetImport>
            {
                Added = assetsToSave.ToArray(),
                Excluded = assetsToBeIgnored.ToArray(),
                ErrorMessages = errorMessages.ToArray(),
                ImportResultType = ImportResultType.Verify
            };

            // The import goes ahead only when no row produced any message. For example, ten rows
            // with one already existing give nine in Added, but nothing is created and the Verify
            // result is returned.
            if (importAfterVerify && result.ErrorMessages.Length == 0)
            {
                return await Import(tenantId, result);
            }

            // The validation event is tracked only when there are messages. The total passed is
            // added plus excluded, so skipped repeat rows are not counted.
            if (result.ErrorMessages != null && result.ErrorMessages.Any())
            {
                TrackDataValidationEvent(tenantId, "Asset - Data Import Verification", result.ErrorMessages.Length, result.ExcludedCount, result.AddedCount + result.ExcludedCount, processStart);
            }

            return result;
        }

        /// <summary>
        /// Drops rows whose listed text fields are empty, whose reference and date fields are null,
        /// and whose collections are empty. A row holding only values not listed here, such as
        /// Status or TagNames, still counts as blank. The collections must be non-null, because Any
        /// throws on null.
        /// </summary>
        private static AssetImport[] RemoveGhostAssets(AssetImport[] assets)
        {
            assets = assets.Where(x =>
                                !(string.IsNullOrEmpty(x.Number)
                                    && string.IsNullOrEmpty(x.SerialNumber)
                                    && string.IsNullOrEmpty(x.Barcode)
                                    && string.IsNullOrEmpty(x.Chips)
                                    && string.IsNullOrEmpty(x.Description)
                                    && x.Owner == null
                                    && string.IsNullOrEmpty(x.ModelNumber)
                                    && string.IsNullOrEmpty(x.PartNumber)
                                    && x.Location == null
                                    && x.Manufacturer == null
                                    && x.Latitude == null
                                    && x.Longitude == null
                                    && !x.Tags.Any()
                                    && x.ExpiryDate == null
                                    && x.InServiceDate == null
                                    && x.DateOfManufacture == null
                                    && string.IsNullOrEmpty(x.ParentNumber)
                                    && !x.Attributes.Any()
                                    && !x.Schedules.Any()
                                    && !x.Attachments.Any()
                            )).ToArray();

            return assets;
        }

        /// <summary>
        /// Builds the asset's attachments from every row sharing its number, resolves each label by
        /// name, and queues the matching zip entry's bytes for upload. It returns the incoming
        /// error state combined with any new failure.
        /// </summary>
        private async Task<bool> CheckattAchments(AssetImport asset, AssetImport[] assets, IAttachmentLabel[] allAttachmentLabels, List<ZipArchiveEntry> attachments, List<Attachment> filesToUpload, List<string> errorMessages, bool hasError)
        {
            var currentErrorState = hasError;

            try
            {
                // Each attachment gets a fresh internal name made of a GUID plus the original
                // extension, so "manual.PDF" becomes "<guid>.PDF". The label starts as a name-only
                // reference with an empty id and is filled in below.
                asset.Attachments = assets
                    .Where(x => x.Number == asset.Number && x.ImportAttachments != null)
                    .SelectMany(x => x.ImportAttachments)
                    .Select(x => new Attachment
                    {
                        Name = x.Name,
                        InternalName = Guid.NewGuid().ToString() + Path.GetExtension(x.Name),
                        Description = x.Description,
                        EffectiveDate = DateTime.UtcNow,
                        AttachmentLabel = x.AttachmentLabel != null ? IdNameValueObject.CreateNew("", x.AttachmentLabel.Name) : null
                    }
                )
                .ToArray();
            }
            catch (Exception ex)
            {
                // If building the list throws, the row is marked failed straight away and none of
                // its attachments are checked.
                errorMessages.Add($"Asset: {asset.Number}. An error occurred while listing the attachments. Error: {ex.Message}");
                return true;
            }

            foreach (var attachment in asset.Attachments)
            {
                if (string.IsNullOrEmpty(attachment.Name))
                {
                    errorMessages.Add($"Asset: {asset.Number}. Attachment.Name is required.");
                    currentErrorState = true;
                    continue;
                }

                // Zip entries are matched by file name with a case-insensitive comparison.
                // ZipArchiveEntry.Name has no folder part, so folders in the archive are ignored
                // and the first entry with that name wins.
                var file = attachments.FirstOrDefault(x => x.Name.ToLower() == attachment.Name.ToLower());
                if (file == null)
                {
                    errorMessages.Add($"Asset: {asset.Number}. Attachment name: {attachment.Name}. The file defined as attachment was not found.");
                    currentErrorState = true;
                }

                if (attachment.AttachmentLabel == null)
                {
                    errorMessages.Add($"Asset: {asset.Number}. Attachment name: {attachment.Name}. The field Attachment.AttachmentLabel.Name is required.");
                    currentErrorState = true;
                }
                else
                {
                    // Labels are matched by lower-cased name, and the stored label's id is written
                    // to both the attachment and its label reference.
                    var attachmentLabel = allAttachmentLabels.FirstOrDefault(x => x.Name.ToLower() == attachment.AttachmentLabel.Name.ToLower());

                    if (attachmentLabel == null)
                    {
                        errorMessages.Add($"Asset: {asset.Number}. Label: {attachment.AttachmentLabel.Name}. Attachment name: {attachment.Name}. The field Attachment.AttachmentLabel.Name, was not found.");
                        currentErrorState = true;
                    }
                    else
                    {
                        attachment.AttachmentLabelId = (attachmentLabel as AttachmentLabel).Id;
                        attachment.AttachmentLabel.Id = (attachmentLabel as AttachmentLabel).Id;
                    }
                }

                // currentErrorState starts from the incoming flag and never resets. Once this row
                // has any error, the remaining attachments are still validated and reported, but
                // none is copied for upload.
                if (currentErrorState)
                {
                    continue;
                }

                try
                {
                    // The entry is copied fully into memory. The upload entry reuses the
                    // attachment's internal name, so the stored attachment refers to the file that
                    // gets published.
                    using (var mstream = new MemoryStream())
                    {
                        file.Open().CopyTo(mstream);

                        filesToUpload.Add(new Attachment
                        {
                            TenantId = asset.TenantId,
                            InternalName = attachment.InternalName,
                            Name = attachment.Name,
                            FileBytes = mstream.ToByteArray()
                        });

                        continue;
                    }
                }
                catch (Exception ex)
                {
                    errorMessages.Add($"Asset: {asset.Number}. Attachment: {attachment.Name}. An error ocurred while publishing attachment. Error: {ex.Message}");
                    currentErrorState = true;
                    continue;
                }
            }

            return currentErrorState;
        }

        /// <summary>
        /// Builds the asset's attributes from every row sharing its number, then requires each to
        /// match a stored attribute by name and data type, and a Number attribute to have a unit.
        /// </summary>
        private void CheckAttributes(AssetImport asset, AssetImport[] assets, List<string> errorMessages, IAttribute[] allAttributes, ref bool hasError)
        {
            try
            {
                asset.Attributes = assets
                        .Where(x => x.Number == asset.Number && x.ImportAttributes != null)
                        .SelectMany(x => x.ImportAttributes)
                        .Select(x => new AssetAttribute()
                        {
                            Attribute = new PribeVio.TESSALink.Model.Attributes.Attribute
                            {
                                Name = x.Name,
                                DataType = Enum.TryParse(x.DataType.Trim(), true, out AttributeDataType dataType) ? dataType : AttributeDataType.Text
                            },
                            Value = x.Value,
                            UnitOfMeasurement = x.Uom != null && Enum.TryParse(x.Uom.Replace(" ", string.Empty), true, out MeasurementUnit unitOfMeasurement) ? unitOfMeasurement : null,
                            DefaultValues = !string.IsNullOrEmpty(x.DropDownValues)
                                            ? x.DropDownValues.Split(';').Select(f => f.Trim()).ToArray()
                                            : null
                        })
                        .ToArray();
            }
            catch (Exception ex)
            {
                errorMessages.Add($"Asset: {asset.Number}. An error occurred while listing the attributes. Error: {ex.Message}");
                hasError = true;
                return;
            }

            foreach (var attribute in asset.Attributes)
            {
                if (attribute.Attribute == null || string.IsNullOrEmpty(attribute.Attribute.Name))
                {
                    errorMessages.Add($"Asset: {asset.Number}. Attribute.Name is required.");
                    hasError = true;
                    continue;
                }

                // The names must match after trimming, ignoring case, and the data types must have
                // the same text. An unparsable type defaulted to Text therefore matches only a
                // Text attribute of that name.
                var foundAttribute = allAttributes.FirstOrDefault(x => x.Name.Trim().ToLowerInvariant().Equals(attribute.Attribute.Name.Trim().ToLowerInvariant(), StringComparison.InvariantCultureIgnoreCase)
                                                                        && x.DataType.ToString() == attribute.Attribute.DataType.ToString());

                if (foundAttribute == null)
                {
                    errorMessages.Add($"Asset: {asset.Number}. Attribute: {attribute.Attribute.Name} with type {attribute.Attribute.DataType.ToString()} does not exist.");
                    hasError = true;
                }
                else
                {
                    attribute.Id = (foundAttribute as PribeVio.TESSALink.Model.Attributes.Attribute).Id;
                }

                // The unit rule is checked even when the attribute was not found, so one row can
                // get both messages.
                if (attribute.Attribute.DataType == AttributeDataType.Number)
                {
                    if (!attribute.UnitOfMeasurement.HasValue)
                    {
                        errorMessages.Add($"Asset template: {asset.Number}. Attribute: {attribute.Attribute.Name}. Measurement Unit is required.");
                        hasError = true;
                    }
                }
            }
        }

        /// <summary>
        /// Barcode is optional; when given, it may hold at most 100 characters.
        /// </summary>
        private void CheckBarCode(AssetImport asset, List<string> errorMessages, ref bool hasError)
        {
            if (!string.IsNullOrEmpty(asset.Barcode))
            {
                if (asset.Barcode.Length > 100)
                {
                    errorMessages.Add($"Asset: {asset.Number}. Barcode cannot exceed 100 characters.");
                    hasError = true;
                }
            }
        }

        /// <summary>
        /// Splits the ';'-separated chip list into distinct ids. Optional, but the 75-character
        /// limit applies to the raw text with separators: three 25-character chips give 25×3+2 =
        /// 77, so the row is rejected.
        /// </summary>
        private void CheckChips(AssetImport asset, List<string> errorMessages, ref bool hasError)
        {
            if (!string.IsNullOrEmpty(asset.Chips))
            {
                try
                {
                    var chipsToAdd = asset.Chips.Split(';').Distinct();
                    asset.ChipId = chipsToAdd.ToArray();
                }
                catch (Exception ex)
                {
                    errorMessages.Add($"Asset: {asset.Number}. Chips: {asset.Chips}. An error ocurred while reading chips. Error: {ex.Message}.");
                    hasError = true;
                }

                if (asset.Chips.Length > 75)
                {
                    errorMessages.Add($"Asset: '{asset.Number}'. Chip cannot exceed 75 characters. ");
                    hasError = true;
                }
            }
        }

        /// <summary>
        /// Description is required and may hold at most 250 characters; the two conditions are
        /// exclusive, so at most one message is added.
        /// </summary>
        private void CheckDescription(AssetImport asset, List<string> errorMessages, ref bool hasError)
        {
            if (string.IsNullOrEmpty(asset.Description))
            {
                errorMessages.Add($"Asset: {asset.Number}. Description is required.");
                hasError = true;
            }

            if (!string.IsNullOrEmpty(asset.Description))
            {
                if (asset.Description.Length > 250)
                {
                    errorMessages.Add($"Asset: {asset.Number}. Description cannot exceed 250 characters.");
                    hasError = true;
                }
            }
        }

        /// <summary>
        /// When a diagram file name is given, finds that file in the zip case-insensitively and
        /// queues its bytes for upload. The asset's diagram is replaced by a new attachment that
        /// uses the zip entry's own name and a GUID-based internal name.
        /// </summary>
        private async Task<bool> CheckDiagram(AssetImport asset, List<ZipArchiveEntry> attachments, List<Attachment> filesToUpload, List<string> errorMessages, bool hasError)
        {
            var currentErrorState = hasError;
            if (asset.Diagram != null && !string.IsNullOrEmpty(asset.Diagram.Name))
            {
                var file = attachments.FirstOrDefault(x => x.Name.ToLower() == asset.Diagram.Name.ToLower());
                if (file == null)
                {
                    errorMessages.Add($"Asset: {asset.Number}. File name: {asset.Diagram.Name}. The file defined as asset diagram, was not found.");
                    currentErrorState = true;

                }
                else
                {
                    var attachment = new Attachment
                    {
                        EffectiveDate = DateTime.UtcNow,
                        InternalName = Guid.NewGuid().ToString() + Path.GetExtension(file.Name),
                        Name = file.Name
                    };

                    try
                    {
                        using (var mstream = new MemoryStream())
                        {
                            file.Open().CopyTo(mstream);
                            filesToUpload.Add(new Attachment
                            {
                                TenantId = asset.TenantId,
                                InternalName = attachment.InternalName,
                                Name = attachment.Name,
                                FileBytes = mstream.ToByteArray()
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMessages.Add($"Asset: {asset.Number}. An error ocurred while publishing asset diagram. Error: {ex.Message}");
                        currentErrorState = true;
                    }

                    // This assignment is outside the try, so the diagram reference is replaced
                    // even when copying the bytes failed.
                    asset.Diagram = attachment;
                }
            }

            return currentErrorState;
        }

        /// <summary>
        /// Works the same way as CheckDiagram but for the asset image: it matches the zip entry by
        /// name, queues its bytes, and swaps in a new attachment with a GUID-based internal name.
        /// </summary>
        private async Task<bool> CheckImage(AssetImport asset, List<ZipArchiveEntry> attachments, List<Attachment> filesToUpload, List<string> errorMessages, bool hasError)
        {
            var currentErrorState = hasError;

            if (asset.Image != null && !string.IsNullOrEmpty(asset.Image.Name))
            {
                var file = attachments.FirstOrDefault(x => x.Name.ToLower() == asset.Image.Name.ToLower());
                if (file == null)
                {
                    errorMessages.Add($"Asset: {asset.Number}. File name: {asset.Image.Name}. The file defined as asset image, was not found.");
                    currentErrorState = true;
                }
                else
                {
                    var attachment = new Attachment
                    {
                        EffectiveDate = DateTime.UtcNow,
                        InternalName = Guid.NewGuid().ToString() + Path.GetExtension(file.Name),
                        Name = file.Name
                    };

                    try
                    {
                        using (var mstream = new MemoryStream())
                        {
                            file.Open().CopyTo(mstream);
                            filesToUpload.Add(new Attachment
                            {
                                TenantId = asset.TenantId,
                                InternalName = attachment.InternalName,
                                Name = attachment.Name,
                                FileBytes = mstream.ToByteArray()
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMessages.Add($"Asset: {asset.Number}. An error ocurred while publishing the image. Error: {ex.Message}");
                        currentErrorState = true;
                    }

                    asset.Image = attachment;
                }
            }

            return currentErrorState;
        }

        /// <summary>
        /// Both coordinates are optional, and the bounds are inclusive: a latitude of 90 passes
        /// while 90.5 fails, and a longitude of -180 passes while -180.1 fails.
        /// </summary>
        private void CheckLatLong(AssetImport asset, List<string> errorMessages, ref bool hasError)
        {
            if (asset.Latitude.HasValue)
            {
                if (asset.Latitude.Value > 90)
                {
                    errorMessages.Add($"Asset: {asset.Number}. Latitude cannot be greater than 90.");
                    hasError = true;
                }

                if (asset.Latitude.Value < -90)
                {
                    errorMessages.Add($"Asset: {asset.Number}. Latitude cannot be less than -90.");
                    hasError = true;
                }
            }

            if (asset.Longitude.HasValue)
            {
                if (asset.Longitude.Value > 180)
                {
                    errorMessages.Add($"Asset: {asset.Number}. Longitude cannot be greater than 180.");
                    hasError = true;
                }

                if (asset.Longitude.Value < -180)
                {
                    errorMessages.Add($"Asset: {asset.Number}. Longitude cannot be less than -180.");
                    hasError = true;
                }
            }
        }

        /// <summary>
        /// A location name is required and is resolved only among locations whose tenant equals the
        /// OwnerId set by CheckOwner. The same name under two customers therefore resolves to the
        /// owner's own location.
        /// </summary>
        private void CheckLocation(AssetImport asset, List<string> errorMessages, ILocation[] allowedLocations, ref bool hasError)
        {
            if (asset.Location == null || string.IsNullOrEmpty(asset.Location.Name.Trim()))
            {
                errorMessages.Add($"Asset: {asset.Number}. Location.Name is required.");
                hasError = true;
                return;
            }

            if (string.IsNullOrEmpty(asset.OwnerId))
            {
                errorMessages.Add($"Asset: {asset.Number}. Location.Name is invalid, because the Owner was not recognized.");
                hasError = true;
                return;
            }

            // Names are compared after trimming the file value, ignoring case; the first match
            // wins.
            var location = allowedLocations.FirstOrDefault(n => n.Name.Equals(asset.Location.Name.Trim(), StringComparison.InvariantCultureIgnoreCase) && (n as Location).TenantId == asset.OwnerId);

            if (location == null)
            {
                errorMessages.Add($"Asset: '{asset.Number}'. Location: {asset.Location.Name}. Owner: {asset.Owner.Name}. Location not found or not available.");
                hasError = true;
                return;
            }

            asset.LocationId = (location as Location).Id;
            return;
        }

        /// <summary>
        /// Manufacturer is optional. A given name must match a stored manufacturer after trimming
        /// both sides, ignoring case, and the first match supplies ManufacturerId.
        /// </summary>
        private void CheckManufacturer(AssetImport asset, List<string> errorMessages, IManufacturer[] allManufactures, ref bool hasError)
        {
            if (asset.Manufacturer != null && !string.IsNullOrEmpty(asset.Manufacturer.Name?.Trim()))
            {
                var manufacturer = allManufactures.FirstOrDefault(n => n.Name.Trim().Equals(asset.Manufacturer.Name.Trim(), StringComparison.InvariantCultureIgnoreCase));

                if (manufacturer == null)
                {
                    errorMessages.Add($"Asset: {asset.Number}. Manufacturer: {asset.Manufacturer.Name}. Manufacturer.Name is invalid.");
                    hasError = true;
                    return;
                }

                asset.ManufacturerId = (manufacturer as Manufacturer).Id;
            }
        }

        /// <summary>
        /// Model number is optional; when given, it may hold at most 75 characters.
        /// </summary>
        private void CheckModelNumber(AssetImport asset, List<string> errorMessages, ref bool hasError)
        {
            if (!string.IsNullOrEmpty(asset.ModelNumber))
            {
                if (asset.ModelNumber.Length > 75)
                {
                    errorMessages.Add($"Asset: {asset.Number}. ModelNumber cannot exceed 75 characters.");
                    hasError = true;
                }
            }
        }
        
        /// <summary>
        /// The number is already known to be present here; this only caps it at 100 characters.
        /// </summary>
        private void CheckNumber(AssetImport asset, List<string> errorMessages, ref bool hasError)
        {
            if (!string.IsNullOrEmpty(asset.Number))
            {
                if (asset.Number.Length > 100)
                {
                    errorMessages.Add($"Asset: {asset.Number}. Number cannot exceed 100 characters..");
                    hasError = true;
                }
            }
        }

        /// <summary>
        /// The owner name is required and must match, after trimming and ignoring case, the
        /// corporate contact name of one of the customer tenants loaded earlier; that tenant's id
        /// becomes OwnerId.
        /// </summary>
        private void CheckOwner(AssetImport asset, List<string> errorMessages, ITenant[] allowedOwners, ref bool hasError)
        {
            if (asset.Owner == null || string.IsNullOrEmpty(asset.Owner.Name.Trim()))
            {
                errorMessages.Add($"Asset: {asset.Number}. Owner.Name is required.");
                hasError = true;
                return;
            }

            var owner = allowedOwners.FirstOrDefault(x => x.CorporateContact.Name.Equals(asset.Owner.Name.Trim(), StringComparison.InvariantCultureIgnoreCase));

            if (owner == null)
            {
                errorMessages.Add($"Asset: {asset.Number}. Owner.Name is invalid. Check if '{asset.Owner.Name.Trim()}' exists in the system.");
                hasError = true;
                return;
            }

            asset.OwnerId = (owner as Tenant).Id;
        }

        /// <summary>
        /// A parent is optional; a blank or whitespace-only number is treated as none.
        /// </summary>
        private void CheckParent(AssetImport asset, List<string> errorMessages, IAsset[] parentList, ref bool hasError)
        {
            if (!string.IsNullOrEmpty(asset.ParentNumber) && !string.IsNullOrEmpty(asset.ParentNumber.Trim()))
            {
                // The comparison is exact and untrimmed, so " P1" or "p1" does not match a stored
                // "P1".
                var parent = parentList.FirstOrDefault(x => x.Number == asset.ParentNumber);

                if (parent == null)
                {
                    errorMessages.Add($"Asset: {asset.Number}. Parent number: {asset.ParentNumber}. Parent.ParentNumber is invalid.");
                    hasError = true;
                    return;
                }

                // Both the parent reference and ParentId take the stored parent's id, and the
                // reference carries the number from the file as its name.
                asset.Parent = IdNameValueObject.CreateNew((parent as Asset).Id, asset.ParentNumber);
                asset.ParentId = (parent as Asset).Id;
            }
        }

        /// <summary>
        /// Part number is optional; when given, it may hold at most 100 characters.
        /// </summary>
        private void CheckPartNumber(AssetImport asset, List<string> errorMessages, ref bool hasError)
        {
            if (!string.IsNullOrEmpty(asset.PartNumber))
            {
                if (asset.PartNumber.Length > 100)
                {
                    errorMessages.Add($"Asset: {asset.Number}. PartNumber cannot exceed 100 characters.");
                    hasError = true;
                }
            }
        }

        /// <summary>
        /// Builds schedules from every row sharing the asset's number. Entries that are null, have
        /// a StartDate left at DateTime.MinValue, or lack a template name are dropped without any
        /// message.
        /// </summary>
        private void CheckSchedules(AssetImport asset, AssetImport[] assets, List<string> errorMessages, IFormTemplate[] allFormTemplates, ref bool hasError)
        {
            try
            {
                asset.Schedules = assets
                        .Where(x => x.Number == asset.Number && x.ImportSchedules != null)
                        .SelectMany(x => x.ImportSchedules)
                        .Where(x => x != null && x.StartDate != DateTime.MinValue && x.Template != null && !string.IsNullOrEmpty(x.Template.Name))
                        .Select(x => new AssetSchedule
                        {
                            Template = IdNameValueObject.CreateNew("", x.Template.Name),
                            StartDate = x.StartDate,
                            Frequency = (x.ScheduleFrequency != null && !string.IsNullOrEmpty(x.ScheduleFrequency.IntervalType)) ? new Interval()
                            {
                                Type = Enum.TryParse(x.ScheduleFrequency.IntervalType, true, out IntervalType intervalType) ? intervalType : null,
                                Unit = x.ScheduleFrequency.Unit
                            } : null,
                            Warning = (x.ScheduleWarning != null && !string.IsNullOrEmpty(x.ScheduleWarning.IntervalType)) ? new Interval()
                            {
                                Type = Enum.TryParse(x.ScheduleWarning.IntervalType, true, out IntervalType warningType) ? warningType : null,
                                Unit = x.ScheduleWarning.Unit
                            } : null,
                            Id = $"assetSchedule::{Guid.NewGuid()}"
                        })
                        .ToArray();
            }
            catch (Exception ex)
            {
                errorMessages.Add($"Asset: {asset.Number}. An error occurred while listing the schedules. Error: {ex.Message}");
                hasError = true;
                return;
            }

            // Each schedule is validated separately, and all problems are reported, except that an
            // unknown template skips the rest of that schedule.
            foreach (var schedule in asset.Schedules)
            {
                if (schedule.Frequency != null)
                {
                    if (!schedule.Frequency.Type.HasValue)
                    {
                        errorMessages.Add($"Asset: {asset.Number}. Invalid Schedule.Frequency.Type. Possible values: {string.Join(", ", Enum.GetNames(typeof(IntervalType)))}");
                        hasError = true;
                    }

                    if (!schedule.Frequency.Unit.HasValue)
                    {
                        errorMessages.Add($"Asset: {asset.Number}. Schedule.Frequency.Unit is required.");
                        hasError = true;
                    }
                }

                if (schedule.Warning != null)
                {
                    if (!schedule.Warning.Type.HasValue)
                    {
                        errorMessages.Add($"Asset: {asset.Number}. Invalid Schedule.Warning.Type. Possible values: {string.Join(", ", Enum.GetNames(typeof(IntervalType)))}");
                        hasError = true;
                    }

                    if (!schedule.Warning.Unit.HasValue)
                    {
                        errorMessages.Add($"Asset: {asset.Number}. Schedule.Warning.Unit is required.");
                        hasError = true;
                    }
                }

                // Template names are matched after trimming, ignoring case. The schedule takes
                // both the template's id and the template's tenant, not the asset's tenant.
                if (schedule.Template != null && !string.IsNullOrEmpty(schedule.Template.Name.Trim()))
                {
                    var template = allFormTemplates.FirstOrDefault(x => x.Name.Equals(schedule.Template.Name.Trim(), StringComparison.InvariantCultureIgnoreCase));
                    if (template == null)
                    {
                        errorMessages.Add($"Asset: {asset.Number}. Template: {schedule.Template.Name}. Schedule.Template.Name is invalid.");
                        hasError = true;
                        continue;
                    }

                    schedule.TemplateId = (template as FormTemplate).Id;
                    schedule.TenantId = (template as FormTemplate).TenantId;
                }
            }
        }

        /// <summary>
        /// Serial number is optional; when given, it may hold at most 100 characters.
        /// </summary>
        private void CheckSerialNumber(AssetImport asset, List<string> errorMessages, ref bool hasError)
        {
            if (!string.IsNullOrEmpty(asset.SerialNumber))
            {
                if (asset.SerialNumber.Length > 100)
                {
                    errorMessages.Add($"Asset: {asset.Number}. SerialNumber cannot exceed 100 characters.");
                    hasError = true;
                }
            }
        }

        /// <summary>
        /// Status is required and must exactly match a built-in status name or a custom status
        /// name. Enum.IsDefined with a string is case-sensitive and accepts names only, so "active"
        /// or a numeric value fails even if "Active" exists.
        /// </summary>
        private void CheckStatus(AssetImport asset, List<string> errorMessages, ICustomStatus[] customStatuses, ref bool hasError)
        {
            if (string.IsNullOrEmpty(asset.Status) || (!Enum.IsDefined(typeof(AssetStatusType), asset.Status) && !customStatuses.Any(x => x.Name == asset.Status)))
            {
                // The message lists the custom status names first, then the built-in ones.
                var allStatuses = new List<string>(customStatuses.Select(x => x.Name)).Concat(Enum.GetNames(typeof(AssetStatusType)));
                errorMessages.Add($"Asset: {asset.Number}. Invalid Status. Possible values: {string.Join(", ", allStatuses)}");
                hasError = true;
                return;
            }

            // A custom status is looked up first, so if it shares a name with a built-in one, the
            // custom status and its BasedOn value win.
            var currentStatus = customStatuses.FirstOrDefault(x => x.Name == asset.Status) as CustomStatus;
            asset.CustomStatusId = currentStatus?.Id;
            asset.CurrentStatus = currentStatus != null ? currentStatus.BasedOn : (AssetStatusType)Enum.Parse(typeof(AssetStatusType), asset.Status);
            // The status log starts with a single entry that mirrors the current status and is
            // marked as set by the data import.
            asset.StatusLog = new AssetStatus[] { new AssetStatus
            {
                Status = currentStatus != null ? currentStatus.BasedOn : (AssetStatusType)Enum.Parse(typeof(AssetStatusType), asset.Status),
                CustomStatus = currentStatus?.Id,
                Date = DateTime.UtcNow,
                UpdatedBy = "DataImport"
            } };
        }

        /// <summary>
        /// Tag names are required, separated by ';'. Every name must exist in the tag list or the
        /// row fails without any tags being set.
        /// </summary>
        private void CheckTags(AssetImport asset, List<string> errorMessages, ITag[] allTags, ref bool hasError)
        {
            if (string.IsNullOrEmpty(asset.TagNames))
            {
                errorMessages.Add($"Asset: {asset.Number}. TagNames is required.");
                hasError = true;
                return;
            }

            // Distinct is case-sensitive, so "Pump;pump" keeps both entries, and both later
            // resolve to the same tag.
            var assetTags = asset.TagNames.Split(';').Distinct();

            // Both sides are trimmed and lower-cased, so "Pump; Valve" matches stored tags "pump"
            // and "valve". The message lists the unmatched names as they were written.
            var diff = assetTags.Where(x => !allTags.Select(t => t.Name.Trim().ToLowerInvariant()).Contains(x.ToLowerInvariant().Trim()));

            if ((diff?.Count() ?? 0) > 0)
            {
                errorMessages.Add($"Asset: {asset.Number}. Tags: {string.Join(", ", diff)}. One or more tags were not found.");
                hasError = true;
                return;
            }

            var tags = new List<TagAssociation>();

            foreach (var tag in assetTags)
            {
                // Every name is known to match at this point, so each one adds an association
                // carrying the asset's tenant.
                var currenttag = allTags.FirstOrDefault(n => n.Name.ToLower().Trim() == tag.ToLower().Trim()) as Tag;

                if (currenttag != null)
                {
                    tags.Add(new TagAssociation
                    {
                        TagId = currenttag.Id,
                        TenantId = asset.TenantId
                    });
                }
            }

            asset.TagIds = tags.ToArray();
        }
    }
}
