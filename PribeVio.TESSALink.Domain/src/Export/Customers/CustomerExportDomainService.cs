/*
 * Builds a comma-separated, ISO-8859-1 encoded export of customer records and returns it as bytes.
 * One Generate overload passes those bytes to the base class's PublishFile. The other wraps a list
 * of ids and a time-zone offset into input parameters and returns the bytes directly.
 * GetCustomersFile loads customers either by explicit ids or by search. It writes a header row
 * whose columns depend on whether the current user holds the admin scope, then writes one row per
 * customer.
 */
using CsvHelper;
using CsvHelper.Configuration;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Exports;
using PribeVio.TESSALink.Model.Tenants;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
namespace PribeVio.TESSALink.Domain.Export.Customers
{
    public class CustomerExportDomainService : ExportDomainService<IExportInputParameters>, ICustomerExportDomainService
    {
        private readonly ITenantDomainService _customerDomainService;

        public CustomerExportDomainService(IApplicationContext applicationContext,
            IFileDomainService fileDomainService,
            ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy,
            IApplicationMode applicationMode)
            : base(applicationContext, fileDomainService, currentUser, domainServiceProxy, applicationMode)
        {
            // The tenant service is resolved through the proxy for the current application mode,
            // so customer lookups go wherever that mode routes them.
            _customerDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
        }

        public override async Task Generate(string tenantId, IExportInputParameters inputParameters, string internalFileName)
        {
            var filesList = new List<Attachment>();
            // The CSV is fully built in memory before PublishFile runs; if loading or writing
            // throws, nothing is published.
            var result = await GetCustomersFile(tenantId, inputParameters, filesList);
            await PublishFile(tenantId, inputParameters, filesList, result, internalFileName);
        }

        public override async Task<byte[]> Generate(string tenantId, string[] customerIds, int timeZoneOffset)
        {
            // If customerIds is null or empty, GetCustomersFile falls back to searching instead of
            // fetching by id.
            IExportInputParameters parameters = new ExportInputParameters()
            {
                EntityIds = customerIds,
                TimeZoneOffset = timeZoneOffset
            };

            var filesList = new List<Attachment>();
            return await GetCustomersFile(tenantId, parameters, filesList);
        }

        private async Task<byte[]> GetCustomersFile(string tenantId,
            IExportInputParameters inputParameters,
            List<Attachment> filesList)
        {
            // The search expression is always built, but it is only used when no entity ids are
            // supplied.
            var searchCriteria = ExportUtils.BuildCustomerSearchExpression(inputParameters);

            ITenant[] customers;
            // Explicit ids take precedence over search criteria. An empty array counts as no ids
            // and goes to the search branch.
            if (inputParameters.EntityIds != null && inputParameters.EntityIds.Any())
            {
                customers = await _customerDomainService.GetByIds(inputParameters.EntityIds);
            }
            else
            {
                customers = await _customerDomainService.SearchCustomers(tenantId, searchCriteria, false, false);
            }

            // Setting the delimiter explicitly keeps commas even under cultures whose list
            // separator differs. The culture still governs how CsvHelper formats values.
            CsvConfiguration csvConfig = new CsvConfiguration(CultureInfo.CurrentUICulture)
            {
                Delimiter = ",",
                HasHeaderRecord = true,
                Encoding = Encoding.GetEncoding("ISO-8859-1")
            };
            using MemoryStream memoryStream = new MemoryStream();
            using StreamWriter streamWriter = new StreamWriter(memoryStream, Encoding.GetEncoding("ISO-8859-1"));
            using CsvWriter csvWriter = new CsvWriter(streamWriter, csvConfig);

            if(CurrentUser.HasScope("admin:pribevio"))
            {
                csvWriter.WriteField("Name");
                csvWriter.WriteField("Id");
            }
            else
            {
                csvWriter.WriteField("CorporateContact.Name");
            }
            csvWriter.WriteField("CorporateContact.Email");
            csvWriter.WriteField("CorporateContact.Description");
            csvWriter.WriteField("CorporateContact.Address.Street1");
            csvWriter.WriteField("CorporateContact.Address.Street2");
            csvWriter.WriteField("CorporateContact.Address.City");
            csvWriter.WriteField("CorporateContact.Address.StateProvince");
            csvWriter.WriteField("CorporateContact.Address.PostalZip");
            csvWriter.WriteField("CorporateContact.Address.Country");
            csvWriter.WriteField("PhoneNumber.Number");
            csvWriter.WriteField("PhoneNumberType");
            csvWriter.WriteField("PhoneNumber.IsPrimary");
            csvWriter.WriteField("Notes");
            csvWriter.NextRecord();

            // The explicit Tenant cast throws InvalidCastException if the service returns an
            // ITenant of another type.
            foreach (Tenant customer in customers)
            {
                // CorporateContact must be non-null here; Address and PhoneNumbers may be null,
                // and those columns then come out empty.
                csvWriter.WriteField(customer.CorporateContact.Name);
                
                if (CurrentUser.HasScope("admin:pribevio"))
                {
                    csvWriter.WriteField(customer.Id);
                }

                csvWriter.WriteField(customer.CorporateContact.Email);
                csvWriter.WriteField(customer.CorporateContact.Description);
                csvWriter.WriteField(customer.CorporateContact.Address?.Street1);
                csvWriter.WriteField(customer.CorporateContact.Address?.Street2);
                csvWriter.WriteField(customer.CorporateContact.Address?.City);
                csvWriter.WriteField(customer.CorporateContact.Address?.StateProvince);
                csvWriter.WriteField(customer.CorporateContact.Address?.PostalZip);
                csvWriter.WriteField(customer.CorporateContact.Address?.Country);
                // Only the first phone number is exported. A contact with two numbers yields just
                // element 0's number, type and primary flag, and the other is dropped.
                csvWriter.WriteField(customer.CorporateContact.PhoneNumbers?.Any() == true ? customer.CorporateContact.PhoneNumbers[0].Number : "");
                csvWriter.WriteField(customer.CorporateContact.PhoneNumbers?.Any() == true ? customer.CorporateContact.PhoneNumbers[0].Type.ToString() : "");
                csvWriter.WriteField(customer.CorporateContact.PhoneNumbers?.Any() == true ? customer.CorporateContact.PhoneNumbers[0].IsPrimary.ToString() : "");
                csvWriter.WriteField(customer.Notes);
                csvWriter.NextRecord();
            }
            // Both writers buffer, so they are flushed in order, CSV then stream, before reading
            // the MemoryStream. Without this, trailing rows would be missing from the array.
            csvWriter.Flush();
            streamWriter.Flush();

            return memoryStream.ToArray();
        }
    }
}
