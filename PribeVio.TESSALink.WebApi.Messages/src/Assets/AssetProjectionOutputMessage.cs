/*
 * Output projection that exposes under JSON keys the resolved references and computed fields that
 * the base class keeps out of JSON, and converts itself into a model AssetProjection. Its
 * properties share names with JsonIgnore members of the base and hide them, so code that works
 * through this type reads and writes these declarations. ToAssetProjection builds a new asset from
 * the plain id and value fields with empty attachments, attributes, schedules and status log. It
 * then copies the resolved references over that asset.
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
    public class AssetProjectionOutputMessage : AssetProjectionMessage<AssetProjectionOutputMessage>, IAssetProjectionOutputMessage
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

        /// <summary>
        /// HasChipIds is only carried through to the output; nothing here derives it from ChipId.
        /// </summary>
        [JsonProperty("hasChipIds")]
        public bool HasChipIds { get; set; }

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

                // Both names give "parent / location", only a Location gives its name, and a
                // missing Location gives an empty string whatever ParentLocation holds.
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
            // With no CustomStatus, the id is the CurrentStatus member name and the name is the
            // value of GetEnumMemberAttrValue; otherwise the custom status id and name are used.
            // CurrentStatus is passed along in both cases.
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
                // Null or empty Tags give an empty string; tags "A" and "B" give "A, B".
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
        /// LastCompletionStatus, ModifiedDate, CreatedBy, CreatorId, HasChipIds and ParentLocation
        /// are not copied onto the result.
        /// </summary>
        public AssetProjection ToAssetProjection()
        {
            // Attachments, attributes, schedules and status log are passed as new empty arrays,
            // not null, and the positional arguments must stay in the order the factory expects.
            var res = Asset.CreateNew(TenantId, AssetTemplateId, new Attachment[0], new AssetAttribute[0], Barcode,
                TagIds, ChipId, DateOfManufacture, Description, Diagram, ExpiryDate,
                Latitude, Longitude, Image, InServiceDate, LocationId, ManufacturerId,
                ModelNumber, Number, OwnerId, ParentContainerId, ParentId, PartNumber,
                SerialNumber, new AssetSchedule[0], new AssetStatus[0], Thumbnail, EcoCircleId, CurrentStatus, CustomStatusId);
            
            // These assignments run after creation, so they override anything the factory derived;
            // AssetTemplateId and CurrentStatus are passed to the factory and then set again.
            res.Id = Id;
            res.AssetTemplateId = AssetTemplateId;
            res.Owner = Owner;
            res.Location = Location;
            res.Manufacturer = Manufacturer;
            res.Creator = Creator;
            res.Tags = Tags;
            res.CurrentStatus = CurrentStatus;
            res.Parent = Parent;
            res.EcoCircle = EcoCircle;
            res.IsShownByEcoCircle = IsShownByEcoCircle;
            res.HasPublicAccess = HasPublicAccess;
            res.NextDueDate = NextDueDate;
            res.NextDueStatus = NextDueStatus;
            // This replaces the empty schedules array given to the factory with this message's
            // Schedules, which may be null.
            res.Schedules = Schedules;
            res.CustomStatus = CustomStatus;
            res.SetTenantName(TenantName);
            // CreationDate is not a factory argument, so it has to be copied here.
            res.CreationDate = CreationDate;

            return res;
        }

        #endregion
    }
}
