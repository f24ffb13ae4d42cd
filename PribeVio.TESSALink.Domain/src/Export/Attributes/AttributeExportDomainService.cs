/*
 * Exports attributes as a CSV file with a Name and a TypeName column. Both Generate overloads go
 * through GetAttributesFile, which searches attributes through the proxy resolved in the
 * constructor and writes a header plus one row per attribute in ISO-8859-1. The first overload
 * hands the bytes, with an attachment list, to the base class's PublishFile. The second wraps the
 * entity ids and time zone offset in new input parameters and returns the bytes directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CsvHelper;
using CsvHelper.Configuration;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Exports;

namespace PribeVio.TESSALink.Domain.Export.Attributes
{
    public class AttributeExportDomainService : ExportDomainService<IExportInputParameters>, IAttributeExportDomainService
    {
        private readonly IAttributeDomainService _attributeDomainService;

        public AttributeExportDomainService(
            IApplicationContext applicationContext,
            Ignite.Domain.Files.IFileDomainService fileDomainService,
            ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy,
            IApplicationMode applicationMode) : base(applicationContext, fileDomainService, currentUser, domainServiceProxy, applicationMode)
        {
            // Resolved once, from the mode current at construction, so every export from this
            // instance searches through the same proxy.
            _attributeDomainService = domainServiceProxy.GetServiceProxy<IAttributeDomainService>(applicationMode.Mode);
        }

        public override async Task Generate(string tenantId, IExportInputParameters inputParameters, string internalFileName)
        {
            List<Attachment> filesList = new();

            byte[] attributesFile = await GetAttributesFile(tenantId, inputParameters, filesList);

            // The CSV bytes go to the base class together with the attachment list passed through
            // GetAttributesFile.
            await PublishFile(tenantId, inputParameters, filesList, attributesFile, internalFileName);
        }

        /// <summary>
        /// Direct download of the selected records: the CSV bytes only, the files are not
        /// published.
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, string[] entityIds, int timeZoneOffset)
        {
            var inputParameters = new ExportInputParameters() { EntityIds = entityIds, TimeZoneOffset = timeZoneOffset };
            var filesList = new List<Attachment>();
            return await GetAttributesFile(tenantId, inputParameters, filesList);
        }

        private async Task<byte[]> GetAttributesFile (string tenantId, IExportInputParameters inputParameters, List<Attachment> filesList)
        {
            var attributesParameters = ExportUtils.BuildAttributeSearchExpression(inputParameters);
            // The second argument is true unless IncludeOptOut is explicitly true, so a null
            // IncludeOptOut acts like false.
            var attributes = await _attributeDomainService.Search(attributesParameters, inputParameters.IncludeOptOut != true, tenantId);

            // The delimiter is fixed to a comma whatever the culture, while other
            // culture-sensitive formatting follows the current UI culture.
            CsvConfiguration csvConfig = new CsvConfiguration(CultureInfo.CurrentUICulture)
            {
                Delimiter = ",",
                HasHeaderRecord = true,
                Encoding = Encoding.GetEncoding("ISO-8859-1")
            };

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The writer's encoding decides the bytes, so non-Latin-1 characters in names
                // cannot be written as they are.
                using (StreamWriter streamWriter = new StreamWriter(memoryStream, Encoding.GetEncoding("ISO-8859-1")))
                using (CsvWriter csvWriter = new CsvWriter(streamWriter, csvConfig))
                {
                    // The header is written field by field, so an empty search still yields a file
                    // holding this single row.
                    csvWriter.WriteField("Name");
                    csvWriter.WriteField("TypeName");
                    csvWriter.NextRecord();

                    foreach (IAttribute attribute in attributes)
                    {
                        csvWriter.WriteField(attribute.Name);
                        csvWriter.WriteField(attribute.DataType);
                        csvWriter.NextRecord();
                    }

                    // Flush both writers before ToArray because each buffers text; without it the
                    // array can miss the last rows. The writers are still open here, so the flushes
                    // are the only thing moving the buffers into the stream.
                    csvWriter.Flush();
                    streamWriter.Flush();
                    return memoryStream.ToArray();
                }
            }
        }
    }
}
