/*
 * Exports form templates to CSV, either published along with the diagram attachments they
 * reference or returned as raw bytes for a direct download. Both Generate overloads go through
 * GetFormTemplatesFile. It searches the templates, loads every referenced attribute in one call,
 * and writes one row per template: eleven template columns followed by a repeated group of ten
 * field columns. The group repeats as many times as the largest field count of any template, so
 * shorter templates are padded with blanks and all rows have the same width. While writing, the
 * method adds each distinct diagram to the caller's attachment list, and the publishing overload
 * passes that list to PublishFile with the CSV bytes.
 */
using CsvHelper;
using CsvHelper.Configuration;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.Ignite.Messaging;
using PribeVio.TESSALink.Model.Exports;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Attributes;
using Attribute = PribeVio.TESSALink.Model.Attributes.Attribute;

namespace PribeVio.TESSALink.Domain.Export.FormTemplates
{
    public class FormTemplateExportDomainService : ExportDomainService<IExportInputParameters>, IFormTemplateExportDomainService
    {
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;

        public FormTemplateExportDomainService(IApplicationContext applicationContext, IFileDomainService fileDomainService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext, fileDomainService, currentUser, domainServiceProxy, applicationMode)
        {
            // The attribute service proxy is chosen by applicationMode.Mode, while the form
            // template proxy below is always requested with useConnectedServices set to false.
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            _formTemplateDomainService = domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(useConnectedServices: false);
        }

        public override async Task Generate(string tenantId, IExportInputParameters inputParameters, string internalFileName)
        {
            var filesList = new List<Attachment>();
            // filesList starts empty and is filled with diagram attachments as a side effect of
            // building the CSV, so it must be built before PublishFile runs.
            var mem = await GetFormTemplatesFile(tenantId, inputParameters, filesList);
            await PublishFile(tenantId, inputParameters, filesList, mem, internalFileName);
        }

        /// <summary>
        /// Direct download of the selected records: the CSV bytes only, the files are not
        /// published.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, string[] entityIds, int timeZoneOffset)
        {
            var inputParameters = new ExportInputParameters() { EntityIds = entityIds, TimeZoneOffset = timeZoneOffset };
            // The list is still required because GetFormTemplatesFile adds diagrams to it, even
            // though nothing reads it afterwards here.
            var filesList = new List<Attachment>();
            return await GetFormTemplatesFile(tenantId, inputParameters, filesList);
        }

