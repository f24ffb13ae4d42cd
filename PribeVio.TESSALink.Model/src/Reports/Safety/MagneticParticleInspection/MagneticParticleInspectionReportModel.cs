/*
 * Defines the data of a magnetic particle inspection report, written to JSON by Newtonsoft.Json
 * under the names given in each JsonProperty attribute. The root report holds header and footer
 * image strings, paging flags and an array of forms. Each form carries job, client and equipment
 * text fields plus nested section objects that its constructor creates. NoDataFound is computed
 * from the form array rather than stored, and the procedure section reuses the dye-penetrant
 * procedure class declared here.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.MagneticParticleInspection
{
    /// <summary>
    /// Procedure details for an inspection form; all values, including quantity, are kept as text.
    /// </summary>
    public class DyePenetrantInspectionReportModelProcedure : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("component")]
        public string Component { get; set; }
        [JsonProperty("drawingNo")]
        public string DrawingNo { get; set; }
        [JsonProperty("equipmentType")]
        public string EquipmentType { get; set; }
        [JsonProperty("installation")]
        public string Installation { get; set; }
        [JsonProperty("procedureNo")]
        public string ProcedureNo { get; set; }
        [JsonProperty("quantity")]
        public string Quantity { get; set; }
        [JsonProperty("specification")]
        public string Specification { get; set; }
    }

    /// <summary>
    /// Root of the report; NoDataFound has no setter, so it is written on serialization but never
    /// assigned from incoming JSON.
    /// </summary>
    public class MagneticParticleInspectionReportModel : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }
        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }
        /// <summary>
        /// Each element is one form, so a report with two forms serializes two objects in this
        /// array.
        /// </summary>
        [JsonProperty("magneticParticleInspectionReportModelForm")]
        public MagneticParticleInspectionReportModelForm[] MagneticParticleInspectionReportModelForm { get; set; }
        /// <summary>
        /// A null or empty form array marks the report as having no data.
        /// </summary>
        [JsonProperty("noDataFound")]
        public bool NoDataFound => this.MagneticParticleInspectionReportModelForm == null || this.MagneticParticleInspectionReportModelForm.Length == 0;
        /// <summary>
        /// Both paging flags are independent and start false unless a caller sets them.
        /// </summary>
        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }
        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }
    }

    /// <summary>
    /// Holds one free-text value, so several inspected areas have to share this single string.
    /// </summary>
    public class MagneticParticleInspectionReportModelAreasOfInspection : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("areasOfInspection")]
        public string AreasOfInspection { get; set; }
    }

    public class MagneticParticleInspectionReportModelForm : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Every nested section starts as an empty object, so a form serializes with all sections
        /// present and callers can set their fields without null checks.
        /// </summary>
        public MagneticParticleInspectionReportModelForm()
        {
            // Newtonsoft.Json runs this constructor before filling properties, so a section
            // missing from incoming JSON keeps its empty instance, while an explicit null replaces
            // it.
            AreasOfInspection = new MagneticParticleInspectionReportModelAreasOfInspection();
            Inspector = new MagneticParticleInspectionReportModelInspector();
            Recommendation = new MagneticParticleInspectionReportModelRecommendation();
            Results = new MagneticParticleInspectionReportModelResults();
            InspectionEquipment = new MagneticParticleInspectionReportModelInspectionEquipment();
            // The procedure section reuses the dye-penetrant procedure shape.
            Procedure = new DyePenetrantInspectionReportModelProcedure();
        }

        [JsonProperty("areasOfInspection")]
        public MagneticParticleInspectionReportModelAreasOfInspection AreasOfInspection { get; set; }
        [JsonProperty("clientOwner")]
        public string ClientOwner { get; set; }
        [JsonProperty("clientPurchaseOrder")]
        public string ClientPurchaseOrder { get; set; }
        [JsonProperty("idNumber")]
        public string IdNumber { get; set; }
        [JsonProperty("inspectionEquipment")]
        public MagneticParticleInspectionReportModelInspectionEquipment InspectionEquipment { get; set; }
        [JsonProperty("inspector")]
        public MagneticParticleInspectionReportModelInspector Inspector { get; set; }
        [JsonProperty("jobNo")]
        public string JobNo { get; set; }
        /// <summary>
        /// Nothing here computes LastPage; whoever builds the forms decides which one ends the
        /// report.
        /// </summary>
        [JsonProperty("lastPage")]
        public bool LastPage { get; set; }
        [JsonProperty("make")]
        public string Make { get; set; }
        [JsonProperty("model")]
        public string Model { get; set; }
        [JsonProperty("partNo")]
        public string PartNo { get; set; }
        /// <summary>
        /// JSON under "procedure" carries the seven text fields of the dye-penetrant procedure
        /// class, not a magnetic-particle-specific shape.
        /// </summary>
        [JsonProperty("procedure")]
        public DyePenetrantInspectionReportModelProcedure Procedure { get; set; }
        [JsonProperty("recommendation")]
        public MagneticParticleInspectionReportModelRecommendation Recommendation { get; set; }
        [JsonProperty("results")]
        public MagneticParticleInspectionReportModelResults Results { get; set; }
    }
}
