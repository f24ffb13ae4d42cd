/*
 * Input for a pressure-test report: asset number, serial number, CustPO and order filters, each
 * paired with an Exact flag and an Operation string, plus a completed-date range, id-and-name
 * references, a form status and tag associations.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tags;
using System;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo
{
    public interface IPressureTestReportInputParameters : IReportInputParameter
    {
        string AssetNumber { get; }
        bool AssetNumberExact { get; }
        string AssetNumberOperation { get; }
        string AssetSerialNumber { get; }
        bool AssetSerialNumberExact { get; }
        string AssetSerialNumberOperation { get; }
        /// <summary>
        /// Only CompletedDateEnd, CompletedDateStart, MultipleOrder and Orders are settable; the
        /// rest, including ReportTemplateId, are read-only through this interface.
        /// </summary>
        DateTime? CompletedDateEnd { get; set; }
        DateTime? CompletedDateStart { get; set; }
        string CustPO { get; }
        bool CustPOExact { get; }
        string CustPOOperation { get; }
        IdNameValueObject FormTemplate { get; }
        IdNameValueObject FormType { get; }
        IdNameValueObject Location { get; }
        /// <summary>
        /// Order is a single value with its own Exact and Operation members, while Orders is an
        /// array next to the MultipleOrder flag.
        /// </summary>
        bool MultipleOrder { get; set; }
        string Order { get; }
        bool OrderExact { get; }
        string OrderOperation { get; }
        string[] Orders { get; set; }
        IdNameValueObject Owner { get; }
        string PerformedBy { get; }
        string ReportTemplateId { get;  }
        bool SearchAssetCurrentState { get; }
        /// <summary>
        /// Status is nullable, so null is distinct from every FormStatus value.
        /// </summary>
        FormStatus? Status { get; }
        TagAssociation[] Tags { get; }
    }
}
