using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System.Linq;

namespace PribeVio.TESSALink.WebApi.Messages.Tenants
{
    /// <summary>
    /// Represents an output message for the tenant.
    /// </summary>
    public class TenantOutputMessage : TenantMessage<TenantOutputMessage>, ITenantOutputMessage
    {
        /// <summary>
        /// Gets or sets an object that represents the name of the branches.
        /// </summary>
        [JsonProperty("branchesValues")]
        public IdNameValueObject[] BranchesValues { get; set; }

        /// <summary>
        /// Gets or sets an object that represents the name of the tenants the
        /// tenant is customer of.
        /// </summary>
        [JsonProperty("customerOfValues")]
        public IdNameValueObject[] CustomerOfValues { get; set; }

        /// <summary>
        /// Gets or sets the unique identifier.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets whether the tenant is a TESSA Cert Board cutomer or not.
        /// </summary>
        [JsonProperty("isCertBoardCustomer")]
        public bool IsCertBoardCustomer { get; set; }

        /// <summary>
        /// Gets or sets whether the tenant is a TESSA Cert Book cutomer or not.
        /// </summary>
        [JsonProperty("isCertBookCustomer")]
        public bool IsCertBookCustomer { get; set; }

        /// <summary>
        /// Gets or sets whether the tenant is a TESSA Cert Map cutomer or not.
        /// </summary>
        [JsonProperty("isCertMapCustomer")]
        public bool IsCertMapCustomer { get; set; }

        /// <summary>
        /// Gets whether the tenant is a head office or not.
        /// </summary>
        [JsonProperty("isHeadOffice")]
        public bool IsHeadOffice => Branches != null && Branches.Any();

        /// <summary>
        /// Returns a <see cref="Tenant"/> instance from the object being called.
        /// </summary>
        public Tenant ToTenant()
        {
            // CreateNew takes the fields that Tenant.CreateNew(ITenant) copies, one by one. This
            // class redeclares BranchesValues, CustomerOfValues, the Cert flags and IsHeadOffice to
            // serialize them, so those values sit on separate properties from the base ones of the
            // same name.
            Tenant tenant = Tenant.CreateNew(Branches, CorporateContact, CustomerOf, Notes, ReorderContacts, Settings, CustomHomeUrl, IsCertNetCustomer, Attributes, Manufacturers, Tags);
            // Id is set after CreateNew, so the returned tenant keeps this message's Id whatever
            // CreateNew assigned, including null when Id is null.
            tenant.Id = Id;
            return tenant;
        }
    }
}
