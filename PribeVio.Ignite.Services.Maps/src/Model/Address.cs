/*
 * Address portion of a search match: country names and codes, subdivision fields, and a
 * single-line freeform address.
 */
namespace PribeVio.Ignite.Services.Maps.Model
{
   public class Address
    {
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string CountryCodeISO3 { get; set; }
        public string CountrySubdivision { get; set; }
        public string CountrySubdivisionName { get; set; }
        public string FreeformAddress { get; set; }
    }
}
