/*
 * Models an eco circle as an aggregate. It holds a name, the owning tenant id, an array of asset
 * ids and an array of participant associations keyed by tenant id. The constructor is internal, so
 * code outside this assembly creates instances through the CreateNew factories. Instances then
 * change through Update or the Add and Remove methods, which rebuild the affected array and assign
 * it back through the property setter rather than editing it in place. A separate, JSON-ignored
 * array of name-carrying associations feeds the Participants text, and four value-object classes
 * describe the pieces.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PribeVio.TESSALink.Model.EcoCircles
{
    [SynchronizationMetadata]
    public class EcoCircle : DomainEntity, IEcoCircle, IAggregateRoot
    {
        private string[] _assetIds;
        private EcoCircleAsset[] _ecoCircleAssets;
        private string _name;
        private EcoCircleTenantIdAssociation[] _tenantAssociations;
        private string _tenantId;
        private EcoCircleTenantAssociation[] _tenantNameAssociations;

        internal EcoCircle() { }

        /// <summary>
        /// Derived from AssetIds and not serialized; a null array counts as 0 instead of throwing.
        /// </summary>
        [JsonIgnore]
        public int AssetCount
        {
            get
            {
                if (this.AssetIds == null)
                {
                    return 0;
                }

                return this.AssetIds.Length;
            }
        }

        /// <summary>
        /// Ids are stored as given; only AddAssetId removes duplicates, so an array set here or
        /// through CreateNew or Update may repeat an id, and AssetCount then counts it twice.
        /// </summary>
        [Required]
        [JsonProperty("assetIds")]
        public string[] AssetIds
        {
            get
            { return _assetIds; }
            set
            {
                SetProperty(ref _assetIds, value);
            }
        }

        /// <summary>
        /// DataAnnotations validation requires a name of at most 50 characters.
        /// </summary>
        [Required]
        [StringLength(50)]
        [JsonProperty("name")]
        public string Name
        {
            get
            { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        /// <summary>
        /// Built from TenantNameAssociations, not from the serialized TenantAssociations; tenants
        /// named A and B give "A, B", and a null or empty array gives an empty string.
        /// </summary>
        [JsonIgnore]
        public string Participants
        {
            get
            {
                if (this.TenantNameAssociations != null && this.TenantNameAssociations.Length > 0)
                {
                    return string.Join(", ", this.TenantNameAssociations.Select(n => n.Tenant.Name));
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Holds one entry per tenant id only when filled through AddTenantAssociation, which
        /// refuses duplicates; arrays assigned here directly are not checked.
        /// </summary>
        [Required]
        [JsonProperty("tenantAssociations")]
        public EcoCircleTenantIdAssociation[] TenantAssociations
        {
            get
            { return _tenantAssociations; }
            set
            {
                this.SetProperty(ref _tenantAssociations, value);
            }
        }

        /// <summary>
        /// Update leaves this unchanged, so only CreateNew and this setter assign the owner.
        /// </summary>
        [Required]
        [ReferencedDomainEntity(typeof(Tenant))]
        [JsonProperty("tenantId")]
        public string TenantId
        {
            get
            { return _tenantId; }
            set
            {
                SetProperty(ref _tenantId, value);
            }
        }

        /// <summary>
        /// Not serialized, and nothing in this class fills it, so it must be set before
        /// Participants returns any names.
        /// </summary>
        [JsonIgnore]
        public EcoCircleTenantAssociation[] TenantNameAssociations
        {
            get
            { return _tenantNameAssociations; }
            set
            {
                SetProperty(ref _tenantNameAssociations, value);
            }
        }

        /// <summary>
        /// Each step returns the same fresh instance, so the chain yields it with all four values
        /// set; the arrays are passed on without checks or de-duplication.
        /// </summary>
        public static EcoCircle CreateNew(string tenantId, string name, EcoCircleTenantIdAssociation[] tenantAssociations, string[] assetIds)
        {
            return new EcoCircle().SetName(name)
                                  .SetTenant(tenantId)
                                  .SetTenantAssociations(tenantAssociations)
                                  .SetAssetIds(assetIds);
        }

        /// <summary>
        /// Copies name, associations and asset ids from the source, but the owner comes from
        /// tenantId, not from the source.
        /// </summary>
        public static EcoCircle CreateNew(string tenantId, IEcoCircle ecocircle)
        {
            return EcoCircle.CreateNew(tenantId, ecocircle.Name, ecocircle.TenantAssociations, ecocircle.AssetIds);
        }

        /// <summary>
        /// Add Asset Id to the eco circles asset collection
        /// </summary>
        public EcoCircle AddAssetId(string assetId)
        {
            if (this.AssetIds == null)
            {
                this.AssetIds = new string[] { };
            }

            var assetList = this.AssetIds.ToList();
            assetList.Add(assetId);
            // Distinct drops the new id if it is already present and also collapses repeats
            // already in the array, so ["a","b","a"] plus "c" holds a, b and c once each.
            this.AssetIds = assetList.Distinct().ToArray();
            return this;
        }

        /// <summary>
        /// Adds a valid tenant association to an eco circle
        /// </summary>
        public EcoCircle AddTenantAssociation(EcoCircleTenantIdAssociation ecocircleTenantAssociation)
        {
            if (this.TenantAssociations == null)
            {
                this.TenantAssociations = new EcoCircleTenantIdAssociation[] { };
            }

            var tenantList = this.TenantAssociations.ToList();
            // Matching is on TenantId only, so a second entry for the same tenant with different
            // share settings still throws a TESSALinkException, and the array stays unchanged.
            if (tenantList.Any(x => x.TenantId == ecocircleTenantAssociation.TenantId))
            {
                throw new TESSALinkException("Tenant " + ecocircleTenantAssociation.TenantId + " is already associated in this EcoCircle");
            }
            // New entries go at the end, after the earlier ones.
            tenantList.Add(ecocircleTenantAssociation);
            this.TenantAssociations = tenantList.ToArray();
            return this;
        }

        /// <summary>
        /// Remove Asset Id from the eco circles asset collection
        /// </summary>
        public EcoCircle RemoveAssetId(string assetId)
        {
            // A null asset list becomes an empty array even when there is nothing to remove.
            if (this.AssetIds == null)
            {
                this.AssetIds = new string[] { };
            }

            var assetList = this.AssetIds.ToList();
            if (assetList.Any(x => x == assetId))
            {
                // List.Remove drops only the first match, so an id stored twice leaves one copy;
                // when the id is absent, the array is not reassigned.
                assetList.Remove(assetId);

                this.AssetIds = assetList.ToArray();
            }
            return this;
        }

        /// <summary>
        /// Removes a tenant association from the eco circle tenant collection
        /// </summary>
        public EcoCircle RemoveTenantAssociation(EcoCircleTenantIdAssociation ecocircleTenantAssociation)
        {
            // The null list is replaced before the check below throws, so even a failed call
            // leaves TenantAssociations non-null.
            if (this.TenantAssociations == null)
            {
                this.TenantAssociations = new EcoCircleTenantIdAssociation[] { };
            }

            var tenantList = this.TenantAssociations.ToList();
            // Both the presence check and the removal below match on TenantId, so the share
            // settings of the argument do not matter.
            if (!tenantList.Any(x => x.TenantId == ecocircleTenantAssociation.TenantId))
            {
                throw new TESSALinkException("Tenant " + ecocircleTenantAssociation.TenantId + " is not associated in this EcoCircle");
            }
            // RemoveAll drops every entry with that tenant id, including repeats assigned directly
            // through the property.
            tenantList.RemoveAll(x => x.TenantId == ecocircleTenantAssociation.TenantId);
            this.TenantAssociations = tenantList.ToArray();
            return this;
        }

        /// <summary>
        /// Replaces name, associations and asset ids wholesale; TenantId and TenantNameAssociations
        /// keep their values, and the arrays skip the duplicate checks of the Add methods.
        /// </summary>
        public EcoCircle Update(IEcoCircle ecocircle)
        {
            if (ecocircle == null)
            {
                // The exception message is only the parameter name.
                throw new TESSALinkException("ecocircle");
            }

            return SetName(ecocircle.Name).SetTenantAssociations(ecocircle.TenantAssociations)
                                          .SetAssetIds(ecocircle.AssetIds);
        }

        /// <summary>
        /// The private setters return this so that CreateNew and Update can chain them; they add
        /// nothing beyond the public property setters.
        /// </summary>
        private EcoCircle SetAssetIds(string[] assetIds)
        {
            AssetIds = assetIds;
            return this;
        }

        private EcoCircle SetName(string name)
        {
            Name = name;
            return this;
        }

        private EcoCircle SetTenant(string tenantId)
        {
            TenantId = tenantId;
            return this;
        }

        private EcoCircle SetTenantAssociations(EcoCircleTenantIdAssociation[] tenantAssociations)
        {
            TenantAssociations = tenantAssociations;
            return this;
        }
    }

    /// <summary>
    /// A flattened snapshot of an asset: owner and location keep only their names, while the id,
    /// numbers, tags and tenant id are carried across.
    /// </summary>
    public class EcoCircleAsset : ValueObject
    {
        public EcoCircleAsset() { }
        /// <summary>
        /// The asset's Owner and Location must be non-null, because their Name is read directly.
        /// </summary>
        public EcoCircleAsset(PribeVio.TESSALink.Model.Assets.Asset asset)
        {
            this.Id = asset.Id;
            this.Number = asset.Number;
            this.SerialNumber = asset.SerialNumber;
            this.Tags = asset.Tags;
            this.Owner = asset.Owner.Name;
            this.Location = asset.Location.Name;
            this.PartNumber = asset.PartNumber;
            this.ModelNumber = asset.ModelNumber;
            this.TenantId = asset.TenantId;
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }

        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("tags")]
        public TenantIdNameValueObject[] Tags { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
    }

    /// <summary>
    /// A tenant summary whose name and address come from the tenant's corporate contact.
    /// </summary>
    public class EcoCircleTenant : ValueObject
    {
        public EcoCircleTenant() { }
        public EcoCircleTenant(ITenant tenant)
        {
            // A null tenant leaves every property null instead of throwing.
            if (tenant != null)
            {
                // The tenant must derive from DomainEntity, or this direct cast throws
                // InvalidCastException.
                this.Id = ((DomainEntity)tenant).Id;
                this.Address = tenant.CorporateContact.Address;
                this.Name = tenant.CorporateContact.Name;
            }
        }

        [JsonProperty("address")]
        public Address Address { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// The serialized shape of a participant: a tenant id plus share settings; TenantId is the key
    /// that EcoCircle's Add and Remove methods match on.
    /// </summary>
    public class EcoCircleTenantIdAssociation : ValueObject
    {
        private ShareSettings _shareSettings;
        private string _tenantId;

        [JsonProperty("shareSettings")]
        public ShareSettings ShareSettings
        {
            get
            { return _shareSettings; }
            set
            {
                SetProperty(ref _shareSettings, value);
            }
        }

        [SearchableProperty]
        [JsonProperty("tenantId")]
        public string TenantId
        {
            get
            { return _tenantId; }
            set
            {
                SetProperty(ref _tenantId, value);
            }
        }
    }

    /// <summary>
    /// The display shape of a participant, embedding the tenant summary instead of its id;
    /// Participants reads Tenant.Name from each entry, so Tenant must be set.
    /// </summary>
    public class EcoCircleTenantAssociation : ValueObject
    {
        private ShareSettings _shareSettings;
        private EcoCircleTenant _tenant;

        [JsonProperty("shareSettings")]
        public ShareSettings ShareSettings
        {
            get
            { return _shareSettings; }
            set
            {
                SetProperty(ref _shareSettings, value);
            }
        }

        [JsonProperty("tenant")]
        public EcoCircleTenant Tenant
        {
            get
            { return _tenant; }
            set
            {
                SetProperty(ref _tenant, value);
            }
        }
    }
}
