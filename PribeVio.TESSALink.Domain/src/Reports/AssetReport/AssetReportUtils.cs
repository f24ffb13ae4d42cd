/*
 * Turns a report's filter parameters into asset search criteria and builds image URLs for report
 * logos. The two builders apply the same filters in the same order, one typed for asset
 * projections and one for full assets. Each filter is added only when its input is present, so an
 * empty parameter set yields criteria with no items. Text fields with a selectable match mode go
 * through ParseOperation, which turns an operation string or an exact-match flag into a search
 * operation. GetImageURL is separate from the builders and only joins strings.
 */
using IdentityModel;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Reports.AssetReport;
using System;
using System.Linq;

namespace PribeVio.TESSALink.Domain.Reports.AssetReport
{    
    /// <summary>
    /// Stateless helpers: every member is static and no call depends on another having run first.
    /// </summary>
    public class AssetReportUtils
    {
        /// <summary>
        /// Lowercase image extensions without a leading dot.
        /// </summary>
        public static string[] ImageExtension = new[] { "jpg", "png", "jpeg", "bmp", "gif", "tif", "tiff" };

        /// <summary>
        /// Builds filters for asset projections with logic identical to BuildSearchExpression's,
        /// field names and operations included, so a filter added or changed in one needs the same
        /// change in the other.
        /// </summary>
        public static SearchCriteria<AssetProjection> BuildProjectionExpression(IAssetReportInputParameter inputParameter)
        {
            var criteria = SearchCriteria<AssetProjection>.CreateNew();

            // Null or empty strings add no filter. Barcode, chip id and description use substring
            // matching.
            if (!string.IsNullOrEmpty(inputParameter.Barcode))
            {
                criteria.AddItem("barcode", SearchCriteriaOperation.Contains, inputParameter.Barcode);
            }

            if (!string.IsNullOrEmpty(inputParameter.ChipId))
            {
                criteria.AddItem("chipId", SearchCriteriaOperation.Contains, inputParameter.ChipId);
            }

            // A date range is applied only when both ends are set; a lone start or end is ignored.
            if (inputParameter.CreationDateStart.HasValue && inputParameter.CreationDateEnd.HasValue)
            {
                // The range widens to whole days: the start drops to midnight and the end moves to
                // the last millisecond of its day. An end value of 14:30 on some day becomes
                // 23:59:59.999 on that day, so every record from that day is included.
                criteria.AddItem("creationDate", SearchCriteriaOperation.Between, inputParameter.CreationDateStart.Value.Date, inputParameter.CreationDateEnd.Value.Date.AddDays(1).AddMilliseconds(-1));
            }

            if (!string.IsNullOrEmpty(inputParameter.CurrentStatus))
            {
                // Enum.IsDefined with a string compares against the enum's member names
                // case-sensitively, so only an exact built-in status name filters on
                // currentStatus.
                if (Enum.IsDefined(typeof(AssetStatusType), inputParameter.CurrentStatus))
                {
                    criteria.AddItem("currentStatus", SearchCriteriaOperation.Equal, inputParameter.CurrentStatus);
                }
                else
                {
                    // Any other value, including a built-in name in different casing, is treated
                    // as the id of a custom status.
                    criteria.AddItem("customStatusId", SearchCriteriaOperation.Equal, inputParameter.CurrentStatus);
                }
            }

            if (inputParameter.DateOfManufactureStart.HasValue && inputParameter.DateOfManufactureEnd.HasValue)
            {
                criteria.AddItem("dateOfManufacture", SearchCriteriaOperation.Between, inputParameter.DateOfManufactureStart.Value.Date, inputParameter.DateOfManufactureEnd.Value.Date.AddDays(1).AddMilliseconds(-1));
            }

            if (!string.IsNullOrEmpty(inputParameter.Description))
            {
                criteria.AddItem("description", SearchCriteriaOperation.Contains, inputParameter.Description);
            }

            if (inputParameter.ExpiryDateStart.HasValue && inputParameter.ExpiryDateEnd.HasValue)
            {
                criteria.AddItem("expiryDate", SearchCriteriaOperation.Between, inputParameter.ExpiryDateStart.Value.Date, inputParameter.ExpiryDateEnd.Value.Date.AddDays(1).AddMilliseconds(-1));
            }

            if (inputParameter.InServiceDateStart.HasValue && inputParameter.InServiceDateEnd.HasValue)
            {
                criteria.AddItem("inServiceDate", SearchCriteriaOperation.Between, inputParameter.InServiceDateStart.Value.Date, inputParameter.InServiceDateEnd.Value.Date.AddDays(1).AddMilliseconds(-1));
            }

            // A single location matches by id. A location object with no id is skipped.
            if (inputParameter.Location != null && !string.IsNullOrEmpty(inputParameter.Location.Id))
            {
                criteria.AddItem("locationId", SearchCriteriaOperation.Equal, inputParameter.Location.Id);
            }

            // A list of locations adds an In filter on the same field. When both a single location
            // and a list are given, both items are added.
            if (inputParameter.Locations != null && inputParameter.Locations.Any())
            {
                criteria.AddItem("locationId", SearchCriteriaOperation.In, inputParameter.Locations.Select(n => n.Id).ToArray());
            }

            if (inputParameter.Manufacturer != null && !string.IsNullOrEmpty(inputParameter.Manufacturer.Id))
            {
                criteria.AddItem("manufacturerId", SearchCriteriaOperation.Equal, inputParameter.Manufacturer.Id);
            }

            // Number, serial, partial and model numbers take their match mode from ParseOperation.
            // With neither an operation nor an exact flag set, they match by prefix.
            if (!string.IsNullOrEmpty(inputParameter.Number))
            {
                criteria.AddItem("number", ParseOperation(inputParameter.NumberOperation, inputParameter.NumberExact), inputParameter.Number);
            }

            if (inputParameter.Owner != null && !string.IsNullOrEmpty(inputParameter.Owner.Id))
            {
                criteria.AddItem("ownerId", SearchCriteriaOperation.Equal, inputParameter.Owner.Id);
            }

            if (!string.IsNullOrEmpty(inputParameter.SerialNumber))
            {
                criteria.AddItem("serialNumber", ParseOperation(inputParameter.SerialNumberOperation, inputParameter.SerialNumberExact), inputParameter.SerialNumber);
            }

            if (!string.IsNullOrEmpty(inputParameter.PartialNumber))
            {
                criteria.AddItem("partialNumber", ParseOperation(inputParameter.PartialNumberOperation, inputParameter.PartialNumberExact), inputParameter.PartialNumber);
            }

            if (!string.IsNullOrEmpty(inputParameter.ModelNumber))
            {
                criteria.AddItem("modelNumber", ParseOperation(inputParameter.ModelNumberOperation, inputParameter.ModelNumberExact), inputParameter.ModelNumber);
            }

            // Tags filter by their ids with In; an empty array adds nothing.
            if (inputParameter.Tags != null && inputParameter.Tags.Length > 0)
            {
                criteria.AddItem("tagIds", SearchCriteriaOperation.In, inputParameter.Tags.Select(n => n.Id).ToArray());
            }

            return criteria;
        }

