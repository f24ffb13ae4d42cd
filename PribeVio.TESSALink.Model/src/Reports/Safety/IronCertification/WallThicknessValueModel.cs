/*
 * Holds one wall thickness reading from a form's WallThicknessValues array; Actual is typed
 * object, so it takes whatever JSON value arrives, and Min stays null when absent.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.IronCertification
{
    public class WallThicknessValueModel
    {
        /// <summary>
        /// Actual
        /// </summary>
        [JsonProperty("actual")]
        public object Actual { get; set; }

        /// <summary>
        /// Code
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>
        /// Minimum
        /// </summary>
        [JsonProperty("min")]
        public double? Min { get; set; }
    }
}
