/*
 * One asset in the iron certification report. It holds identification strings (asset, part and
 * serial numbers, manufacturer, description, location, order, technician, inspection date) plus an
 * iron certification section and a pressure test section.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.VALBETOR
{
    public class VALBETORIronCertificationReportAssetModel : PribeVio.Ignite.ValueObject
    {
        /// <summary>
        /// Both sections are created up front, so a new asset serializes them as objects with null
        /// fields rather than as null. A JSON null for either key would still leave it null after
        /// deserialization.
        /// </summary>
        public VALBETORIronCertificationReportAssetModel()
        {
            VALBETORIronCertificationModel = new VALBETORIronCertificationModel();
            VALBETORPressureTestModel = new VALBETORPressureTestModel();
        }

        [JsonProperty("assetNumber")]
        public string AssetNumber { get; set; }
        /// <summary>
        /// JSON key is lowercase "valbetor" while the property uses capitals; keep the attribute if
        /// renaming.
        /// </summary>
        [JsonProperty("valbetorIronCertificationModel")]
        public VALBETORIronCertificationModel VALBETORIronCertificationModel { get; set; }
        [JsonProperty("valbetorPressureTestModel")]
        public VALBETORPressureTestModel VALBETORPressureTestModel { get; set; }
        [JsonProperty("description")]
        public string Description { get; set; }
        [JsonProperty("inspectionDate")]
        public string InspectionDate { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }
        [JsonProperty("order")]
        public string Order { get; set; }
        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }
        [JsonProperty("technician")]
        public string Technician { get; set; }
    }
}
