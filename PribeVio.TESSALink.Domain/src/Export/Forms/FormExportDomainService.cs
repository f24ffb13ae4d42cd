/*
 * Builds a CSV export of forms and gathers the files those forms reference. Forms come either from
 * an explicit id list or from a search built from the input parameters. GetFormsFile writes a
 * header sized to the widest form, then one row per form, and adds each form and field attachment
 * to the shared list as it goes. The first Generate hands the bytes and that list to PublishFile.
 * The second returns only the bytes, and the list it gathers is not used.
 */
using CsvHelper;
using CsvHelper.Configuration;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.TESSALink.Model.Exports;
using PribeVio.TESSALink.Model.Forms;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Export.Forms
{
    /// <summary>
    /// Writes forms to CSV, one row per form: the asset the form was performed on, the form's own
    /// properties, then every field of every section flattened into repeated five-column groups.
    /// Form and field attachments are collected for publishing.
    /// </summary>
    public class FormExportDomainService : ExportDomainService<IExportInputParameters>, IFormExportDomainService
    {
        private readonly IFormDomainService _formDomainService;

        public FormExportDomainService(IApplicationContext applicationContext, IFileDomainService fileDomainService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext, fileDomainService, currentUser, domainServiceProxy, applicationMode)
        {
            _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>(useConnectedServices: false);
        }

        public override async Task Generate(string tenantId, IExportInputParameters inputParameters, string internalFileName)
        {
            // Filled by GetFormsFile through AddFile, so it must exist before the file is built
            // and be passed on to PublishFile afterwards.
            var filesList = new List<Attachment>();
            var mem = await GetFormsFile(tenantId, inputParameters, filesList);
            await PublishFile(tenantId, inputParameters, filesList, mem, internalFileName);
        }

        public override async Task<byte[]> Generate(string tenantId, string[] formIds, int timeZoneOffset)
        {
            var inputParameters = new ExportInputParameters() { EntityIds = formIds, TimeZoneOffset = timeZoneOffset };
            var filesList = new List<Attachment>();
            return await GetFormsFile(tenantId, inputParameters, filesList);
        }

        private async Task<byte[]> GetFormsFile(string tenantId, IExportInputParameters inputParameters, List<Attachment> filesList)
        {
            IForm[] forms;

            // An explicit id list wins over the search criteria.
            if (inputParameters.EntityIds != null && inputParameters.EntityIds.Any())
            {
                // GetByIds drops ids that are missing or not visible to the tenant instead of
                // throwing, so the export can hold fewer rows than ids given.
                forms = await _formDomainService.GetByIds(tenantId, inputParameters.EntityIds);
            }
            else
            {
                forms = await _formDomainService.Search(tenantId, ExportUtils.BuildFormSearchExpression(inputParameters));
            }

            // Every row has as many field groups as the form with the most fields, so all rows
            // match the header width.
            var maxFieldCount = forms.Any()
                ? forms.Max(x => x.FormSections == null ? 0 : x.FormSections.Sum(y => y.FormFields == null ? 0 : y.FormFields.Length))
                : 0;

            // Values such as numbers and dates are formatted with the current UI culture.
            // Characters outside ISO-8859-1 are written with the encoding's replacement fallback.
            var config = new CsvConfiguration(CultureInfo.CurrentUICulture)
            {
                Delimiter = ",",
                HasHeaderRecord = true,
                Encoding = System.Text.Encoding.GetEncoding("ISO-8859-1")
            };

            using (var mem = new MemoryStream())
            using (var writer = new StreamWriter(mem, System.Text.Encoding.GetEncoding("ISO-8859-1")))
            using (var csvWriter = new CsvWriter(writer, config))
            {
                // Twelve fixed columns come first, followed by five columns per field slot. For
                // example, forms with 3 and 5 fields give maxFieldCount 5 and a header of 12 + 25
                // = 37 columns.
                csvWriter.WriteField("Asset.Number");
                csvWriter.WriteField("Asset.Barcode");
                csvWriter.WriteField("Asset.Description");
                csvWriter.WriteField("Name");
                csvWriter.WriteField("ReportTitle");
                csvWriter.WriteField("FormType.Name");
                csvWriter.WriteField("Order");
                csvWriter.WriteField("CustPO");
                csvWriter.WriteField("PerformedBy");
                csvWriter.WriteField("Status");
                csvWriter.WriteField("CompletedDate");
                csvWriter.WriteField("Attachments");

                for (int i = 0; i < maxFieldCount; i++)
                {
                    csvWriter.WriteField("Section.Name");
                    csvWriter.WriteField("Section.Field.Name");
                    csvWriter.WriteField("Section.Field.Value");
                    csvWriter.WriteField("Section.Field.UnitOfMeasurement");
                    csvWriter.WriteField("Section.Field.Notes");
                }
                csvWriter.NextRecord();

                foreach (var form in forms)
                {
                    csvWriter.WriteField(form.Asset?.Number);
                    csvWriter.WriteField(form.Asset?.Barcode);
                    csvWriter.WriteField(form.Asset?.Description);
                    csvWriter.WriteField(form.Name);
                    csvWriter.WriteField(form.ReportTitle);
                    csvWriter.WriteField(form.FormType?.Name);
                    csvWriter.WriteField(form.Order);
                    csvWriter.WriteField(form.CustPO);
                    csvWriter.WriteField(form.PerformedBy);
                    csvWriter.WriteField(form.Status);
                    // UTC dates are shifted to the caller's time zone, as in the asset export.
                    csvWriter.WriteField(form.CompletedDate == null || form.CompletedDate.Value.Kind != DateTimeKind.Utc || (inputParameters.TimeZoneOffset >= 0 && form.CompletedDate.Value <= DateTime.MinValue.AddMinutes(inputParameters.TimeZoneOffset)) ? form.CompletedDate : form.CompletedDate.Value.AddMinutes(inputParameters.TimeZoneOffset * -1));

                    // Only attachments with an InternalName are listed (names joined with ";") and
                    // collected. An entry without one can't be located as a file.
                    var attachments = (form.Attachments ?? new Attachment[0]).Where(x => x != null && !string.IsNullOrEmpty(x.InternalName)).ToList();
                    csvWriter.WriteField(string.Join(";", attachments.Select(x => x.Name)));
                    foreach (var attachment in attachments)
                    {
                        AddFile(filesList, attachment, form.TenantId);
                    }

                    // Flattens the sections in order, so a form's fields take the slots from the
                    // left and each field keeps its section name.
                    var sectionFields = (form.FormSections ?? new FormSection[0])
                        .SelectMany(section => (section.FormFields ?? new FormField[0]).Select(field => new { Section = section, Field = field }))
                        .ToArray();

                    for (int i = 0; i < maxFieldCount; i++)
                    {
                        if (i < sectionFields.Length)
                        {
                            var field = sectionFields[i].Field;
                            csvWriter.WriteField(sectionFields[i].Section.Name);
                            csvWriter.WriteField(field.Name);
                            csvWriter.WriteField(field.Value?.ToString());
                            csvWriter.WriteField(field.UnitOfMeasurement);
                            csvWriter.WriteField(field.Notes);

                            // The field's single Attachment is appended to its list. A null one is
                            // removed by the same filter that drops entries with no InternalName.
                            foreach (var attachment in (field.Attachments ?? new Attachment[0]).Append(field.Attachment).Where(x => x != null && !string.IsNullOrEmpty(x.InternalName)))
                            {
                                AddFile(filesList, attachment, form.TenantId);
                            }
                        }
                        else
                        {
                            // Padding for a form with fewer fields than the widest one. In the
                            // 3-and-5 example, the smaller form gets two empty groups, which is
                            // ten empty cells.
                            csvWriter.WriteField("");
                            csvWriter.WriteField("");
                            csvWriter.WriteField("");
                            csvWriter.WriteField("");
                            csvWriter.WriteField("");
                        }
                    }
                    csvWriter.NextRecord();
                }

                // Both writers buffer, so they must be flushed before the stream is read, or the
                // tail of the CSV would be missing from the array.
                csvWriter.Flush();
                writer.Flush();
                return mem.ToArray();
            }
        }

        /// <summary>
        /// Adds a file once per InternalName; a file without its own tenant takes the form's
        /// tenant so publishing can find it.
        /// </summary>
        private static void AddFile(List<Attachment> filesList, Attachment attachment, string tenantId)
        {
            // Linear scan, so a file shared by several forms or fields is published once. The
            // first attachment seen with that InternalName is kept.
            if (filesList.Any(x => x.InternalName == attachment.InternalName))
            {
                return;
            }

            if (string.IsNullOrEmpty(attachment.TenantId))
            {
                // This sets TenantId on the attachment object itself, which is the instance held
                // by the form.
                attachment.TenantId = tenantId;
            }
            filesList.Add(attachment);
        }
    }
}
