using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Reports.Safety.MagneticParticleInspection
{
    /// <summary>
    /// Holds the equipment and part details printed on a magnetic particle inspection report. Every
    /// field is a free-text string, so values such as current, temperature or pull strength are
    /// carried exactly as entered, with no unit or range check. The JSON names are the keys the
    /// renderer looks up, so renaming a JsonProperty breaks the template even if the C# name stays.
    /// </summary>
    public class MagneticParticleInspectionReportModelInspectionEquipment
        : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Equipment Batch No
        /// </summary>
        [JsonProperty("batchNo")]
        public string BatchNo { get; set; }

        /// <summary>
        /// Equipment Brand
        /// </summary>
        [JsonProperty("brand")]
        public string Brand { get; set; }

        /// <summary>
        /// Calibrated Description
        /// </summary>
        [JsonProperty("calibrated")]
        public string Calibrated { get; set; }

        /// <summary>
        /// Equipment Coil
        /// </summary>
        [JsonProperty("coil")]
        public string Coil { get; set; }

        /// <summary>
        /// Equipment Current
        /// </summary>
        [JsonProperty("current")]
        public string Current { get; set; }

        /// <summary>
        /// Equipment Demag
        /// </summary>
        [JsonProperty("demag")]
        public string Demag { get; set; }

        /// <summary>
        /// Equipment Pull 10 lbs
        /// </summary>
        [JsonProperty("electromagnetPull10lbs")]
        public string ElectromagnetPull10lbs { get; set; }

        /// <summary>
        /// Equipment Heat Treatment Description
        /// </summary>
        [JsonProperty("heatTreatment")]
        public string HeatTreatment { get; set; }

        /// <summary>
        /// Equipment Ink
        /// </summary>
        [JsonProperty("ink")]
        public string Ink { get; set; }

        /// <summary>
        /// Equipment Light Type
        /// </summary>
        [JsonProperty("lightType")]
        public string LightType { get; set; }

        /// <summary>
        /// Equipment Longitude
        /// </summary>
        [JsonProperty("longitude")]
        public string Longitude { get; set; }

        /// <summary>
        /// Equipment Manufacturer
        /// </summary>
        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Equipment Material Type
        /// </summary>
        [JsonProperty("material")]
        public string Material { get; set; }

        /// <summary>
        /// Equipment Paint
        /// </summary>
        [JsonProperty("paint")]
        public string Paint { get; set; }

        /// <summary>
        /// Equipment Permanent Magnet Pull 40 lbs
        /// </summary>
        [JsonProperty("permanentMagnetPull40lbs")]
        public string PermanentMagnetPull40lbs { get; set; }

        /// <summary>
        /// Equipment Pole Spacing
        /// </summary>
        [JsonProperty("poleSpacing")]
        public string PoleSpacing { get; set; }

        /// <summary>
        /// Equipment Size
        /// </summary>
        [JsonProperty("size")]
        public string Size { get; set; }

        /// <summary>
        /// Equipment Temperature
        /// </summary>
        [JsonProperty("temp")]
        public string Temp { get; set; }

        /// <summary>
        /// Equipment Testing Equipment Type
        /// </summary>
        [JsonProperty("testingEquipment")]
        public string TestingEquipment { get; set; }

        /// <summary>
        /// Equipment Type
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Equipment Welding Process
        /// </summary>
        [JsonProperty("weldingProcess")]
        public string WeldingProcess { get; set; }

        /// <summary>
        /// Equipment wl meter
        /// </summary>
        [JsonProperty("wlMeter")]
        public string WLMeter { get; set; }
    }
}