        /// <summary>
        /// Applies the same filter rules as BuildProjectionExpression, but to full assets; the
        /// duplicate-number report searches with this one.
        /// </summary>
        public static SearchCriteria<Asset> BuildSearchExpression(IAssetReportInputParameter inputParameter)
        {
            var criteria = SearchCriteria<Asset>.CreateNew();

            if (!string.IsNullOrEmpty(inputParameter.Barcode))
            {
                criteria.AddItem("barcode", SearchCriteriaOperation.Contains, inputParameter.Barcode);
            }

            if (!string.IsNullOrEmpty(inputParameter.ChipId))
            {
                criteria.AddItem("chipId", SearchCriteriaOperation.Contains, inputParameter.ChipId);
            }

            if (inputParameter.CreationDateStart.HasValue && inputParameter.CreationDateEnd.HasValue)
            {
                criteria.AddItem("creationDate", SearchCriteriaOperation.Between, inputParameter.CreationDateStart.Value.Date, inputParameter.CreationDateEnd.Value.Date.AddDays(1).AddMilliseconds(-1));
            }

            if (!string.IsNullOrEmpty(inputParameter.CurrentStatus))
            {
                if (Enum.IsDefined(typeof(AssetStatusType), inputParameter.CurrentStatus))
                {
                    criteria.AddItem("currentStatus", SearchCriteriaOperation.Equal, inputParameter.CurrentStatus);
                }
                else
                {
                    criteria.AddItem("customStatusId", SearchCriteriaOperation.Equal, inputParameter.CurrentStatus);
                }
            }

            if (inputParameter.DateOfManufactureStart.HasValue && inputParameter.DateOfManufactureEnd.HasValue)
            {
                criteria.AddItem("dateOfManufacture", SearchCriteriaOperation.Between, inputParameter.DateOfManufactureStart.Value.Date, inputParameter.DateOfManufactureEnd.Value.Date.AddDays(1).AddMilliseconds(-1));
            }

            if (!string.IsNullOrEmpty(inputParameter.Description))
            {
                criteria.AddItem("description", SearchCriteriaOperation.Contains, inputParameter.Description);
            }

            if (inputParameter.ExpiryDateStart.HasValue && inputParameter.ExpiryDateEnd.HasValue)
            {
                criteria.AddItem("expiryDate", SearchCriteriaOperation.Between, inputParameter.ExpiryDateStart.Value.Date, inputParameter.ExpiryDateEnd.Value.Date.AddDays(1).AddMilliseconds(-1));
            }

            if (inputParameter.InServiceDateStart.HasValue && inputParameter.InServiceDateEnd.HasValue)
            {
                criteria.AddItem("inServiceDate", SearchCriteriaOperation.Between, inputParameter.InServiceDateStart.Value.Date, inputParameter.InServiceDateEnd.Value.Date.AddDays(1).AddMilliseconds(-1));
            }

            if (inputParameter.Location != null && !string.IsNullOrEmpty(inputParameter.Location.Id))
            {
                criteria.AddItem("locationId", SearchCriteriaOperation.Equal, inputParameter.Location.Id);
            }

            if (inputParameter.Locations != null && inputParameter.Locations.Any())
            {
                criteria.AddItem("locationId", SearchCriteriaOperation.In, inputParameter.Locations.Select(n => n.Id).ToArray());
            }

            if (inputParameter.Manufacturer != null && !string.IsNullOrEmpty(inputParameter.Manufacturer.Id))
            {
                criteria.AddItem("manufacturerId", SearchCriteriaOperation.Equal, inputParameter.Manufacturer.Id);
            }

            if (!string.IsNullOrEmpty(inputParameter.Number))
            {
                criteria.AddItem("number", ParseOperation(inputParameter.NumberOperation, inputParameter.NumberExact), inputParameter.Number);
            }

            if (inputParameter.Owner != null && !string.IsNullOrEmpty(inputParameter.Owner.Id))
            {
                criteria.AddItem("ownerId", SearchCriteriaOperation.Equal, inputParameter.Owner.Id);
            }

            if (!string.IsNullOrEmpty(inputParameter.SerialNumber))
            {
                criteria.AddItem("serialNumber", ParseOperation(inputParameter.SerialNumberOperation, inputParameter.SerialNumberExact), inputParameter.SerialNumber);
            }

            if (!string.IsNullOrEmpty(inputParameter.PartialNumber))
            {
                criteria.AddItem("partialNumber", ParseOperation(inputParameter.PartialNumberOperation, inputParameter.PartialNumberExact), inputParameter.PartialNumber);
            }

            if (!string.IsNullOrEmpty(inputParameter.ModelNumber))
            {
                criteria.AddItem("modelNumber", ParseOperation(inputParameter.ModelNumberOperation, inputParameter.ModelNumberExact), inputParameter.ModelNumber);
            }

            if (inputParameter.Tags != null && inputParameter.Tags.Length > 0)
            {
                criteria.AddItem("tagIds", SearchCriteriaOperation.In, inputParameter.Tags.Select(n => n.Id).ToArray());
            }

            return criteria;
        }

