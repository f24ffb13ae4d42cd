using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.UserPreferences;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PribeVio.TESSALink.WebApi.Messages.Tenants
{
    /// <summary>
    /// Represents an input message used for creating and updating tenants.
    /// </summary>
    public abstract class TenantMessage<T> : Message<T>, ITenantMessage
        where T : Message<T>
    {
        /// <summary>
        /// Gets or sets the custom attributes for the tenant.
        /// </summary>
        [JsonProperty("attributes")]
        public string[] Attributes { get; set; }

        /// <summary>
        /// Gets or sets the IDs of the branches that the tenant resides.
        /// </summary>
        [JsonProperty("branches")]
        public string[] Branches { get; set; }

        /// <summary>
        /// Gets or sets an object that represents the name of the branches.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject[] BranchesValues { get; set; }

        /// <summary>
        /// Gets or sets a text for the complete address of the tenant.
        /// Format: Street Address Line 1, City, State/Province/Region, Country code
        /// </summary>
        [JsonIgnore]
        public string CompleteAddress { get; set; }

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
        [JsonIgnore]
        public IdNameValueObject[] CustomerOfValues { get; set; }

        /// <summary>
        /// Gets or sets the URL of the tenant home page.
        /// </summary>
        [JsonProperty("customHomeUrl")]
        public string CustomHomeUrl { get; set; }

        /// <summary>
        /// Gets or sets the user-defined status in TESSA Link.
        /// </summary>
        [JsonProperty("customStatuses")]
        public string[] CustomStatuses { get; set; }

        /// <summary>
        /// Gets or sets whether the tenant is a TESSA Cert Board cutomer or not.
        /// </summary>
        [JsonIgnore]
        public bool IsCertBoardCustomer { get; set; }

        /// <summary>
        /// Gets or sets whether the tenant is a TESSA Cert Book cutomer or not.
        /// </summary>
        [JsonIgnore]
        public bool IsCertBookCustomer { get; set; }

        /// <summary>
        /// Gets or sets whether the tenant is a TESSA Cert Map cutomer or not.
        /// </summary>
        [JsonIgnore]
        public bool IsCertMapCustomer { get; set; }

        /// <summary>
        /// Gets or sets whether the tenant is a TESSA Cert Net cutomer or not.
        /// </summary>
        [JsonProperty("isCertNetCustomer")]
        public bool IsCertNetCustomer { get; set; }

        /// <summary>
        /// Gets whether the tenant is a head office or not.
        /// </summary>
        [JsonIgnore]
        public bool IsHeadOffice => Branches != null && Branches.Any();

        /// <summary>
        /// Gets or sets whether the tenant has license in any module of TESSA Link or not.
        /// </summary>
        [JsonProperty("isLicensed")]
        public bool IsLicensed { get; set; }

        /// <summary>
        /// Gets or sets the IDs of the manufacturers the tenant represents.
        /// </summary>
        [JsonProperty("manufacturers")]
        public string[] Manufacturers { get; set; }

        /// <summary>
        /// Gets or sets the free-form text describing the tenant.
        /// </summary>
        [StringLength(250)]
        [JsonProperty("notes")]
        public string Notes { get; set; }

        /// <summary>
        /// Gets or sets the details of the reorder contacts for the company.
        /// </summary>
        [JsonProperty("reorderContacts")]
        public Contact[] ReorderContacts { get; set; }

        /// <summary>
        /// Gets or sets the tenant-wide preferences for nomenclature, email settings, date formats, user authentication, image size for uploaded photos, and calibration certificate templates.
        /// </summary>
        [JsonProperty("settings")]
        public TenantSettings Settings { get; set; }

        /// <summary>
        /// Gets or sets the IDs of the tags.
        /// </summary>
        [JsonProperty("tags")]
        public string[] Tags { get; set; }
    }
}
