/*
 * Pressure test section attached to each iron certification asset. It holds gauge manufacturer,
 * model and calibration date, required test pressure, peak load, time at target pressure, test
 * date, chart and result. All are strings, so no numeric or date parsing happens here.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.VALBETOR
{
    public class VALBETORPressureTestModel : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("gaugeCalDate")]
        public string GaugeCalDate { get; set; }
        [JsonProperty("gaugeManufacturer")]
        public string GaugeManufacturer { get; set; }
        [JsonProperty("gaugeModel")]
        public string GaugeModel { get; set; }
        [JsonProperty("peakLoad")]
        public string PeakLoad { get; set; }
        [JsonProperty("requiredTestPressure")]
        public string RequiredTestPressure { get; set; }
        [JsonProperty("result")]
        public string Result { get; set; }
        [JsonProperty("testChart")]
        public string TestChart { get; set; }
        [JsonProperty("testDate")]
        public string TestDate { get; set; }
        [JsonProperty("timeAtTargetPressure")]
        public string TimeAtTargetPressure { get; set; }
    }

}
