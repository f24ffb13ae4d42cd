/*
 * Test particulars for one pressure test entry: date, description, duration, location, medium,
 * procedure, specifications and technician, plus Mawp and MinMaxTP. Every value is a string, so
 * dates and pressures keep whatever text the producer supplied.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo
{
    public class PressureTestReportModelTestReportDetails : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("mawp")]
        public string Mawp { get; set; }
        /// <summary>
        /// The key minMaxTp differs in casing from the property name MinMaxTP, and serialized
        /// output uses the attribute's spelling.
        /// </summary>
        [JsonProperty("minMaxTp")]
        public string MinMaxTP { get; set; }
        [JsonProperty("testDate")]
        public string TestDate { get; set; }
        [JsonProperty("testDescription")]
        public string TestDescription { get; set; }
        [JsonProperty("testDuration")]
        public string TestDuration { get; set; }
        [JsonProperty("testLocation")]
        public string TestLocation { get; set; }
        [JsonProperty("testMedium")]
        public string TestMedium { get; set; }
        [JsonProperty("testProcedure")]
        public string TestProcedure { get; set; }
        [JsonProperty("testSpecifications")]
        public string TestSpecifications { get; set; }
        [JsonProperty("testTechnician")]
        public string TestTechnician { get; set; }
    }
}
