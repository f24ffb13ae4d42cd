/*
 * Builds a flat address view from an Ignite.Address by copying its six fields. Each field is
 * written to JSON under its own camelCase key, so the output keys do not depend on the C# names.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.ViewModels.Shared.TestBenchModels
{
    public class Address
    {
        #region Constructors
        /// <summary>
        /// Copies the six fields one for one, with no trimming, checks or defaults for missing
        /// values.
        /// </summary>
        public Address(Ignite.Address address)
        {
            City = address.City;
            Country = address.Country;
            PostalZip = address.PostalZip;
            StateProvince = address.StateProvince;
            Street1 = address.Street1;
            Street2 = address.Street2;
        }
        #endregion

        #region Public properties
        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("postalZip")]
        public string PostalZip { get; set; }

        [JsonProperty("stateProvince")]
        public string StateProvince { get; set; }

        [JsonProperty("street1")]
        public string Street1 { get; set; }

        [JsonProperty("street2")]
        public string Street2 { get; set; }
        #endregion
    }
}
