/*
 * Checks and imports form templates from an uploaded file, which can be a zip archive holding
 * diagram files. VerifyImport loads the stream and attachments and reads the template rows through
 * the repository. It fetches existing templates, form types, tags and attributes once, then runs
 * each uniquely named row through CheckFormType, CheckDiagram, CheckTags and CheckSections. Each
 * template lands in Added or Excluded, with messages collected along the way. Import creates each
 * added template through the form template domain service. Diagram files are published to file
 * storage during verification, before Import runs.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Extensions;
using PribeVio.TESSALink.Domain.Import.Forms;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Tags;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Domain.Import.Attributes;
using PribeVio.TESSALink.Domain.Import.Assets;



namespace PribeVio.TESSALink.Domain.Import.FormTemplates
{
    /// <summary>
    /// LoadFiles, SetLoadingErrorMessages and the Track*Event methods are called without
    /// qualification and come from the ImportDomainService base.
    /// </summary>
    public class FormTemplateImportDomainService : ImportDomainService<FormTemplateImport>, IFormTemplateImportDomainService
    {
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;
        private readonly IImportRepository<FormTemplateImport> _formTemplateImportRepository;
        private readonly IFormTypeDomainService _formTypeDomainService;
        private readonly ITagDomainService _tagDomainService;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="FormTemplateImportDomainService"/> class.
        /// </summary>
        /// <param name="formTemplateImportRepository">The form template import repository.</param>
        /// <param name="applicationContext">The application context.</param>
        /// <param name="fileDomainService">The file domain service.</param>
        /// <param name="currentUser">The current user.</param>
        /// <param name="domainServiceProxy">The domain service proxy.</param>
        /// <param name="applicationMode">The application mode.</param>
        /// <exception cref="TESSALinkException">formTemplateImportRepository</exception>
        public FormTemplateImportDomainService(
			IImportRepository<FormTemplateImport> formTemplateImportRepository,
			IApplicationContext applicationContext,
            IFileDomainService fileDomainService,
            ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy,
            IApplicationMode applicationMode)
			: base(applicationContext,
                  fileDomainService,
                  currentUser,
                  domainServiceProxy,
                  applicationMode)
        {
            // Attribute, file and form type proxies are resolved for the current application mode,
            // while the form template and tag proxies use the parameterless overload.
            // _fileDomainService comes from the proxy, not from the fileDomainService argument,
            // which goes only to the base.
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode);
            _formTypeDomainService = domainServiceProxy.GetServiceProxy<IFormTypeDomainService>(applicationMode.Mode);
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>();
            _tagDomainService = domainServiceProxy.GetServiceProxy<ITagDomainService>();
            // A null repository stops construction with a TESSALinkException whose message is the
            // parameter name.
            _formTemplateImportRepository = formTemplateImportRepository ?? throw new TESSALinkException("formTemplateImportRepository");
        }
        #endregion

        #region Functions

        public override async Task<FormTemplateImport[]> GetAll(Stream stream)
        {
            // The repository reads from its FileStream property, so the stream must be set on it
            // before the GetAll call below.
            _formTemplateImportRepository.FileStream = stream;
            return await _formTemplateImportRepository.GetAll("GetAll");
        }

        /// <summary>
        /// Only imports.Added is created. Excluded is copied through unchanged, and ErrorMessages
        /// is not carried into the returned result.
        /// </summary>
        public override async Task<ImportResult<FormTemplateImport>> Import(string tenantId, ImportResult<FormTemplateImport> imports)
        {
            var addedTemplates = new List<FormTemplateImport>();

            var processStart = DateTime.UtcNow;

            foreach (var import in imports.Added)
            {
                import.SetModifiedDate(DateTime.UtcNow);
                // Each template is stamped with the current UTC time as its modified date before
                // it is created.
                var template = await _formTemplateDomainService.CreateNew(tenantId, import);

                // The created object goes through an as cast, so any result that is not a
                // FormTemplateImport is stored as null.
                addedTemplates.Add(template as FormTemplateImport);
            }

            ImportResult<FormTemplateImport> output = new ImportResult<FormTemplateImport>()
            {
                Added = addedTemplates.ToArray(),
                Excluded = imports.Excluded.ToArray(),
                ImportResultType = ImportResultType.Import
            };

            // The import event is tracked only when at least one template was created. It is given
            // the count and the start time taken before the loop.
            if (output.Added != null && output.Added.Any())
            {
                TrackDataImportEvent(tenantId, $"Form Template - Data Import", "Record Count", output.Added.Length, processStart);
            }

            return output;
        }

        public override async Task<ImportResult<FormTemplateImport>> VerifyImport(string tenantId, object importFile, bool importAfterVerify = false, bool isZipFile = false)
        {
            Stream stream = null;
            var attachments = new List<ZipArchiveEntry>();

            var processStart = DateTime.UtcNow;

            // LoadFiles fills stream and the attachment entries through ref, using "formtemplate"
            // and the isZipFile flag.
            LoadFiles(importFile, ref stream, ref attachments, "formtemplate", isZipFile);

            FormTemplateImport[] templates;
            try
            {
                templates = await GetAll(stream);
            }
            catch (Exception exc)
            {
                // A failure while reading rows is returned as an error result rather than thrown.
                return SetLoadingErrorMessages(exc);
            }

            // A null or empty row set also becomes an error result, so the lookups below never run
            // on empty input.
            if (templates == null || templates.Length == 0)
            {
                return SetLoadingErrorMessages(new TESSALinkException("No data to import"));
            }

            var newTemplates = new List<FormTemplateImport>();
            var excludedTemplates = new List<FormTemplateImport>();
            var errorMessages = new List<string>();

            // Queries to avoid multiple database queries from inside the iteration
            var existentTemplates = await _formTemplateDomainService.GetAll(tenantId, false);
            var allFormTypes = await _formTypeDomainService.GetAll(tenantId);
            var allTags = await _tagDomainService.GetAll();
            var allAttributes = await _attributeDomainService.GetAll();
            var iteratedTemplates = new List<string>();

            foreach (var template in templates)
            {
                // A whitespace-only name such as "  " trims to "" and is excluded with a message.
                if (string.IsNullOrEmpty(template.Name) || string.IsNullOrEmpty(template.Name.Trim()))
                {
                    excludedTemplates.Add(template);
                    errorMessages.Add($"Name is required.");
                    continue;
                }

                // Rows repeating an exact, case-sensitive name are skipped silently, neither added
                // nor excluded. Their sections are still merged into the first row's template by
                // CheckSections. For example, two "Pump" rows with sections A and B give one
                // template holding both sections.
                if (iteratedTemplates.Any(x => x.Equals(template.Name)))
                {
                    continue;
                }

                iteratedTemplates.Add(template.Name);

                // Names are compared with existing templates exactly and case-sensitively, so
                // "pump" does not collide with an existing "Pump".
                if (existentTemplates.Any(x => x.Name.Equals(template.Name)))
                {
                    excludedTemplates.Add(template);
                    errorMessages.Add($"Template '{template.Name}' already exists.");
                    continue;
                }

                template.TenantId = tenantId;

                // The error flag accumulates across all four checks. Every check runs even after
                // an earlier one fails, so all messages for a template are collected. The async
                // checks take and return the flag because async methods cannot have ref
                // parameters.
                var templateHasError = false;

                // A missing report title falls back to the template name.
                if (string.IsNullOrEmpty(template.ReportTitle))
                {
                    template.ReportTitle = template.Name;
                }

                CheckFormType(template, allFormTypes, errorMessages, ref templateHasError);
                templateHasError = await CheckDiagram(template, attachments, errorMessages, templateHasError);
                CheckTags(template, allTags, errorMessages, ref templateHasError);
                templateHasError = await CheckSections(template, templates, attachments, allAttributes, errorMessages, templateHasError);

                if (templateHasError)
                {
                    excludedTemplates.Add(template);
                }
                else
                {
                    newTemplates.Add(template);
                }
            }

            ImportResult<FormTemplateImport> output = new ImportResult<FormTemplateImport>()
            {
                Added = newTemplates.ToArray(),
                Excluded = excludedTemplates.ToArray(),
                ErrorMessages = errorMessages.ToArray(),
                ImportResultType = ImportResultType.Verify
            };

            // Import runs only when no message was produced for any template, so a single bad row
            // blocks the whole file. In that case the Import result is returned and no validation
            // event is tracked.
            if (importAfterVerify && output.ErrorMessages.Length == 0)
            {
                return await Import(tenantId, output);
            }

            // The validation event reports the error count, the excluded count and the total of
            // added plus excluded templates.
            if (output.ErrorMessages != null && output.ErrorMessages.Any())
            {
                TrackDataValidationEvent(tenantId, $"Form Template - Data Import Verification", output.ErrorMessages.Length, output.ExcludedCount, output.AddedCount + output.ExcludedCount, processStart);
            }

            return output;
        }

        /// <summary>
        /// Returns the incoming flag, set to true if the diagram fails. It never clears an earlier
        /// error.
        /// </summary>
        private async Task<bool> CheckDiagram(FormTemplateImport template, List<ZipArchiveEntry> attachments, List<string> errorMessages, bool hasError)
        {
            var diagramHasError = hasError;

            // A template without a diagram name skips the diagram check entirely.
            if (template.FormDiagram != null && !string.IsNullOrEmpty(template.FormDiagram.Name))
            {
                // When several entries share the name, ignoring case, the first one is used.
                var file = attachments.FirstOrDefault(x => x.Name.ToLower() == template.FormDiagram.Name.ToLower());
                // The diagram name must match a zip entry name, ignoring case. A plain file upload
                // presumably yields no entries, which would make this lookup fail.
                if (file == null)
                {
                    errorMessages.Add($"Form template: {template.Name}. Diagram name: {template.FormDiagram.Name}. The file defined as form diagram was not found. ");
                    diagramHasError = true;
                }
                else
                {
                    // The stored name is a new GUID plus the entry's extension. For example,
                    // "plan.PNG" is stored as "<guid>.PNG", while Name keeps "plan.PNG".
                    var formTemplateDiagram = new Attachment()
                    {
                        EffectiveDate = DateTime.UtcNow,
                        InternalName = Guid.NewGuid().ToString() + Path.GetExtension(file.Name),
                        Name = file.Name
                    };

                    try
                    {
                        using (Stream stream = new MemoryStream())
                        {
                            // The entry is copied into memory so its bytes can be published under
                            // the tenant and the generated internal name.
                            file.Open().CopyTo(stream);
                            await _fileDomainService.PublishFile(template.TenantId, formTemplateDiagram.InternalName, stream.ToByteArray());
                        }
                    }
                    catch (Exception ex)
                    {
                        errorMessages.Add($"Form template: {template.Name}. An error ocurred while publishing form diagram. Error: {ex.Message}");
                        diagramHasError = true;
                    }

                    // The new attachment replaces FormDiagram even when publishing failed; that
                    // case is already flagged as an error.
                    template.FormDiagram = formTemplateDiagram;
                }
            }

            return diagramHasError;
        }

        /// <summary>
        /// Form type is optional: with no type name, no error is raised and FormTypeId stays
        /// unchanged.
        /// </summary>
        private void CheckFormType(FormTemplateImport template, IFormType[] allFormTypes, List<string> errorMessages, ref bool hasError)
        {
            if (template.FormType != null && !string.IsNullOrEmpty(template.FormType.Name.Trim()))
            {
                // The match trims both sides and ignores case, so " inspection " finds
                // "Inspection".
                var formType = allFormTypes.FirstOrDefault(x => x.Name.Trim().Equals(template.FormType.Name.Trim(), StringComparison.InvariantCultureIgnoreCase));
                if (formType == null)
                {
                    errorMessages.Add($"Form template: {template.Name}. Form type: {template.FormType.Name}. FormType.Name is invalid ");
                    hasError = true;
                    return;
                }

                // On a match, the type's Id is stored on the template through a cast to FormType.
                template.FormTypeId = (formType as FormType).Id; ;
            }
        }

        /// <summary>
        /// Builds sections from every row whose name matches the template's, ignoring case. Each
        /// distinct section name becomes one section, and each row with a Field becomes a field. It
        /// then validates the fields and returns the incoming flag, set to true on any field error.
        /// </summary>
        private async Task<bool> CheckSections(FormTemplateImport template, FormTemplateImport[] templates, List<ZipArchiveEntry> attachments, IAttribute[] attributes, List<string> errorMessages, bool hasError)
        {
            var sectionHasError = hasError;

            try
            {
                var linearSectionData = templates
                    .Where(rowToSection => !string.IsNullOrEmpty(rowToSection.Name)
                        && rowToSection.Name.Equals(template.Name, StringComparison.InvariantCultureIgnoreCase)
                        && rowToSection.ImportSections != null
                        && rowToSection.ImportSections.Any())
                    .SelectMany(x => x.ImportSections)
                    .ToArray();

                // Field values are derived as follows. Tags and dropdown values split on ';', so
                // "Pass;Fail" gives two values. DataType parses case-insensitively, with
                // "dropdown" giving DropDown and any unknown text giving Text. AttributeId is the
                // Id of the attribute whose trimmed, lower-cased name and DataType string both
                // match, otherwise an empty string.
                template.FormTemplateSections = linearSectionData
                    .Where(s => !string.IsNullOrEmpty(s.Name))
                    .Select(s => s.Name)
                    .Distinct()
                    .Select(sectionName => new FormTemplateSection
                    {
                        Name = sectionName,
                        FormTemplateFields = linearSectionData
                            .Where(sectionRow => sectionRow.Name == sectionName && sectionRow.Field != null)
                            .Select(sectionRow => new FormTemplateField
                            {
                                Name = sectionRow.Field.Name,
                                Tags = sectionRow.Field.TagNames?.Split(';'),
                                FieldDiagram = sectionRow.Field.Diagram == null ? null : new Attachment()
                                {
                                    Name = sectionRow.Field.Diagram.Name
                                },
                                IsPassFail = sectionRow.Field.IsPassFail,
                                IsRequired = sectionRow.Field.IsRequired,
                                Type = (Enum.TryParse<FormFieldType>(sectionRow.Field.DataType, true, out var dataType) ? dataType : FormFieldType.Text),
                                AttributeId = (!string.IsNullOrEmpty(sectionRow.Field.AttributeName) 
                                && !string.IsNullOrEmpty(sectionRow.Field.AttributeDataType) 
                                && attributes.Any(n => n.Name.ToLowerInvariant().Trim() == sectionRow.Field.AttributeName.ToLowerInvariant().Trim() && n.DataType.ToString() == sectionRow.Field.AttributeDataType.ToString())) ? (attributes.FirstOrDefault(n => n.Name.ToLowerInvariant().Trim() == sectionRow.Field.AttributeName.ToLowerInvariant().Trim() && n.DataType.ToString() == sectionRow.Field.AttributeDataType.ToString()) as PribeVio.TESSALink.Model.Attributes.Attribute).Id : string.Empty,
                                DefaultValues = !string.IsNullOrEmpty(sectionRow.Field.DropDownValues) ? sectionRow.Field.DropDownValues.Split(';') : null
                            }).ToArray()
                    }).Distinct().ToArray();
            }
            catch (Exception ex)
            {
                // Any failure while building sections is recorded as a message and flags the
                // template.
                errorMessages.Add($"Form template: {template.Name}. An error occurred while listing the sections. Error: {ex.Message}");
                sectionHasError = true;
            }

            foreach (var section in template.FormTemplateSections)
            {
                foreach (var field in section.FormTemplateFields)
                {
                    // A field without a name is flagged, and its remaining checks are skipped.
                    if (string.IsNullOrEmpty(field.Name))
                    {
                        errorMessages.Add($"Form template: {template.Name}. Section.Field.Name is required.");
                        sectionHasError = true;
                        continue;
                    }

                    if (field.FieldDiagram != null && !string.IsNullOrEmpty(field.FieldDiagram.Name))
                    {
                        // Field diagrams are looked up in the zip entries and published the same
                        // way as the form diagram.
                        var file = attachments.FirstOrDefault(x => x.Name.ToLower() == field.FieldDiagram.Name.ToLower());

                        if (file == null)
                        {
                            errorMessages.Add($"Form template: {template.Name}. Section: {section.Name}. Field: {field.Name}. Diagram name: {field.FieldDiagram.Name}. The file defined as diagram was not found. ");
                            sectionHasError = true;
                        }
                        else
                        {
                            var fieldDiagram = new Attachment()
                            {
                                EffectiveDate = DateTime.UtcNow,
                                InternalName = Guid.NewGuid().ToString() + Path.GetExtension(file.Name),
                                Name = file.Name
                            };

                            try
                            {
                                using (Stream stream = new MemoryStream())
                                {
                                    file.Open().CopyTo(stream);
                                    await _fileDomainService.PublishFile(template.TenantId, fieldDiagram.InternalName, stream.ToByteArray());
                                }
                            }
                            catch (Exception ex)
                            {
                                errorMessages.Add($"Form template: {template.Name}. An error ocurred while publishing form diagram. Error: {ex.Message}");
                                sectionHasError = true;
                            }

                            // As with the form diagram, the new attachment replaces the field's
                            // diagram even when publishing failed.
                            field.FieldDiagram = fieldDiagram;
                        }
                    }
                        
                    // A pass/fail field must be a DropDown with at least two values. Because
                    // DropDown also needs an attribute below, pass/fail fields need one too.
                    if (field.IsPassFail)
                    {
                        if (field.Type != FormFieldType.DropDown)
                        {
                            errorMessages.Add($"Form template: {template.Name}. Section: {section.Name}. Field: {field.Name}. Fields defined as 'Pass/Fail' must be of Dropdown type.");
                            sectionHasError = true;
                        }

                        if (field.DefaultValues == null || field.DefaultValues.Count() < 2)
                        {
                            errorMessages.Add($"Form template: {template.Name}. Section: {section.Name}. Field: {field.Name}. Fields defined as 'Pass/Fail' should have at least two dropdown values.");
                            sectionHasError = true;
                        }
                    }

                    // A DropDown field whose attribute name or data type found no match has an
                    // empty AttributeId and is flagged.
                    if ((field.Type == FormFieldType.DropDown) && string.IsNullOrEmpty(field.AttributeId))
                    {
                        errorMessages.Add($"Form template: {template.Name}. Section.Field.AttributeName null or not found.");
                        sectionHasError = true;
                    }
                }
            }

            return sectionHasError;
        }

        /// <summary>
        /// Tags are required. Only after every listed tag is found are TagIds filled in.
        /// </summary>
        private void CheckTags(FormTemplateImport template, ITag[] allTags, List<string> errorMessages, ref bool hasError)
        {
            if (string.IsNullOrEmpty(template.TagNames))
            {
                errorMessages.Add($"Form template: {template.Name}. TagNames is required.");
                hasError = true;
                return;
            }

            // Names split on ';' without trimming, so "A; B" looks for " B" and fails unless a tag
            // has that exact name.
            var tagList = template.TagNames.Split(';').Distinct();

            // Check if all tags exists;
            var invalidTags = tagList.Where(x => !allTags.Select(t => t.Name).Contains(x));

            if (invalidTags.Count() > 0)
            {
                // All unknown names are joined into one message, for example "X, Y".
                errorMessages.Add($"Form template: {template.Name}. Tags: {string.Join(", ", invalidTags)}. One or more tags were not found.");
                hasError = true;
                return;
            }

            // Ids are taken from the matching tags through a cast to Tag, with duplicates removed.
            template.TagIds = allTags.Where(x => tagList.Contains(x.Name)).Select(x => (x as Tag).Id).Distinct().ToArray();
        }

        #endregion
    }
}
