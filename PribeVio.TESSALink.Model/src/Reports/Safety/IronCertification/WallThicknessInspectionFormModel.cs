using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.IronCertification
{
    /// <summary>
    /// Wall thickness section, with UT, caliper and transducer calibration details.
    /// WallThicknessValues is never created by this class, so it serializes as null unless a caller
    /// sets it. A consumer must allow for null as well as an empty array.
    /// </summary>
    public class WallThicknessInspectionFormModel : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Annual UT Calibration Date
        /// </summary>
        [JsonProperty("annualUtCalDate")]
        public string AnnualUtCalDate { get; set; }

        /// <summary>
        /// Calibration Block Number
        /// </summary>
        [JsonProperty("calibrationBlock")]
        public string CalibrationBlock { get; set; }

        /// <summary>
        /// Caliper
        /// </summary>
        [JsonProperty("caliper")]
        public string Caliper { get; set; }

        /// <summary>
        /// Caliper Calibration Date
        /// </summary>
        [JsonProperty("caliperCalDate")]
        public string CaliperCalDate { get; set; }

        /// <summary>
        /// Comments
        /// </summary>
        [JsonProperty("comments")]
        public string Comments { get; set; }

        /// <summary>
        /// Inspected By
        /// </summary>
        [JsonProperty("inspectedBy")]
        public string InspectedBy { get; set; }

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
        /// Test Date
        /// </summary>
        [JsonProperty("testDate")]
        public string TestDate { get; set; }

        /// <summary>
        /// Transducer Calibration Date
        /// </summary>
        [JsonProperty("transducerCalDate")]
        public string TransducerCalDate { get; set; }

        /// <summary>
        /// Transducer Manufacturer
        /// </summary>
        [JsonProperty("transducerManufacturer")]
        public string TransducerManufacturer { get; set; }

        /// <summary>
        /// Transducer Model
        /// </summary>
        [JsonProperty("transducerModel")]
        public string TransducerModel { get; set; }

        /// <summary>
        /// UT Calibration Date
        /// </summary>
        [JsonProperty("utCalDate")]
        public string UtCalDate { get; set; }

        /// <summary>
        /// UT Gauge
        /// </summary>
        [JsonProperty("utGauge")]
        public string UtGauge { get; set; }

        /// <summary>
        /// Wall Thickness Values
        /// </summary>
        [JsonProperty("wallThicknessValues")]
        public WallThicknessValueModel[] WallThicknessValues { get; set; }
    }
}
