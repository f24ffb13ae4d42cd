/*
 * Builds the data behind a certification map and its export. Search hands the filters to
 * InternalGetData. BuildSearchCriteria turns them into store criteria and removes the pseudo
 * values "Expired", "No Expiration Date" and "No schedule" from the caller's arrays through ref.
 * AdittionalFilters then narrows the projected assets in memory, and the survivors become asset
 * markers plus one aggregated marker per owner and per location. The Get*Status methods return the
 * option lists whose Ids those filters expect, GetOwnerLocationNodes builds an owner and location
 * tree, and ExportResult zips CSV exports of selected markers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Services.Maps;
using PribeVio.Ignite.Services.Maps.Model;
using PribeVio.TESSALink.Domain.Export.Assets;
using PribeVio.TESSALink.Domain.Export.Customers;
using PribeVio.TESSALink.Domain.Export.Locations;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.CertMap;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Reports.Safety.PeriodicAssetsReport;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.UnknownAssets;

namespace PribeVio.TESSALink.Domain;

/// <summary>
/// Only reads from the injected services and keeps no per-request state in fields, so one instance
/// can serve concurrent searches.
/// </summary>
public class CertMapDomainService : DomainService, ICertMapDomainService
{
    private readonly IAssetDomainService _assetDomainService;
    private readonly IAssetExportDomainService _assetExportDomainService;
    private readonly ICustomerExportDomainService _customerExportDomainService;
    private readonly ICustomStatusDomainService _customStatusDomainService;
    private readonly IInstrumentation _instrumentation;
    private readonly ILocationDomainService _locationDomainService;
    private readonly ILocationExportDomainService _locationExportDomainService;
    /// <summary>
    /// Geocodes owner addresses so owners can be placed on the map.
    /// </summary>
    private readonly IMapService _mapService;
    private readonly ITenantDomainService _tenantDomainService;
    /// <summary>
    /// Source of the unknown assets added to cert-check searches.
    /// </summary>
    private readonly IUnknownAssetDomainService _unknownAssetAssetDomainService;

    /// <summary>
    /// Domain services come from the proxy, while the map service and instrumentation must be
    /// passed in and throw TESSALinkException when null.
    /// </summary>
    public CertMapDomainService(
        IApplicationContext applicationContext,
        IDomainServiceProxy domainServiceProxy,
        IApplicationMode applicationMode,
        IMapService mapService,
        IInstrumentation instrumentation)
        : base(applicationContext)
    {
        _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
        _assetExportDomainService = domainServiceProxy.GetServiceProxy<IAssetExportDomainService>();
        _customerExportDomainService = domainServiceProxy.GetServiceProxy<ICustomerExportDomainService>();
        _customStatusDomainService = domainServiceProxy.GetServiceProxy<ICustomStatusDomainService>();
        _instrumentation = instrumentation ?? throw new TESSALinkException(nameof(instrumentation));
        _locationDomainService = domainServiceProxy.GetServiceProxy<ILocationDomainService>();
        _locationExportDomainService = domainServiceProxy.GetServiceProxy<ILocationExportDomainService>();
        _mapService = mapService ?? throw new TESSALinkException(nameof(mapService));
        _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>();
        _unknownAssetAssetDomainService = domainServiceProxy.GetServiceProxy<IUnknownAssetDomainService>();
    }

    /// <summary>
    /// Groups the items by marker type, asks the matching export service for a CSV per group and
    /// packs the CSVs into one zip. For example, two assets and one location give a zip holding
    /// equipments.csv and locations.csv. A null or empty item array returns an empty byte array
    /// rather than an empty zip.
    /// </summary>
    public async Task<byte[]> ExportResult(string tenantId, CertMapItem[] certMapItems, int timeZoneOffSet)
    {
        if (certMapItems == null || !certMapItems.Any())
        {
            return [];
        }

        var assetItems = certMapItems.Where(x => x.Type == CertMapItemType.Asset);

        // The export service is called only when at least one item of this type exists; otherwise
        // the file stays null and its zip entry is skipped.
        var assetFile = assetItems.Any() ? await _assetExportDomainService.Generate(tenantId, assetItems.Select(x => x.Id).ToArray(), timeZoneOffSet) : null;

        var locationItems = certMapItems.Where(x => x.Type == CertMapItemType.Location);

        var locationsFile = locationItems.Any() ? await _locationExportDomainService.Generate(tenantId, locationItems.Select(x => x.Id).ToArray(), timeZoneOffSet) : null;

        var customerItems = certMapItems.Where(x => x.Type == CertMapItemType.Customer);

        var customersFile = customerItems.Any() ? await _customerExportDomainService.Generate(tenantId, customerItems.Select(x => x.Id).ToArray(), timeZoneOffSet) : null;

        byte[] content = null;

        using (var memoryStream = new MemoryStream())
        {
            // leaveOpen is true so the memory stream stays usable after the archive is disposed.
            using (var archive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
            {
                if (assetFile != null)
                {
                    var entry = archive.CreateEntry("equipments.csv");
                    // The using declarations dispose the entry stream at the end of this block,
                    // because a create-mode archive allows only one open entry at a time.
                    using var fileStream = new MemoryStream(assetFile);
                    using var zipStream = entry.Open();
                    fileStream.CopyTo(zipStream);
                }

                if (locationsFile != null)
                {
                    var entry = archive.CreateEntry("locations.csv");
                    using var fileStream = new MemoryStream(locationsFile);
                    using var zipStream = entry.Open();
                    fileStream.CopyTo(zipStream);
                }

                if (customersFile != null)
                {
                    var entry = archive.CreateEntry("customers.csv");
                    using var fileStream = new MemoryStream(customersFile);
                    using var zipStream = entry.Open();
                    fileStream.CopyTo(zipStream);
                }
            }

            // Read only after the archive's using block ends, since disposing the archive writes
            // the zip directory that makes the bytes a valid file.
            content = memoryStream.ToArray();
        }

        return content;
    }

    /// <summary>
    /// Option list for the asset status filter, sorted by display name. Built-in statuses use the
    /// enum name as Id and the EnumMember value as Name, and custom statuses use their own Id.
    /// </summary>
    public async Task<IdNameValueObject[]> GetAssetStatus()
    {
        var dict = new List<IdNameValueObject>();

        foreach (AssetStatusType statusType in Enum.GetValues(typeof(AssetStatusType)))
        {
            dict.Add(IdNameValueObject.CreateNew(statusType.ToString(), statusType.GetEnumMemberAttrValue()));
        }

        // These Ids must match the literals BuildSearchCriteria looks for, since they are filter
        // markers rather than real statuses.
        dict.Add(IdNameValueObject.CreateNew("Expired", "Expired"));

        dict.Add(IdNameValueObject.CreateNew("No Expiration Date", "No Expiration Date"));

        (await _customStatusDomainService.GetAll()).Cast<CustomStatus>().ToList().ForEach(n =>
        {
            dict.Add(IdNameValueObject.CreateNew(n.Id, n.Name));
        });

        return dict.OrderBy(n => n.Name).ToArray();
    }

    /// <summary>
    /// Option list for the cert-check filter; each Id is the raw ResultType name, so it round-trips
    /// into the ResultType array Search accepts.
    /// </summary>
    public async Task<IdNameValueObject[]> GetCertCheckStatus()
    {
        var list = new List<IdNameValueObject>();

        foreach (var value in Enum.GetNames(typeof(ResultType)))
        {
            // The pattern puts a space before every capital that does not start the word, turning
            // "NotCertified" into "Not Certified".
            list.Add(IdNameValueObject.CreateNew(value, Regex.Replace(value, "(\\B[A-Z])", " $1")));
        }

        return list.ToArray();
    }

    /// <summary>
    /// Builds a tree of owner nodes whose children are root locations, each filled with its
    /// descendants. If the owner list or the location list is null or empty, the result is an empty
    /// array.
    /// </summary>
    public async Task<OwnerLocationNode[]> GetOwnerLocationNodes(string tenantId)
    {
        var owners = await _tenantDomainService.GetCustomersBranchesAndEcoCircleParticipants(tenantId);

        var locations = await _locationDomainService.GetCustomerBranchAndEcoCircleParticipantLocations(tenantId);

        var ownerNodes = new List<OwnerLocationNode>();

        if (owners != null && owners.Any() &&
            locations != null && locations.Any())
        {
            foreach (var owner in owners)
            {
                var ownerNode = new OwnerLocationNode
                {
                    Id = owner.Id,
                    Name = owner.CorporateContact.Name,
                    Type = "owner"
                };
                // Root locations are those owned by this owner that have no parent; deeper levels
                // are found by parent id alone.
                var locationNodes = locations.Where(x => x.TenantId == owner.Id && string.IsNullOrEmpty(x.ParentLocationId));

                if (locationNodes != null && locationNodes.Any())
                {
                    foreach (var location in locationNodes)
                    {
                        var locationNode = new OwnerLocationNode
                        {
                            Id = location.Id,
                            Name = location.Name,
                            Type = "location"
                        };

                        // Fills the whole subtree before the node is attached.
                        LoadLocationNodes(locationNode, locations);

                        // Skips a second root location with the same Id under one owner.
                        if (!ownerNode.Children.Any(x => x.Id == locationNode.Id))
                        {
                            ownerNode.Children.Add(locationNode);
                        }
                    }
                }

                // Owners returned twice by the tenant service appear only once.
                if (!ownerNodes.Any(x => x.Id == ownerNode.Id))
                {
                    ownerNodes.Add(ownerNode);
                }
            }
        }

        return ownerNodes.ToArray();
    }

    /// <summary>
    /// Option list for the due-status filter, sorted by display name; "No schedule" is a marker
    /// that BuildSearchCriteria turns into an empty-schedules criterion.
    /// </summary>
    public async Task<IdNameValueObject[]> GetScheduleDueStatus()
    {
        var list = new List<IdNameValueObject>();

        foreach (var value in Enum.GetNames(typeof(DueStatus)))
        {
            list.Add(IdNameValueObject.CreateNew(value, Regex.Replace(value, "(\\B[A-Z])", " $1")));
        }

        list.Add(IdNameValueObject.CreateNew("No schedule", "No schedule"));

        return list.OrderBy(x => x.Name).ToArray();
    }

    /// <summary>
    /// Forwards the filter arguments to InternalGetData and returns its result unchanged.
    /// </summary>
    public async Task<CertMapResult> Search(string tenantId, string keywork, IdNameValueObject[] owners,
        IdNameValueObject[] locations, CertMapSearchType certMapSearchType, string[] assetStatuses,
        string[] dueDateStatuses, ResultType[] certCheckStatuses, TagParamater[] tags, DateTime? beginDate,
        DateTime? endDate, string orderNumber, SearchCriteriaOperation? orderNumberOperation,
        GpsCoordinate bottomRight, GpsCoordinate topLeft, int? limit)
    {
        var result = await InternalGetData(tenantId,
            owners,
            locations,
            certMapSearchType,
            assetStatuses,
            dueDateStatuses,
            certCheckStatuses,
            tags,
            beginDate,
            endDate,
            orderNumber,
            orderNumberOperation,
            limit);

        return result;
    }

    /// <summary>
    /// Second filter pass, run in memory on the projected assets. It receives status arrays already
    /// stripped of pseudo values by BuildSearchCriteria. Each filter applies only when its input is
    /// non-null and non-empty, and each one narrows the previous result.
    /// </summary>
    private static IAssetProjection[] AdittionalFilters(CertMapSearchType certMapSearchType, string[] assetStatuses, string[] dueDateStatuses, ResultType[] certCheckStatuses, DateTime? beginDate, DateTime? endDate, bool hasExpiredAssetsFilter, IAssetProjection[] assets)
    {
        if (assetStatuses != null && assetStatuses.Any())
        {
            if (!hasExpiredAssetsFilter)
            {
                // Unless "Expired" was chosen, any status filter also drops assets whose expiry
                // date is before today (UTC). For example, an asset that expired yesterday is
                // removed when filtering on a built-in status.
                assets = assets.Where(n => !n.ExpiryDate.HasValue || n.ExpiryDate.Value.Date >= DateTime.UtcNow.Date).ToArray();
            }

            // Values that name an AssetStatusType member count as built-in; everything else is
            // treated as a custom status id.
            var statuses = assetStatuses.Where(n => Enum.IsDefined(typeof(AssetStatusType), n)).ToArray();

            var customStatuses = assetStatuses.Where(n => !Enum.IsDefined(typeof(AssetStatusType), n)).ToArray();

            if (statuses.Any())
            {
                assets = assets.Where(c => statuses.Contains(c.CurrentStatus.ToString())).ToArray();

                // With only built-in statuses chosen, assets that carry a custom status are
                // excluded. If both kinds are chosen, the two filters run in turn, so an asset
                // must match both.
                if (!customStatuses.Any())
                {
                    assets = assets.Where(x => string.IsNullOrEmpty(x.CustomStatusId)).ToArray();
                }
            }

            if (customStatuses.Any())
            {
                assets = assets.Where(c => customStatuses.Contains(c.CustomStatusId)).ToArray();
            }
        }

        if (dueDateStatuses != null && dueDateStatuses.Any())
        {
            // Compares by enum name against the chosen due statuses.
            assets = assets.Where(n => dueDateStatuses.Contains(n.NextDueStatus.ToString() ?? DueStatus.Current.ToString())).ToArray();
        }

        if (certCheckStatuses != null && certCheckStatuses.Any())
        {
            assets = assets.Where(n => certCheckStatuses.Contains(n.CertCheckStatus)).ToArray();
        }

        if (beginDate.HasValue || endDate.HasValue)
        {
            // The date range limits the next due date only for cert-check and due-status searches.
            // Asset-status searches are limited by creation date in BuildSearchCriteria instead.
            // An open end defaults to DateTime.MinValue or DateTime.MaxValue, and assets without a
            // next due date are dropped.
            if (certMapSearchType == CertMapSearchType.CertCheckStatus || certMapSearchType == CertMapSearchType.DueStatus)
            {
                assets = assets.Where(n =>
                        n.NextDueDate != null && n.NextDueDate >= (beginDate ?? DateTime.MinValue) &&
                        n.NextDueDate <= (endDate ?? DateTime.MaxValue))
                    .ToArray();
            }
        }

        return assets;
    }

    /// <summary>
    /// Adds an "order" criterion only when both an order number and an operation are given;
    /// otherwise the criteria are empty.
    /// </summary>
    private static SearchCriteria<FormProjection> BuildFormSearchCriteria(string orderNumber, SearchCriteriaOperation? operation)
    {
        var formSearchCriteria = SearchCriteria<FormProjection>.CreateNew();

        if (!string.IsNullOrEmpty(orderNumber) && operation.HasValue)
        {
            formSearchCriteria.AddItem("order", operation.Value, orderNumber);
        }

        return formSearchCriteria;
    }

    /// <summary>
    /// Turns the filters into store criteria and rewrites assetStatuses and dueDateStatuses through
    /// ref, removing pseudo values so later steps see only real statuses. For example, ["Expired",
    /// "InService"] adds an expiry criterion and leaves ["InService"].
    /// </summary>
    private static SearchCriteria<AssetProjection> BuildSearchCriteria(IdNameValueObject[] owners, IdNameValueObject[] locations, CertMapSearchType certMapSearchType, ref string[] assetStatuses, ref string[] dueDateStatuses, TagParamater[] tags, DateTime? beginDate, DateTime? endDate, int? limit)
    {
        var searchCriteria = SearchCriteria<AssetProjection>.CreateNew();

        if (owners != null && owners.Any())
        {
            searchCriteria.AddItem("ownerId", SearchCriteriaOperation.In, owners.Select(n => n.Id).ToArray());
        }

        if (locations != null && locations.Any())
        {
            searchCriteria.AddItem("locationId", SearchCriteriaOperation.In, locations.Select(n => n.Id).ToArray());
        }

        if (beginDate.HasValue || endDate.HasValue)
        {
            if (certMapSearchType == CertMapSearchType.AssetStatus)
            {
                // The date range limits creation date only in asset-status searches; other search
                // types filter on the next due date in memory.
                searchCriteria.AddItem("creationDate", SearchCriteriaOperation.Between, beginDate, endDate);
            }
        }

        if (assetStatuses != null)
        {
            if (assetStatuses.Any(n => n.Equals("Expired")))
            {
                // Expired means an expiry date earlier than one day before now (UTC), the same
                // threshold InternalGetData uses for the "Expired" label on markers.
                searchCriteria.AddItem("expiryDate", SearchCriteriaOperation.LessThan, DateTime.UtcNow.AddDays(-1));
                assetStatuses = assetStatuses.Where(n => !n.Equals("Expired")).ToArray();
            }
        }

        if (assetStatuses != null)
        {
            if (assetStatuses.Any(n => n.Equals("No Expiration Date")))
            {
                // "No Expiration Date" becomes an IsNull test on the same expiryDate field.
                searchCriteria.AddItem("expiryDate", SearchCriteriaOperation.IsNull, null);
                assetStatuses = assetStatuses.Where(n => !n.Equals("No Expiration Date")).ToArray();
            }
        }

        if (assetStatuses != null && assetStatuses.Any())
        {
            var statuses = new List<AssetStatusType>();
            var customStatuses = new List<string>();

            foreach (var status in assetStatuses)
            {
                // Names that parse as AssetStatusType go to currentStatus, and anything else is
                // passed on as a custom status id.
                if (Enum.TryParse(typeof(AssetStatusType), status, out var result))
                {
                    statuses.Add((AssetStatusType)result);
                }
                else
                {
                    customStatuses.Add(status);
                }
            }

            if (statuses.Any())
            {
                searchCriteria.AddItem("currentStatus", SearchCriteriaOperation.In, statuses.ToArray());
            }

            if (customStatuses.Any())
            {
                searchCriteria.AddItem("customStatusId", SearchCriteriaOperation.In, customStatuses.ToArray());
            }
        }

        if (tags != null && tags.Any())
        {
            searchCriteria.AddItem("tagIds", SearchCriteriaOperation.In, tags.Select(n => n.TagId).ToArray());
        }

        // Restricts the search to assets with coordinates, since only those can be drawn as asset
        // markers.
        searchCriteria.AddItem("latitude", SearchCriteriaOperation.IsNotNull, null);
        searchCriteria.AddItem("longitude", SearchCriteriaOperation.IsNotNull, null);

        if (dueDateStatuses != null)
        {
            if (dueDateStatuses.Any(n => n.Equals("No schedule")))
            {
                // "No schedule" is expressed as a schedules field equal to an empty array.
                searchCriteria.AddItem("schedules", SearchCriteriaOperation.Equal, Array.Empty<AssetSchedule>());
                dueDateStatuses = dueDateStatuses.Where(n => !n.Equals("No schedule")).ToArray();
            }
        }

        // Cert-check searches include only assets that have been cert-checked.
        if (certMapSearchType == CertMapSearchType.CertCheckStatus)
        {
            searchCriteria.AddItem("isCertChecked", SearchCriteriaOperation.Equal, true);
        }

        if (limit.HasValue)
        {
            // The limit caps the result to the first page of that size.
            searchCriteria.PageSize = limit;
            searchCriteria.PageNumber = 1;
        }

        return searchCriteria;
    }

    /// <summary>
    /// Builds a marker's info dictionary: "Equipment Count" plus one count per status. For an
    /// asset-status search with three assets, two resolved as "In Service" and one as "Out", it
    /// gives Equipment Count 3, In Service 2, Out 1. Due-status and cert-check searches add a key
    /// for every enum name, even when its count is 0.
    /// </summary>
    private static Dictionary<string, string> GetAdditionalProperties(CertMapSearchType certMapSearchType, List<IAssetProjection> _assets)
    {
        var propertyInfo = new Dictionary<string, string>
        {
            { "Equipment Count", _assets.Count().ToString() }
        };

        switch (certMapSearchType)
        {
            case CertMapSearchType.AssetStatus:
                _assets.Select(n => n.ResolvedStatus.Name).Distinct().ToList().ForEach(n =>
                {
                    propertyInfo.Add(n, _assets.Where(a => a.ResolvedStatus.Name == n).Count().ToString());
                });
                break;

            case CertMapSearchType.DueStatus:
                Enum.GetNames(typeof(DueStatus)).ToList().ForEach(n =>
                {
                    propertyInfo.Add(n, _assets.Where(a => a.NextDueStatus.ToString() == n).Count().ToString());
                });
                break;

            case CertMapSearchType.CertCheckStatus:
                Enum.GetNames(typeof(ResultType)).ToList().ForEach(n =>
                {
                    propertyInfo.Add(n, _assets.Where(a => a.CertCheckStatus.ToString() == n).Count().ToString());
                });
                break;
        }

        return propertyInfo;
    }

    /// <summary>
    /// Picks an asset's icon key. Cert-check searches go by certification result, with anything
    /// other than Certified or NotCertified shown as unknown. Other searches go by due status, with
    /// anything other than Overdue or Due shown as green.
    /// </summary>
    private string GetAssetImage(bool isCertCheckSearch, DueStatus dueStatus, ResultType certCheckType)
    {
        if (isCertCheckSearch)
        {
            return certCheckType switch
            {
                ResultType.Certified => "thumbnail_CertCheck_Green",
                ResultType.NotCertified => "thumbnail_CertCheck_Red",
                _ => "thumbnail_CertCheck_Unknown",
            };
        }

        return dueStatus switch
        {
            DueStatus.Overdue => "thumbnail_Asset_Red",
            DueStatus.Due => "thumbnail_Asset_Yellow",
            _ => "thumbnail_Asset_Green",
        };
    }

    /// <summary>
    /// Colours an owner or location marker by the worst status among its assets. In cert-check
    /// searches a single NotCertified asset makes it red, while Unknown assets do not. Otherwise
    /// Overdue beats Due, which beats green, so a location with one Due and one Current asset gets
    /// thumbnail_Location_Yellow. An empty asset set gives green.
    /// </summary>
    private string GetCertMapImageByAssets(bool isCertCheckSearch, CertMapItemType certMapItemType, IEnumerable<IAssetProjection> assets)
    {
        if (isCertCheckSearch)
        {
            if (assets.Any(n => n.CertCheckStatus == ResultType.NotCertified))
            {
                return $"thumbnail_{certMapItemType}_Red";
            }

            return $"thumbnail_{certMapItemType}_Green";
        }

        if (assets.Any(n => n.NextDueStatus == DueStatus.Overdue))
        {
            return $"thumbnail_{certMapItemType}_Red";
        }

        if (assets.Any(n => n.NextDueStatus == DueStatus.Due))
        {
            return $"thumbnail_{certMapItemType}_Yellow";
        }

        return $"thumbnail_{certMapItemType}_Green";
    }

    /// <summary>
    /// Runs the search and returns asset markers, then owner and location markers computed from the
    /// surviving assets, then unknown assets for cert-check searches. The markers come from a
    /// ConcurrentBag, so their order is not fixed.
    /// </summary>
    private async Task<CertMapResult> InternalGetData(string tenantId, IdNameValueObject[] owners,
        IdNameValueObject[] locations, CertMapSearchType certMapSearchType, string[] assetStatuses,
        string[] dueDateStatuses, ResultType[] certCheckStatuses, TagParamater[] tags, DateTime? beginDate,
        DateTime? endDate, string orderNumber, SearchCriteriaOperation? orderNumberOperation, int? limit)
    {
        // check if its Expired filter.
        var hasExpiredAssetsFilter = assetStatuses != null && assetStatuses.Any(n => n.Equals("Expired"));
        // This must run after the "Expired" check above, because it removes "Expired" from
        // assetStatuses through ref.
        var assetsSearchCriteria = BuildSearchCriteria(owners, locations, certMapSearchType, ref assetStatuses, ref dueDateStatuses, tags, beginDate, endDate, limit);
        var formsSearchCriteria = BuildFormSearchCriteria(orderNumber, orderNumberOperation);

        // -- GET EQUIPMENTS
        var assets = await _assetDomainService.Project(tenantId, assetsSearchCriteria, formsSearchCriteria);

        // Receives the stripped arrays, plus the flag that records whether "Expired" was chosen
        // before stripping.
        assets = AdittionalFilters(certMapSearchType, assetStatuses, dueDateStatuses, certCheckStatuses, beginDate, endDate, hasExpiredAssetsFilter, assets);

        var mapItems = new ConcurrentBag<CertMapItem>();

        // Parallelism is capped at five times the processor count.
        var degreeOfParallelism = Environment.ProcessorCount * 5;

        // Every projection must be an AssetProjection, since the cast reaches coordinates and
        // number. Markers are added from several threads, which is why a ConcurrentBag collects
        // them.
        Parallel.ForEach(assets.Cast<AssetProjection>(), new ParallelOptions { MaxDegreeOfParallelism = degreeOfParallelism }, n =>
         {
             // CurrentStatus shows "Expired" when the expiry date is before now minus one day;
             // otherwise it shows the resolved status name.
             mapItems.Add(new CertMapItem
             {
                 Id = n.Id,
                 GpsCoordinate = new GpsCoordinate(n.Latitude, n.Longitude),
                 Image = GetAssetImage(certMapSearchType == CertMapSearchType.CertCheckStatus, n.NextDueStatus ?? DueStatus.Current, n.CertCheckStatus),
                 Name = n.Number,
                 Type = CertMapItemType.Asset,
                 TenantId = n.TenantId,
                 AdditionalProperties = new Dictionary<string, string>
                 {
                     {"Description",n.Description},
                     {"Owner",n.Owner?.Name},
                     {"Location",n.Location?.Name},
                     {"CurrentStatus",n.ExpiryDate.HasValue && n.ExpiryDate.Value<DateTime.UtcNow.AddDays(-1) ? "Expired" : n.ResolvedStatus.Name},
                     {"DueStatus",n.NextDueStatus.ToString()},
                     {"CertCheckStatus",n.CertCheckStatus.ToDisplayString()}
                 },
             });
         });

        // -- GET LOCATIONS
        if (assets.Any())
        {
            // -- OWNERS
            var owner = (await _tenantDomainService.GetByIds(assets.Select(n => n.OwnerId).Distinct().ToArray())).Cast<Tenant>();

            // For each distinct owner of the surviving assets, the corporate address is joined
            // with spaces and geocoded, and the first result gives the marker position. Owners
            // without an address, with a blank address, with no geocoding result or with a failed
            // lookup get no marker.
            foreach (var o in owner)
            {
                if (o.CorporateContact != null && o.CorporateContact.Address != null)
                {
                    var addressLine = o.CorporateContact.Address.Street1 + " " +
                                      o.CorporateContact.Address.Street2 + " " +
                                      o.CorporateContact.Address.City + " " +
                                      o.CorporateContact.Address.StateProvince + " " +
                                      o.CorporateContact.Address.Country + " " +
                                      o.CorporateContact.Address.PostalZip;

                    // Trimming catches an address whose parts are all empty, which would otherwise
                    // be only the joining spaces.
                    if (!string.IsNullOrEmpty(addressLine.Trim()))
                    {
                        try
                        {
                            // Owners are geocoded one at a time, with one call per owner.
                            var response = await _mapService.GetCoordinatesByAddresss(addressLine);

                            if (response.Results.Any())
                            {
                                // Owner markers carry the caller's tenantId, while location and
                                // asset markers carry the entity's own TenantId.
                                mapItems.Add(new CertMapItem
                                {
                                    Id = o.Id,
                                    GpsCoordinate = new GpsCoordinate(response.Results.FirstOrDefault().Position.Lat, response.Results.FirstOrDefault().Position.Lon),
                                    Image = GetCertMapImageByAssets(certMapSearchType == CertMapSearchType.CertCheckStatus, CertMapItemType.Customer, assets.Where(x => x.OwnerId == o.Id)),
                                    Name = o.CorporateContact.Name,
                                    Type = CertMapItemType.Customer,
                                    TenantId = tenantId,
                                    AdditionalProperties = GetAdditionalProperties(certMapSearchType, assets.Where(n => n.OwnerId == o.Id).ToList())
                                });
                            }
                        }
                        catch (Exception)
                        {
                            // If no geo coordinates were found, it'll be not possible to render the marker. 
                            // So We're just going ignore the exception and keep going.
                        }
                    }
                }
            }

            // -- LOCATIONS
            var locationEntities =
                (await _locationDomainService.GetByIds(Tenant.Any, assets.Select(n => n.LocationId).Distinct()
                    .ToArray(), true)).Cast<Location>().Where(n => n.Latitude.HasValue && n.Longitude.HasValue);

            // Locations are loaded by id across all tenants, and only those with both latitude and
            // longitude get a marker. Colour and counts come from the filtered assets at that
            // location.
            locationEntities.ToList().ForEach(n =>
            {
                mapItems.Add(new CertMapItem
                {
                    Id = n.Id,
                    GpsCoordinate = new GpsCoordinate(n.Latitude, n.Longitude),
                    Image =
                        GetCertMapImageByAssets(certMapSearchType == CertMapSearchType.CertCheckStatus, CertMapItemType.Location, assets.Where(x => x.LocationId == n.Id)),
                    Name = n.Name,
                    Type = CertMapItemType.Location,
                    TenantId = n.TenantId,
                    AdditionalProperties =
                        GetAdditionalProperties(certMapSearchType,
                            assets.Where(a => a.LocationId == n.Id).ToList())
                });
            });
        }

        // On Verification Type, we also want to show the unknow assets.
        if (certMapSearchType == CertMapSearchType.CertCheckStatus)
        {
            // Unknown assets are added when no cert-check status is chosen or when Unknown is
            // among the chosen ones.
            if ((certCheckStatuses != null && certCheckStatuses.Any(x => x == ResultType.Unknown)) ||
                certCheckStatuses == null || !certCheckStatuses.Any())
            {
                // These come from GetAll, so the owner, location, tag and date filters do not
                // narrow them.
                var unknownAssets = (await _unknownAssetAssetDomainService.GetAll()).Cast<UnknownAsset>();

                unknownAssets.ToList().ForEach(n =>
                {
                    // Coordinates may be null when an unknown asset has no recorded position.
                    mapItems.Add(new CertMapItem
                    {
                        Id = n.Id,
                        GpsCoordinate = new GpsCoordinate(n.Coordinates?.Latitude, n.Coordinates?.Longitude),
                        Image = GetAssetImage(true, DueStatus.Current, ResultType.Unknown),
                        Name = "Unknown Asset",
                        Type = CertMapItemType.Asset,
                        TenantId = n.TenantId,
                        AdditionalProperties = new Dictionary<string, string>
                        {
                            {"Barcode", n.Barcode},
                            {"ChipId", n.ChipId},
                            {"CertCheckStatus", ResultType.Unknown.ToDisplayString()}
                        },
                    });
                });
            }
        }

        // Wraps the collected markers.
        return new CertMapResult
        {
            CertMapItems = mapItems.ToArray()
        };
    }

    /// <summary>
    /// Recursively attaches every location whose parent is this node, depth first, skipping
    /// children already present. Parent links must not form a cycle, since each level recurses into
    /// every child it finds.
    /// </summary>
    private void LoadLocationNodes(OwnerLocationNode locationNode, ILocation[] locations)
    {
        var childLocations = locations.Where(x => x.ParentLocationId == locationNode.Id);

        if (childLocations != null && childLocations.Any())
        {
            foreach (var childLocation in childLocations)
            {
                if (!locationNode.Children.Exists(x => x.Id == childLocation.Id))
                {
                    var node = new OwnerLocationNode
                    {
                        Id = childLocation.Id,
                        Name = childLocation.Name,
                        Type = "location"
                    };

                    LoadLocationNodes(node, locations);

                    locationNode.Children.Add(node);
                }
            }
        }
    }
}
