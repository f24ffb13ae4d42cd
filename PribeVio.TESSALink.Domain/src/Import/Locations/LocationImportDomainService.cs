/*
 * Verifies and imports location rows read from an uploaded file through the import repository.
 * VerifyImport reads the rows and resolves each row's tenant by name against the caller's
 * customers and branches plus the caller itself. It then loads the existing locations for each
 * resolved tenant and sorts the rows into added and excluded, with error messages for duplicates,
 * bad coordinates and missing parents. Import walks the verified rows and uses
 * InsertRecursiveLocation to create each parent before its children. RecursiveAddedLocations
 * records what one Import run has created, so no location is created twice. When asked,
 * VerifyImport hands its result straight to Import if it produced no errors.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;

namespace PribeVio.TESSALink.Domain.Import.Locations
{
    public class LocationImportDomainService : ImportDomainService<LocationImport>, ILocationImportDomainService
    {
        private readonly ILocationDomainService _locationDomainService;
        private readonly IImportRepository<LocationImport> _locationImportRepository;
        private readonly ITenantDomainService _tenantDomainService;

        public LocationImportDomainService(IImportRepository<LocationImport> locationImportRepository, IApplicationContext applicationContext, IFileDomainService fileDomainService
            , ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext, fileDomainService,
                currentUser, domainServiceProxy, applicationMode)
        {
            // The tenant service proxy is resolved for the current application mode, while the
            // location service proxy uses the default resolution.
            _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>();
            _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(applicationMode.Mode);
            // A null repository fails at construction instead of at the first read.
            _locationImportRepository = locationImportRepository ?? throw new TESSALinkException(nameof(locationImportRepository));
        }

        /// <summary>
        /// InsertRecursiveLocation fills this list and reads it back to find parents it has already
        /// created. Import resets it at the start of each run.
        /// </summary>
        private List<ILocation> RecursiveAddedLocations { get; set; }

        public override async Task<LocationImport[]> GetAll(Stream stream)
        {
            // The repository reads from whatever stream is assigned to it, so the stream must be
            // set before GetAll is called.
            this._locationImportRepository.FileStream = stream;
            return await this._locationImportRepository.GetAll();
        }

        public override async Task<ImportResult<LocationImport>> Import(string tenantId, ImportResult<LocationImport> imports)
        {
            // This reset is required, because leftover entries from an earlier run would make rows
            // look as if they were already inserted.
            RecursiveAddedLocations = new List<ILocation>();
            DateTime processStart = DateTime.UtcNow;

            // The whole added array is passed along so that a row's parent can be found and
            // inserted first. A row that was already created as someone's parent is skipped inside
            // the call.
            foreach (var location in imports.Added)
                await InsertRecursiveLocation(tenantId, location, imports.Added);

            // Added is sized by the number of locations actually created, parents included, and
            // its length is the record count tracked below.
            ImportResult<LocationImport> importedLocations = new ImportResult<LocationImport>()
            {
                Added = new LocationImport[RecursiveAddedLocations.Count],
                Excluded = imports.Excluded.ToArray(),
                ImportResultType = ImportResultType.Import
            };

            if (importedLocations.Added != null && importedLocations.Added.Any())
            {
                TrackDataImportEvent(tenantId, "Location - Data Import", "Record Count", importedLocations.Added.Length, processStart);
            }

            return importedLocations;
        }

        public override async Task<ImportResult<LocationImport>> VerifyImport(string tenantId, object importFile, bool importAfterVerify = false, bool isZipFile = false)
        {
            Stream csvStream = null;
            List<ZipArchiveEntry> linkedFiles = new List<ZipArchiveEntry>();
            DateTime processStart = DateTime.UtcNow;
            // LoadFiles fills csvStream by reference from importFile, treating it as a zip archive
            // when isZipFile is set.
            LoadFiles(importFile, ref csvStream, ref linkedFiles, "location", isZipFile);

            LocationImport[] locations = null;

            // A read failure is turned into an error result instead of being thrown to the caller.
            try
            {
                locations = await GetAll(csvStream);
            }
            catch (Exception ex)
            {
                return SetLoadingErrorMessages(ex);
            }

            if (locations == null || locations.Length == 0)
                return SetLoadingErrorMessages(new TESSALinkException("No data to import"));

            // The calling tenant may not be among its own customers and branches. In that case it
            // is added, so that rows naming it still resolve.
            ITenant[] customers = await this._tenantDomainService.GetCustomersAndBranches(tenantId);
            List<ITenant> allTenants = customers.ToList();

            if (!allTenants.Exists(n => ((Tenant)n).Id == tenantId))
            {
                var selfieTenant = await this._tenantDomainService.GetById(tenantId);
                allTenants.Add(selfieTenant);
            }

            foreach (var location in locations)
            {
                // A blank tenant name means the calling tenant. Otherwise the name must match a
                // corporate contact name, ignoring case, and a row with no match keeps a null
                // TenantId and is excluded below.
                if (string.IsNullOrEmpty(location.TenantName))
                {
                    location.TenantId = tenantId;
                }
                else
                {
                    var tenant = allTenants.FirstOrDefault(x => x.CorporateContact.Name.Equals(location.TenantName, StringComparison.InvariantCultureIgnoreCase)) as Tenant;
                    location.TenantId = tenant != null ? tenant.Id : null;
                }
            }

            // Existing locations are fetched once per distinct tenant, and rows with an unresolved
            // tenant are left out of the lookup.
            var customerIds = locations.Select(g => g.TenantId).Distinct().ToList();

            var customersList = new Dictionary<string, List<ILocation>>();
            foreach (var customer in customerIds)
            {
                if (!string.IsNullOrEmpty(customer))
                {
                    var existingLocationsInCustomer = await _locationDomainService.GetAll(customer);
                    // A null result from the location service is treated as a tenant with no
                    // locations.
                    List<ILocation> existingLocationsInCustomerList = existingLocationsInCustomer == null ? new List<ILocation>() : existingLocationsInCustomer.ToList();

                    customersList.Add(customer, existingLocationsInCustomerList);
                }
            }

            var imported = new List<LocationImport>();
            var excluded = new List<LocationImport>();
            var importErrorMessages = new List<string>();
            // This list holds rows already reported as duplicates. A later row with the same name,
            // tenant name and parent name is skipped without another message and is not added to
            // excluded either. For example, with two "Bay 1" rows under "Yard A", the first is
            // excluded with one message and the second is simply dropped.
            var duplicatedLocationsRecords = new List<LocationImport>();

            foreach (var location in locations)
            {
                // A row without a parent gets an empty parent name. In every comparison below,
                // that empty name matches only locations that have no parent.
                string parentName = location.ParentLocation == null ? string.Empty : location.ParentLocation.Name;

                if (duplicatedLocationsRecords.Any(x => x.Name == location.Name && x.TenantName == location.TenantName
                        && (x.ParentLocation != null && x.ParentLocation.Name.Equals(parentName) || x.ParentLocation == null && string.IsNullOrEmpty(parentName))))
                    continue;

                if (string.IsNullOrEmpty(location.TenantId))
                {
                    excluded.Add(location);
                    importErrorMessages.Add("Location: " + location.Name + ". Tenant: " + location.TenantName + ". Invalid Tenant's name.");
                    continue;
                }

                // A row matches an existing location when the name is the same, compared
                // case-sensitively, and the parent name is the same, or both have no parent.
                if (customersList.TryGetValue(location.TenantId, out var existingLocationsInCustomer) &&
                    existingLocationsInCustomer.Where(x => x.Name == location.Name && (x.ParentLocation != null && x.ParentLocation.Name.Equals(parentName) || x.ParentLocation == null && string.IsNullOrEmpty(parentName))).ToList().Count > 0)
                {
                    duplicatedLocationsRecords.Add(location);
                    excluded.Add(location);
                    importErrorMessages.Add("Location: " + location.Name + ". Parent Location: " + parentName + ". Tenant: " + location.TenantName + ". Location already exists in the database.");
                    continue;
                }

                // The count includes the row itself, so a count above 1 means the file holds at
                // least one other identical row.
                if (locations.Where(x => x.Name == location.Name && x.TenantName == location.TenantName
                    && (x.ParentLocation != null && x.ParentLocation.Name.Equals(parentName) || x.ParentLocation == null && string.IsNullOrEmpty(parentName))).ToList().Count > 1)
                {
                    duplicatedLocationsRecords.Add(location);
                    excluded.Add(location);
                    importErrorMessages.Add("Location: " + location.Name + ". Parent Location: " + parentName + ". Tenant: " + location.TenantName + ". Location is duplicated in the file.");
                    continue;
                }

                // From here the checks add up their errors instead of stopping at the first one,
                // so one row can report several messages before it is excluded.
                bool hasError = false;

                if (string.IsNullOrEmpty(location.Name?.Trim()))
                {
                    importErrorMessages.Add($"The name of location is required.");
                    hasError = true;
                }
                else
                {
                    // The name is trimmed only after the duplicate checks, and those checks
                    // compared the names as they were read.
                    location.Name = location.Name.Trim();
                }

                if (string.IsNullOrEmpty(location.TenantId))
                {
                    importErrorMessages.Add("Location: " + location.Name + ". Tenant: " + location.TenantName + ". Tenant not found.");
                    hasError = true;
                }

                /* Lat/Long validation codes */
                CheckLatLong(location, importErrorMessages, ref hasError);

                /* Parent location validation codes */
                CheckParentLocation(locations, importErrorMessages, location, existingLocationsInCustomer, ref hasError);

                if (hasError)
                {
                    excluded.Add(location);
                    continue;
                }

                Location.CreateNew(location.TenantId, location);

                imported.Add(location);
            }

            ImportResult<LocationImport> verifyLocations = new ImportResult<LocationImport>()
            {
                Added = imported.ToArray(),
                Excluded = excluded.ToArray(),
                ErrorMessages = importErrorMessages.ToArray(),
                ImportResultType = ImportResultType.Verify
            };

            // A single error anywhere in the file keeps the import from running, even for rows
            // that passed every check.
            if (importAfterVerify && verifyLocations.ErrorMessages.Length == 0)
                return await Import(tenantId, verifyLocations);

            if (verifyLocations.ErrorMessages != null && verifyLocations.ErrorMessages.Any())
            {
                // The total row count passed to tracking is added plus excluded. Rows silently
                // skipped as repeat duplicates are not counted.
                TrackDataValidationEvent(tenantId, "Location - Data Import Verification", verifyLocations.ErrorMessages.Length, verifyLocations.ExcludedCount, verifyLocations.AddedCount + verifyLocations.ExcludedCount, processStart);
            }

            return verifyLocations;
        }

        #region Common procedures

        /// <summary>
        /// The bounds are inclusive, so a latitude of 90 passes while 90.5 fails. Missing
        /// coordinates are not checked at all.
        /// </summary>
        private void CheckLatLong(LocationImport location, List<string> errorMessages, ref bool hasError)
        {
            if (location.Latitude.HasValue)
            {
                if (location.Latitude.Value > 90)
                {
                    errorMessages.Add("Location: " + location.Name + ". Latitude cannot be greater than 90.");
                    hasError = true;
                }

                if (location.Latitude.Value < -90)
                {
                    errorMessages.Add("Location: " + location.Name + ". Latitude cannot be less than -90.");
                    hasError = true;
                }
            }

            if (location.Longitude.HasValue)
            {
                if (location.Longitude.Value > 180)
                {
                    errorMessages.Add("Location: " + location.Name + ". Longitude cannot be greater than 180.");
                    hasError = true;
                }

                if (location.Longitude.Value < -180)
                {
                    errorMessages.Add("Location: " + location.Name + ". Longitude cannot be less than -180.");
                    hasError = true;
                }
            }
        }

        /// <summary>
        /// The parent is looked up in the database first, matching the name case-insensitively for
        /// the same tenant, and a match sets ParentLocationId. Failing that, the file rows for the
        /// same tenant name are searched. File rows whose own parent has the sought parent's name
        /// are ignored.
        /// </summary>
        private void CheckParentLocation(LocationImport[] locations, List<string> errorMessages, LocationImport location,
            List<ILocation> existingLocations, ref bool hasError)
        {
            if (location.ParentLocation != null)
            {
                if (string.IsNullOrEmpty(location.ParentLocation.Name.Trim()))
                {
                    errorMessages.Add("Location: " + location.Name + ". ParentLocation.Name is required.");
                    hasError = true;
                }
                else
                {
                    // The existing locations list is the one loaded for this row's tenant, and the
                    // TenantId comparison narrows the match again.
                    var parentLocationFromDb = existingLocations.FirstOrDefault(x => x.Name.Equals(location.ParentLocation.Name, StringComparison.InvariantCultureIgnoreCase)
                        && ((Location)x).TenantId == location.TenantId) as Location;

                    if (parentLocationFromDb != null)
                    {
                        location.ParentLocationId = parentLocationFromDb.Id;
                        // The parent object carries only the id and name, which is enough for
                        // later comparisons.
                        location.ParentLocationObject = new LocationImport() { Id = parentLocationFromDb.Id, Name = parentLocationFromDb.Name };
                    }
                    else
                    {
                        var parentLocationFromCurrentImport = locations.FirstOrDefault(x => !string.IsNullOrEmpty(x.Name) &&
                            x.Name.Equals(location.ParentLocation.Name.Trim(), StringComparison.InvariantCultureIgnoreCase) &&
                            x.TenantName == location.TenantName && (x.ParentLocation == null || x.ParentLocation.Name != location.ParentLocation.Name));

                        if (parentLocationFromCurrentImport == null)
                        {
                            errorMessages.Add("Location: " + location.Name + ". Parent location: " + location.ParentLocation.Name + ". Tenant: " + location.TenantName + ". Parent location was not found for this Tenant.");
                            hasError = true;
                        }
                        else
                        {
                            // A parent found in the file is linked without an id. The missing id
                            // is what later makes InsertRecursiveLocation create that parent
                            // first.
                            location.ParentLocationObject = parentLocationFromCurrentImport;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A parent with no id is first looked for among the locations created in this run. A match
        /// needs the same name and tenant, and the same grandparent name or no grandparent on both
        /// sides. If none is found, the parent's row is located in allLocations and inserted
        /// recursively. Only then is the row itself created, unless an identical one already
        /// exists.
        /// </summary>
        private async Task<ILocation> InsertRecursiveLocation(string tenantId, LocationImport location, LocationImport[] allLocations)
        {
            ILocation parentLocation = null;

            if (location.ParentLocation != null && string.IsNullOrEmpty(location.ParentLocationId))
            {
                // SingleOrDefault throws if more than one created location matches these
                // conditions.
                parentLocation = RecursiveAddedLocations.SingleOrDefault(x => x.Name.Equals(location.ParentLocation.Name.Trim(), StringComparison.InvariantCultureIgnoreCase) &&
                    ((Location)x).TenantId == location.TenantId &&
                    (x.ParentLocation == null && location.ParentLocationObject.ParentLocationObject == null ||
                    x.ParentLocation != null && location.ParentLocationObject.ParentLocationObject != null && (x.ParentLocation.Name == location.ParentLocationObject.ParentLocationObject.Name)));

                if (parentLocation != null)
                {
                    location.ParentLocationId = ((Location)parentLocation).Id;
                }
                else
                {
                    // This lookup uses the same matching rules as the search above, but over the
                    // verified rows. It finds the row that the recursive call will insert.
                    LocationImport nextLocation = allLocations.SingleOrDefault(x => x.Name.Equals(location.ParentLocation.Name.Trim(), StringComparison.InvariantCultureIgnoreCase) &&
                        x.TenantId == location.TenantId &&
                        (x.ParentLocation == null && location.ParentLocationObject.ParentLocationObject == null ||
                        x.ParentLocation != null && location.ParentLocationObject.ParentLocationObject != null && (x.ParentLocation.Name == location.ParentLocationObject.ParentLocationObject.Name)));

                    parentLocation = await InsertRecursiveLocation(tenantId, nextLocation, allLocations);
                    location.ParentLocationId = ((Location)parentLocation).Id;
                }
            }

            // Suppose "Room" comes before its parent "Site" in the file. Processing "Room" creates
            // "Site" and then "Room", so when the loop later reaches "Site" it stops here.
            if (RecursiveAddedLocations.Any(x => x.Name == location.Name &&
                    ((Location)x).TenantId == location.TenantId &&
                    (x.ParentLocation == null && location.ParentLocationObject == null ||
                    x.ParentLocation != null && location.ParentLocationObject != null && (x.ParentLocation.Name == location.ParentLocationObject.Name))))
            {
                return location;
            }

            // The modified date is stamped just before creation, so each created location gets the
            // time of its own insert.
            location.SetModifiedDate(DateTime.UtcNow);

            var insertedLocation = await _locationDomainService.CreateNew(location.TenantId, location);

            // The created location is recorded so that later rows can find it, either as a parent
            // or as an already-created location.
            RecursiveAddedLocations.Add(insertedLocation);

            return insertedLocation;
        }

        #endregion
    }
}
