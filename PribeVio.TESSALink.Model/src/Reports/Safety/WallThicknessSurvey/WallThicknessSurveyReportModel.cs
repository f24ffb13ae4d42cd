/*
 * Holds the data for a wall thickness survey report. There is a root with page and inspector
 * settings and an array of forms, each form has assets, and each asset has rows of thickness
 * measurements. The constructors create the nested diagram, inspector and form header objects, so
 * these start out non-null. All readings are strings and are passed to JSON unchanged. Several
 * JSON names differ from the C# names ("inspection", "form", "asset"), so output must be matched
 * against the quoted names.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.WallThicknessSurvey
{
    public class WallThicknessSurveyReportModel : ValueObject
    {
        /// <summary>
        /// Creates AttachDiagram and Inspector up front, so their members can be set straight away.
        /// They stay non-null until a setter replaces them.
        /// </summary>
        public WallThicknessSurveyReportModel()
        {
            AttachDiagram =  new WallThicknessSurveyReportModelDiagram();

            Inspector =  new WallThicknessSurveyReportModelInspector();
        }
        [JsonProperty("attachDiagram")]
        public WallThicknessSurveyReportModelDiagram AttachDiagram { get; set; }

        [JsonProperty("comments")]
        public string Comments { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }

        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }

        [JsonProperty("inspection")]
        public WallThicknessSurveyReportModelInspector Inspector { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        /// <summary>
        /// True when the form array is null or empty. For example, zero forms gives true and one
        /// form gives false. It has no setter and always follows
        /// WallThicknessSurveyReportModelForm.
        /// </summary>
        [JsonProperty("noDataFound")]
        public bool NoDataFound { get { return this.WallThicknessSurveyReportModelForm == null || this.WallThicknessSurveyReportModelForm.Length == 0; } }

        [JsonProperty("reportIsNotValid")]
        public bool ReportIsNotValid { get; set; }

        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }

        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }

        /// <summary>
        /// Written to JSON as "form" even though it holds an array. NoDataFound reads this
        /// property.
        /// </summary>
        [JsonProperty("form")]
        public WallThicknessSurveyReportModelForm[] WallThicknessSurveyReportModelForm { get; set; }
    }
    public class WallThicknessSurveyReportModelAsset : ValueObject
    {
        [JsonProperty("assetName")]
        public string AssetName { get; set; }

        [JsonProperty("measurementsSection")]
        public WallThicknessSurveyReportModelMeasurementsSection[] MeasurementsSection { get; set; }
    }

    public class WallThicknessSurveyReportModelDiagram : ValueObject
    {
        [JsonProperty("diagram")]
        public string Diagram { get; set; }
    }

    public class WallThicknessSurveyReportModelForm : ValueObject
    {
        /// <summary>
        /// Creates HeaderSection so that a new form always has a header object to fill.
        /// </summary>
        public WallThicknessSurveyReportModelForm()
        {
            HeaderSection =  new WallThicknessSurveyReportModelHeaderSection();
        }
        /// <summary>
        /// An array named "asset" in JSON. Each entry carries its own measurement rows.
        /// </summary>
        [JsonProperty("asset")]
        public WallThicknessSurveyReportModelAsset[] Assets { get; set; }

        [JsonProperty("customer")]
        public string Customer { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("headerSection")]
        public WallThicknessSurveyReportModelHeaderSection HeaderSection { get; set; }

        [JsonProperty("inspectionType")]
        public string InspectionType { get; set; }

        [JsonProperty("jobNo")]
        public string JobNo { get; set; }

        /// <summary>
        /// A flag kept on each form. It is stored as given, and nothing in this model sets it.
        /// </summary>
        [JsonProperty("lastPage")]
        public bool LastPage { get; set; }

        [JsonProperty("poNumber")]
        public string PoNumber { get; set; }
    }

    public class WallThicknessSurveyReportModelHeaderSection : ValueObject
    {
        /// <summary>
        /// Unlike its sibling properties, the C# name starts in lower case. Its JSON name is the
        /// same "equipmentUsed".
        /// </summary>
        [JsonProperty("equipmentUsed")]
        public string equipmentUsed { get; set; }

        [JsonProperty("structure")]
        public string Structure { get; set; }

        [JsonProperty("vessel")]
        public string Vessel { get; set; }
    }

    public class WallThicknessSurveyReportModelInspector : ValueObject
    {
        [JsonProperty("date")]
        public string Date { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("quals")]
        public string Quals { get; set; }

        [JsonProperty("signature")]
        public string Signature { get; set; }
    }

    /// <summary>
    /// One measurement point. The four measured thickness values, the average and the allowances
    /// are all text, so no arithmetic between them is done here.
    /// </summary>
    public class WallThicknessSurveyReportModelMeasurementsSection : ValueObject
    {
        [JsonProperty("averageReading")]
        public string AverageReading { get; set; }

        [JsonProperty("dnvRuleAllowable")]
        public string DNVRuleAllowable { get; set; }

        [JsonProperty("measuredThickness12")]
        public string MeasuredThickness12 { get; set; }

        [JsonProperty("measuredThickness3")]
        public string MeasuredThickness3 { get; set; }

        [JsonProperty("measuredThickness6")]
        public string MeasuredThickness6 { get; set; }

        [JsonProperty("measuredThickness9")]
        public string MeasuredThickness9 { get; set; }

        [JsonProperty("minimumAllowance")]
        public string MinimumAllowance { get; set; }

        [JsonProperty("nominalThickness")]
        public string NominalThickness { get; set; }

        [JsonProperty("od")]
        public string OD { get; set; }

        [JsonProperty("pipeSch")]
        public string PipeSch { get; set; }

        [JsonProperty("pointNo")]
        public string PointNo { get; set; }

        [JsonProperty("ref")]
        public string Ref { get; set; }
    }
}
