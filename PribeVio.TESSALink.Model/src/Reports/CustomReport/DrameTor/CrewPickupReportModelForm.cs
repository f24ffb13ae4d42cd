/*
 * Carries one crew pickup page for JSON. It holds header strings for customer, location, date, WO
 * and signature, an int Quantity, a LastPage flag, and an array of CrewPickupSpecificForm rows.
 * Dates are plain strings, so whatever text the producer sets is written as-is, with no date
 * parsing or formatting here.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Reports.CustomReport.DrameTor
{
   public class CrewPickupReportModelForm : PribeVio.Ignite.ValueObject
    {
        [JsonProperty("crewPickupSpecificForm")]
        public CrewPickupSpecificForm[] CrewPickupSpecificForm { get; set; }
        [JsonProperty("customer")]
        public string Customer { get; set; }
        [JsonProperty("date")]
        public string Date { get; set; }
        [JsonProperty("lastPage")]
        public bool LastPage { get; set; }
        [JsonProperty("location")]
        public string Location { get; set; }
        [JsonProperty("quantity")]
        public int Quantity { get; set; }
        [JsonProperty("signature")]
        public string Signature { get; set; }
        [JsonProperty("signatureDate")]
        public string SignatureDate { get; set; }
        [JsonProperty("wo")]
        public string WO { get; set; }
    }
}
