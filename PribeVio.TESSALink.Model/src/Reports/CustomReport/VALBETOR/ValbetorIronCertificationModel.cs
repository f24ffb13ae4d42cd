/*
 * Iron certification section of one asset, plus the plain classes for its parts: gauging, magnetic
 * particle inspection, replacement parts, ultrasonic wall thickness testing and visual inspection.
 * VALBETORIronCertificationModel owns one instance of each of these five sections, created in its
 * constructor, plus the InspectedBy and InspectionQC strings. Only the outer model derives from
 * ValueObject; the section classes are plain objects mapped through their JsonProperty keys.
 * UltrasonicWallThicknessTesting adds a nested array of WallThicknessValueModel entries.
 */
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.VALBETOR
{
    public class VALBETORIronCertificationModel : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// All five sections are built here, so code filling a certification can write nested
        /// fields directly. A JSON null for a section key would still leave that section null after
        /// deserialization.
        /// </summary>
        public VALBETORIronCertificationModel()
        {
            MagneticParticleInspection = new MagneticParticleInspection();
            ReplacementParts = new ReplacementParts();
            UltrasonicWallThicknessTesting = new UltrasonicWallThicknessTesting();
            VisualInspectionSection = new VisualInspectionSection();
            Gauging = new Gauging();
        }

        [JsonProperty("gauging")]
        public Gauging Gauging { get; set; }
        [JsonProperty("inspectedBy")]
        public string InspectedBy { get; set; }
        [JsonProperty("inspectionQC")]
        public string InspectionQC { get; set; }
        [JsonProperty("magneticParticleInspection")]
        public MagneticParticleInspection MagneticParticleInspection { get; set; }
        [JsonProperty("replacementParts")]
        public ReplacementParts ReplacementParts { get; set; }
        [JsonProperty("ultrasonicWallThicknessTesting")]
        public UltrasonicWallThicknessTesting UltrasonicWallThicknessTesting { get; set; }
        [JsonProperty("visualInspectionSection")]
        public VisualInspectionSection VisualInspectionSection { get; set; }

    }

    /// <summary>
    /// Gauging section: nine numbered gauge values, GaugeKitSN, calibration date, comments,
    /// technician and the overall gauging result.
    /// </summary>
    public class Gauging
    {
        [JsonProperty("calibrationDate")]
        public string CalibrationDate { get; set; }
        [JsonProperty("comments")]
        public string Comments { get; set; }
        [JsonProperty("gaugeKitSN")]
        public string GaugeKitSN { get; set; }
        /// <summary>
        /// The nine gauge values are fixed, separate properties rather than an array. Adding a
        /// tenth needs a new property and a new JSON key, and readers must handle each one by name.
        /// </summary>
        [JsonProperty("gaugeNo1")]
        public string GaugeNo1 { get; set; }
        [JsonProperty("gaugeNo2")]
        public string GaugeNo2 { get; set; }
        [JsonProperty("gaugeNo3")]
        public string GaugeNo3 { get; set; }
        [JsonProperty("gaugeNo4")]
        public string GaugeNo4 { get; set; }
        [JsonProperty("gaugeNo5")]
        public string GaugeNo5 { get; set; }
        [JsonProperty("gaugeNo6")]
        public string GaugeNo6 { get; set; }
        [JsonProperty("gaugeNo7")]
        public string GaugeNo7 { get; set; }
        [JsonProperty("gaugeNo8")]
        public string GaugeNo8 { get; set; }
        [JsonProperty("gaugeNo9")]
        public string GaugeNo9 { get; set; }
        [JsonProperty("gaugingInspectionResult")]
        public string GaugingInspectionResult { get; set; }
        [JsonProperty("technician")]
        public string Technician { get; set; }
    }

    /// <summary>
    /// Holds comments, inspection date and technician verification as strings. The lowercase
    /// property comments maps to the key comments.
    /// </summary>
    public class InspectionQC
    {
        [JsonProperty("comments")]
        public string comments { get; set; }
        [JsonProperty("inspectionDate")]
        public string InspectionDate { get; set; }
        [JsonProperty("technicianVerification")]
        public string TechnicianVerification { get; set; }
    }
    /// <summary>
    /// Magnetic particle inspection section: inspection method, gauge calibration date, technician,
    /// strings for end connections, swivel race, union threads and wing nut, and the overall
    /// MPIInspectionResult.
    /// </summary>
    public class MagneticParticleInspection
    {
        [JsonProperty("endConnections")]
        public string EndConnections { get; set; }
        [JsonProperty("gaugeCalDate")]
        public string GaugeCalDate { get; set; }
        [JsonProperty("inspectionMethod")]
        public string InspectionMethod { get; set; }
        [JsonProperty("mpiInspectionResult")]
        public string MPIInspectionResult { get; set; }
        [JsonProperty("swivelRace")]
        public string SwivelRace { get; set; }
        [JsonProperty("technician")]
        public string Technician { get; set; }
        [JsonProperty("unionThreads")]
        public string UnionThreads { get; set; }
        [JsonProperty("wingNut")]
        public string WingNut { get; set; }
    }

    /// <summary>
    /// Replacement parts section, with one string per part or task.
    /// </summary>
    public class ReplacementParts
    {
        [JsonProperty("endConnectionSeal")]
        public string EndConnectionSeal { get; set; }
        /// <summary>
        /// This key starts with a capital letter, unlike its neighbours, and serialized output
        /// keeps that spelling. Keep the attribute if renaming.
        /// </summary>
        [JsonProperty("GreaseAllMovingParts")]
        public string GreaseAllMovingParts { get; set; }
        [JsonProperty("greasePort")]
        public string GreasePort { get; set; }
        [JsonProperty("mechanicalRepairKit")]
        public string mechanicalRepairKit { get; set; }
        [JsonProperty("retainerRing")]
        public string RetainerRing { get; set; }
    }

    /// <summary>
    /// Ultrasonic wall thickness section: transducer model and calibration date, calibration block,
    /// overall UTInspectionResult and the list of individual wall thickness values.
    /// </summary>
    public class UltrasonicWallThicknessTesting
    {
        [JsonProperty("calibrationBlock")]
        public string CalibrationBlock { get; set; }
        [JsonProperty("transducerCalibrationDate")]
        public string TransducerCalibrationDate { get; set; }
        [JsonProperty("transducerModel")]
        public string TransducerModel { get; set; }
        [JsonProperty("utInspectionResult")]
        public string UTInspectionResult { get; set; }
        /// <summary>
        /// May be null or empty. Nothing here initialises the array, unlike the sections the outer
        /// constructor creates, so iterate only after a null check.
        /// </summary>
        [JsonProperty("wallThicknessValues")]
        public WallThicknessValueModel[] WallThicknessValues { get; set; }

    }

    /// <summary>
    /// One wall thickness entry: a Code string, an optional minimum and an actual value of open
    /// type.
    /// </summary>
    public class WallThicknessValueModel
    {
        /// <summary>
        /// Typed as Object so the JSON value may be a number, text or another JSON value. After
        /// Newtonsoft deserialization, a whole number arrives as a long, a decimal as a double, and
        /// date-like text may become a DateTime under default settings. Readers must therefore
        /// check the runtime type before doing arithmetic or comparing it with Min.
        /// </summary>
        [JsonProperty("actual")]
        public Object Actual { get; set; }
        [JsonProperty("code")]
        public string Code { get; set; }
        /// <summary>
        /// Nullable, so a missing or null min key gives null rather than 0.
        /// </summary>
        [JsonProperty("min")]
        public double? Min { get; set; }
    }
    /// <summary>
    /// Visual inspection section: technician, comments, results for end connections and internal
    /// surfaces, and the overall visual inspection result.
    /// </summary>
    public class VisualInspectionSection
    {
        [JsonProperty("comments")]
        public string Comments { get; set; }
        [JsonProperty("technician")]
        public string Technician { get; set; }
        [JsonProperty("visualInspectionOfEndConnections")]
        public string VisualInspectionOfEndConnections { get; set; }
        [JsonProperty("visualInspectionOfInternalSurfaces")]
        public string VisualInspectionOfInternalSurfaces { get; set; }
        [JsonProperty("visualInspectionResult")]
        public string VisualInspectionResult { get; set; }
    }

}
