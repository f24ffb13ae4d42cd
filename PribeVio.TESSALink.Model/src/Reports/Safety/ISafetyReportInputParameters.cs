/*
 * Declares the full set of filters and display options a safety report job receives, extending
 * IReportInputParameter. Text filters for asset number, serial number, customer PO and order each
 * come as a value, an Exact flag and an Operation string. Single and plural forms sit side by
 * side: Location and Locations, Order and Orders, FormTemplate and FormTemplateIds. Forms and Ids
 * let a caller hand over the forms directly.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tags;
using System;

namespace PribeVio.TESSALink.Model.Reports.Safety
{
    /// <summary>
    /// The filters and options of the form-based (safety) reports: which forms, by asset,
    /// order, customer PO, date, status, owner, location and tags, or the forms themselves.
    /// </summary>
    public interface ISafetyReportInputParameters : IReportInputParameter
    {
        string[] AssetIds { get; set; }
        string AssetNumber { get; set; }
        /// <summary>
        /// AssetNumber, AssetSerialNumber, CustPO and Order each follow the same triple of value,
        /// Exact flag and Operation.
        /// </summary>
        bool AssetNumberExact { get; set; }
        string AssetNumberOperation { get; set; }
        string AssetSerialNumber { get; set; }
        bool AssetSerialNumberExact { get; set; }
        string AssetSerialNumberOperation { get; set; }
        IdNameValueObject[] Attributes { get; set; }
        string Comments { get; set; }
        /// <summary>
        /// Both completion bounds are nullable DateTime values, so either can be left unset.
        /// </summary>
        DateTime? CompletedDateEnd { get; set; }
        DateTime? CompletedDateStart { get; set; }
        string CustPO { get; set; }
        bool CustPOExact { get; set; }
        string CustPOOperation { get; set; }
        string Description { get; set; }
        IForm[] Forms { get; set; }
        IdNameValueObject FormTemplate { get; set; }
        string[] FormTemplateIds { get; set; }
        IdNameValueObject FormType { get; set; }
        string[] Ids { get; set; }
        IdNameValueObject Location { get; set; }
        IdNameValueObject[] Locations { get; set; }
        bool MultipleOrder { get; set; }
        string Order { get; set; }
        bool OrderExact { get; set; }
        string OrderOperation { get; set; }
        string[] Orders { get; set; }
        IdNameValueObject Owner { get; set; }
        string PerformedBy { get; set; }
        bool PMAI { get; set; }
        string ReportTemplateId { get; set; }
        bool SearchAssetCurrentState { get; set; }
        bool ShowDateTime { get; set; }
        bool ShowParameters { get; set; }
        bool ShowUser { get; set; }
        FormStatus? Status { get; set; }
        TagAssociation[] Tags { get; set; }
    }
}
