/*
 * Models a tenant projection as a domain entity: branch and customer-of tenant references, a
 * corporate contact, a custom home URL and licensing flags. Setters are internal, and the
 * constructor starts both reference arrays and their id-name companions empty. CreateNew copies
 * four fields from another projection onto a new Tenant and gives it a generated id.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite.Attributes;
using Newtonsoft.Json;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Tenants
{
    public class TenantProjection : Ignite.DomainEntity, ITenantProjection
    {
        /// <summary>
        /// Empty arrays instead of null let IsHeadOffice and other readers work before any setter
        /// runs. The *Values arrays are not serialized, and CreateNew does not fill them.
        /// </summary>
        internal TenantProjection() : base()
        {
            Branches = new string[0];
            CustomerOf = new string[0];

            BranchesValues = new Ignite.IdNameValueObject[0];
            CustomerOfValues = new Ignite.IdNameValueObject[0];
        }

        [JsonProperty("branches"), ReferencedDomainEntity(typeof(Tenant))]
        public string[] Branches { get; internal set; }

        [JsonIgnore]
        public Ignite.IdNameValueObject[] BranchesValues { get; internal set; }

        [JsonProperty("corporateContact")]
        public Ignite.Contact CorporateContact { get; internal set; }

        [JsonProperty("customerOf"), ReferencedDomainEntity(typeof(Tenant))]
        public string[] CustomerOf { get; internal set; }

        [JsonIgnore]
        public Ignite.IdNameValueObject[] CustomerOfValues { get; internal set; }
        [JsonProperty("customHomeUrl")]
        public string CustomHomeUrl { get; internal set; }

        [JsonProperty("isCertNetCustomer")]
        public bool IsCertNetCustomer { get; internal set; }

        /// <summary>
        /// Derived, not stored: true only when at least one branch id is present, so null or empty
        /// Branches means the tenant is not a head office.
        /// </summary>
        [JsonIgnore]
        public bool IsHeadOffice { get { return Branches != null && Branches.Any(); } }

        [JsonProperty("isLicensed")]
        public bool IsLicensed { get; internal set; }

        [JsonProperty("tenantId"), Required, ReferencedDomainEntity(typeof(Tenant))]
        public string TenantId { get; internal set; }

        /// <summary>
        /// Creates a Tenant, typed as TenantProjection, and copies branches, contact, customer-of
        /// and home URL. It assigns one generated value to both Id and TenantId: "tenant::"
        /// followed by a new GUID's 36-character string. The licensing flags keep their defaults.
        /// </summary>
        public static TenantProjection CreateNew(ITenantProjection tenantProjection)
        {
            var t = ((TenantProjection)new Tenant()).SetBranches(tenantProjection.Branches)
                                    .SetCorporateContact(tenantProjection.CorporateContact)
                                    .SetCustomerOf(tenantProjection.CustomerOf)
                                    .SetCustomHomeUrl(tenantProjection.CustomHomeUrl);

            var id = "tenant::" + Guid.NewGuid().ToString();
            t.Id = id;
			t.TenantId = id;

            return t;
        }

        private TenantProjection SetBranches(string[] branches)
        {
            Branches = branches;
            return this;
        }

        private TenantProjection SetCorporateContact(Ignite.Contact corporateContact)
        {
            if (CorporateContact != corporateContact)
            {
                CorporateContact = corporateContact;
            }
            return this;
        }

        private TenantProjection SetCustomerOf(string[] tenantIds)
        {
            // Compares array references, not contents, so an equal but distinct array is still
            // assigned; passing null replaces the empty default.
            if(CustomerOf != tenantIds)
            {
                CustomerOf = tenantIds;
            }
            return this;
        }

        private TenantProjection SetCustomHomeUrl(string customHomeUrl)
        {
            if (CustomHomeUrl != customHomeUrl)
            {
                CustomHomeUrl = customHomeUrl;
            }
            return this;
        }
    }
}