        /// <summary>
        /// Joins the parts with no separators added, so fileRepositoryBaseUrl must already end with
        /// one.
        /// </summary>
        public static string GetImageURL(string fileRepositoryBaseUrl, string tenantId, string internalName, string sasToken)
        {
            // The tenant id must contain "::". The text after the first separator, up to any next
            // one, is the instance id. Without a separator, indexing [1] throws
            // IndexOutOfRangeException.
            var tenantInstanceId = tenantId.Split("::")[1];
            // Short instance ids are zero-padded to three characters, so "7" becomes "007"; "1234"
            // stays as it is.
            if (tenantInstanceId.Length < 3)
                tenantInstanceId = tenantInstanceId.PadLeft(3, '0');
            // The internal name is upper-cased and the SAS token is appended verbatim, followed by
            // "&.jpeg" whatever the image's real type. For base B, tenant "x::42", name "logo1"
            // and token T, the result is B + "042/LOGO1" + T + "&.jpeg".
            return fileRepositoryBaseUrl + tenantInstanceId + "/" + internalName.ToUpperInvariant() + sasToken + "&.jpeg";
        }

        /// <summary>
        /// Resolves a match mode. A non-empty operation string wins, and the exact-match flag is
        /// then ignored.
        /// </summary>
        private static SearchCriteriaOperation ParseOperation(string operation, bool? isExactMatch)
        {

            if (!string.IsNullOrEmpty(operation))
            {
                // Trimming and lower-casing let " StartsWith " and "CONTAINS" match. A
                // whitespace-only value trims to an empty string and falls to the default.
                switch (operation?.Trim().ToLower())
                {
                    case "startswith":
                        return SearchCriteriaOperation.StartsWith;
                    case "contains":
                        return SearchCriteriaOperation.Contains;
                    case "=":
                        return SearchCriteriaOperation.Equal;
                    default:
                        // Unknown operation names fall back to prefix matching rather than
                        // failing.
                        return SearchCriteriaOperation.StartsWith;
                }
            }
            else
            {
                // Without an operation, only an explicit true gives exact matching; null and false
                // both give StartsWith.
                if (isExactMatch != null && isExactMatch == true)
                {
                    return SearchCriteriaOperation.Equal;
                }

                return SearchCriteriaOperation.StartsWith;
            }
        }
    }
}
