/*
 * Builds a CSV of assets in memory, one row per asset, and collects the image, diagram and
 * attachment files those assets reference. Assets come either from a search built from the input
 * parameters or, when entity ids are given, from a lookup by id. Attribute, schedule and
 * attachment columns repeat as groups, as many times as the largest collection of that kind among
 * the exported assets. This keeps every row the same width. The publishing overload of Generate
 * hands the CSV bytes and the collected file list to the base class's PublishFile. The id-based
 * overload returns only the bytes.
 */
using CsvHelper;
using CsvHelper.Configuration;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Exports;
using PribeVio.TESSALink.Model.Tenants;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Export.Assets
{
    public class AssetExportDomainService : ExportDomainService<IExportInputParameters>, IAssetExportDomainService
    {
        #region Private Members

        /// <summary>
        /// Both domain services are resolved once, through the proxy passed to the constructor, and
        /// reused for every export.
        /// </summary>
        private readonly IAssetDomainService _assetDomainService;

        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;

        #endregion

        public AssetExportDomainService(IApplicationContext applicationContext, ICurrentUser currentUser, IFileDomainService fileDomainService, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext, fileDomainService, currentUser, domainServiceProxy, applicationMode)
        {
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();

            _attachmentLabelDomainService = domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>();
        }

        #region Public Implementation

        /// <summary>
        /// GetAssetsFile fills filesList as a side effect, so PublishFile must run only after it
        /// completes. Otherwise the referenced files would be missing from the publish.
        /// </summary>
        public override async Task Generate(string tenantId, IExportInputParameters inputParameters, string internalFileName)
        {
            var filesList = new System.Collections.Generic.List<Attachment>();

            var assetsBytes = await GetAssetsFile(tenantId, inputParameters, filesList);

            await PublishFile(tenantId, inputParameters, filesList, assetsBytes, internalFileName);
        }

        /// <summary>
        /// Wraps the ids and offset in fresh parameters. The file list is still filled, because
        /// GetAssetsFile requires one, but it is dropped and only the CSV bytes are returned.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, string[] assetIds, int timeZoneOffset)
        {
            var inputParameters = new ExportInputParameters() { EntityIds = assetIds, TimeZoneOffset = timeZoneOffset };
            var filesList = new System.Collections.Generic.List<Attachment>();
            return await GetAssetsFile(tenantId, inputParameters, filesList);
        }

        #endregion

        #region Private utilities

        private async Task<byte[]> GetAssetsFile(string tenantId, IExportInputParameters inputParameters, System.Collections.Generic.List<Attachment> filesList)
        {
            var searchExpression = ExportUtils.BuildAssetSearchExpression(inputParameters);

            // A null or empty EntityIds both make `?.Any() != true` true, so either case falls
            // back to the search expression. Any non-empty id list bypasses the search entirely.
            var assets = inputParameters.EntityIds?.Any() != true
                ? await _assetDomainService.Search(tenantId, searchExpression, true, false, true, true)
                : await _assetDomainService.GetByIds(tenantId, inputParameters.EntityIds, true, true, true);

            int? maxNumberOfAttributes = assets.Count() > 0 ? assets.Where(x => x.Attributes != null).Select(x => x.Attributes)?.OrderByDescending(x => x.Count()).FirstOrDefault()?.Count() : 0;

            int? maxNumberOfSchedules = assets.Count() > 0 ? assets.Where(x => x.Schedules != null).Select(x => x.Schedules)?.OrderByDescending(x => x.Count()).FirstOrDefault()?.Count() : 0;

            int? maxNumberOfAttachments = assets.Count() > 0 ? assets.Where(x => x.Attachments != null).Select(x => x.Attachments)?.OrderByDescending(x => x.Count()).FirstOrDefault()?.Count() : 0;

            // After these three lines every maximum is a number, so the loop bounds below never
            // compare against null.
            maxNumberOfAttributes ??= 0;
            maxNumberOfSchedules ??= 0;
            maxNumberOfAttachments ??= 0;

            // Gathers each distinct label id used by any attachment, skipping null attachments and
            // empty ids. This lets the labels be fetched in a single call rather than once per
            // attachment.
            string[] labelIds = assets?.Where(x => x.Attachments != null).SelectMany(x => x.Attachments).Where(x => x != null && !string.IsNullOrEmpty(x.AttachmentLabelId)).Select(x => x.AttachmentLabelId).Distinct().ToArray();

            var attachmentLabels = await _attachmentLabelDomainService.GetByIds(Tenant.Any, labelIds.ToArray());

            // Formatting of numbers and dates follows the current UI culture. Text is encoded as
            // ISO-8859-1, so characters outside Latin-1 cannot be written exactly.
            var configuration = new CsvConfiguration(CultureInfo.CurrentUICulture)
            {
                Delimiter = ",",
                HasHeaderRecord = true,
                Encoding = Encoding.GetEncoding("ISO-8859-1")
            };

            // The writer and CSV writer sit on the memory stream. Data only reaches it after the
            // flushes at the end, which is why the bytes are read before the using blocks dispose.
            using (var memoryStream = new MemoryStream())
            using (var writer = new StreamWriter(memoryStream, Encoding.GetEncoding("ISO-8859-1")))
            using (var csv = new CsvWriter(writer, configuration))
            {
                // Header order must match the field order in the row loop exactly. Reordering or
                // adding a column here needs the same change below.
                csv.WriteField("Number");
                csv.WriteField("SerialNumber");
                csv.WriteField("Barcode");
                csv.WriteField("Chips");
                csv.WriteField("Description");
                csv.WriteField("Owner.Name");
                csv.WriteField("ModelNumber");
                csv.WriteField("PartNumber");
                csv.WriteField("Location.Name");
                csv.WriteField("Manufacturer.Name");
                csv.WriteField("Latitude");
                csv.WriteField("Longitude");

                csv.WriteField("TagNames");
                csv.WriteField("ExpiryDate");
                csv.WriteField("InServiceDate");
                csv.WriteField("DateOfManufacture");
                csv.WriteField("Status");
                csv.WriteField("ParentNumber");

                // Each attribute group repeats the same five header names. Columns are told apart
                // only by position.
                for (int i = 0; i < maxNumberOfAttributes; i++)
                {
                    csv.WriteField("Attribute.Name");
                    csv.WriteField("Attribute.DataType");
                    csv.WriteField("Attribute.Value");
                    csv.WriteField("Attribute.Uom");
                    csv.WriteField("Attribute.DropDownValues");
                }

                for (int i = 0; i < maxNumberOfSchedules; i++)
                {
                    csv.WriteField("Schedule.StartDate");
                    csv.WriteField("Schedule.Template.Name");
                    csv.WriteField("Schedule.ScheduleFrequency.IntervalType");
                    csv.WriteField("Schedule.ScheduleFrequency.Unit");
                    csv.WriteField("Schedule.ScheduleWarning.IntervalType");
                    csv.WriteField("Schedule.ScheduleWarning.Unit");
                }

                // Image and Diagram sit between the schedule groups and the attachment groups,
                // mirroring where the row loop writes them.
                csv.WriteField("Image.Name");
                csv.WriteField("Diagram.Name");

                for (int i = 0; i < maxNumberOfAttachments; i++)
                {
                    csv.WriteField("Attachment.Name");
                    csv.WriteField("Attachment.Description");
                    csv.WriteField("Attachment.AttachmentLabel.Name");
                }

                csv.NextRecord();

                foreach (var asset in assets)
                {
                    csv.WriteField(asset.Number);
                    csv.WriteField(asset.SerialNumber);
                    csv.WriteField(asset.Barcode);
                    // Chip ids are joined with ";" into one cell, while tags below use "; " with a
                    // space.
                    csv.WriteField(asset.ChipId != null ? string.Join(";", asset.ChipId) : null);
                    csv.WriteField(asset.Description);
                    csv.WriteField(asset.Owner != null ? asset.Owner.Name : null);
                    csv.WriteField(asset.ModelNumber);
                    csv.WriteField(asset.PartNumber);
                    csv.WriteField(asset.Location != null ? asset.Location.Name : null);
                    csv.WriteField(asset.Manufacturer != null ? asset.Manufacturer.Name : null);
                    csv.WriteField(asset.Latitude);
                    csv.WriteField(asset.Longitude);

                    csv.WriteField(asset.Tags != null && asset.Tags.Any() ? string.Join("; ", asset.Tags.Select(n => n.Name)) : null);
                    // A date is shifted only when it is UTC. It is moved back by the offset in
                    // minutes, so an offset of 120 turns 10:00 into 08:00. For a positive offset,
                    // values at or below MinValue plus the offset are left as they are, because
                    // subtracting would go below DateTime.MinValue and throw. Null and non-UTC
                    // values are written unchanged.
                    csv.WriteField(asset.ExpiryDate == null || asset.ExpiryDate.Value.Kind != DateTimeKind.Utc || (inputParameters.TimeZoneOffset >= 0 && asset.ExpiryDate.Value <= DateTime.MinValue.AddMinutes(inputParameters.TimeZoneOffset)) ? asset.ExpiryDate : asset.ExpiryDate.Value.AddMinutes(inputParameters.TimeZoneOffset * -1));
                    csv.WriteField(asset.InServiceDate == null || asset.InServiceDate.Value.Kind != DateTimeKind.Utc || (inputParameters.TimeZoneOffset >= 0 && asset.InServiceDate.Value <= DateTime.MinValue.AddMinutes(inputParameters.TimeZoneOffset)) ? asset.InServiceDate : asset.InServiceDate.Value.AddMinutes(inputParameters.TimeZoneOffset * -1));
                    csv.WriteField(asset.DateOfManufacture == null || asset.DateOfManufacture.Value.Kind != DateTimeKind.Utc || (inputParameters.TimeZoneOffset >= 0 && asset.DateOfManufacture.Value <= DateTime.MinValue.AddMinutes(inputParameters.TimeZoneOffset)) ? asset.DateOfManufacture : asset.DateOfManufacture.Value.AddMinutes(inputParameters.TimeZoneOffset * -1));
                    // A custom status name takes precedence over the built-in status enum's text.
                    csv.WriteField(asset.CustomStatus != null ? asset.CustomStatus.Name : asset.CurrentStatus.ToString());
                    csv.WriteField(asset.Parent != null ? asset.Parent.Name : null);

                    for (int i = 0; i < maxNumberOfAttributes; i++)
                    {
                        // When Attributes is null, the lifted comparison `i < null` is false, so
                        // the asset gets blank padding instead of a null dereference.
                        if (i < asset.Attributes?.Count())
                        {
                            csv.WriteField(asset.Attributes[i].Attribute?.Name);
                            csv.WriteField(asset.Attributes[i].Attribute?.DataType);
                            // A drop-down value is exported only if it is one of the attribute's
                            // allowed DefaultValues. Any other value becomes an empty cell.
                            if (asset.Attributes[i].Attribute?.DataType == AttributeDataType.DropDown)
                            {
                                if (asset.Attributes[i].DefaultValues?.Contains(asset.Attributes[i].Value) == true)
                                    csv.WriteField(asset.Attributes[i].Value);
                                else
                                    csv.WriteField(null);
                            }
                            else
                                csv.WriteField(asset.Attributes[i].Value);
                            csv.WriteField(asset.Attributes[i].UnitOfMeasurement);
                            // Allowed options are written, joined with ";", only for drop-down
                            // attributes that have them.
                            csv.WriteField(asset.Attributes[i].DefaultValues != null && asset.Attributes[i].Attribute?.DataType == AttributeDataType.DropDown ? string.Join(";", asset.Attributes[i].DefaultValues) : null);
                        }
                        else
                        {
                            // Five blanks match the five attribute header fields, keeping later
                            // columns aligned for assets with fewer attributes.
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                        }
                    }

                    for (int i = 0; i < maxNumberOfSchedules; i++)
                    {
                        if (i < asset.Schedules?.Count())
                        {
                            // Uses the same UTC shift and MinValue guard as the asset dates.
                            // StartDate is not nullable, so there is no null check.
                            csv.WriteField(asset.Schedules[i].StartDate.Kind != DateTimeKind.Utc || (inputParameters.TimeZoneOffset >= 0 && asset.Schedules[i].StartDate <= DateTime.MinValue.AddMinutes(inputParameters.TimeZoneOffset)) ? asset.Schedules[i].StartDate : asset.Schedules[i].StartDate.AddMinutes(inputParameters.TimeZoneOffset * -1));
                            csv.WriteField(asset.Schedules[i].Template?.Name);
                            // The Frequency and Warning Type values fill the columns headed
                            // IntervalType.
                            csv.WriteField(asset.Schedules[i].Frequency?.Type);
                            csv.WriteField(asset.Schedules[i].Frequency?.Unit);
                            csv.WriteField(asset.Schedules[i].Warning?.Type);
                            csv.WriteField(asset.Schedules[i].Warning?.Unit);
                        }
                        else
                        {
                            // Six blanks match the six schedule header fields.
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                        }
                    }

                    // An image without an internal name still gets its empty cell. It is added to
                    // the file list only if no entry has the same internal name, so a file shared
                    // by several assets is collected once. A missing TenantId is filled from the
                    // owning asset, which changes the loaded attachment object itself.
                    if (asset.Image != null && !string.IsNullOrEmpty(asset.Image.InternalName))
                    {
                        csv.WriteField(asset.Image.Name);
                        if (!filesList.Any(x => x.InternalName == asset.Image.InternalName))
                        {
                            if (string.IsNullOrEmpty(asset.Image.TenantId))
                                asset.Image.TenantId = asset.TenantId;
                            filesList.Add(asset.Image);
                        }
                    }
                    else
                        csv.WriteField("");

                    // The diagram shares filesList with images and attachments, so a diagram and
                    // an image with the same internal name are also collected only once.
                    if (asset.Diagram != null && !string.IsNullOrEmpty(asset.Diagram.InternalName))
                    {
                        csv.WriteField(asset.Diagram.Name);
                        if (!filesList.Any(x => x.InternalName == asset.Diagram.InternalName))
                        {
                            if (string.IsNullOrEmpty(asset.Diagram.TenantId))
                                asset.Diagram.TenantId = asset.TenantId;
                            filesList.Add(asset.Diagram);
                        }
                    }
                    else
                        csv.WriteField("");

                    for (int i = 0; i < maxNumberOfAttachments; i++)
                    {
                        // Null attachment lists and indexes past this asset's count both fall
                        // through to three blank cells.
                        if (i < asset.Attachments?.Count())
                        {
                            if (asset.Attachments[i] != null)
                            {
                                csv.WriteField(asset.Attachments[i].Name);
                                csv.WriteField(asset.Attachments[i].Description);
                                // The label name is looked up in the labels fetched earlier.
                                // SingleOrDefault throws if two fetched labels share an id, and
                                // yields an empty cell when none matches.
                                csv.WriteField(attachmentLabels.SingleOrDefault(x => x.Id == asset.Attachments[i].AttachmentLabelId)?.Name);
                                // An attachment without an internal name is still listed in the
                                // CSV, but it is not added to the files.
                                if (!string.IsNullOrEmpty(asset.Attachments[i].InternalName) && !filesList.Any(x => x.InternalName == asset.Attachments[i].InternalName))
                                {
                                    if (string.IsNullOrEmpty(asset.Attachments[i].TenantId))
                                        asset.Attachments[i].TenantId = asset.TenantId;
                                    filesList.Add(asset.Attachments[i]);
                                }
                            }
                            else
                            {
                                // Null entries inside the list keep their three column slots as
                                // blanks.
                                csv.WriteField("");
                                csv.WriteField("");
                                csv.WriteField("");
                            }
                        }
                        else
                        {
                            csv.WriteField("");
                            csv.WriteField("");
                            csv.WriteField("");
                        }
                    }

                    csv.NextRecord();
                }

                // Flushing the CSV writer and then the stream writer pushes buffered text into the
                // memory stream. Without both, the returned array could be truncated.
                csv.Flush();
                writer.Flush();

                return memoryStream.ToArray();
            }
        }

        #endregion
    }
}
