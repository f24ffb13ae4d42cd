using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Tenants
{
    /// <summary>
    /// Represents a message holding the projection of a tenant.
    /// </summary>
    public abstract class TenantProjectionMessage<T> : Message<T>, ITenantProjectionMessage
        where T : Message<T>
    {
        /// <summary>
        /// Gets or sets the IDs of the branches that the tenant resides.
        /// </summary>
        [JsonProperty("branches")]
        public string[] Branches { get; set; }

        /// <summary>
        /// Gets or sets an object that represents the name of the branches.
        /// </summary>
        [JsonProperty("branchesValues")]
        public IdNameValueObject[] BranchesValues { get; set; }

        /// <summary>
        /// Gets or sets the details of the corporate contact for the company.
        /// </summary>
        [JsonProperty("corporateContact")]
        public Contact CorporateContact { get; set; }

        /// <summary>
        /// Gets or sets the IDs of the tenants the tenant is customer of.
        /// </summary>
        [JsonProperty("customerOf")]
        public string[] CustomerOf { get; set; }

        /// <summary>
        /// Gets or sets an object that represents the name of the tenants the
        /// tenant is customer of.
        /// </summary>
        [JsonProperty("customerOfValues")]
        public IdNameValueObject[] CustomerOfValues { get; set; }

        /// <summary>
        /// Gets or sets the URL of the tenant home page.
        /// </summary>
        [JsonProperty("customHomeUrl")]
        public string CustomHomeUrl { get; set; }

        /// <summary>
        /// Gets or sets whether the tenant is a TESSA Cert Net cutomer or not.
        /// </summary>
        [JsonProperty("isCertNetCustomer")]
        public bool IsCertNetCustomer { get; set; }

        /// <summary>
        /// Gets or sets whether the tenant is a head office or not.
        /// </summary>
        [JsonProperty("isHeadOffice")]
        public bool IsHeadOffice { get; set; }

        /// <summary>
        /// Gets or sets whether the tenant has license in any module of TESSA Link or not.
        /// </summary>
        [JsonProperty("isLicensed")]
        public bool IsLicensed { get; set; }
    }
}
