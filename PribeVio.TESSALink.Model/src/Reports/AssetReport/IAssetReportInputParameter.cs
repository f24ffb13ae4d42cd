/*
 * Filter and display settings for an asset report: text criteria, nullable date ranges,
 * id-and-name references, tag and id arrays, and flags for showing the user, date-time and
 * parameters. Every member except ReportTemplateId has a setter, so callers can fill the filter
 * after construction while the template id comes only from the implementing type.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using System;

namespace PribeVio.TESSALink.Model.Reports.AssetReport
{
    public interface IAssetReportInputParameter : IReportInputParameter
    {
        string Barcode { get; set; }
        string ChipId { get; set; }
        /// <summary>
        /// Each date criterion is a nullable Start/End pair, so either end of a range can be left
        /// open with null.
        /// </summary>
        DateTime? CreationDateEnd { get; set; }
        DateTime? CreationDateStart { get; set; }
        string CurrentStatus { get; set; }
        DateTime? DateOfManufactureEnd { get; set; }
        DateTime? DateOfManufactureStart { get; set; }
        string Description { get; set; }
        DateTime? ExpiryDateEnd { get; set; }
        DateTime? ExpiryDateStart { get; set; }
        string[] Ids { get; set; }
        DateTime? InServiceDateEnd { get; set; }
        DateTime? InServiceDateStart { get; set; }
        /// <summary>
        /// Location and Locations exist side by side, as one reference and as an array.
        /// </summary>
        IdNameValueObject Location { get; set; }
        IdNameValueObject[] Locations { get; set; }
        IdNameValueObject Manufacturer { get; set; }
        /// <summary>
        /// ModelNumber, Number, PartialNumber and SerialNumber each come with a matching Exact flag
        /// and Operation string.
        /// </summary>
        string ModelNumber { get; set; }
        bool ModelNumberExact { get; set; }
        string ModelNumberOperation { get; set; }
        string Number { get; set; }
        bool NumberExact { get; set; }
        string NumberOperation { get; set; }
        IdNameValueObject Owner { get; set; }
        string PartialNumber { get; set; }
        bool PartialNumberExact { get; set; }
        string PartialNumberOperation { get; set; }
        string ReportTemplateId { get; }
        string SerialNumber { get; set; }
        bool SerialNumberExact { get; set; }
        string SerialNumberOperation { get; set; }
        bool ShowDateTime { get; set; }
        bool ShowParameters { get; set; }
        bool ShowUser { get; set; }
        IdNameValueObject[] Tags { get; set; }

    }
}
