/*
 * Declares the filters and display options that the periodic assets report reads as input, on top
 * of the reporting framework's input parameter contract. Every member has a getter and a setter,
 * so a caller or a deserializer can fill it in. It holds only data, with no behaviour and no
 * required order of calls.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.CertMap;
using System;

namespace PribeVio.TESSALink.Model.Reports.Safety.PeriodicAssetsReport
{
    /// <summary>
    /// The filters of the periodic assets report (and the cert map search): schedules due in a
    /// date range, by owner, location, form template or type, status and tags.
    /// </summary>
    public interface IPeriodicAssetsReportInputParameters : IReportInputParameter
    {
        /// <summary>
        /// Both date bounds are nullable, so either end of the range can be left unset, unlike the
        /// plain bool, int and enum members, which always hold a value.
        /// </summary>
        Nullable<System.DateTime> BeginDate { get; set; }
        ResultType[] CertCheckStatus { get; set; }
        CertMapSearchType CertMapSearchType { get; set; }
        string[] DueStatus { get; set; }
        Nullable<System.DateTime> EndDate { get; set; }
        /// <summary>
        /// A single FormType sits beside the FormTypes array, just as Location sits beside
        /// Locations.
        /// </summary>
        IdNameValueObject FormTemplate { get; set; }
        IdNameValueObject FormType { get; set; }
        IdNameValueObject[] FormTypes { get; set; }
        Nullable<bool> IncludeSublocations { get; set; }
        bool IsCertMap { get; set; }
        IdNameValueObject Location { get; set; }
        IdNameValueObject[] Locations { get; set; }
        string OrderNumber { get; set; }
        /// <summary>
        /// The match operation is nullable while OrderNumber is a plain string, so the operation
        /// can be missing even when a number is given.
        /// </summary>
        Nullable<SearchCriteriaOperation> OrderNumberOperation { get; set; }
        IdNameValueObject[] Owners { get; set; }
        string ScheduleId { get; set; }
        string ScheduleName { get; set; }
        bool ShowDateTime { get; set; }
        bool ShowParameters { get; set; }
        bool ShowUser { get; set; }
        string[] Status { get; set; }
        TagParamater[] Tags { get; set; }
        int TimezoneOffset { get; set; }
        string UserId { get; set; }
    }
}
