/*
 * Filter set for a map search. Most filters are arrays, strings or nullable values that arrive as
 * null when omitted. No JsonProperty names are set, so the field names follow the serializer's
 * settings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.CertMap;
using PribeVio.TESSALink.Model.Reports.Safety.PeriodicAssetsReport;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.CertMap
{
    public class CertMapSearchInputMessage
    {
        public string[] AssetStatuses { get; set; }
        public DateTime? BeginDate { get; set; }
        public GpsCoordinate BottomRight { get; set; }
        public ResultType[] CertCheckStatuses { get; set; }
        /// <summary>
        /// Non-nullable enum, so it takes the enum's zero value when omitted.
        /// </summary>
        public CertMapSearchType CertMapSearchType { get; set; }
        public string[] DueDateStatuses { get; set; }
        public DateTime? EndDate { get; set; }
        public string Keyword { get; set; }
        public int? Limit { get; set; }
        public IdNameValueObject[] Locations { get; set; }
        public string OrderNumber { get; set; }
        /// <summary>
        /// Nullable, so the operation for OrderNumber can be absent apart from OrderNumber itself.
        /// </summary>
        public Ignite.Search.SearchCriteriaOperation? OrderNumberOperation { get; set; }
        public IdNameValueObject[] Owners { get; set; }
        public TagParamater[] Tags { get; set; }
        public GpsCoordinate TopLeft { get; set; }
    }
}
