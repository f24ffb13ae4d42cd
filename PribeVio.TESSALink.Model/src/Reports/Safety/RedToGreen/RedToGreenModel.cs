/*
 * Root object of the red-to-green report: customer headers with their asset rows, header and
 * footer images, page options, links, the report date and the user name.
 */
using System;
using System.Linq;
using PribeVio.Ignite;

using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.RedToGreen
{
    public class RedToGreenModel : ValueObject
    {
        #region Public Properties

        [JsonProperty(PropertyName = "customerHeaders")]
        public RedToGreenCustomerHeader[] CustomerHeaders { get; set; }

        [JsonProperty(PropertyName = "footerImage")]
        public string FooterImage { get; set; }

        [JsonProperty(PropertyName = "headerImage")]
        public string HeaderImage { get; set; }

        /// <summary>
        /// True when no header has any asset, including when CustomerHeaders is empty, since a
        /// header with an empty AssetList counts as no data. CustomerHeaders and each header's
        /// AssetList must be non-null.
        /// </summary>
        [JsonProperty(PropertyName = "noDataFound")]
        public bool NoDataFound { get { return this.CustomerHeaders.Where(n => n.AssetList.Any()).Count() == 0; } }

        [JsonProperty(PropertyName = "reportDate")]
        public string ReportDate { get; set; }

        [JsonProperty(PropertyName = "showPageNumber")]
        public bool ShowPageNumber { get; set; }

        [JsonProperty(PropertyName = "showTotalPages")]
        public bool ShowTotalPages { get; set; }

        [JsonProperty(PropertyName = "subscribeLink")]
        public string SubscribeLink { get; set; }

        [JsonProperty(PropertyName = "tutorialLink")]
        public string TutorialLink { get; set; }

        [JsonProperty(PropertyName = "userName")]
        public string UserName { get; set; }

        #endregion Public Properties
    }
}
