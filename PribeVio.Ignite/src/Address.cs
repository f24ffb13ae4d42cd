/*
 * Represents a postal address whose parts are set once, when it is created through the static
 * CreateNew factories; the private constructor and private setters leave no other way to fill it
 * from outside the class. Each factory chains the private Set methods, and each of these returns
 * the same instance so the calls can be strung together. The JsonProperty names fix the camelCase
 * keys used when the address is serialized.
 */
namespace PribeVio.Ignite
{
    using Newtonsoft.Json;

    public class Address : ValueObject, IAddress
    {
        private Address() { }

        #region Properties

        [JsonProperty("city")]
        public string City { get; private set; }

        [JsonProperty("country")]
        public string Country { get; private set; }

        [JsonProperty("postalZip")]
        public string PostalZip { get; private set; }

        [JsonProperty("stateProvince")]
        public string StateProvince { get; private set; }

        [JsonProperty("street1")]
        public string Street1 { get; private set; }

        [JsonProperty("street2")]
        public string Street2 { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to the six-argument form with a null second street line, so Street2 stays
        /// null.
        /// </summary>
        public static Address CreateNew(string address1, string city, string state, string zip, string country)
        {
            return CreateNew(address1, null, city, state, zip, country);
        }

        /// <summary>
        /// Every Set call returns this, so the chain fills one new instance in order and hands that
        /// instance back.
        /// </summary>
        public static Address CreateNew(string address1, string address2, string city, string state, string zip, string country)
        {
            var address = new Address().SetStreet1(address1).SetStreet2(address2).SetCity(city)
                .SetStateProvince(state).SetPostalZip(zip).SetCountry(country);

            return address;
        }

        /// <summary>
        /// On a fresh instance every property starts null, so a null argument skips the assignment
        /// and the property stays null.
        /// </summary>
        private Address SetCity(string city)
        {
            if (City != city) City = city;

            return this;
        }

        private Address SetCountry(string country)
        {
            if (Country != country) Country = country;

            return this;
        }

        private Address SetPostalZip(string postalZip)
        {
            if (PostalZip != postalZip) PostalZip = postalZip;

            return this;
        }

        private Address SetStateProvince(string stateProvince)
        {
            if (StateProvince != stateProvince) StateProvince = stateProvince;

            return this;
        }

        private Address SetStreet1(string street1)
        {
            if (Street1 != street1) Street1 = street1;

            return this;
        }

        private Address SetStreet2(string street2)
        {
            if (Street2 != street2) Street2 = street2;

            return this;
        }

        #endregion
    }
}
