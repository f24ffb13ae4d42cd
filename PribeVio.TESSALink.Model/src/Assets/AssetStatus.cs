using Newtonsoft.Json;
using System;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;

namespace PribeVio.TESSALink.Model.Assets
{
    /// <summary>
    /// Represents an asset status value object.
    /// </summary>
    public class AssetStatus : ValueObject
    {
        private string _customStatus;
        private DateTime? _date;
        private AssetStatusType? _status;
        private string _updatedBy;

        /// <summary>
        /// Gets or sets a custom name for the status.
        /// </summary>
        /// <value>
        /// The custom status.
        /// </value>
        [JsonProperty("customStatus")]
        public string CustomStatus
        {
            get { return this._customStatus; }
            set { this.SetProperty(ref this._customStatus, value); }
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
        /// Gets the resolved status.
        /// </summary>
        [JsonIgnore]
        public string ResolvedStatus
        {
            get
            {
                // A non-empty custom status takes precedence over the enum value.
                if (this.CustomStatus != null && this.CustomStatus.Length > 0)
                {
                    return this.CustomStatus;
                }

                // The cast requires Status to have a value; a null Status with no custom status
                // throws InvalidOperationException.
                return ((AssetStatusType)this.Status).GetEnumMemberAttrValue();
            }
        }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        [JsonProperty("assetStatus")]
        public AssetStatusType? Status
        {
            get { return this._status; }
            set { this.SetProperty(ref this._status, value); }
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
    }
}
