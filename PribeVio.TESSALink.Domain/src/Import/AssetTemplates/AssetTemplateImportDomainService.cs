/*
 * Checks and imports asset templates read from a spreadsheet, optionally packaged in a zip archive
 * with the files that the rows reference. VerifyImport loads the spreadsheet and zip entries, then
 * preloads manufacturers, tags, attributes, form templates, attachment labels and any existing
 * templates that share the file's part numbers. It then runs each row through a chain of Check
 * methods that resolve names to ids, publish referenced files and record error messages. The rows
 * are split into added and excluded lists. Import creates each added template through the asset
 * template domain service, and VerifyImport calls it directly when asked to and no error was
 * recorded.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Services.EmailService;
using PribeVio.TESSALink.Domain.Import.Assets;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Tags;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.AttachmentLabels;

namespace PribeVio.TESSALink.Domain.Import.AssetTemplates
{
    /// <summary>
    /// Rows sharing a PartNumber describe one template: the first such row supplies the template's
    /// own fields, while the attribute, schedule and attachment lists of every matching row are
    /// merged into it by the Check methods.
    /// </summary>
    public class AssetTemplateImportDomainService : ImportDomainService<AssetTemplateImport>, IAssetTemplateImportDomainService
    {
        private readonly IAssetTemplateDomainService _assetTemplateDomainService;
        private readonly IImportRepository<AssetTemplateImport> _assetTemplateImportRepository;
        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IManufacturerDomainService _manufacturerDomainService;
        private readonly ITagDomainService _tagDomainService;

        public AssetTemplateImportDomainService(IImportRepository<AssetTemplateImport> 
            assetTemplateImportRepository,
            IApplicationContext applicationContext, 
            IFileDomainService fileDomainService,
            ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy,
            IApplicationMode applicationMode)
            : base(applicationContext, fileDomainService, currentUser, domainServiceProxy, applicationMode)
        {
            // The file service used for publishing is obtained here from the proxy, not from the
            // injected fileDomainService parameter, which only goes to the base class. Some
            // proxies are requested with false and others with applicationMode.Mode, and that
            // choice is kept per service.
            _assetTemplateDomainService = domainServiceProxy.GetServiceProxy<IAssetTemplateDomainService>(false);
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            _attachmentLabelDomainService = domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>(false);
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode);
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(false);
            _manufacturerDomainService = domainServiceProxy.GetServiceProxy<IManufacturerDomainService>(applicationMode.Mode);
            _tagDomainService = domainServiceProxy.GetServiceProxy<ITagDomainService>(false);
            // Only the repository is null-checked; the exception message is just the parameter
            // name.
            _assetTemplateImportRepository = assetTemplateImportRepository ?? throw new TESSALinkException($"{nameof(assetTemplateImportRepository)}");
        }

        /// <summary>
        /// The repository reads from its FileStream property, so the stream must be assigned before
        /// GetAll is called on it. This state is shared on the repository instance.
        /// </summary>
        public override async Task<AssetTemplateImport[]> GetAll(Stream stream)
        {
            _assetTemplateImportRepository.FileStream = stream;

            return await _assetTemplateImportRepository.GetAll("GetAll");
        }

        /// <summary>
        /// Expects rows already checked by VerifyImport, so ids and published file names are in
        /// place. Excluded rows are copied into the result unchanged and are not created.
        /// </summary>
        public override async Task<ImportResult<AssetTemplateImport>> Import(string tenantId, ImportResult<AssetTemplateImport> imports)
        {
            List<AssetTemplateImport> addedTemplates = new List<AssetTemplateImport>();
            DateTime processStart = DateTime.UtcNow;

            foreach (var template in imports.Added)
            {
                // Each template gets its own modified date at the moment it is created, not one
                // timestamp for the whole batch.
                template.SetModifiedDate(DateTime.UtcNow);
                var newTemplate = await _assetTemplateDomainService.CreateNew(tenantId, template);
                addedTemplates.Add(newTemplate as AssetTemplateImport);
            }

            // ErrorMessages is not set in this initializer, so the tracking step below only fires
            // if the result type supplies messages itself.
            var result = new ImportResult<AssetTemplateImport> { Added = addedTemplates.ToArray(), Excluded = imports.Excluded.ToArray(), ImportResultType = ImportResultType.Import };

            if (result.ErrorMessages != null && result.ErrorMessages.Any())
            {
                // The total passed is added plus excluded, e.g. 8 created and 2 excluded gives a
                // total of 10.
                TrackDataValidationEvent(tenantId, "Asset Template - Data Import", result.ErrorMessages.Length, result.ExcludedCount, result.AddedCount + result.ExcludedCount, processStart);
            }

            return result;
        }

        /// <summary>
        /// Returns a Verify result listing added rows, excluded rows and messages. With
        /// importAfterVerify set and no messages at all, it returns the Import result instead.
        /// </summary>
        public override async Task<ImportResult<AssetTemplateImport>> VerifyImport(string tenantId, object importFile, bool importAfterVerify = false, bool isZipFile = false)
        {
            Stream excelStream = null;
            List<ZipArchiveEntry> attachments = new();
            DateTime processStart = DateTime.UtcNow;

            // The base class fills the spreadsheet stream and the list of zip entries from
            // importFile; the entries are later matched by name to image, diagram and attachment
            // file names.
            LoadFiles(importFile, ref excelStream, ref attachments, "assettemplate", isZipFile);

            AssetTemplateImport[] imports;

            try
            {
                // Any read failure, such as a malformed spreadsheet, is turned into a
                // loading-error result instead of being thrown.
                imports = await GetAll(excelStream);
            }
            catch (Exception ex)
            {
                return SetLoadingErrorMessages(ex);
            }

            if (imports == null || imports.Length == 0)
            {
                return SetLoadingErrorMessages(new TESSALinkException("No data to import"));
            }

            List<AssetTemplateImport> addedImports = new List<AssetTemplateImport>();
            List<AssetTemplateImport> excludedImports = new List<AssetTemplateImport>();
            List<string> errorMessages = new List<string>();
            // Only part numbers present in the file are searched for below, which limits the
            // existing-template lookup to possible clashes.
            var templatePartNumbers = imports.Select(n => n.PartNumber).ToArray();

            var allManufactures = await _manufacturerDomainService.GetAll(false);
            var allTags = await _tagDomainService.GetAll(false);
            var allAttributes = await _attributeDomainService.GetAll(false);
            // Manufacturers, tags and attributes are fetched without a tenant, while form
            // templates, attachment labels and existing templates are fetched for this tenant.
            var allFormTemplates = await _formTemplateDomainService.GetAll(tenantId);
            var allAttachmentLabels = await _attachmentLabelDomainService.GetAll(tenantId);
            var allTemplates = await _assetTemplateDomainService.Search(tenantId, x => x.TenantId == tenantId && templatePartNumbers.Contains(x.PartNumber));
            var addedPartNumbers = new List<string>();

            foreach (var template in imports)
            {
                if (string.IsNullOrEmpty(template.PartNumber))
                {
                    excludedImports.Add(template);
                    errorMessages.Add("Asset template PartNumber is required.");
                    continue;
                }

                // A repeated part number is skipped without a message and without being excluded;
                // its attributes, schedules and attachments were already merged into the first row
                // by the Check methods.
                if (addedPartNumbers.Any(x => x == template.PartNumber))
                {
                    continue;
                }

                // The part number is recorded before the existence check, so a part number that
                // already exists is reported once even if it appears on several rows.
                addedPartNumbers.Add(template.PartNumber);
                // TenantId must be set before the checks, because tag associations and file
                // publishing read template.TenantId.
                template.TenantId = tenantId;

                #region Verify existence

                if (allTemplates.Any(x => x.PartNumber == template.PartNumber))
                {
                    excludedImports.Add(template);
                    errorMessages.Add($"Asset Template '{template.PartNumber}' already exists.");
                    continue;
                }

                #endregion

                // The flag collects failures across every check instead of stopping at the first,
                // so one row can produce several messages. Example: a missing description plus an
                // unknown tag gives two messages and one exclusion.
                bool hasError = false;

                CheckDescription(template, errorMessages, ref hasError);

                CheckTags(template, errorMessages, allTags, ref hasError);

                CheckAttributes(template, imports, errorMessages, allAttributes, ref hasError);

                CheckManufacturer(template, errorMessages, allManufactures, ref hasError);

                CheckSchedules(template, imports, errorMessages, allFormTemplates, ref hasError);

                // The image and diagram are published whenever their files are found, even if
                // earlier checks failed, so a row that ends up excluded may already have published
                // files.
                hasError = await CheckImage(template, attachments, errorMessages, hasError);

                hasError = await CheckDiagram(template, attachments, errorMessages, hasError);

                // The accumulated flag is passed in here, so attachments are only published when
                // every earlier check has passed.
                hasError = await CheckAttachments(template, imports, allAttachmentLabels, attachments, errorMessages, hasError);

                if (hasError)
                {
                    excludedImports.Add(template);
                }
                else
                {
                    addedImports.Add(template);
                }
            }

            ImportResult<AssetTemplateImport> result = new ImportResult<AssetTemplateImport>
            {
                Added = addedImports.ToArray(),
                Excluded = excludedImports.ToArray(),
                ErrorMessages = errorMessages.ToArray(),
                ImportResultType = ImportResultType.Verify
            };

            // Every exclusion path also adds a message, so an empty message list means nothing was
            // excluded and the whole file can be imported.
            if (importAfterVerify && result.ErrorMessages.Length == 0)
            {
                return await Import(tenantId, result);
            }
            else
            {
                if (result.ErrorMessages != null && result.ErrorMessages.Any())
                {
                    TrackDataValidationEvent(tenantId, "Asset Template - Data Import Verification", result.ErrorMessages.Length, result.ExcludedCount, result.AddedCount + result.ExcludedCount, processStart);
                }

                return result;
            }
        }

        /// <summary>
        /// Merges the import attachments of all rows with this part number into new Attachment
        /// objects with GUID-based internal names. It checks each one against the zip entries and
        /// labels, and publishes the file only while no error has been recorded. It returns the
        /// incoming flag OR'd with any new failure.
        /// </summary>
        private async Task<bool> CheckAttachments(AssetTemplateImport template, AssetTemplateImport[] assets, IAttachmentLabel[] allAttachmentLabels, List<ZipArchiveEntry> attachments, List<string> errorMessages, bool hasError)
        {
            bool error = hasError;

            try
            {
                // The label is first built with an empty id and only the imported name; the id is
                // filled in below once the name is matched to a known label.
                template.Attachments = assets.Where(x => x.PartNumber == template.PartNumber && x.ImportAttachments != null)
                    .SelectMany(x => x.ImportAttachments).
                    Select(x => new Attachment
                    {
                        Name = x.Name,
                        InternalName = Guid.NewGuid() + Path.GetExtension(x.Name),
                        Description = x.Description,
                        EffectiveDate = DateTime.UtcNow,
                        AttachmentLabel = x.AttachmentLabel != null ? IdNameValueObject.CreateNew("", x.AttachmentLabel.Name) : null,
                    }).
                    ToArray();
            }
            catch (Exception ex)
            {
                // A failure while building the list returns at once, so none of this template's
                // attachments are checked or published.
                errorMessages.Add($"Asset template: {template.PartNumber}. {$"An error occurred while listing the attachments. Error: {ex.Message}"}");
                return true;
            }

            foreach (var attachment in template.Attachments)
            {
                if (string.IsNullOrEmpty(attachment.Name))
                {
                    errorMessages.Add($"Asset template: {template.PartNumber}. Attachment.Name is required.");
                    error = true;
                    continue;
                }

                // Zip entries are matched by name without regard to case, e.g. "Manual.PDF" in the
                // sheet matches an entry "manual.pdf".
                var file = attachments.FirstOrDefault(x => x.Name.ToLower() == attachment.Name.ToLower());

                if (file == null)
                {
                    errorMessages.Add($"Asset template: {template.PartNumber}. Attachment name: {attachment.Name}. The file defined as attachment was not found.");
                    // A missing file does not skip the label check, so the same attachment can
                    // report both a missing file and a bad label.
                    error = true;
                }

                if (attachment.AttachmentLabel == null)
                {
                    errorMessages.Add($"Asset template: {template.PartNumber}. Attachment name: {attachment.Name}. The field Attachment.AttachmentLabel.Name is required.");
                    error = true;
                    continue;
                }

                var label = allAttachmentLabels.FirstOrDefault(x => x.Name.ToLower() == attachment.AttachmentLabel.Name.ToLower());

                if (label == null)
                {
                    errorMessages.Add($"Asset template: {template.PartNumber}. Label: {attachment.AttachmentLabel.Name}. Attachment name: {attachment.Name}. The field Attachment.AttachmentLabel.Name, was not found.");
                    error = true;
                }
                else
                {
                    attachment.AttachmentLabelId = (label as AttachmentLabel).Id;
                    attachment.AttachmentLabel.Id = attachment.AttachmentLabelId;
                }

                // The error flag is never reset inside the loop, so after the first failing
                // attachment the later ones are still checked but none are published. Example:
                // with attachments A, B and C, if B's label is unknown, A is published and C is
                // not.
                if (!error)
                {
                    try
                    {
                        using (var fileMemory = new MemoryStream())
                        {
                            await file.Open().CopyToAsync(fileMemory);
                            // The published name is the GUID plus the original extension, so two
                            // attachments with the same file name do not collide in storage.
                            await _fileDomainService.PublishFile(template.TenantId, attachment.InternalName, fileMemory.ToByteArray());
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMessages.Add($"Asset template: {template.PartNumber}. Attachment: {attachment.Name}. An error ocurred while publishing attachment. Error: {ex.Message}");
                        error = true;
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Replaces template.Attributes with the merged import attributes of all rows sharing the
        /// part number. It then matches each one to a global attribute by name and data type. A
        /// parse error in this step reports one message and leaves the list unchecked.
        /// </summary>
        private void CheckAttributes(AssetTemplateImport template, AssetTemplateImport[] templates, List<string> errorMessages, IAttribute[] allAttributes, ref bool hasError)
        {
            try
            {
                // A data type that is missing or cannot be parsed falls back to Text. The unit is
                // parsed with its spaces removed, and an unparsable unit becomes null. Drop-down
                // values are split on ';' and trimmed, e.g. "Low; High" gives ["Low", "High"].
                template.Attributes = templates.Where(x => x.PartNumber == template.PartNumber && x.ImportAttributes != null)
                    .SelectMany(x => x.ImportAttributes).
                    Select(x => new AssetTemplateAttribute
                    {
                        Attribute = new PribeVio.TESSALink.Model.Attributes.Attribute { Name = x.Name, DataType = Enum.TryParse(x.DataType?.Trim(), true, out AttributeDataType type) ? type : AttributeDataType.Text },
                        Value = x.Value,
                        UnitOfMeasurement = x.Uom != null && Enum.TryParse(x.Uom.Replace(" ", string.Empty), true, out PribeVio.Ignite.Measurements.MeasurementUnit unit) ? unit : null,
                        DefaultValues = !string.IsNullOrEmpty(x.DropDownValues) ? x.DropDownValues.Split(';').Select(f => f.Trim()).ToArray() : null,
                        MaxValue = x.MaxValue,
                        MinValue = x.MinValue
                    }).
                    ToArray();
            }
            catch (Exception ex)
            {
                errorMessages.Add($"Asset template: {template.PartNumber}. {$"An error occurred while listing the attributes. Error: {ex.Message}"}");
                hasError = true;
                return;
            }

            foreach (var assetAttribute in template.Attributes)
            {
                if (string.IsNullOrEmpty(assetAttribute.Attribute.Name))
                {
                    errorMessages.Add($"Asset template: {template.PartNumber}. Attribute.Name is required.");
                    hasError = true;
                }
                else
                {
                    // The match needs both the trimmed name, ignoring case, and the same data
                    // type. An attribute with a known name but a different type is reported as not
                    // existing.
                    var global = allAttributes.FirstOrDefault(x => x.Name.Trim().ToLowerInvariant().Equals(assetAttribute.Attribute.Name.Trim().ToLowerInvariant(), StringComparison.InvariantCultureIgnoreCase) && x.DataType.ToString() == assetAttribute.Attribute.DataType.ToString());

                    if (global == null)
                    {
                        errorMessages.Add($"Asset template: {template.PartNumber}. Attribute: {assetAttribute.Attribute.Name} with type {assetAttribute.Attribute.DataType.ToString()} does not exist.");
                        hasError = true;
                    }
                    else
                    {
                        // The asset attribute takes the global attribute's id as its own Id.
                        assetAttribute.Id = (global as PribeVio.TESSALink.Model.Attributes.Attribute).Id;
                    }
                }

                // Number attributes need a unit. A unit text that failed to parse is null by now,
                // so it is reported the same way as a missing one.
                if (assetAttribute.Attribute.DataType == AttributeDataType.Number)
                {
                    if (!assetAttribute.UnitOfMeasurement.HasValue)
                    {
                        errorMessages.Add($"Asset template: {template.PartNumber}. Attribute: {assetAttribute.Attribute.Name}. Measurement Unit is required.");
                        hasError = true;
                    }
                }
            }
        }

        private void CheckDescription(AssetTemplateImport template, List<string> errorMessages, ref bool hasError)
        {
            if (string.IsNullOrEmpty(template.Description))
            {
                errorMessages.Add($"Asset template: {template.PartNumber}. Description is required.");
                hasError = true;
            }
        }

        /// <summary>
        /// Works like CheckImage for the diagram. Matching ignores case, and the stored name is the
        /// zip entry's own name, not the name written in the sheet.
        /// </summary>
        private async Task<bool> CheckDiagram(AssetTemplateImport template, List<ZipArchiveEntry> attachments, List<string> errorMessages, bool hasError)
        {
            bool error = hasError;

            if (template.Diagram != null && !string.IsNullOrEmpty(template.Diagram.Name))
            {
                var file = attachments.FirstOrDefault(x => x.Name.ToLower() == template.Diagram.Name.ToLower());

                if (file == null)
                {
                    errorMessages.Add($"Asset template: {template.PartNumber}. File name: {template.Diagram.Name}. The file defined as asset template diagram, was not found.");
                    error = true;
                }
                else
                {
                    var templateDiagram = new Attachment
                    {
                        EffectiveDate = DateTime.UtcNow,
                        InternalName = Guid.NewGuid() + Path.GetExtension(file.Name),
                        Name = file.Name
                    };

                    try
                    {
                        using (var fileMemory = new MemoryStream())
                        {
                            await file.Open().CopyToAsync(fileMemory);
                            await _fileDomainService.PublishFile(template.TenantId, templateDiagram.InternalName, fileMemory.ToByteArray());
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMessages.Add($"Asset template: {template.PartNumber}. {$"An error ocurred while publishing asset template diagram. Error: {ex.Message}"}");
                        error = true;
                    }

                    // The diagram is replaced even when publishing failed; the error flag already
                    // marks the row as excluded.
                    template.Diagram = templateDiagram;
                }
            }

            return error;
        }

        /// <summary>
        /// A blank or absent image is allowed and skipped. Otherwise the named zip entry is
        /// published under a new GUID-based name, and template.Image is replaced with a fresh
        /// Attachment describing it.
        /// </summary>
        private async Task<bool> CheckImage(AssetTemplateImport template, List<ZipArchiveEntry> attachments, List<string> errorMessages, bool hasError)
        {
            bool error = hasError;

            if (template.Image != null && !string.IsNullOrEmpty(template.Image.Name))
            {
                var file = attachments.FirstOrDefault(x => x.Name.ToLower() == template.Image.Name.ToLower());

                if (file == null)
                {
                    errorMessages.Add($"Asset template: {template.PartNumber}. File name: {template.Image.Name}. The file defined as asset template image, was not found.");
                    error = true;
                }
                else
                {
                    var templateImage = new Attachment
                    {
                        EffectiveDate = DateTime.UtcNow,
                        InternalName = Guid.NewGuid() + Path.GetExtension(file.Name),
                        Name = file.Name
                    };

                    try
                    {
                        using (var fileMemory = new MemoryStream())
                        {
                            await file.Open().CopyToAsync(fileMemory);
                            await _fileDomainService.PublishFile(template.TenantId, templateImage.InternalName, fileMemory.ToByteArray());
                        }
                    }
                    catch (Exception ex)
                    {
                        // This message lacks the colon after "Asset template" that the other
                        // messages use.
                        errorMessages.Add($"Asset template {template.PartNumber}. {$"An error ocurred while publishing image. Error: {ex.Message}"}");
                        error = true;
                    }

                    template.Image = templateImage;
                }
            }

            return error;
        }

        /// <summary>
        /// The manufacturer is optional. A null or whitespace-only name is skipped, and a given
        /// name must match an existing manufacturer after trimming, ignoring case; its id is then
        /// stored on the template.
        /// </summary>
        private void CheckManufacturer(AssetTemplateImport template, List<string> errorMessages, IManufacturer[] allManufactures, ref bool hasError)
        {
            if (template.Manufacturer != null && !string.IsNullOrEmpty(template.Manufacturer.Name?.Trim()))
            {
                var instance = allManufactures.FirstOrDefault(x => x.Name.Trim().Equals(template.Manufacturer.Name.Trim(), StringComparison.InvariantCultureIgnoreCase));

                if (instance == null)
                {
                    errorMessages.Add($"Asset template: {template.PartNumber}. Manufacturer: {template.Manufacturer.Name}. Manufacturer.Name is invalid.");
                    hasError = true;
                    return;
                }

                template.ManufacturerId = (instance as Manufacturer).Id;
            }
        }

        /// <summary>
        /// Merges the import schedules of all rows with this part number and drops entries without
        /// a template name without any message. Each schedule gets a new "assetSchedule::" id and a
        /// start date of now. Frequency and warning intervals are created only when an interval
        /// type text is present.
        /// </summary>
        private void CheckSchedules(AssetTemplateImport template, AssetTemplateImport[] templates, List<string> errorMessages, IFormTemplate[] allFormTemplates, ref bool hasError)
        {
            try
            {
                // An interval type that cannot be parsed is stored as a null Type, which the loop
                // below reports together with the list of valid names.
                template.Schedules = templates.Where(x => x.PartNumber == template.PartNumber && x.ImportSchedules != null)
                    .SelectMany(x => x.ImportSchedules).
                    Where(x => x != null && x.Template != null && !string.IsNullOrEmpty(x.Template.Name)).
                    Select(t => new AssetTemplateSchedule
                    {
                        TemplateId = t.Template.Name,
                        Frequency = t.ScheduleFrequency != null && !string.IsNullOrEmpty(t.ScheduleFrequency.IntervalType) ? new PribeVio.Ignite.Intervals.Interval { Type = Enum.TryParse(t.ScheduleFrequency.IntervalType, true, out PribeVio.Ignite.Intervals.IntervalType type) ? type : null, Unit = t.ScheduleFrequency.Unit } : null,
                        Warning = t.ScheduleWarning != null && !string.IsNullOrEmpty(t.ScheduleWarning.IntervalType) ? new PribeVio.Ignite.Intervals.Interval { Type = Enum.TryParse(t.ScheduleWarning.IntervalType, true, out PribeVio.Ignite.Intervals.IntervalType warningType) ? warningType : null, Unit = t.ScheduleWarning.Unit } : null,
                        Id = $"assetSchedule::{Guid.NewGuid()}",
                        StartDate = DateTime.UtcNow
                    }).
                    ToArray();
            }
            catch (Exception ex)
            {
                errorMessages.Add($"Asset template: {template.PartNumber}. {$"An error occurred while listing the schedules. Error: {ex.Message}"}");
                hasError = true;
                return;
            }

            foreach (var schedule in template.Schedules)
            {
                if (schedule.Frequency != null)
                {
                    if (schedule.Frequency.Type == null)
                    {
                        errorMessages.Add($"Asset template: {template.PartNumber}. Invalid Schedule.Frequency.Type. Possible values: {string.Join(", ", Enum.GetNames(typeof(Ignite.Intervals.IntervalType)))}");
                        hasError = true;
                    }

                    if (schedule.Frequency.Unit == null)
                    {
                        errorMessages.Add($"Asset template: {template.PartNumber}. Schedule.Frequency.Unit is required.");
                        hasError = true;
                    }
                }

                if (schedule.Warning != null)
                {
                    if (schedule.Warning.Type == null)
                    {
                        errorMessages.Add($"Asset template: {template.PartNumber}. Invalid Schedule.Warning.Type. Possible values: {string.Join(", ", Enum.GetNames(typeof(Ignite.Intervals.IntervalType)))}");
                        hasError = true;
                    }

                    if (schedule.Warning.Unit == null)
                    {
                        errorMessages.Add($"Asset template: {template.PartNumber}. Schedule.Warning.Unit is required.");
                        hasError = true;
                    }
                }

                // TemplateId holds the form template name until this point and is replaced by the
                // matched form template's Id. An unmatched name keeps the name and marks the row
                // as failed.
                if (!string.IsNullOrEmpty(schedule.TemplateId))
                {
                    var instance = allFormTemplates.FirstOrDefault(x => x.Name.Equals(schedule.TemplateId.Trim(), StringComparison.InvariantCultureIgnoreCase));

                    if (instance == null)
                    {
                        errorMessages.Add($"Asset template: {template.PartNumber}. Schedule.Template.Name is invalid. Template: {schedule.TemplateId}");
                        hasError = true;
                        continue;
                    }

                    schedule.TemplateId = (instance as FormTemplate).Id;
                }
            }
        }

        /// <summary>
        /// Tags are required. TagNames is split on ';', and each entry is compared to the known tag
        /// names after lowercasing and trimming. If any entry is unknown, no tag ids are set.
        /// </summary>
        private void CheckTags(AssetTemplateImport template, List<string> errorMessages, ITag[] allTags, ref bool hasError)
        {
            if (string.IsNullOrEmpty(template.TagNames))
            {
                errorMessages.Add($"Asset template: {template.PartNumber}. TagNames is required.");
                hasError = true;
            }
            else
            {
                var tags = template.TagNames.Split(';').Distinct();
                // The query is deferred, so it runs again at Count and at Join. A trailing ';'
                // yields an empty entry, which is reported as not found unless a tag's name trims
                // to empty.
                var invalidTags = tags.Where(x => !allTags.Select(t => t.Name.ToLowerInvariant().Trim()).Contains(x.ToLowerInvariant().Trim()));

                if (invalidTags.Count() > 0)
                {
                    errorMessages.Add($"Asset template:'{template.PartNumber}'. Tags: {string.Join(", ", invalidTags)}. One or more tags were not found.");
                    hasError = true;
                }
                else
                {
                    var tagAssociates = new List<TagAssociation>();

                    foreach (var tag in tags)
                    {
                        // Matching here repeats the rule from the invalid-tag check, so every
                        // entry finds a tag. The null check only guards the lookup.
                        var instance = allTags.FirstOrDefault(n => n.Name.ToLowerInvariant().Trim() == tag.ToLowerInvariant().Trim());

                        if (instance != null)
                        {
                            tagAssociates.Add(new TagAssociation
                            {
                                TagId = (instance as Tag).Id,
                                TenantId = template.TenantId
                            });
                        }
                    }

                    // Each association carries the row's TenantId, set in VerifyImport before this
                    // check runs.
                    template.TagIds = tagAssociates.ToArray();
                }
            }
        }
    }
}
