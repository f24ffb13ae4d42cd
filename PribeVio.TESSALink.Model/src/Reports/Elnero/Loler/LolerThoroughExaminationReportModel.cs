/*
 * Describes the JSON model of a thorough examination report in four levels: report, assets, form
 * details and sections of fields. The report carries the settings that apply to the whole report
 * and an array of assets. Each asset carries its attribute rows and its form details, which hold
 * the named sections. All keys are mapped to camelCase through JsonProperty. The noDataFound flag
 * is computed from the asset array rather than stored. Two field members are kept out of the JSON,
 * so only code that works with the objects in memory sees them.
 */
using PribeVio.Ignite;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Elnero.Loler
{
    /// <summary>
    /// Top-level report model: the header and footer images, the date, the tenant and user names
    /// and the page numbering flags, together with the assets.
    /// </summary>
    public class LolerThoroughExaminationReportModel : ValueObject
    {
        [JsonProperty("assetList")]
        public LolerThoroughExaminationReportModelAsset[] AssetList { get; set; }
        [JsonProperty("footerImage")]
        public string FooterImage { get; set; }
        [JsonProperty("headerImage")]
        public string HeaderImage { get; set; }
        /// <summary>
        /// A null or empty AssetList sets noDataFound to true.
        /// </summary>
        [JsonProperty("noDataFound")]
        public bool NoDataFound { get => AssetList == null || AssetList.Length == 0; }
        [JsonProperty("reportDate")]
        public string ReportDate { get; set; }
        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }
        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }
        [JsonProperty("tenantName")]
        public string TenantName { get; set; }
        [JsonProperty("userName")]
        public string UserName { get; set; }
    }

    /// <summary>
    /// One asset entry. LastPage is a plain settable flag with nothing deriving it here, so the
    /// code that builds the model must set it on each asset.
    /// </summary>
    public class LolerThoroughExaminationReportModelAsset : ValueObject
    {
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }
        [JsonProperty("attributes")]
        public LolerThoroughExaminationReportModelAtribute[] Attributes { get; set; }
        [JsonProperty("category")]
        public string Category { get; set; }
        [JsonProperty("comment")]
        public string Comment { get; set; }
        [JsonProperty("custPONumber")]
        public string CustPONumber { get; set; }
        [JsonProperty("dateCompleted")]
        public string DateCompleted { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("examinationInterval")]
        public string ExaminationInterval { get; set; }
        [JsonProperty("examinationLocal")]
        public string ExaminationLocal { get; set; }
        /// <summary>
        /// The nested form details are allowed to be null, and nothing in these types checks for
        /// that.
        /// </summary>
        [JsonProperty("formDetails")]
        public LolerThoroughExaminationReportModelFormDetails FormDetails { get; set; }
        [JsonProperty("instruction")]
        public string Instruction { get; set; }
        [JsonProperty("isEquipSafeToOper")]
        public string isEquipSafeToOper { get; set; }
        [JsonProperty("lastInspDate")]
        public string LastInspDate { get; set; }
        [JsonProperty("lastPage")]
        public bool LastPage { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("nextExaminationDate")]
        public string NextExaminationDate { get; set; }
        [JsonProperty("orderNumber")]
        public string OrderNumber { get; set; }
        [JsonProperty("ownerAddress")]
        public string OwnerAddress { get; set; }
        [JsonProperty("ownerName")]
        public string OwnerName { get; set; }
        [JsonProperty("personAuthenticatingName")]
        public string PersonAuthenticatingName { get; set; }
        [JsonProperty("personAuthenticatingSig")]
        public string PersonAuthenticatingSig { get; set; }
        [JsonProperty("qualifOdPersonsName")]
        public string QualifOdPersonsName { get; set; }
        [JsonProperty("qualifOdPersonsSig")]
        public string QualifOdPersonsSig { get; set; }
    }

    /// <summary>
    /// A single attribute row: description, data value and unit of measure, all kept as strings.
    /// </summary>
    public class LolerThoroughExaminationReportModelAtribute : ValueObject
    {
        [JsonProperty("data")]
        public string Data { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("uom")]
        public string Uom { get; set; }

    }

    public class LolerThoroughExaminationReportModelFormDetails : ValueObject
    {
        [JsonProperty("formTemplateName")]
        public string FormTemplateName { get; set; }
        [JsonProperty("formName")]
        public string FormName { get; set; }
        [JsonProperty("formResult")]
        public string FormResult { get; set; }
        [JsonProperty("formType")]
        public string FormType { get; set; }
        [JsonProperty("performedBy")]
        public string PerformedBy { get; set; }
        /// <summary>
        /// Each section has a name and its own list of fields, which adds one more level of nesting
        /// under the form details.
        /// </summary>
        [JsonProperty("sections")]
        public LolerThoroughExaminationReportModelSection[] Sections { get; set; }
    }

    /// <summary>
    /// Section and field are plain classes, unlike the other types in this file, which derive from
    /// ValueObject.
    /// </summary>
    public class LolerThoroughExaminationReportModelSection
    {
        [JsonProperty("fields")]
        public LolerThoroughExaminationReportModelField[] Fields { get; set; }
        [JsonProperty("sectionName")]
        public string SectionName { get; set; }
    }

    public class LolerThoroughExaminationReportModelField
    {
        /// <summary>
        /// JsonIgnore keeps DefaultValues out of the serialized report, and it is not filled when
        /// deserializing either.
        /// </summary>
        [JsonIgnore]
        public string[] DefaultValues { get; set; }
        [JsonProperty("fieldDescription")]
        public string FieldDescription { get; set; }
        /// <summary>
        /// Also ignored by JSON, so each field is written with only its description and result.
        /// </summary>
        [JsonIgnore]
        public bool IsPassFail { get; set; }
        [JsonProperty("result")]
        public string Result { get; set; }
    }
}
