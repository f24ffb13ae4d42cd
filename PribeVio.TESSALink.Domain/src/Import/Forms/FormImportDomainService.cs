/*
 * Verifies and imports form records read from an import file, which may come with a zip of
 * attachment and signature files. VerifyImport reads the rows through the repository. It looks up
 * the tenant's assets, form templates and attachment labels once, then groups rows by asset
 * number, template name and completed date, so each group becomes one form. Each form passes
 * through the Check methods in a fixed order; they fill the form from its template and asset and
 * add to one shared list of error messages. When the caller asks to import after verifying and no
 * row in the file raised an error, the collected files are published and Import creates each
 * accepted form through the form domain service.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Intervals;
using PribeVio.TESSALink.Domain.Import.Assets;
using PribeVio.TESSALink.Domain.Import.Forms;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Users;
using PribeVio.TESSALink.Model.WorkOrders;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Import.Forms
{
    /// <summary>
    /// Represents a domain service of imports of Form
    /// </summary>
    public class FormImportDomainService : ImportDomainService<FormImport>, IFormImportDomainService
    {
        /// <summary>
        /// Services used to look up assets, attachment labels, forms and form templates for a
        /// tenant, each obtained from the domain service proxy in the constructor.
        /// </summary>
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;
        /// <summary>
        /// Obtained from the proxy for the current application mode rather than taken from the
        /// constructor argument; VerifyImport publishes attachment bytes through this instance.
        /// </summary>
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        /// <summary>
        /// Reads FormImport rows from its FileStream, which must be assigned before each read;
        /// GetAll does this.
        /// </summary>
        private readonly IImportRepository<FormImport> _formImportRepository;
        private readonly IFormTemplateDomainService _formTemplateDomainService;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormImportDomainService"/> class.
        /// </summary>
        /// <param name="formImportRepository">The FormImport repository.</param>
        /// <param name="applicationContext">The application context.</param>
        /// <param name="fileDomainService">The file domain service</param>
        /// <param name="currentUser">The Current User</param>
        /// <param name="domainServiceProxy">The domain service proxy.</param>
        /// <param name="applicationMode">The application mode.</param>
        /// <exception cref="TESSALinkException">formImportRepository</exception>
        public FormImportDomainService(IImportRepository<FormImport> formImportRepository, IApplicationContext applicationContext, IFileDomainService fileDomainService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode)
            : base(applicationContext, fileDomainService, currentUser, domainServiceProxy, applicationMode)
        {
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
            _attachmentLabelDomainService = domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>();
            // Unlike the other proxies, this one is requested for applicationMode.Mode, so the
            // fileDomainService argument only reaches the base class.
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode);
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>();
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>();

            // A null repository is rejected with a TESSALinkException carrying the parameter name;
            // the proxies above are resolved before this check runs.
            _formImportRepository = formImportRepository ?? throw new TESSALinkException(nameof(formImportRepository));
        }

        /// <summary>
        /// Gets all <see cref="T:FormImport" /> from a file.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        public override async Task<FormImport[]> GetAll(Stream stream)
        {
            // The repository reads from whatever stream was last assigned, so the stream has to be
            // set before the GetAll call below; the assignment stays on the shared repository
            // after this method returns.
            _formImportRepository.FileStream = stream;

            // Rows come back as one FormImport per line of the file, not yet validated.
            FormImport[] Forms = await _formImportRepository.GetAll("GetAll");

            return Forms;
        }

        /// <summary>
        /// Imports the specified importResult.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="imports">The imports.</param>
        /// <returns></returns>
        public override async Task<ImportResult<FormImport>> Import(string tenantId, ImportResult<FormImport> imports)
        {
            // Holds what the form domain service returns, not the incoming objects, so the result
            // reflects the created records.
            var addedForms = new List<FormImport>();
            DateTime processStart = DateTime.UtcNow;

            foreach (var addedForm in imports.Added)
            {
                // Each record is stamped with the current UTC time just before it is created.
                addedForm.SetModifiedDate(DateTime.UtcNow);
                var form = await _formDomainService.CreateNew(tenantId, addedForm);

                addedForms.Add(form as FormImport);
            }

            // Rows excluded during verification are carried through unchanged, and no error
            // messages are set at this stage.
            var result = new ImportResult<FormImport>()
            {
                Added = addedForms.ToArray(),
                Excluded = imports.Excluded.ToArray(),
                ImportResultType = ImportResultType.Import
            };

            // An import event is tracked only when at least one form was created; the start time
            // taken above lets the tracker cover the whole loop.
            if (result.Added != null && result.Added.Any())
            {
                TrackDataImportEvent(tenantId, "Form - Data Import", "Record Count", result.Added.Length, processStart);
            }

            return result;
        }

        /// <summary>
        /// Reads the import file and validates each form against the tenant's assets, templates and
        /// labels. It returns the verification result, or, when importAfterVerify is set and no
        /// message was raised, publishes the files and hands the result to Import. Rows whose asset
        /// number, template and completed date repeat an earlier row are merged into that row's
        /// form rather than returned on their own.
        /// </summary>
        public override async Task<ImportResult<FormImport>> VerifyImport(string tenantId, object importFile, bool importAfterVerify = false, bool isZipFile = false)
        {
            Stream importFileStream = null;
            List<ZipArchiveEntry> attachments = new List<ZipArchiveEntry>();
            List<Attachment> filesToUpload = new List<Attachment>();
            DateTime processStart = DateTime.UtcNow;

            // Fills importFileStream and the list of zip entries through ref parameters; the
            // entries are later matched by file name for attachments and signatures.
            LoadFiles(importFile, ref importFileStream, ref attachments, "form", isZipFile);

            FormImport[] forms;
            try
            {
                // Any read failure ends verification with a loading error result instead of
                // throwing.
                forms = await GetAll(importFileStream);
            }
            catch (Exception e)
            {
                return SetLoadingErrorMessages(e);
            }

            // A file with no rows is reported the same way as a read failure.
            if (forms == null || forms.Length == 0)
            {
                return SetLoadingErrorMessages(new TESSALinkException("No data to import"));
            }

            var newForms = new List<FormImport>();
            var excludedForms = new List<FormImport>();
            var errorMessages = new List<string>();

            // Only distinct asset numbers are sent to the search, so many rows for the same asset
            // cost one lookup; rows without an Asset are left out here and excluded in the loop.
            string[] assetNumbers = forms.Where(x => x.Asset != null).Select(x => x.Asset.Number).Distinct().ToArray();

            // Assets, templates and labels are fetched once for the whole file and shared by every
            // form. The same asset object is handed to every form that names it, so a schedule
            // added to it by CheckSchedule for one form is seen by the next.
            IAsset[] allowedtAssets = await _assetDomainService.Search(tenantId, asset => assetNumbers.Contains(asset.Number), true, false, false);

            IFormTemplate[] existentFormTemplates = await _formTemplateDomainService.GetAll(tenantId);

            IAttachmentLabel[] allAttachmentLabels = await _attachmentLabelDomainService.GetAll(tenantId);

            // Keys of the forms already processed: asset number, template name ignoring case, and
            // completed date.
            var iteratedForms = new List<FormImport>();

            //itera sobre cada forms. Cada item de forms é uma linha do arquivo.
            foreach (var form in forms)
            {
                // Rows missing the asset number or the template are excluded with one message each
                // and never reach the grouping key, so they cannot merge with other rows.
                if (form.Asset == null || string.IsNullOrEmpty(form.Asset.Number))
                {
                    excludedForms.Add(form);
                    errorMessages.Add("Asset.Number is required for all records.");
                    continue;
                }

                if (string.IsNullOrEmpty(form.FormTemplate))
                {
                    excludedForms.Add(form);
                    errorMessages.Add("FormTemplate is required for all records.");
                    continue;
                }

                // Only the first row of each key is validated; CheckAttachments and CheckSections
                // collect attachments and sections from every row sharing the key. For example,
                // three rows for asset A-1, the same template and the same completed date yield
                // one form, and the other two rows appear in neither Added nor Excluded.
                if (!iteratedForms.Any(x => x.Asset.Number == form.Asset.Number && x.FormTemplate.Equals(form.FormTemplate, StringComparison.InvariantCultureIgnoreCase) && x.CompletedDate == form.CompletedDate))
                {
                    // Only the key fields are copied into a new object for the tracking list, so
                    // later changes to the form object don't alter the key.
                    iteratedForms.Add(new FormImport()
                    {
                        Asset = new FormAsset { Number = form.Asset.Number },
                        FormTemplate = form.FormTemplate,
                        CompletedDate = form.CompletedDate
                    });

                    // The tenant is set before the checks because CheckAttachments and
                    // CheckSections copy it onto each file queued for publishing.
                    form.TenantId = tenantId;

                    // Asset numbers are matched with exact case, unlike template names, which are
                    // matched ignoring case.
                    var asset = allowedtAssets.Where(x => x.Number == form.Asset.Number).FirstOrDefault();
                    var formT = existentFormTemplates.FirstOrDefault(t => t.Name.Equals(form.FormTemplate, StringComparison.InvariantCultureIgnoreCase));

                    // One flag collects every failure of this form; the synchronous checks update
                    // it by ref and the async ones return it, since async methods can't take ref
                    // parameters.
                    bool hasError = false;
                    var formFiles = new List<Attachment>();

                    //Asset
                    CheckAsset(form, asset, errorMessages, ref hasError);
                    // Order matters: CheckAsset sets BaseAsset, and CheckFormTemplate sets the
                    // section list and template id; CheckSchedule and CheckSections read these.
                    CheckFormTemplate(existentFormTemplates, form, errorMessages, ref hasError);

                    // Attachment bytes go into formFiles rather than straight into filesToUpload,
                    // so the files of a form that fails a later check are dropped.
                    hasError = await CheckAttachments(form, forms, allAttachmentLabels, attachments, formFiles, errorMessages, hasError);

                    // Uses the template id from CheckFormTemplate to match or create a schedule;
                    // this step never marks the form as failing.
                    CheckSchedule(form, errorMessages, ref hasError);

                    // Runs even when earlier checks failed, so each form reports all its section
                    // and field problems in one pass.
                    hasError = await CheckSections(form, forms, attachments, formFiles, errorMessages, hasError);

                    // Runs last because it reads the field values that CheckSections has just
                    // written into the form's sections.
                    CheckStatus(errorMessages, form, ref hasError);


                    // Only the files of forms that pass are kept; they are published once the
                    // whole file has been checked.
                    if (!hasError)
                        filesToUpload.AddRange(formFiles);

                    // A failing form still leaves its messages in the shared list, which later
                    // blocks importing the whole file.
                    if (hasError)
                        excludedForms.Add(form);
                    else
                        newForms.Add(form);
                }
            }

            // Publishing requires the whole file to be free of errors: one failing form anywhere
            // stops every file from being published. With no files to publish, this step is
            // skipped and the import can still run.
            if (importAfterVerify && errorMessages.Count == 0 && filesToUpload.Any())
            {
                foreach (var file in filesToUpload)
                {
                    try
                    {
                        // Each file is stored under the generated InternalName that its Attachment
                        // record on the form also carries.
                        await _fileDomainService.PublishFile(file.TenantId, file.InternalName, file.FileBytes);
                    }
                    catch (Exception e)
                    {
                        // A failed publish adds a message instead of throwing, so the remaining
                        // files are still tried, and that message then keeps Import from running
                        // below.
                        errorMessages.Add("Attachment: " + file.Name + ". An error ocurred while publishing attachment. Error: " + e.Message + ".");
                    }
                }
            }

            ImportResult<FormImport> result = new ImportResult<FormImport>()
            {
                Added = newForms.ToArray(),
                Excluded = excludedForms.ToArray(),
                ErrorMessages = errorMessages.ToArray(),
                ImportResultType = ImportResultType.Verify
            };

            // Import runs only when the list, now including publishing failures, is empty; the
            // result Import returns replaces the verification result.
            if (importAfterVerify && result.ErrorMessages.Length == 0)
                return await Import(tenantId, result);
            else
            {
                if (result.ErrorMessages != null && result.ErrorMessages.Any())
                {
                    // A validation event is tracked only when messages were raised; the record
                    // total is the added count plus the excluded count, which leaves out merged
                    // duplicate rows.
                    TrackDataValidationEvent(tenantId, "Form - Data Import Verification", result.ErrorMessages.Length, result.ExcludedCount, (result.AddedCount + result.ExcludedCount), processStart);
                }

                return result;
            }
        }

        /// <summary>
        /// Without a matching asset, the form keeps its imported asset and BaseAsset stays null,
        /// which makes CheckSchedule skip the form.
        /// </summary>
        private void CheckAsset(FormImport form, IAsset asset, List<string> errorMessages, ref bool hasError)
        {
            if (asset == null)
            {
                errorMessages.Add("Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Asset not found.");
                hasError = true;
                return;
            }

            // The form's asset is rebuilt from the stored asset, while BaseAsset keeps the stored
            // object itself for CheckSchedule.
            form.SetAsset(new FormAsset(asset));
            form.BaseAsset = asset;
        }

        /// <summary>
        /// Builds the form's attachment records from all rows sharing the form's key. It checks
        /// each one against the zip entries and the tenant's labels and reads the bytes of valid
        /// ones into filesToupload. Returns the incoming flag, turned to true by any problem.
        /// </summary>
        private async Task<bool> CheckAttachments(FormImport form, FormImport[] forms, IAttachmentLabel[] allAttachmentLabels, List<ZipArchiveEntry> attachments, List<Attachment> filesToupload, List<string> errorMessages, bool hasError)
        {
            // Starting from the incoming flag means no attachment bytes are read once the form has
            // failed, though every attachment is still checked and reported.
            var result = hasError;

            try
            {
                // Each attachment gets a new internal name made of a GUID plus the extension of
                // its name, so report.PDF becomes a GUID followed by .PDF. The label carries only
                // its name here, with an empty id that is filled in below.
                form.Attachments = forms
                    .Where(x => x.FormTemplate != null && x.Asset != null && x.FormTemplate.Equals(form.FormTemplate, StringComparison.InvariantCultureIgnoreCase) && x.Asset.Number == form.Asset.Number && x.CompletedDate == form.CompletedDate && x.ImportAttachments != null)
                    .SelectMany(x => x.ImportAttachments)
                    .Select(x => new Attachment()
                    {
                        Name = x.Name,
                        InternalName = Guid.NewGuid().ToString() + Path.GetExtension(x.Name),
                        Description = x.Description,
                        EffectiveDate = DateTime.UtcNow,
                        AttachmentLabel = x.AttachmentLabel != null ? IdNameValueObject.CreateNew("", x.AttachmentLabel.Name) : null,
                    })
                    .ToArray();
            }
            catch (Exception e)
            {
                // A failure while collecting ends the check at once and leaves form.Attachments as
                // it was.
                errorMessages.Add("Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". An error occurred while listing the attachments. Error: " + e.Message);
                return true;
            }

            foreach (var attachment in form.Attachments)
            {
                // An attachment without a name can't be matched to a zip entry or reported by
                // name, so the other checks are skipped for it.
                if (string.IsNullOrEmpty(attachment.Name))
                {
                    errorMessages.Add("Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Attachment.Name is required.");
                    result = true;
                    continue;
                }

                // Zip entries are matched by name ignoring case. When several entries match the
                // same name, the first one is used.
                var file = attachments.FirstOrDefault(x => x.Name.ToLower() == attachment.Name.ToLower());

                // ZipArchiveEntry.Name is the last part of the entry path, so a file inside a
                // folder of the zip matches by its file name alone. A missing file doesn't stop
                // the label check, so both problems can be reported for one attachment.
                if (file == null)
                {
                    errorMessages.Add("Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Attachment name: " + attachment.Name + ". The file defined as attachment was not found.");
                    result = true;
                }

                // Without a label name the lookup below can't run, so this attachment stops here.
                if (attachment.AttachmentLabel == null)
                {
                    errorMessages.Add("Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Attachment name: " + attachment.Name + ". The field Attachment.AttachmentLabel.Name is required.");
                    result = true;
                    continue;
                }

                // Labels are matched ignoring case; on a match, the label's id is copied onto both
                // the attachment and its label object.
                var allowedAttachmentLabel = allAttachmentLabels.FirstOrDefault(x => x.Name.ToLower() == attachment.AttachmentLabel.Name.ToLower());
                if (allowedAttachmentLabel == null)
                {
                    errorMessages.Add("Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Attachment name: " + attachment.Name + ". The field Attachment.AttachmentLabel.Name, was not found.");
                    result = true;
                }
                else
                {
                    attachment.AttachmentLabelId = (allowedAttachmentLabel as AttachmentLabel).Id;
                    attachment.AttachmentLabel.Id = (allowedAttachmentLabel as AttachmentLabel).Id;
                }

                // Bytes are read only while nothing has failed; a missing zip entry has already
                // set result, so file is not null inside this block.
                if (!result)
                {
                    try
                    {
                        using Stream stream = new MemoryStream();
                        // The whole entry is copied into memory and queued under the same
                        // InternalName that the form's attachment record carries.
                        file.Open().CopyTo(stream);
                        filesToupload.Add(new Attachment()
                        {
                            TenantId = form.TenantId,
                            InternalName = attachment.InternalName,
                            Name = attachment.Name,
                            FileBytes = stream.ToByteArray()
                        });
                    }
                    catch (Exception e)
                    {
                        errorMessages.Add("Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Attachment: " + attachment.Name + ". An error ocurred while publishing attachment. Error: " + e.Message + ".");
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the template's sections, id and settings onto the form. Without a matching
        /// template, the form gets an empty section list, so CheckSections reports every imported
        /// section as not found and CheckStatus finds no fields.
        /// </summary>
        private void CheckFormTemplate(IFormTemplate[] existentFormTemplates, FormImport form, List<string> errorMessages, ref bool hasError)
        {
            // SingleOrDefault throws an InvalidOperationException when two templates have the same
            // name ignoring case, rather than picking one.
            var formTemplate = existentFormTemplates.SingleOrDefault(x => x.Name.Equals(form.FormTemplate, StringComparison.InvariantCultureIgnoreCase));

            if (formTemplate == null)
            {
                errorMessages.Add("Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Form template not found.");
                hasError = true;
                form.SetSectionList(new FormSection[] { });
                return;
            }

            // The template id set here is the key CheckSchedule uses to find the asset's schedule.
            form.SetSectionList(formTemplate.FormTemplateSections);
            form.SetFormTemplateId(((FormTemplate)formTemplate).Id);
            form.SetFormTypeId(formTemplate.FormTypeId);
            form.SetIsPassFail(formTemplate.IsPassFail);
            form.SetPassFormIfAllFieldsPass(formTemplate.PassFormIfAllFieldsPass);
            form.SetFailFormIfOneFieldFails(formTemplate.FailFormIfOneFieldFails);
            form.SetName(formTemplate.Name);
            form.SetReportTitle(formTemplate.ReportTitle);
            form.SetFormDiagram(formTemplate.FormDiagram);
            form.SetCreateAssetAttributesIfNotExist(formTemplate.CreateAssetAttributesIfNotExist);
            form.SetAllowPassFormIfAttributeIsOutOfRange(formTemplate.AllowPassFormIfAttributeIsOutOfRange);
        }

        /// <summary>
        /// Links the form to the asset's schedule for its template and adds a new schedule to the
        /// asset object in memory when none exists; it never raises an error.
        /// </summary>
        private void CheckSchedule(FormImport form, List<string> errorMessages, ref bool hasError)
        {
            if (form.BaseAsset != null)
            {
                // The null-conditional call tolerates a null schedule list; the first schedule
                // whose template id matches is used.
                var schedule = form.BaseAsset.Schedules?.FirstOrDefault(n => n.TemplateId == form.FormTemplateId);

                if (schedule != null)
                {
                    form.ScheduleId = schedule.Id;
                    return;
                }

                // A null schedule list is replaced with an empty array so the new schedule can be
                // appended below.
                if (form.BaseAsset.Schedules == null)
                {
                    (form.BaseAsset as Asset).Schedules = new AssetSchedule[] { };
                }

                var schedules = form.BaseAsset.Schedules.ToList();

                // The new schedule starts now with default intervals and gets an id made of the
                // prefix plus a GUID.
                schedule = new AssetSchedule()
                {
                    Id = "assetSchedule::" + Guid.NewGuid().ToString(),
                    TemplateId = form.FormTemplateId,
                    StartDate = DateTime.UtcNow,
                    Frequency = new Interval(),
                    Warning = new Interval(),
                    TenantId = form.TenantId
                };

                // Appending through a list and reassigning the array means a later form for the
                // same asset and template finds this schedule and reuses it.
                schedules.Add(schedule);

                (form.BaseAsset as Asset).Schedules = schedules.ToArray();
            }
        }

        /// <summary>
        /// Rebuilds the imported sections from every row sharing the form's key and matches them to
        /// the template sections set by CheckFormTemplate. It writes the values into those template
        /// fields and validates them. Signature and attachment files named by fields are read from
        /// the zip into filesToupload.
        /// </summary>
        private async Task<bool> CheckSections(FormImport form, FormImport[] forms, List<ZipArchiveEntry> attachments, List<Attachment> filesToupload, List<string> errorMessages, bool hasError)
        {
            var result = hasError;
            // Stays empty if collecting fails, so the loop below then has nothing to check.
            FormSection[] hierarchy = new FormSection[] { };

            // Rows are grouped by section name with exact case, so Header and header become two
            // sections that both match the same template section below. Rows without a section
            // name are dropped, and a section's fields come from every row naming it.
            try
            {
                //Obtém todas as seções e campos no formato paralelo do plano de fundo
                var linearSectionData = forms
                    .Where(rowToSection => rowToSection.FormTemplate != null && rowToSection.Asset != null && rowToSection.FormTemplate.Equals(form.FormTemplate, StringComparison.InvariantCultureIgnoreCase) && rowToSection.Asset.Number == form.Asset.Number && rowToSection.CompletedDate == form.CompletedDate && rowToSection.ImportSections != null && rowToSection.ImportSections.Any())
                    .SelectMany(x => x.ImportSections)
                    .ToArray();

                //Transforma os dados no plano de fundo em para o formato que será utilizado
                hierarchy = linearSectionData
                    .Where(rowToSection => !String.IsNullOrEmpty(rowToSection.Name))
                    .Select(rowSection => rowSection.Name)
                    .Distinct()
                    .Select(sectionName =>
                               new FormSection
                               {
                                   Name = sectionName,
                                   FormFields = linearSectionData
                                       .Where(section => section.Name.Equals(sectionName) && section.Field != null)
                                       .Select(sectionRow =>
                                           new FormField
                                           {
                                               Name = sectionRow.Field.Name,
                                               Value = sectionRow.Field.Value != null ? sectionRow.Field.Value : null,
                                               Notes = sectionRow.Field.Notes,
                                               Attachments = sectionRow.Field.Attachment != null ? new Attachment[] { new Attachment { Name = sectionRow.Field.Attachment.Name } } : new Attachment[] { }
                                           })
                                       .ToArray()
                               })
                    .Distinct()
                    .ToArray();
            }
            catch (Exception e)
            {
                // The error is recorded but the method continues with an empty hierarchy.
                errorMessages.Add("Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". An error occurred while listing the sections/fields. Error: " + e.Message);
                result = true;
            }

            // Template sections and fields are matched by name ignoring case.
            foreach (var fileSection in hierarchy)
            {
                //Busca a sessão na formTemplate
                var formTemplateSection = form.FormSections.FirstOrDefault(x => x.Name.Equals(fileSection.Name, StringComparison.InvariantCultureIgnoreCase));

                // An unknown section skips all its fields, so none of their messages are produced.
                if (formTemplateSection == null)
                {
                    errorMessages.Add("Form template: " + form.FormTemplate + ". The section " + fileSection.Name + " was not found.");
                    result = true;
                    continue;
                }

                foreach (var fileField in fileSection.FormFields)
                {
                    if (string.IsNullOrEmpty(fileField.Name))
                    {
                        errorMessages.Add("Section: " + fileSection.Name + ". Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Section.Field.Name is required.");
                        result = true;
                        continue;
                    }

                    var formTemplateField = formTemplateSection.FormFields.FirstOrDefault(x => x.Name.Equals(fileField.Name, StringComparison.InvariantCultureIgnoreCase));

                    if (formTemplateField == null)
                    {
                        errorMessages.Add("Section: " + formTemplateSection.Name + ". Form template: " + form.FormTemplate + ". The field " + fileField.Name + " was not found");
                        result = true;
                        continue;
                    }

                    // A missing value fails only for required fields; an optional field with no
                    // value goes on and has its null value and notes written.
                    if (fileField.Value == null && formTemplateField.IsRequired)
                    {
                        errorMessages.Add("Field: " + formTemplateField.Name + ". Section: " + formTemplateSection.Name + ". Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Section.Field.Value is required.");
                        result = true;
                        continue;
                    }

                    // Values are written into the template field objects held by the form;
                    // CheckStatus and the created form read them from there.
                    formTemplateField.Value = fileField.Value;
                    formTemplateField.Notes = fileField.Notes;
                    formTemplateField.Attachments = new[] { fileField.Attachment };

                    // A dropdown value is valid only when its text equals one of the template's
                    // default values.
                    if (formTemplateField.Value != null && formTemplateField.Type == FormFieldType.DropDown && !formTemplateField.DefaultValues.Contains(formTemplateField.Value.ToString()))
                    {
                        errorMessages.Add("Field: " + formTemplateField.Name + ". Section: " + formTemplateSection.Name + ". Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Section.Field.Value is invalid. Possible values " + string.Join(",", formTemplateField.DefaultValues));
                        result = true;
                    }

                    // For a signature field, the value is the name of a zip file, matched ignoring
                    // case. Unlike in CheckAttachments, the file is read even if the form has
                    // already failed.
                    if (formTemplateField.Value != null && formTemplateField.Type == FormFieldType.Signature)
                    {
                        string fileName = fileField.Value.ToString();
                        var file = attachments.FirstOrDefault(x => x.Name.ToLower() == fileName.ToLower());

                        if (file == null)
                        {
                            errorMessages.Add("Field: " + formTemplateField.Name + ". Section: " + formTemplateSection.Name + ". Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Signature name: " + fileName + ". The file defined as signature was not found.");
                            result = true;
                        }
                        else
                        {
                            var attachment = new Attachment()
                            {
                                EffectiveDate = DateTime.UtcNow,
                                InternalName = Guid.NewGuid().ToString() + Path.GetExtension(file.Name),
                                Name = file.Name
                            };

                            try
                            {
                                using Stream stream = new MemoryStream();
                                file.Open().CopyTo(stream);
                                filesToupload.Add(new Attachment()
                                {
                                    TenantId = form.TenantId,
                                    InternalName = attachment.InternalName,
                                    Name = file.Name,
                                    FileBytes = stream.ToByteArray()
                                });
                            }
                            catch (Exception e)
                            {
                                errorMessages.Add("Field: " + formTemplateField.Name + ". Section: " + formTemplateSection.Name + ". Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". An error ocurred while publishing the signature. Error: " + e.Message);
                                result = true;
                            }

                            // The field keeps the file name as its value and gets an attachment
                            // record whose InternalName matches the bytes queued above, even when
                            // reading them failed.
                            formTemplateField.Signature = attachment;
                            formTemplateField.Value = fileName;
                        }
                    }

                    // A field naming an attachment is resolved against the zip the same way as a
                    // signature.
                    if (formTemplateField.Attachment != null && !string.IsNullOrEmpty(formTemplateField.Attachment.Name))
                    {
                        string fileName = formTemplateField.Attachment.Name;
                        var file = attachments.FirstOrDefault(x => x.Name.ToLower() == fileName.ToLower());

                        if (file == null)
                        {
                            errorMessages.Add("Field: " + formTemplateField.Name + ". Section: " + formTemplateSection.Name + ". Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Attachment name: " + fileName + ". The file defined as attachment was not found.");
                            result = true;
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
                                using Stream stream = new MemoryStream();
                                file.Open().CopyTo(stream);
                                filesToupload.Add(new Attachment()
                                {
                                    TenantId = form.TenantId,
                                    InternalName = attachment.InternalName,
                                    Name = file.Name,
                                    FileBytes = stream.ToByteArray()
                                });
                            }
                            catch (Exception e)
                            {
                                errorMessages.Add("Field: " + formTemplateField.Name + ". Section: " + formTemplateSection.Name + ". Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". An error ocurred while publishing the attachment. Error: " + e.Message);
                                result = true;
                            }

                            // The attachment list is replaced by this single record carrying the
                            // generated internal name.
                            formTemplateField.Attachments = new[] { attachment };
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Parses the status text and checks it against the form's fields and completion data; the
        /// parsed status is stored on the form unless parsing failed.
        /// </summary>
        private void CheckStatus(List<string> errorMessages, FormImport form, ref bool hasError)
        {
            // Parsing ignores case, so pass and PASS both give Pass; text that doesn't parse
            // leaves status null.
            FormStatus? status = Enum.TryParse<FormStatus>(form.FormStatus, true, out var parsedStatus) ? parsedStatus : null;

            if (status == null)
            {
                errorMessages.Add("Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Invalid Status. Possible values: " + String.Join(", ", Enum.GetNames(typeof(FormStatus))));
                hasError = true;
                return;
            }

            // The fields come from the template sections; if any field is pass/fail, only Pass,
            // Fail and InProgress are allowed.
            if (form.FormSections.Any(section => section.FormFields.Any(field => field.IsPassFail)))
            {
                if (status != FormStatus.Fail && status != FormStatus.Pass && status != FormStatus.InProgress)
                {
                    errorMessages.Add("Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Forms with Pass/Fail fields can only have the status: Pass, Fail, InProgress. Possible values: " + String.Join(", ", Enum.GetNames(typeof(FormStatus))));
                    hasError = true;
                }
            }

            if (status == FormStatus.Completed || status == FormStatus.Pass)
            {
                // && binds tighter than ||. A field fails this test when it is required and has no
                // value. It also fails when the form's FailFormIfOneFieldFails flag is set and
                // this pass/fail field's value equals its second default value. With defaults
                // Pass, Fail and a value of Fail under that flag, a Pass or Completed status is
                // rejected.
                if (form.FormSections.Any(section => section.FormFields.Any(field => field.IsRequired && field.Value == null || form.FailFormIfOneFieldFails && field.IsPassFail && field.Value?.ToString() == field.DefaultValues[1])))
                {
                    errorMessages.Add("Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". Can't complete/pass forms with empty required fields or failed fields.");
                    hasError = true;
                }
            }

            if (status == FormStatus.Completed || status == FormStatus.Pass)
            {
                // Completed and Pass forms also need a completion date and the name of the person
                // who performed them.
                if (form.CompletedDate == null || string.IsNullOrEmpty(form.PerformedBy))
                {
                    errorMessages.Add("Form: " + form.FormTemplate + ". Asset: " + form.Asset.Number + ". CompletedDate and PerfomedBy are required for Completed/Pass forms.");
                    hasError = true;
                }
            }

            // Set even when a check above failed; VerifyImport then excludes the form through the
            // flag.
            form.Status = status.Value;
        }




    }
}
