/*
 * Collects one asset's details and its six inspection stages for the iron certification report;
 * IronCertificationReportModel holds one of these per asset in AssetList, and its NoDataFound is
 * true when that array is null or empty. The asset's own details are plain strings. Visual
 * inspection, wall thickness, assembly and disassembly, magnetic particle, pressure test and final
 * inspection each live in a nested form object under its own JSON key.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.Safety.IronCertification
{
    public class IronCertificationReportAssetModel : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Creates all six stage forms, so every asset serializes with each stage object present
        /// even when that stage holds no data, and code can assign, for example,
        /// PressureTestForm.Result without a null check first. JSON that leaves out a stage key
        /// keeps the empty form made here.
        /// </summary>
        public IronCertificationReportAssetModel()
        {
            VisualInspectionForm = new VisualInspectionFormModel();
            WallThicknessInspectionForm = new WallThicknessInspectionFormModel();
            AssemblyDisassemblyForm = new AssemblyDisassemblyModel();
            MagneticParticleInspectionForm = new MagneticParticleInspectionModel();
            PressureTestForm = new PressureTestModel();
            // FinalInspectionFormModel's ReportName has an internal setter, so only code in this
            // assembly can assign it, unlike the stage forms' public setters.
            FinalInspectionForm = new FinalInspectionFormModel();

        }

        /// <summary>
        /// The stage form properties have no summary comments; each JSON key is the property name
        /// in camel case.
        /// </summary>
        [JsonProperty("assemblyDisassemblyForm")]
        public AssemblyDisassemblyModel AssemblyDisassemblyForm { get; set; }

        /// <summary>
        /// Asset Number
        /// </summary>
        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }

        /// <summary>
        /// Description
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// District
        /// </summary>
        [JsonProperty("district")]
        public string District { get; set; }

        [JsonProperty("finalInspectionForm")]
        public FinalInspectionFormModel FinalInspectionForm { get; set; }

        /// <summary>
        /// Final Inspector
        /// </summary>
        [JsonProperty("finalInspector")]
        public string FinalInspector { get; set; }

        /// <summary>
        /// Group ID
        /// </summary>
        [JsonProperty("groupID")]
        public string GroupID { get; set; }

        /// <summary>
        /// Image
        /// </summary>
        [JsonProperty("image")]
        public string Image { get; set; }

        /// <summary>
        /// Location
        /// </summary>
        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("magneticParticleInspectionForm")]
        public MagneticParticleInspectionModel MagneticParticleInspectionForm { get; set; }

        /// <summary>
        /// Asset Manufacturer
        /// </summary>
        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Asset Model Number
        /// </summary>
        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }

        /// <summary>
        /// Order
        /// </summary>
        [JsonProperty("order")]
        public string Order { get; set; }

        /// <summary>
        /// Asset Owner
        /// </summary>
        [JsonProperty("owner")]
        public string Owner { get; set; }

        /// <summary>
        /// Part Number
        /// </summary>
        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }
        [JsonProperty("pressureTestForm")]
        public PressureTestModel PressureTestForm { get; set; }

        /// <summary>
        /// Asset Serial Number
        /// </summary>
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
        [JsonProperty("visualInspectionForm")]
        public VisualInspectionFormModel VisualInspectionForm { get; set; }
        [JsonProperty("wallThicknessInspectionForm")]
        public WallThicknessInspectionFormModel WallThicknessInspectionForm { get; set; }
    }
}
