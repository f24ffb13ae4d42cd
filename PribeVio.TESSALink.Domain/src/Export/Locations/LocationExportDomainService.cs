/*
 * Exports locations to a seven-column CSV, either published through PublishFile or returned as
 * bytes for a direct download. Both Generate overloads call GetLocationsFile, which loads
 * locations by explicit ids or by a search built from the input parameters. It then writes a
 * header row and one row per location, using the same comma-delimited ISO-8859-1 settings as the
 * other exporters. Nothing in this exporter adds attachments, so the list passed to PublishFile
 * stays empty.
 */
using CsvHelper;
using CsvHelper.Configuration;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Exports;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Export.Locations
{
    public class LocationExportDomainService : ExportDomainService<IExportInputParameters>, ILocationExportDomainService
    {
        private readonly ILocationDomainService _locationDomainService;

        public LocationExportDomainService(IApplicationContext applicationContext, IFileDomainService fileDomainService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext, fileDomainService, currentUser, domainServiceProxy, applicationMode)
        {
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>(useConnectedServices: false);
        }

        public override async Task Generate(string tenantId, IExportInputParameters inputParameters, string internalFileName)
        {
            // Locations have no attachments here, so this list is passed to PublishFile empty.
            var filesList = new List<Attachment>();
            var mem = await GetLocationsFile(tenantId, inputParameters, filesList);
            await PublishFile(tenantId, inputParameters, filesList, mem, internalFileName);
        }

        public override async Task<byte[]> Generate(string tenantId, string[] locationIds, int timeZoneOffset)
        {
            // The selected ids go into EntityIds, which makes GetLocationsFile take the GetByIds
            // branch whenever any ids are given.
            var inputParameters = new ExportInputParameters() { EntityIds = locationIds, TimeZoneOffset = timeZoneOffset };
            var filesList = new List<Attachment>();
            return await GetLocationsFile(tenantId, inputParameters, filesList);
        }

        private async Task<byte[]> GetLocationsFile(string tenantId, IExportInputParameters inputParameters, List<Attachment> filesList)
        {
            // The criteria are always built but are used only when no entity ids are supplied.
            var exportCriteria = ExportUtils.BuildLocationSearchExpression(inputParameters);

            ILocation[] locations;

            if (inputParameters.EntityIds != null && inputParameters.EntityIds.Any())
            {
                // With ids present, the search criteria are ignored. resolveDependences is set to
                // true, and ParentLocation is read further down for each location.
                locations = await _locationDomainService.GetByIds(tenantId: tenantId, ids: inputParameters.EntityIds, resolveDependences: true);
            }
            else
            {
                locations = await _locationDomainService.Search(tenantId, exportCriteria);
            }

            // Numbers such as Latitude, Longitude and Order are formatted with the current UI
            // culture set in this config.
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
                csvWriter.WriteField("Name");
                csvWriter.WriteField("Latitude");
                csvWriter.WriteField("Longitude");
                csvWriter.WriteField("Notes");
                csvWriter.WriteField("Order");
                csvWriter.WriteField("ParentLocation.Name");
                csvWriter.WriteField("TenantName");
                csvWriter.NextRecord();

                // Rows follow the order in which the service returned the locations. An empty
                // result still yields a file with only the header row.
                foreach (var l in locations)
                {
                    csvWriter.WriteField(l.Name);
                    csvWriter.WriteField(l.Latitude);
                    csvWriter.WriteField(l.Longitude);
                    csvWriter.WriteField(l.Notes);
                    csvWriter.WriteField(l.Order);
                    // Top-level locations get an empty ParentLocation.Name cell.
                    csvWriter.WriteField(l.ParentLocation != null ? l.ParentLocation.Name : null);
                    // This requires every result to be a concrete Location, because TenantName is
                    // read through the cast and the cast fails for any other ILocation.
                    csvWriter.WriteField(((Location)l).TenantName);

                    csvWriter.NextRecord();
                }

                // Flush before ToArray, otherwise text still buffered in the writers is
                // missing from the returned bytes.
                csvWriter.Flush();
                writer.Flush();
                return mem.ToArray();
            }
        }
    }
}
