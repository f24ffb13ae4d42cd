/*
 * One pressure test entry: Client, ClientPO, date, test number, BrivodorJobNo and test chart
 * strings, a LastPage flag, and four nested sections. The sections hold asset characteristics,
 * report details, sign-off and reference equipment. The constructor creates all four, so a new
 * form can be filled field by field without null checks.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.IxvaRo
{
    public class PressureTestReportModelForm : PribeVio.Ignite.ValueObject
    {

        public PressureTestReportModelForm()
        {
            // Nested sections start as empty instances. A JSON null for any of these keys still
            // replaces the instance with null, so readers of deserialized data cannot count on
            // them being set.
            AssetCharacteristics = new PressureTestReportModelAssetCharacteristics();
            TestReportDetails = new PressureTestReportModelTestReportDetails();
            TestSignOff = new PressureTestReportModelTestSignOff();
            ReferenceEquipment = new PressureTestReportModelReferenceEquipment();
        }

        /// <summary>
        /// This JSON key is capitalised, unlike every other key in this class, so serialized output
        /// uses BrivodorJobNo. Keep the attribute if renaming.
        /// </summary>
        [JsonProperty("BrivodorJobNo")]
        public string BrivodorJobNo { get; set; }
        [JsonProperty("assetCharacteristics")]
        public PressureTestReportModelAssetCharacteristics AssetCharacteristics { get; set; }
        [JsonProperty("client")]
        public string Client { get; set; }
        [JsonProperty("clientPO")]
        public string ClientPO { get; set; }
        [JsonProperty("date")]
        public string Date { get; set; }
        [JsonProperty("lastPage")]
        public bool LastPage { get; set; }
        [JsonProperty("referenceEquipment")]
        public PressureTestReportModelReferenceEquipment ReferenceEquipment { get; set; }
        [JsonProperty("testChart")]
        public string TestChart { get; set; }
        [JsonProperty("testNo")]
        public string TestNo { get; set; }
        [JsonProperty("testReportDetails")]
        public PressureTestReportModelTestReportDetails TestReportDetails { get; set; }
        [JsonProperty("testSignOff")]
        public PressureTestReportModelTestSignOff TestSignOff { get; set; }
    }
}
