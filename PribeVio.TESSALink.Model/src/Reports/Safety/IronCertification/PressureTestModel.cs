using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.IronCertification
{
    /// <summary>
    /// Pressure test section of an iron certification asset. Pressures, load and durations are
    /// free-text strings, so no unit or numeric check happens here. For example, a required test
    /// pressure comes out exactly as it was entered.
    /// </summary>
    public class PressureTestModel : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Approved by
        /// </summary>
        [JsonProperty("approvedBy")]
        public string ApprovedBy { get; set; }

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
        /// Gauge Manufacturer
        /// </summary>
        [JsonProperty("gaugeManufacturer")]
        public string GaugeManufacturer { get; set; }

        /// <summary>
        /// Gauge Model
        /// </summary>
        [JsonProperty("gaugeModel")]
        public string GaugeModel { get; set; }

        /// <summary>
        /// Peak Load
        /// </summary>
        [JsonProperty("peakLoad")]
        public string PeakLoad { get; set; }

        /// <summary>
        /// Pressure Gauge Serial number
        /// </summary>
        [JsonProperty("pressureGaugeNumber")]
        public string PressureGaugeNumber { get; set; }

        /// <summary>
        /// Is Rated Working Pressure 1.5
        /// </summary>
        [JsonProperty("ratedWorkingPressure")]
        public string RatedWorkingPressure { get; set; }

        /// <summary>
        /// Report Name / Asset Number
        /// </summary>
        [JsonProperty("reportName")]
        public string ReportName { get; set; }

        /// <summary>
        /// Required Test Pressure
        /// </summary>
        [JsonProperty("requiredTestPressure")]
        public string RequiredTestPressure { get; set; }

        /// <summary>
        /// Result
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// test Chart
        /// </summary>
        [JsonProperty("testChart")]
        public string TestChart { get; set; }

        /// <summary>
        /// Test Date
        /// </summary>
        [JsonProperty("testDate")]
        public string TestDate { get; set; }

        /// <summary>
        /// Test Duration
        /// </summary>
        [JsonProperty("testDuration")]
        public string TestDuration { get; set; }

        /// <summary>
        /// Tested By
        /// </summary>
        [JsonProperty("testedBy")]
        public string TestedBy { get; set; }

        /// <summary>
        /// Time at Target Pressure
        /// </summary>
        [JsonProperty("timeAtTargetPressure")]
        public string TimeAtTargetPressure { get; set; }

        /// <summary>
        /// Transduser Calibration Date
        /// </summary>
        [JsonProperty("transducerCalDate")]
        public string TransducerCalDate { get; set; }

        // <summary>
        /// Transduser Manufacturer
        /// </summary>
        [JsonProperty("transducerManufacturer")]
        public string TransducerManufacturer { get; set; }

        // <summary>
        /// Transduser Model
        /// </summary>
        [JsonProperty("transducerModel")]
        public string TransducerModel { get; set; }
    }
}
