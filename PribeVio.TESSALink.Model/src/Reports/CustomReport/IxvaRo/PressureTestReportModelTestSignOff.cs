/*
 * Holds the sign-off block of a pressure test report as JSON: comments, the test result as a
 * FormStatus, a technician and a technical manager, plus a date and a signature for each of the TM
 * and TT suffixes.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo
{
    public class PressureTestReportModelTestSignOff : ValueObject
    {
        [JsonProperty("comments")]
        public string Comments { get; set; }

        /// <summary>
        /// The dates and signatures are plain strings, so their format is whatever the code filling
        /// them supplies. Nothing here parses them.
        /// </summary>
        [JsonProperty("dateTM")]
        public string DateTM { get; set; }
        [JsonProperty("dateTT")]
        public string DateTT { get; set; }

        [JsonProperty("signatureTM")]
        public string SignatureTM { get; set; }
        [JsonProperty("signatureTT")]
        public string SignatureTT { get; set; }

        [JsonProperty("technicalManager")]
        public string TechnicalManager { get; set; }

        [JsonProperty("testResult")]
        public FormStatus TestResult { get; set; }

        [JsonProperty("testTechnician")]
        public string TestTechnician { get; set; }
    }
}
