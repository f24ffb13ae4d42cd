/*
 * Stateless helpers for the flag report. AssetFilter narrows already loaded assets by the input's
 * criteria, and BuildSearchExpression creates the flag search by tenant and flag date. The
 * remaining methods format dates from user preferences or strip control characters from text.
 */
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace PribeVio.TESSALink.Domain.Reports.CertCheckFlagReport
{
    public static class CertCheckFlagReportUtils
    {
        /// <summary>
        /// Each criterion runs only when its parameter is set and works on the previous result, so
        /// set criteria combine as AND and an input with none set returns the array unchanged.
        /// </summary>
        public static IAsset[] AssetFilter(ICertCheckFlagReportInputParameters inputParameter, IAsset[] assets)
        {
            if (!string.IsNullOrEmpty(inputParameter.AssetNumber))
                assets = assets.Where(c => inputParameter.AssetNumberExact ? c.Number.Equals(inputParameter.AssetNumber) : c.Number.Contains(inputParameter.AssetNumber)).ToArray();

            if (!string.IsNullOrEmpty(inputParameter.AssetSerialNumber))
                assets = assets.Where(c => inputParameter.AssetSerialNumberExact ? c.Number.Equals(inputParameter.AssetSerialNumber) : c.Number.Contains(inputParameter.AssetSerialNumber)).ToArray();

            if (inputParameter.Tags?.Length > 0)
                assets = assets.Where(c => inputParameter.Tags.Select(a => a.TagId).Contains(c.TagIds.Select(b => b.TagId).FirstOrDefault())).ToArray();

            if (inputParameter.Owner != null)
                assets = assets.Where(c => c.Owner.Id.Equals(inputParameter.Owner.Id)).ToArray();

            if ((inputParameter.Location != null) && (!string.IsNullOrEmpty(inputParameter.Location.Id)))
                assets = assets.Where(c => c.Location.Id.Equals(inputParameter.Location.Id)).ToArray();

            // Keeps assets whose CurrentStatus is in the list; an empty list is ignored rather
            // than removing every asset.
            if ((inputParameter.Status != null) && (inputParameter.Status.Any() == true))
                assets = assets.Where(c => inputParameter.Status.Contains(c.CurrentStatus)).ToArray();

            // Keeps assets located at any of the listed location ids; this applies in addition to
            // the single Location check above when both are set.
            if ((inputParameter.Locations != null) && (inputParameter.Locations.Any()))
                assets = assets.Where(c => inputParameter.Locations.Select(x => x.Id).Contains(c.Location.Id)).ToArray();

            // Description must match in full, unlike the asset number, which may match in part.
            if (!string.IsNullOrEmpty(inputParameter.Description))
                assets = assets.Where(c => c.Description.Equals(inputParameter.Description)).ToArray();

            return assets;
        }

        /// <summary>
        /// The tenant criterion is always added; the flaggedOn range is added only when at least
        /// one bound is set, so an open bound reaches Between as null.
        /// </summary>
        public static SearchCriteria<CertCheckFlag> BuildSearchExpression(string tenantId, ICertCheckFlagReportInputParameters inputParameter)
        {
            var searchCriteria = SearchCriteria<CertCheckFlag>.CreateNew();
            searchCriteria.AddItem(nameof(tenantId), SearchCriteriaOperation.In, tenantId, inputParameter.DateEnd, SearchCriteriaCondition.And);

            if (inputParameter.DateStart.HasValue || inputParameter.DateEnd.HasValue)
            {
                searchCriteria.AddItem("flaggedOn", SearchCriteriaOperation.Between, inputParameter.DateStart, inputParameter.DateEnd, SearchCriteriaCondition.And);
            }

            return searchCriteria;
        }

        /// <summary>
        /// Returns the user's general date format, or the given default when the preference or its
        /// format is missing; a null preference gives "MM/dd/yyyy".
        /// </summary>
        public static string GetDateFormatPreference(DateFormatPreference parameter, string dateFormat = "MM/dd/yyyy")
        {
            if ((parameter != null) && (!string.IsNullOrEmpty(parameter.GeneralDateFormat)))
            {
                dateFormat = parameter.GeneralDateFormat;
            }

            return dateFormat;
        }

        public static string GetDateTimeFormatPreference(DateFormatPreference parameter, string dateFormat = "MM/dd/yyyy")
        {
            if ((parameter != null) && (!string.IsNullOrEmpty(parameter.GeneralDateFormat)))
            {
                dateFormat = parameter.GeneralDateFormat;
            }

            // Appends two spaces and a time pattern; with the default this gives "MM/dd/yyyy
            // hh:mm:ss".
            return dateFormat + "  hh:mm:ss";
        }

        public static string GetDateWithTimeZoneOffset(DateTime date, int timeZoneOffset, string dateFormat)
        {
            // Subtracts the offset in minutes; an offset of 300 turns 15:00 into 10:00, and a
            // negative offset moves the time forward.
            return date.AddMinutes( -1 * timeZoneOffset ).ToString(dateFormat);
        }

        public static string RemoveEscape(string parameter)
        {
            if (string.IsNullOrEmpty(parameter))
                return parameter;

            // Removes every tab, vertical tab, carriage return and line feed; null or empty input
            // is returned unchanged.
            return Regex.Replace(parameter, @"\t|\v|\r|\n", "");
        }
    }
}
