using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Tags;
using System;

namespace PribeVio.TESSALink.Model.Reports.Safety
{
    /// <summary>
    /// The filters of the cert check flag report: the assets (by number, serial number,
    /// description, owner, location, status and tags) and the date range of the flags.
    /// </summary>
    public interface ICertCheckFlagReportInputParameters : IReportInputParameter
    {
        string AssetNumber { get; set; }
        bool AssetNumberExact { get; set; }
        string AssetSerialNumber { get; set; }
        bool AssetSerialNumberExact { get; set; }
        DateTime? DateEnd { get; set; }
        DateTime? DateStart { get; set; }
        string Description { get; set; }
        IdNameValueObject Location { get; set; }
        IdNameValueObject[] Locations { get; set; }
        IdNameValueObject Owner { get; set; }
        string ReportTemplateId { get; set; }
        string ScheduleName { get; set; }
        AssetStatusType[] Status { get; set; }
        TagAssociation[] Tags { get; set; }
    }
}
