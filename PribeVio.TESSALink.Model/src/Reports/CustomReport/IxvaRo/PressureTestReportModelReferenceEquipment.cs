/*
 * Reference equipment used in a pressure test: transducer id, serial number, pressure range and
 * calibration expiry date, each kept as a string.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo
{
    public class PressureTestReportModelReferenceEquipment : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("calibrationExpiryDate")]
        public string CalibrationExpiryDate { get; set; }
        [JsonProperty("pressureRange")]
        public string PressureRange { get; set; }
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
        [JsonProperty("transducerId")]
        public string TransducerId { get; set; }
    }
}
