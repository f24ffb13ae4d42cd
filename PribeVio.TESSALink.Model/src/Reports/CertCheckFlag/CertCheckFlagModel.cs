/*
 * Holds the data for a certificate check report as JSON: page number flags, header and footer
 * images, scheduling details, and one entry per asset with text fields such as number, owner,
 * location and expiration. NoDataFound is worked out from the asset array on each read, so a
 * caller never sets it and an empty report marks itself.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Reports.CertCheckFlag
{
    public class CertCheckFlagModel
    {

        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }

        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }

        [JsonProperty("isScheduling")]
        public bool IsScheduling { get; set; }

        /// <summary>
        /// NoDataFound property
        /// </summary>
        [JsonProperty("noDataFound")]
        public bool NoDataFound
        {
            // There is no setter, so the value always follows the current CertCheckFlagModelAsset
            // array.
            get
            {
                return CertCheckFlagModelAsset == null || CertCheckFlagModelAsset.Length == 0;
            }
        }

        [JsonProperty("reportDate")]
        public string ReportDate { get; set; }

        [JsonProperty("scheduleName")]
        public string ScheduleName { get; set; }

        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }

        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }

        /// <summary>
        /// This is a public field, not a property, and starts as an empty array. NoDataFound is
        /// therefore true until assets are assigned, and assigning null also gives true.
        /// </summary>
        [JsonProperty("certCheckFlagModelAsset")]
        public CertCheckFlagModelAsset[] CertCheckFlagModelAsset = Array.Empty<CertCheckFlagModelAsset>();

    }

    public class CertCheckFlagModelAsset
    {
        [JsonProperty("comments")]
        public string Comments { get; set; }

        [JsonProperty("contact")]
        public string Contact { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("expiration")]
        public string Expiration { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }
    }
}
