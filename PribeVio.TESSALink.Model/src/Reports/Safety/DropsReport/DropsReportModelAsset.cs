/*
 * One asset row of a drops report, with its form details nested under "formDetails" and a derived
 * RFID flag; DropsReportModel scans these rows for discrepancies and joins their PO and order
 * numbers.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.DropsReport
{
    public class DropsReportModelAsset : ValueObject
    {
        #region  Public Properties

        [JsonProperty(PropertyName = "assetImage")]
        public string AssetImage { get; set; }

        [JsonProperty(PropertyName = "assetNumber")]
        public string AssetNumber { get; set; }

        [JsonProperty(PropertyName = "chipIds")]
        public string ChipIds { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        [JsonProperty(PropertyName = "formDetails")]
        public SafetyReportModelFormDetails FormDetails { get; set; }

        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        [JsonProperty(PropertyName = "primarySecuring")]
        public string PrimarySecuring { get; set; }
        
        /// <summary>
        /// Read-only and derived from ChipIds: "Yes" when ChipIds holds any text, "No" when it is
        /// null or empty. The JSON key is upper-case "RFID", unlike the camelCase keys around it.
        /// </summary>
        [JsonProperty(PropertyName = "RFID")]
        public string RFID { get { return string.IsNullOrEmpty(this.ChipIds) ? "No" : "Yes"; } }

        [JsonProperty(PropertyName = "schedule")]
        public string Schedule { get; set; }

        [JsonProperty(PropertyName = "secondaryRetention")]
        public string SecondaryRetention { get; set; }


        #endregion
    }
}
