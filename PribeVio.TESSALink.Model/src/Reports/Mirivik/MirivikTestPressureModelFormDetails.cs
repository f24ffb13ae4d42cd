/*
 * Holds the completed form for a test pressure asset: order and PO numbers, people and signatures,
 * the test chart and four named sections. Of these, only the testbench section gets a computed
 * visibility flag.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;
using System.Linq;

namespace PribeVio.TESSALink.Model.Reports.Mirivik
{
    public class MirivikTestPressureModelFormDetails : ValueObject
    {
        [JsonProperty("custPONumber")]
        public string CustPONumber { get; set; }
        [JsonProperty("dateCompleted")]
        public string DateCompleted { get; set; }
        [JsonProperty("formName")]
        public string FormName { get; set; }
        [JsonProperty("formResult")]
        public string FormResult { get; set; }
        [JsonProperty("formType")]
        public string FormType { get; set; }
        [JsonProperty("inspectorName")]
        public string InspectorName { get; set; }
        [JsonProperty("inspectorSignature")]
        public string InspectorSignature { get; set; }
        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; }
        [JsonProperty("performedBy")]
        public string PerformedBy { get; set; }
        /// <summary>
        /// True only when the section exists, its Fields is non-null and Fields has any entry. The
        /// section's Fields getter never returns null or empty, because it falls back to one blank
        /// field. In practice the flag is therefore true whenever TestbenchSection is set.
        /// </summary>
        [JsonProperty("showTestbenchSection")]
        public bool ShowTestbenchSection { get => null != TestbenchSection && null != TestbenchSection.Fields && TestbenchSection.Fields.Any(); }
        [JsonProperty("technicianName")]
        public string TechnicianName { get; set; }
        [JsonProperty("technicianSignature")]
        public string TechnicianSignature { get; set; }
        /// <summary>
        /// The four section properties share one type, whose Fields getter drops fields that have a
        /// blank Result.
        /// </summary>
        [JsonProperty("testbenchSection")]
        public MirivikTestPressureReportModelSection TestbenchSection { get; set; }
        [JsonProperty("testChart")]
        public string TestChart { get; set; }
        [JsonProperty("testDataSection")]
        public MirivikTestPressureReportModelSection TestDataSection { get; set; }
        [JsonProperty("testIdentificationSection")]
        public MirivikTestPressureReportModelSection TestIdentificationSection { get; set; }
        [JsonProperty("testInstrumentInformationSection")]
        public MirivikTestPressureReportModelSection TestInstrumentInformationSection { get; set; }
    }
}
