/*
 * Builds a CSV export of a tenant's asset templates, either to publish together with the image,
 * diagram and attachment files they reference, or to return as raw bytes for direct download. Both
 * Generate overloads go through GetAssetTemplatesFile, which searches the templates, batch-loads
 * the related form templates, attachment labels and attributes, and then writes one row per
 * template. The attribute, schedule and attachment column groups repeat as many times as the
 * largest count in the result set, and shorter rows are padded with empty fields so every row has
 * the same width. While writing, the method fills the caller's file list with distinct files; only
 * the scheduled overload passes that list on to PublishFile.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Exports;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Tenants;

namespace PribeVio.TESSALink.Domain.Export.AssetTemplates
{
    public class AssetTemplateExportDomainService : ExportDomainService<IExportInputParameters>, IAssetTemplateExportDomainService
    {
        private readonly IAssetTemplateDomainService _assetTemplateDomainService;
        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly IFormTemplateDomainService _formTemplateDomainService;

        public AssetTemplateExportDomainService(IApplicationContext applicationContext,
            IFileDomainService fileDomainService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy,
            IApplicationMode applicationMode)
            : base(applicationContext, fileDomainService, currentUser, domainServiceProxy, applicationMode)
        {
            // These three proxies are resolved with a fixed false flag, while the attribute
            // service below is resolved with the current application mode.
            _assetTemplateDomainService = (IAssetTemplateDomainService)domainServiceProxy.GetServiceProxy<IAssetTemplateDomainService>(false);
            _attachmentLabelDomainService = (IAttachmentLabelDomainService)domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>(false);
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
            _formTemplateDomainService = (IFormTemplateDomainService)domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(false);

        }

        #region Override Methods
        /// <summary>
        /// This method generates AssetTemplates report.
        /// </summary>
        /// <param name="tenantId">Scheduled Export Tenant Id</param>
        /// <param name="inputParameters">Export Input Parameters</param>
        /// <param name="internalFileName">Export Internal File Name</param>
        public override async Task Generate(string tenantId, IExportInputParameters inputParameters, string internalFileName)
        {
            // This list starts empty and is filled by GetAssetTemplatesFile while the rows are
            // written, so it must be built before PublishFile runs.
            var fileList = new List<Ignite.Attachment>();
            var fileBuffer = await GetAssetTemplatesFile(tenantId, inputParameters, fileList);
            // The CSV bytes and the collected files are published together under the given
            // internal file name.
            await PublishFile(tenantId, inputParameters, fileList, fileBuffer, internalFileName);
        }

        #endregion

        /// <summary>
        /// Direct download of the selected records: the CSV bytes only, the files are not
        /// published.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, string[] entityIds, int timeZoneOffset)
        {
            // Wrapping the ids in input parameters lets the same search-expression builder serve
            // both the scheduled export and this direct download.
            var inputParameters = new ExportInputParameters() { EntityIds = entityIds, TimeZoneOffset = timeZoneOffset };
            // The method fills this list as a side effect, but here it is discarded because
            // nothing is published.
            var filesList = new List<Ignite.Attachment>();
            return await GetAssetTemplatesFile(tenantId, inputParameters, filesList);
        }

        #region Private Methods

        /// <summary>
        /// This method generates and returns the asset templates csv.
        /// </summary>
        /// <param name="tenantId">Tenant Id.</param>
        /// <param name="inputParameters">Export Input Parameters.</param>
        /// <param name="filesList">Files list.</param>
        /// <returns>CSV file.</returns>
        private async Task<byte[]> GetAssetTemplatesFile(string tenantId, IExportInputParameters inputParameters,
            List<Ignite.Attachment> filesList)
        {
            var pageSearchCritera =
                ExportUtils.BuildAssetTemplateSearchExpression(inputParameters);
            var assetTemplates = await _assetTemplateDomainService.Search(tenantId, pageSearchCritera, true, false);

            // The width of the attribute group is the largest attribute count across the results,
            // and a null collection counts as 0. For example, templates with 3, null and 5
            // attributes give 5; an empty result gives 0.
            var maxAttributes = assetTemplates.Count() > 0
                ? assetTemplates.Select(x => x.Attributes)?.OrderByDescending(x => x?.Count() ?? 0).First()?.Count()
                : 0;
            // The same maximum is computed for schedules, here without a null fallback on each
            // collection.
            var maxSchedules = assetTemplates.Count() > 0
                ? assetTemplates.Select(x => x.Schedules)?.OrderByDescending(x => x.Count()).First().Count()
                : 0;
            var maxAttchments = assetTemplates.Count() > 0
                ? assetTemplates.Select(x => x.Attachments)?.OrderByDescending(x => x?.Count() ?? 0).First()?.Count()
                : 0;

            // The ?. chain yields a nullable int, which is null when the top-ranked collection is
            // itself null (for example, when every template has null attributes). Defaulting to 0
            // keeps the header and padding loops bounded.
            maxAttributes = maxAttributes ?? 0;
            maxSchedules = maxSchedules ?? 0;
            maxAttchments = maxAttchments ?? 0;

            // Distinct form template ids from every schedule are fetched in one call, and each
            // schedule's template name is looked up from this set when its row is written.
            var formTemplates = await _formTemplateDomainService.GetByIds(tenantId,
                assetTemplates.SelectMany(x => x.Schedules).Select(x => x.TemplateId).Distinct().ToArray());

            // Labels are fetched with Tenant.Any instead of the export tenant. Null attachment
            // lists and empty label ids are skipped and the ids are deduplicated before the
            // lookup.
            var attachmentLabels = await _attachmentLabelDomainService.GetByIds(Tenant.Any,
                assetTemplates.Where(x => x.Attachments != null).SelectMany(x => x.Attachments)
                    .Where(x => !string.IsNullOrEmpty(x.AttachmentLabelId)).Select(x => x.AttachmentLabelId).Distinct()
                    .ToArray());

            // Distinct non-empty attribute ids are gathered so the attribute definitions (name,
            // data type) load in a single call and are matched by id per row.
            var attributeIds = assetTemplates.Where(x => x.Attributes != null)
                .SelectMany(x => x.Attributes).Where(x => !string.IsNullOrEmpty(x.Id))
                .Select(x => x.Id).Distinct().ToArray();

            var attributes = await _attributeDomainService.GetByIds(attributeIds);

            // The StreamWriter below is given the same ISO-8859-1 encoding; that writer is what
            // turns the text into the returned bytes.
            var configuration = new CsvConfiguration(CultureInfo.CurrentUICulture)
            {
                Delimiter = ",",
                HasHeaderRecord = true,
                Encoding = Encoding.GetEncoding("ISO-8859-1")
            };
            // The bytes are copied out with ToArray inside the using blocks, after both writers
            // are flushed.
            using (var memoryStream = new MemoryStream())
            {
                using (var writer = new StreamWriter(memoryStream, Encoding.GetEncoding("ISO-8859-1")))
                using (var csv = new CsvWriter(writer, configuration))
                {
                    #region Header

                    // Six fixed columns open every row. The record loop must write its fields in
                    // exactly this order or the values shift under the wrong headers.
                    csv.WriteField("PartNumber");
                    csv.WriteField("TagNames");
                    csv.WriteField("Description");
                    csv.WriteField("ModelNumber");
                    csv.WriteField("Manufacturer.Name");
                    csv.WriteField("IsMasterTemplate");

                    //Extra Attributes headers.
                    for (var i = 0; i < maxAttributes; i++)
                    {
                        // There are seven columns per attribute slot, matching the seven fields
                        // written for each attribute and the seven blanks in its padding loop.
                        csv.WriteField("Attribute.Name");
                        csv.WriteField("Attribute.DataType");
                        csv.WriteField("Attribute.Value");
                        csv.WriteField("Attribute.Uom");
                        csv.WriteField("Attribute.DropDownValues");
                        csv.WriteField("Attribute.MinValue");
                        csv.WriteField("Attribute.MaxValue");
                    }

                    //Extra Schedule headers.
                    for (var i = 0; i < maxSchedules; i++)
                    {
                        // There are five columns per schedule slot, matched by five fields per
                        // schedule and five blanks of padding.
                        csv.WriteField("Schedule.Template.Name");
                        csv.WriteField("Schedule.ScheduleFrequency.IntervalType");
                        csv.WriteField("Schedule.ScheduleFrequency.Unit");
                        csv.WriteField("Schedule.ScheduleWarning.IntervalType");
                        csv.WriteField("Schedule.ScheduleWarning.Unit");
                    }

                    //Files
                    csv.WriteField("Image.Name");
                    // Image and diagram always take one column each, between the schedule groups
                    // and the attachment groups.
                    csv.WriteField("Diagram.Name");

                    //Extra Attachment headers.
                    for (var i = 0; i < maxAttchments; i++)
                    {
                        // There are three columns per attachment slot, matched by three fields per
                        // attachment and three blanks of padding.
                        csv.WriteField("Attachment.Name");
                        csv.WriteField("Attachment.Description");
                        csv.WriteField("Attachment.AttachmentLabel.Name");
                    }

                    // This ends the header row; the data rows follow.
                    csv.NextRecord();
                    #endregion

                    #region Records

                    foreach (var assetTemplate in assetTemplates)
                    {
                        csv.WriteField(assetTemplate.PartNumber);
                        // Tag names are joined with "; ", so tags Pump and Valve give "Pump;
                        // Valve". A template with no tags gets an empty field.
                        csv.WriteField(assetTemplate.Tags != null && assetTemplate.Tags.Any()
                            ? string.Join("; ", assetTemplate.Tags.Select(n => n.Name))
                            : null);
                        csv.WriteField(assetTemplate.Description);
                        csv.WriteField(assetTemplate.ModelNumber);
                        csv.WriteField(assetTemplate.Manufacturer != null ? assetTemplate.Manufacturer.Name : null);
                        csv.WriteField(assetTemplate.IsMasterTemplate);

                        //Writes all the Extra attributes in a row.
                        for (var i = 0; i < assetTemplate.Attributes?.Count(); i++)
                        {
                            // The definition is matched by id from the batch load. If it is not
                            // found, the name and data type cells are empty and no dropdown
                            // handling applies.
                            var attribute = attributes.SingleOrDefault(x => x.Id == assetTemplate.Attributes[i].Id);

                            csv.WriteField(attribute?.Name);
                            csv.WriteField(attribute?.DataType);
                            // For dropdown attributes the value is written only if it is one of
                            // the allowed DefaultValues; otherwise the cell is left empty.
                            if (attribute?.DataType == AttributeDataType.DropDown)
                            {
                                csv.WriteField((assetTemplate.Attributes[i].DefaultValues != null && assetTemplate.Attributes[i].DefaultValues.Contains(assetTemplate.Attributes[i].Value)) ? assetTemplate.Attributes[i].Value : null);
                            }
                            else
                            {
                                csv.WriteField(assetTemplate.Attributes[i].Value);
                            }
                            csv.WriteField(assetTemplate.Attributes[i].UnitOfMeasurement);
                            // Allowed values are listed only for dropdowns, joined with ";" so
                            // ["Low","High"] becomes "Low;High".
                            csv.WriteField(assetTemplate.Attributes[i].DefaultValues != null && attribute?.DataType == AttributeDataType.DropDown
                                ? string.Join(";", assetTemplate.Attributes[i].DefaultValues)
                                : null);
                            csv.WriteField(assetTemplate.Attributes[i].MinValue ?? assetTemplate.Attributes[i].MinValue);
                            csv.WriteField(assetTemplate.Attributes[i].MaxValue ?? assetTemplate.Attributes[i].MaxValue);
                        }
                        // Padding starts at this template's own count. With 2 attributes and a
                        // maximum of 5, three blank groups (21 empty fields) are written.
                        for (var i = assetTemplate.Attributes?.Count() ?? 0; i < maxAttributes; i++)
                        {
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                        }

                        //Writes all the Extra schedules in a row.
                        for (var i = 0; i < assetTemplate.Schedules?.Count(); i++)
                        {
                            // The schedule's form template name comes from the batch-loaded set;
                            // an unknown template id leaves the cell empty.
                            csv.WriteField(formTemplates.SingleOrDefault(x => x.Id == assetTemplate.Schedules[i].TemplateId)?.Name);
                            csv.WriteField(assetTemplate.Schedules[i].Frequency?.Type);
                            csv.WriteField(assetTemplate.Schedules[i].Frequency?.Unit);
                            csv.WriteField(assetTemplate.Schedules[i].Warning?.Type);
                            csv.WriteField(assetTemplate.Schedules[i].Warning?.Unit);
                        }
                        // This pads the missing schedule slots up to the maximum, five blanks
                        // each.
                        for (var i = assetTemplate.Schedules?.Count() ?? 0; i < maxSchedules; i++)
                        {
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                        }

                        //Images
                        if (assetTemplate.Image != null && !string.IsNullOrEmpty(assetTemplate.Image.InternalName))
                        {
                            csv.WriteField(assetTemplate.Image.Name);
                            // A file is queued once per internal name across the whole export, so
                            // an image shared by several templates is published only once.
                            if (!string.IsNullOrEmpty(assetTemplate.Image.InternalName) &&
                                !filesList.Any(x => x.InternalName == assetTemplate.Image.InternalName))
                            {
                                // A missing TenantId on the file entity itself is set to the
                                // owning template's tenant before it is queued.
                                if (string.IsNullOrEmpty(assetTemplate.Image.TenantId))
                                    assetTemplate.Image.TenantId = assetTemplate.TenantId;
                                filesList.Add(assetTemplate.Image);
                            }
                        }
                        else
                        {
                            csv.WriteField("");
                        }

                        //Diagrams
                        if (assetTemplate.Diagram != null && !string.IsNullOrEmpty(assetTemplate.Diagram.InternalName))
                        {
                            // Diagrams follow the same rules as images: a name only when an
                            // internal name exists, dedupe by internal name, and tenant
                            // defaulting.
                            csv.WriteField(assetTemplate.Diagram.Name);
                            if (!string.IsNullOrEmpty(assetTemplate.Diagram.InternalName) &&
                                !filesList.Any(x => x.InternalName == assetTemplate.Diagram.InternalName))
                            {
                                if (string.IsNullOrEmpty(assetTemplate.Diagram.TenantId))
                                    assetTemplate.Diagram.TenantId = assetTemplate.TenantId;
                                filesList.Add(assetTemplate.Diagram);
                            }
                        }
                        else { csv.WriteField(""); }

                        //Writes all the Extra attachments in a row.
                        for (var i = 0; i < assetTemplate.Attachments?.Count(); i++)
                        {
                            // Every attachment writes its three cells, even when it has no
                            // internal name and so is not queued as a file.
                            csv.WriteField(assetTemplate.Attachments[i].Name);
                            csv.WriteField(assetTemplate.Attachments[i].Description);
                            csv.WriteField(attachmentLabels
                                .SingleOrDefault(x => x.Id == assetTemplate.Attachments[i].AttachmentLabelId)?.Name);
                            // Attachments use the same dedupe-by-internal-name and
                            // tenant-defaulting rules as images and diagrams.
                            if (!string.IsNullOrEmpty(assetTemplate.Attachments[i].InternalName) &&
                                !filesList.Any(x => x.InternalName == assetTemplate.Attachments[i].InternalName))
                            {
                                if (string.IsNullOrEmpty(assetTemplate.Attachments[i]
                                    .TenantId)) assetTemplate.Attachments[i].TenantId = assetTemplate.TenantId;
                                filesList.Add(assetTemplate.Attachments[i]);
                            }
                        }

                        // This pads the missing attachment slots up to the maximum, three blanks
                        // each.
                        for (var i = assetTemplate.Attachments?.Count() ?? 0; i < maxAttchments; i++)
                        {
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                        }
                        // This ends the current template's row.
                        csv.NextRecord();
                        #endregion
                    }

                    // The CSV writer is flushed first and then the StreamWriter, so all buffered
                    // text reaches the memory stream before it is copied; skipping either flush
                    // could cut off the final rows.
                    csv.Flush();
                    writer.Flush();
                    return memoryStream.ToArray();
                }
            }
        }
        #endregion

    }
}
