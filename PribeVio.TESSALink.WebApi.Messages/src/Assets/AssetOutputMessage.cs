/*
 * Asset response message that adds resolved references such as owner, location, manufacturer,
 * creator and tags, plus tenant data and computed display fields, to the shared asset fields, and
 * converts back into a model Asset. LocationFullName, ResolvedStatus and TagNames have no setters;
 * they are recomputed from other properties on every read and written to JSON under their own
 * keys. ToAsset creates an Asset from the tenant id and this message, then copies the reference,
 * status and visibility fields onto it.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Forms;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    public class AssetOutputMessage : AssetMessage<AssetOutputMessage>, IAssetOutputMessage
    {
        #region Properties

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("creator")]
        public IdNameValueObject Creator { get; set; }

        [JsonProperty("creatorId")]
        public string CreatorId { get; set; }

        [JsonProperty("customStatus")]
        public IdNameValueObject CustomStatus { get; set; }

        [JsonProperty("ecoCircle")]
        public IdNameValueObject EcoCircle { get; set; }

        [JsonProperty("hasPublicAccess")]
        public bool HasPublicAccess { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("isShownByEcoCircle")]
        public bool IsShownByEcoCircle { get; set; }

        [JsonProperty("lastCompletionStatus")]
        public FormStatus? LastCompletionStatus { get; set; }

        [JsonProperty("location")]
        public IdNameValueObject Location { get; set; }

        [JsonProperty("locationFullName")]
        public string LocationFullName
        {
            get
            {
                var res = string.Empty;

                // Parent and location names are joined with " / ", so a parent "Plant" and a
                // location "Hall 2" give "Plant / Hall 2". With only Location set the result is
                // just its name, and with no Location it is empty even when ParentLocation is set.
                if (this.ParentLocation != null && this.Location != null)
                {
                    res = this.ParentLocation.Name + " / " + this.Location.Name;
                }
                else if (this.Location != null)
                {
                    res = this.Location.Name;
                }

                return res;
            }
        }

        [JsonProperty("manufacturer")]
        public IdNameValueObject Manufacturer { get; set; }

        [JsonProperty("modifiedDate")]
        public DateTime? ModifiedDate { get; set; }

        [DataType(DataType.Date)]
        [JsonProperty("nextDueDate")]
        public DateTime? NextDueDate { get; set; }

        [JsonProperty("nextDueStatus")]
        public DueStatus? NextDueStatus { get; set; }

        [JsonProperty("owner")]
        public IdNameValueObject Owner { get; set; }

        [JsonProperty("parent")]
        public IdNameValueObject Parent { get; set; }

        [JsonProperty("parentLocation")]
        public IdNameValueObject ParentLocation { get; set; }

        [JsonProperty("resolvedStatus")]
        public CustomStatus ResolvedStatus
        {
            // Without a CustomStatus, the status is built from the CurrentStatus enum, using its
            // member name as the id and the value of GetEnumMemberAttrValue as the name. In both
            // branches CurrentStatus is passed as the underlying status, and a new CustomStatus
            // object is created on every read.
            get
            {
                //get status from the custom status relation; otherwise use the current status
                return this.CustomStatus == null ? TESSALink.Model.CustomStatuses.CustomStatus.CreateNew(this.CurrentStatus.ToString(), this.CurrentStatus.GetEnumMemberAttrValue(), this.CurrentStatus) : TESSALink.Model.CustomStatuses.CustomStatus.CreateNew(this.CustomStatus.Id, this.CustomStatus.Name, this.CurrentStatus);
            }

        }

        [JsonProperty("tagNames")]
        public string TagNames
        {
            get 
            {
                // Null or empty Tags give an empty string; otherwise the tag names are joined in
                // array order with ", ", so tags "A" and "B" give "A, B".
                return this.Tags == null || this.Tags.Length == 0 ? string.Empty : string.Join(", ", this.Tags.Select(n => n.Name));
            }
        }

        [JsonProperty("tags")]
        public TenantIdNameValueObject[] Tags { get; set; }

        [JsonProperty("tenantId")]
        public string TenantId { get; set; }

        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// CreatedBy, CreatorId, ModifiedDate, LastCompletionStatus and ParentLocation are not
        /// copied onto the model here.
        /// </summary>
        public Asset ToAsset()
        {
            var asset = Asset.CreateNew(TenantId, this);

            // The assignments below come after creation, so they overwrite whatever the factory
            // set for the same fields from this message.
            asset.Id = Id;
            asset.AssetTemplateId = AssetTemplateId;
            asset.Owner = Owner;
            asset.Location = Location;
            asset.Manufacturer = Manufacturer;
            asset.Creator = Creator;
            asset.Tags = Tags;
            asset.CurrentStatus = CurrentStatus;
            asset.StatusLog = StatusLog;
            asset.Parent = Parent;
            asset.EcoCircle = EcoCircle;
            asset.IsShownByEcoCircle = IsShownByEcoCircle;
            asset.HasPublicAccess = HasPublicAccess;
            asset.NextDueDate = NextDueDate;
            asset.NextDueStatus = NextDueStatus;
            asset.Schedules = Schedules;
            asset.CustomStatus = CustomStatus;
            // The tenant name is applied through SetTenantName rather than through a property
            // assignment.
            asset.SetTenantName(TenantName);

            return asset;
        }

        #endregion
    }
}