        private async Task<byte[]> GetFormTemplatesFile(string tenantId, IExportInputParameters inputParameters, List<Attachment> filesList)
        {
            var exportCriteria = ExportUtils.BuildFormTemplateSearchExpression(inputParameters);

            var formTemplates = await _formTemplateDomainService.Search(tenantId, exportCriteria);

            // The count is the total number of fields of a template summed over all its sections,
            // not a per-section count; for templates with 3 and 5 fields it is 5. The Count()
            // guard is needed because Max throws on an empty sequence, and 0 gives a header with
            // only the template columns.
            var formFieldsSectionMaxCount = formTemplates.Count() > 0
                ? formTemplates.Select(x => x.FormTemplateSections).Select(x => x.Sum(y => y.FormTemplateFields.Count())).Max() 
                : 0;

            // The header row is written by hand below, so HasHeaderRecord does not produce it from
            // a type map.
            var config = new CsvConfiguration(CultureInfo.CurrentUICulture)
            {
                Delimiter = ",",
                HasHeaderRecord = true,
                Encoding = Encoding.GetEncoding("ISO-8859-1")
            };

            using (var mem = new MemoryStream())
            using (var writer = new StreamWriter(mem, Encoding.GetEncoding("ISO-8859-1")))
            using (var csvWriter = new CsvWriter(writer, config))
            {
                csvWriter.WriteField("Name");
                csvWriter.WriteField("ReportTitle");
                csvWriter.WriteField("FormType.Name");
                csvWriter.WriteField("FormDiagram.Name");
                csvWriter.WriteField("TagNames");
                csvWriter.WriteField("IsPassFail");
                csvWriter.WriteField("FailFormIfOneFieldFails");
                csvWriter.WriteField("CreateAssetAttributesIfNotExist");
                csvWriter.WriteField("IsTestBenchForm");
                csvWriter.WriteField("PassFormIfAllFieldsPass");
                csvWriter.WriteField("AllowPassFormIfAttributeIsOutOfRange");

                // Each of the formFieldsSectionMaxCount groups repeats the same ten headers. The
                // data loop below must write exactly ten values per group to stay aligned with
                // them.
                for (int i = 0; i < formFieldsSectionMaxCount; i++)
                {
                    csvWriter.WriteField("Section.Name");
                    csvWriter.WriteField("Section.Field.Name");
                    csvWriter.WriteField("Section.Field.TagNames");
                    csvWriter.WriteField("Section.Field.Diagram.Name");
                    csvWriter.WriteField("Section.Field.IsPassFail");
                    csvWriter.WriteField("Section.Field.IsRequired");
                    csvWriter.WriteField("Section.Field.DataType");
                    csvWriter.WriteField("Section.Field.DropDownValues");
                    csvWriter.WriteField("Section.Field.AttributeName");
                    csvWriter.WriteField("Section.Field.AttributeDataType");
                }
                csvWriter.NextRecord();

                // Attributes for all fields of all templates are fetched once with distinct ids,
                // instead of once per field. They are matched to fields in memory later.
                var attributes = await _attributeDomainService.GetByIds(
                    formTemplates.SelectMany(x => x.FormTemplateSections)
                    .SelectMany(x => x.FormTemplateFields)
                    .Select(x => x.AttributeId).Distinct().ToArray());

                foreach (FormTemplate formTemplate in formTemplates)
                {
                    csvWriter.WriteField(formTemplate.Name);
                    csvWriter.WriteField(formTemplate.ReportTitle);
                    csvWriter.WriteField(formTemplate.FormType?.Name);
                    // A diagram counts only when it has an InternalName. Otherwise a single blank
                    // keeps the FormDiagram.Name column aligned.
                    if (formTemplate.FormDiagram != null && !string.IsNullOrEmpty(formTemplate.FormDiagram.InternalName))
                    {
                        csvWriter.WriteField(formTemplate.FormDiagram.Name);
                        if (!string.IsNullOrEmpty(formTemplate.FormDiagram.InternalName))
                        {
                            // Attachments are de-duplicated by InternalName, so a diagram shared
                            // by several templates or fields is published once.
                            var fileExists = filesList.Any(x => x.InternalName == formTemplate.FormDiagram.InternalName);
                            if (!fileExists)
                            {
                                if (string.IsNullOrEmpty(formTemplate.FormDiagram.TenantId))
                                {
                                    // This writes the template's tenant into the diagram object
                                    // returned by the search, so the attachment carries a tenant
                                    // id when it is published.
                                    formTemplate.FormDiagram.TenantId = formTemplate.TenantId;
                                }
                                filesList.Add(formTemplate.FormDiagram);
                            }
                        }
                    }
                    else
                    {
                        csvWriter.WriteField("");
                    }
                    
                    // Commas in template tags become "; " (for example "a, b" becomes "a; b"),
                    // which matches the semicolon used to join field tags and dropdown values.
                    csvWriter.WriteField(formTemplate.TagNames?.Replace(", ", "; "));
                    csvWriter.WriteField(formTemplate.IsPassFail);
                    csvWriter.WriteField(formTemplate.FailFormIfOneFieldFails);
                    csvWriter.WriteField(formTemplate.CreateAssetAttributesIfNotExist);
                    csvWriter.WriteField(formTemplate.IsTestBenchForm);
                    csvWriter.WriteField(formTemplate.PassFormIfAllFieldsPass);
                    csvWriter.WriteField(formTemplate.AllowPassFormIfAttributeIsOutOfRange);

                    foreach (var section in formTemplate.FormTemplateSections)
                    {
                        // Fields without an Id get a new GUID. The section lookup below finds a
                        // field's section by Id, so several blank Ids would all resolve to the
                        // first section holding any blank-Id field.
                        if (section.FormTemplateFields.Any(x => string.IsNullOrEmpty(x.Id)))
                        {
                            foreach (var field in section.FormTemplateFields.Where(x => string.IsNullOrEmpty(x.Id)))
                            {
                                field.Id = Guid.NewGuid().ToString();
                            }
                        }
                    }
                    
                    // Fields are flattened in section order, so column group n holds the
                    // template's nth field overall.
                    var fields = formTemplate.FormTemplateSections.SelectMany(x => x.FormTemplateFields).ToArray();

                    for (int row = 0; row < formFieldsSectionMaxCount; row++)
                    {
                        // Once row passes this template's field count, the group is filled with
                        // ten blanks, so every row matches the header width.
                        if (row < fields?.Count())
                        {
                            // The section name is found by searching for the section that contains
                            // this field's Id, which is why the Ids were made non-empty above.
                            csvWriter.WriteField(formTemplate.FormTemplateSections.FirstOrDefault(x => x.FormTemplateFields.Any(y => y.Id == fields[row].Id))?.Name);
                            csvWriter.WriteField(fields[row].Name);
                            csvWriter.WriteField(fields[row].Tags != null ? string.Join(";", fields[row].Tags) : null);
                            // Field diagrams follow the same rule as the template diagram: the
                            // name is written only with an InternalName, and the attachment is
                            // queued once per InternalName with the template's tenant filled in
                            // when missing.
                            if (fields[row].FieldDiagram != null && !string.IsNullOrEmpty(fields[row].FieldDiagram.InternalName))
                            {
                                csvWriter.WriteField(fields[row].FieldDiagram.Name);
                                if (!string.IsNullOrEmpty(fields[row].FieldDiagram.InternalName))
                                {
                                    var fileExists = filesList.Any(x => x.InternalName == fields[row].FieldDiagram.InternalName);
                                    if (!fileExists)
                                    {
                                        if (string.IsNullOrEmpty(fields[row].FieldDiagram.TenantId))
                                        {
                                            fields[row].FieldDiagram.TenantId = formTemplate.TenantId;
                                        }
                                        filesList.Add(fields[row].FieldDiagram);
                                    }
                                }
                            }
                            else
                            {
                                csvWriter.WriteField("");
                            }
                            
                            csvWriter.WriteField(fields[row].IsPassFail);
                            csvWriter.WriteField(fields[row].IsRequired);
                            // The field's Type fills the Section.Field.DataType column, and
                            // DefaultValues fills Section.Field.DropDownValues, joined with ";".
                            csvWriter.WriteField(fields[row].Type);
                            csvWriter.WriteField(fields[row].DefaultValues != null ? string.Join(";", fields[row].DefaultValues) : null);

                            // The cast to the Attribute model gives access to Id for matching.
                            // When no attribute matches, including when the field has none, two
                            // blanks keep the AttributeName and AttributeDataType columns in
                            // place.
                            var attr = attributes.FirstOrDefault(x => ((Attribute)x).Id == fields[row].AttributeId);
                            if (attr != null)
                            {
                                csvWriter.WriteField(attr.Name);
                            csvWriter.WriteField(attr.DataType);
                            }
                            else
                            {
                                csvWriter.WriteField("");
                                csvWriter.WriteField("");
                            }
                        }
                        else
                        {
                            // Ten blanks, one per header in the repeated group.
                            csvWriter.WriteField("");
                            csvWriter.WriteField("");
                            csvWriter.WriteField("");
                            csvWriter.WriteField("");
                            csvWriter.WriteField("");
                            csvWriter.WriteField("");
                            csvWriter.WriteField("");
                            csvWriter.WriteField("");
                            csvWriter.WriteField("");
                            csvWriter.WriteField("");
                        }
                    }
                    csvWriter.NextRecord();
                }

                // Both writers are flushed so all CSV text reaches mem before its bytes are
                // copied. Characters outside ISO-8859-1 cannot be kept as they are in this
                // encoding.
                csvWriter.Flush();
                writer.Flush();
                return mem.ToArray();
            }
        }
    }
}
