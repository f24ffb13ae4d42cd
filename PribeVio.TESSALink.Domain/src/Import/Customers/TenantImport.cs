/*
 * Adds one row's phone number and its type as text to the tenant model; customer verification
 * gathers these from every row with the same contact name.
 */
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Domain.Import.Customers
{
    public class TenantImport : Tenant
    {
        private Ignite.PhoneNumber _phoneNumber;
        private string _phoneNumberType;

        public TenantImport() { }

        [ImportGroup("PhoneNumber.Number", "PhoneNumber.IsPrimary")]
        public Ignite.PhoneNumber PhoneNumber
        {
            get { return _phoneNumber; }
            set { SetProperty(ref _phoneNumber, value);}
        }

        /// <summary>
        /// Kept as text and parsed during verification, defaulting to Other.
        /// </summary>
        [ImportGroup("PhoneNumberType")]
        public string PhoneNumberType {
            get { return _phoneNumberType; }
            set { SetProperty(ref _phoneNumberType, value);}
        }
    }
}
