using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.AssetLocationHistories
{
    /// <summary>
    /// Represents an asset movement.
    /// </summary>
    /// <seealso cref="PribeVio.Ignite.DomainEntity" />
    /// <seealso cref="PribeVio.TESSALink.Model.AssetLocationHistories.IAssetLocationHistory" />
    public class AssetLocationHistory : DomainEntity, IAssetLocationHistory
    {
        /// <summary>
        /// Backing fields for an immutable-looking record that is still settable through the fluent
        /// setters.
        /// </summary>
        private string _assetId;
        private DateTime? _date;
        private string _locationName;
        private string _ownerName;
        private string _tenantId;
        private string _updatedBy;

        #region Properties

        /// <summary>
        /// Gets or sets the asset identifier.
        /// </summary>
        /// <value>
        /// The asset identifier.
        /// </value>
        [JsonProperty("assetId")]
        public string AssetId
        {
            get { return this._assetId; }
            set { this.SetProperty(ref this._assetId, value); }
        }

        /// <summary>
        /// Gets or sets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        [JsonProperty("date")]
        public DateTime? Date
        {
            get { return this._date; }
            set { this.SetProperty(ref this._date, value); }
        }

        /// <summary>
        /// Gets or sets the location name.
        /// </summary>
        /// <value>
        /// The location name.
        /// </value>
        [JsonProperty("locationName")]
        public string LocationName
        {
            get { return this._locationName; }
            set { this.SetProperty(ref this._locationName, value); }
        }

        /// <summary>
        /// Gets or sets the owner name.
        /// </summary>
        /// <value>
        /// The owner.
        /// </value>
        [JsonProperty("ownerName")]
        public string OwnerName
        {
            get { return this._ownerName; }
            set { this.SetProperty(ref this._ownerName, value); }
        }

        /// <summary>
        /// Gets or sets the tenant identifier.
        /// </summary>
        /// <value>
        /// The tenant identifier.
        /// </value>
        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        public string TenantId
        {
            get { return this._tenantId; }
            set { this.SetProperty(ref this._tenantId, value); }
        }

        /// <summary>
        /// Gets or sets the updated by.
        /// </summary>
        /// <value>
        /// The updated by.
        /// </value>
        [JsonProperty("updatedBy")]
        public string UpdatedBy
        {
            get { return this._updatedBy; }
            set { this.SetProperty(ref this._updatedBy, value); }
        }

        #endregion

        #region Factory Methods 

        /// <summary>
        /// Creates asset movement entity.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="assetId">The asset identifier.</param>
        /// <param name="date">The date.</param>
        /// <param name="locationName">Name of the location.</param>
        /// <param name="ownerName">The owner.</param>
        /// <param name="updatedBy">The updated by.</param>
        /// <returns>
        /// The asset movement entity.
        /// </returns>
        public static AssetLocationHistory CreateNew(string tenantId, string assetId, DateTime? date, string locationName, string ownerName, string updatedBy)
        {
            // Values are applied through the fluent setters, so each raises the same change
            // notification as direct assignment; no id is generated here.
            return new AssetLocationHistory()
                .SetTenantId(tenantId)
                .SetAssetId(assetId)
                .SetDate(date)
                .SetLocationName(locationName)
                .SetOwnerName(ownerName)
                .SetUpdatedBy(updatedBy);
        }

        /// <summary>
        /// Creates the asset movement entity from generic object.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="assetLocationHistory">The asset movement.</param>
        /// <returns>
        /// The asset movement entity.
        /// </returns>
        public static AssetLocationHistory CreateNew(string tenantId, IAssetLocationHistory assetLocationHistory)
        {
            // A null assetLocationHistory throws NullReferenceException here, since no check
            // precedes the member access.
            return CreateNew(tenantId, assetLocationHistory.AssetId, assetLocationHistory.Date, assetLocationHistory.LocationName, assetLocationHistory.OwnerName, assetLocationHistory.UpdatedBy);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each setter returns this so calls can be chained as in CreateNew.
        /// </summary>
        public AssetLocationHistory SetAssetId(string assetId)
        {
            this.AssetId = assetId;

            return this;
        }

        public AssetLocationHistory SetDate(DateTime? date)
        {
            this.Date = date;

            return this;
        }

        public AssetLocationHistory SetLocationName(string locationName)
        {
            this.LocationName = locationName;

            return this;
        }

        public AssetLocationHistory SetOwnerName(string ownerName)
        {
            this.OwnerName = ownerName;

            return this;
        }

        public AssetLocationHistory SetTenantId(string tenantId)
        {
            this.TenantId = tenantId;

            return this;
        }

        public AssetLocationHistory SetUpdatedBy(string updatedBy)
        {
            this.UpdatedBy = updatedBy;

            return this;
        }

        #endregion
    }
}
