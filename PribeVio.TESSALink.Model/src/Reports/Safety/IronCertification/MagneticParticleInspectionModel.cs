using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.IronCertification
{
    /// <summary>
    /// Magnetic particle section of an iron certification asset. All dates are strings, so their
    /// format is whatever the caller supplies. The keys comments, inspectedBy, reportName, result
    /// and testDate are shared with the other section forms.
    /// </summary>
    public class MagneticParticleInspectionModel : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Annual Gauge Calibration Date
        /// </summary>
        [JsonProperty("annualGaugeCalDate")]
        public string AnnualGaugeCalDate { get; set; }

        /// <summary>
        /// Black Light Calibration Date
        /// </summary>
        [JsonProperty("blackLightCalDate")]
        public string BlackLightCalDate { get; set; }

        /// <summary>
        /// Black Light Manufacturer Name
        /// </summary>
        [JsonProperty("blackLightManufacturer")]
        public string BlackLightManufacturer { get; set; }

        /// <summary>
        /// Black Light Model
        /// </summary>
        [JsonProperty("blackLightModel")]
        public string BlackLightModel { get; set; }

        /// <summary>
        /// Comments
        /// </summary>
        [JsonProperty("comments")]
        public string Comments { get; set; }

        /// <summary>
        /// Gauge Calibration Date
        /// </summary>
        [JsonProperty("gaugeCalDate")]
        public string GaugeCalDate { get; set; }

        /// <summary>
        /// Inspected By
        /// </summary>
        [JsonProperty("inspectedBy")]
        public string InspectedBy { get; set; }

        /// <summary>
        /// Magnetic Part Gauge
        /// </summary>
        [JsonProperty("magPartGauge")]
        public string MagPartGauge { get; set; }

        /// <summary>
        /// Report Name / Asset Number
        /// </summary>
        [JsonProperty("reportName")]
        public string ReportName { get; set; }

        /// <summary>
        /// Result
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// Tesat Date
        /// </summary>
        [JsonProperty("testDate")]
        public string TestDate { get; set; }
    }
}
