/*
 * Imports customers, stored as tenants, from an uploaded file in two steps. VerifyImport loads the
 * main stream, reads rows, and checks each against earlier rows and against the current tenant's
 * existing customers, collecting every failed rule as a message and attaching phone numbers
 * gathered from all rows sharing the contact name. Import then creates each accepted customer
 * under the given tenant and seeds its root location, default categories and default theme. When
 * verification yields no messages and importAfterVerify is set, the verified result feeds directly
 * into Import.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Domain.Files;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Tenants;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using CSVHelper = CsvHelper;
using PribeVio.TESSALink.Domain.Themes;

namespace PribeVio.TESSALink.Domain.Import.Customers
{
    public class CustomerImportDomainService : ImportDomainService<TenantImport>, ICustomerImportDomainService
    {
        #region Fields
        private readonly ICategoryDomainService _categoryDomainService;
        private readonly ILocationDomainService _locationDomainService;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly IImportRepository<TenantImport> _tenantImportRepository;
        private readonly IThemeDomainService _themeDomainService;
        #endregion

        #region Constructors
        public CustomerImportDomainService(IImportRepository<TenantImport> tenantImportRepository, IApplicationContext applicationContext, IFileDomainService fileDomainService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode)
             : base(applicationContext, fileDomainService, currentUser, domainServiceProxy, applicationMode) 
        {
            // Category, location and theme services are resolved without a mode, while the tenant
            // service uses the current application mode; a null repository throws a
            // TESSALinkException naming the argument.
            _categoryDomainService = domainServiceProxy.GetServiceProxy<ICategoryDomainService>();
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>();
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
            _themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>();

            _tenantImportRepository = tenantImportRepository ?? throw new TESSALinkException("tenantImportRepository");
        }
        #endregion

        #region Methods
        public override async Task<TenantImport[]> GetAll(Stream stream)
        {
            // FileStream is assigned before the call because the repository read takes no stream
            // argument.
            _tenantImportRepository.FileStream = stream;

            return await _tenantImportRepository.GetAll("GetAll");
        }

        public override async Task<ImportResult<TenantImport>> Import(string tenantId, ImportResult<TenantImport> imports)
        {
            var addedCustomers = new List<TenantImport>();

            DateTime processStart = DateTime.UtcNow;

            foreach (var customer in imports.Added)
            {
                customer.SetModifiedDate(DateTime.UtcNow);

                // The new customer's Id, read through its DomainEntity base, keys the three
                // seeding calls, so creation must come first; seeding finishes for each customer
                // before the next one is created.
                ITenant newCustomer = await _tenantDomainService.CreateNewCustomer(tenantId, customer);
                DomainEntity tenantDomainEntity = newCustomer as DomainEntity;

                await _locationDomainService.CreateRootLocation(tenantDomainEntity.Id);
                await _categoryDomainService.CreateDefaults(tenantDomainEntity.Id);
                await _themeDomainService.CreateDefault(tenantDomainEntity.Id);

                // Each added entry is the created tenant cast back to TenantImport, and the
                // excluded rows are carried over from the input unchanged.
                addedCustomers.Add(newCustomer as TenantImport);
            }

            var result = new ImportResult<TenantImport>
            {
                Added = addedCustomers.ToArray(),
                Excluded = imports.Excluded.ToArray(),
                ImportResultType = ImportResultType.Import
            };

            if (result.Added != null && result.Added.Any())
            {
                // Track Customer Data Import ai insights event
                TrackDataImportEvent(tenantId, "Customer - Data Import", "Record Count", result.Added.Length, processStart);
            }

            return result;
        }

        public override async Task<ImportResult<TenantImport>> VerifyImport(string tenantId, object importFile, bool importAfterVerify = false, bool isZipFile = false)
        {
            Stream mainFileStream = null;
            var attachmentFiles = new List<ZipArchiveEntry>();

            DateTime processStart = DateTime.UtcNow;

            // LoadFiles fills mainFileStream through its ref argument; read failures and empty or
            // null row sets end here through SetLoadingErrorMessages instead of throwing.
            LoadFiles(importFile, ref mainFileStream, ref attachmentFiles, "customer", isZipFile);

            TenantImport[] customers;
            try
            {
                customers = await GetAll(mainFileStream);
            }
            catch(Exception ex)
            {
                return SetLoadingErrorMessages(ex);
            }

            if (customers == null || customers.Length == 0)
            {
                return SetLoadingErrorMessages(new TESSALinkException("No data to import"));
            }

            var newCustomers = new List<TenantImport>();
            var excludeCustomers = new List<TenantImport>();
            var errorMessages = new List<string>();

            // validate customers
            var existingCustomers = await _tenantDomainService.GetCustomers(tenantId);
            // Existing customers are fetched once for the tenant; duplicateEntries tracks contact
            // names already seen in this file.
            var duplicateEntries = new List<string>();
            foreach (var customer in customers)
            {
                // A missing contact or a blank or whitespace-only name excludes the row at once
                // with a single message and skips the other checks.
                if (customer.CorporateContact == null || string.IsNullOrEmpty(customer.CorporateContact.Name) || string.IsNullOrEmpty(customer.CorporateContact.Name.Trim()))
                {
                    excludeCustomers.Add(customer);
                    errorMessages.Add($"CorporateContact.Name is required.");
                    continue;
                }
                else if (duplicateEntries.Any(x => x == customer.CorporateContact.Name))
                {
                    // A later row with exactly the same name is dropped without a message, but its
                    // phone still counts, since CheckPhones collects phones from every row with
                    // that name. For example, three rows for Acme with one phone each keep only
                    // the first row, which receives all three phones.
                    continue;
                }
                else
                {
                    duplicateEntries.Add(customer.CorporateContact.Name);
                }

                // Unlike the in-file check, the comparison with stored customers ignores case.
                if (existingCustomers.Any(x => x.CorporateContact.Name.Equals(customer.CorporateContact.Name, StringComparison.InvariantCultureIgnoreCase)))
                {
                    excludeCustomers.Add(customer);
                    errorMessages.Add($"Customer '{customer.CorporateContact.Name}' already exists.");
                    continue;
                }

                bool hasError = false;
                // CustomerOf is set before the field checks, so excluded rows carry it too.
                customer.CustomerOf = new[] { tenantId };

                // The remaining checks do not stop at the first failure, so one row can add
                // several messages; a null Address alone yields four, one each for Street1, City,
                // PostalZip and Country.
                if (string.IsNullOrEmpty(customer.CorporateContact.Email))
                {
                    errorMessages.Add($"Customer: {customer.CorporateContact.Name}. CorporateContact.Email is required.");
                    hasError = true;
                }
                else if (!customer.CorporateContact.Email.IsValidEmail())
                {
                    errorMessages.Add($"Customer: {customer.CorporateContact.Name}. CorporateContact.Email is invalid.");
                    hasError = true;
                }

                if (customer.CorporateContact.Address == null || string.IsNullOrEmpty(customer.CorporateContact.Address.Street1))
                {
                    errorMessages.Add($"Customer: {customer.CorporateContact.Name}. CorporateContact.Address.Street1 is required.");
                    hasError = true;
                }

                if (customer.CorporateContact.Address == null || string.IsNullOrEmpty(customer.CorporateContact.Address.City))
                {
                    errorMessages.Add($"Customer: {customer.CorporateContact.Name}. CorporateContact.Address.City is required.");
                    hasError = true;
                }

                if (customer.CorporateContact.Address == null || string.IsNullOrEmpty(customer.CorporateContact.Address.PostalZip))
                {
                    errorMessages.Add($"Customer: {customer.CorporateContact.Name}. CorporateContact.Address.PostalZip is required.");
                    hasError = true;
                }

                if (customer.CorporateContact.Address == null || string.IsNullOrEmpty(customer.CorporateContact.Address.Country))
                {
                    errorMessages.Add($"Customer: {customer.CorporateContact.Name}. CorporateContact.Address.Country is required.");
                    hasError = true;
                }

                // check phones
                CheckPhones(customers, errorMessages, customer, ref hasError);

                if (hasError)
                {
                    excludeCustomers.Add(customer);
                }
                else
                {
                    newCustomers.Add(customer);
                }
            }

            var result = new ImportResult<TenantImport>
            {
                Added = newCustomers.ToArray(),
                Excluded = excludeCustomers.ToArray(),
                ErrorMessages = errorMessages.ToArray(),
                ImportResultType = ImportResultType.Verify,
            };

            // Every exclusion adds a message, so an empty message list means nothing was excluded
            // and all accepted rows are imported.
            if (importAfterVerify && result.ErrorMessages.Length == 0)
            {
                return await this.Import(tenantId, result);
            }

            // The validation event fires only when there are messages; skipped duplicate rows
            // count toward neither added nor excluded.
            if (result.ErrorMessages != null && result.ErrorMessages.Any())
            {
                // Track Customer Data Import Verification ai insights event
                TrackDataValidationEvent(tenantId, "Customer - Data Import Verification", result.ErrorMessages.Length, result.ExcludedCount, result.AddedCount + result.ExcludedCount, processStart);
            }

            return result;
        }

        /// <summary>
        /// Builds PhoneNumber values from all rows whose contact name equals this customer's and
        /// whose phone number is non-empty, then adds them to this customer's contact.
        /// </summary>
        private bool CheckPhones(TenantImport[] customers, List<string> errorMessages, TenantImport customer, ref bool hasError)
        {
            try
            {
                // The type text is trimmed and parsed ignoring case; empty or unparsable text such
                // as "xyz" falls back to PhoneNumberType.Other, and Enum.TryParse also accepts
                // numeric text.
                var phoneNumbers = customers.Where(x => x.CorporateContact != null && x.CorporateContact.Name == customer.CorporateContact.Name && x.PhoneNumber != null && !string.IsNullOrEmpty(x.PhoneNumber.Number))
                                            .Select(x => PhoneNumber.CreateNew(x.PhoneNumber.Number, (!string.IsNullOrEmpty(x.PhoneNumberType) && Enum.TryParse(x.PhoneNumberType.Trim(), true, out PhoneNumberType phoneNumberType)) ? phoneNumberType : PhoneNumberType.Other, x.PhoneNumber.IsPrimary))
                                            .ToArray();

                // More than one primary among the collected numbers flags the row, but the numbers
                // are still added to the contact below.
                if (phoneNumbers.Where(x => x.IsPrimary == true).Count() > 1)
                {
                    errorMessages.Add($"Customer: {customer.CorporateContact.Name}. Only one phone number can be set as a primary.");
                    hasError = true;
                }

                foreach (var phoneNumber in phoneNumbers)
                {
                    customer.CorporateContact.AddPhoneNumber(phoneNumber);
                }
            }
            catch(Exception ex)
            {
                // Any exception while building or adding the numbers becomes a message with its
                // text, and the row is flagged instead of failing the whole verification.
                errorMessages.Add($"Customer: {customer.CorporateContact.Name}. An error occurred while listing the phone numbers. Error: { ex.Message }");
                hasError = true;
            }

            return hasError;
        }
        #endregion
    }
}
