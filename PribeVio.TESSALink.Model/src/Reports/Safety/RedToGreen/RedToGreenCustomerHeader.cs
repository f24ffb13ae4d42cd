/*
 * Groups report assets under one owner and location for the red-to-green report; RedToGreenModel
 * reads each header's AssetList to decide whether any data exists, so AssetList must not be null.
 */
namespace PribeVio.TESSALink.Model.Reports.Safety.RedToGreen
{
    using PribeVio.Ignite.Jobs.Reporting;

    using Newtonsoft.Json;

    public class RedToGreenCustomerHeader
    {
        #region Public Properties

        [JsonProperty(PropertyName = "assetList")]
        public RedToGreenDetail[] AssetList { get; set; }

        [JsonProperty(PropertyName = "hasSerialNumber")]
        public bool HasSerialNumber { get; set; }

        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        [JsonProperty(PropertyName = "owner")]
        public string Owner { get; set; }

        #endregion Public Properties
    }
}
