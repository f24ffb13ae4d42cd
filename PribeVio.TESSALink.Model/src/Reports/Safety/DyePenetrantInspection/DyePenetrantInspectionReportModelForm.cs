/*
 * Describes one dye penetrant inspection form; DyePenetrantInspectionReportModel holds an array of
 * these, and its NoDataFound is true when that array is null or empty. Plain string fields carry
 * the job, client and asset details and LastPage. Nine nested objects group the cleaner, developer
 * and penetrant batches, the procedure, part information, inspector, areas of inspection, results
 * and recommendation. Each JsonProperty name fixes the JSON key, so renaming a C# property leaves
 * the output unchanged, but editing a key string changes it for whatever reads this JSON.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.DyePenetrantInspection
{
    public class DyePenetrantInspectionReportModelForm
        : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Creates every nested section up front, so code filling in a new form can write, for
        /// example, form.Cleaner.BatchNo = "A1" without a null check. When Newtonsoft.Json builds a
        /// form from JSON that leaves out a section key, it runs this constructor, so that section
        /// stays an empty object; an explicit null in the JSON still replaces it.
        /// </summary>
        public DyePenetrantInspectionReportModelForm()
        {
            AreasOfInspection = new DyePenetrantInspectionReportModelAreasOfInspection();
            Cleaner = new DyePenetrantInspectionReportModelCleaner();
            Developer = new DyePenetrantInspectionReportModelDeveloper();
            Inspector = new DyePenetrantInspectionReportModelInspector();
            PartInformation = new DyePenetrantInspectionReportModelPartInformation();
            Penetrant = new DyePenetrantInspectionReportModelPenetrant();
            Procedure = new DyePenetrantInspectionReportModelProcedure();
            Recommendation = new DyePenetrantInspectionReportModelRecommendation();
            // Only the nine object sections are created here, so the string fields stay null and
            // LastPage stays false until set. A new object section added to the form needs its own
            // line here, or it starts out null unlike the rest.
            Results = new DyePenetrantInspectionReportModelResults();
        }

        /// <summary>
        /// Areas of Inspection
        /// </summary>
        [JsonProperty("areasOfInspection")]
        public DyePenetrantInspectionReportModelAreasOfInspection AreasOfInspection { get; set; }

        /// <summary>
        /// Cleaner
        /// </summary>
        [JsonProperty("cleaner")]
        public DyePenetrantInspectionReportModelCleaner Cleaner { get; set; }

        /// <summary>
        /// Client Owner Name
        /// </summary>
        [JsonProperty("clientOwner")]
        public string ClientOwner { get; set; }

        /// <summary>
        /// Client Purchase Order Number
        /// </summary>
        [JsonProperty("clientPurchaseOrder")]
        public string ClientPurchaseOrder { get; set; }

        /// <summary>
        /// Developer
        /// </summary>
        [JsonProperty("developer")]
        public DyePenetrantInspectionReportModelDeveloper Developer { get; set; }

        /// <summary>
        /// Id Number
        /// </summary>
        [JsonProperty("idNumber")]
        public string IdNumber { get; set; }

        /// <summary>
        /// Inspector
        /// </summary>
        [JsonProperty("inspector")]
        public DyePenetrantInspectionReportModelInspector Inspector { get; set; }

        /// <summary>
        /// Job Number
        /// </summary>
        [JsonProperty("jobNo")]
        public string JobNo { get; set; }

        /// <summary>
        /// Last Page
        /// </summary>
        [JsonProperty("lastPage")]
        public bool LastPage { get; set; }

        /// <summary>
        /// Asset Make
        /// </summary>
        [JsonProperty("make")]
        public string Make { get; set; }

        /// <summary>
        /// Asset Model
        /// </summary>
        [JsonProperty("model")]
        public string Model { get; set; }

        /// <summary>
        /// Part Information
        /// </summary>
        [JsonProperty("partInformation")]
        public DyePenetrantInspectionReportModelPartInformation PartInformation { get; set; }

        /// <summary>
        /// Penetrant
        /// </summary>
        [JsonProperty("penetrant")]
        public DyePenetrantInspectionReportModelPenetrant Penetrant { get; set; }

        /// <summary>
        /// Procedure 
        /// </summary>
        [JsonProperty("procedure")]
        public DyePenetrantInspectionReportModelProcedure Procedure { get; set; }

        /// <summary>
        /// Recommendation
        /// </summary>
        [JsonProperty("recommendation")]
        public DyePenetrantInspectionReportModelRecommendation Recommendation { get; set; }

        /// <summary>
        /// Results
        /// </summary>
        [JsonProperty("results")]
        public DyePenetrantInspectionReportModelResults Results { get; set; }

        /// <summary>
        /// Serial Number
        /// </summary>
        [JsonProperty("serialNo")]
        public string SerialNo { get; set; }
    }
}
