/*
 * Abstract base for asset projection messages. The JSON-bound members carry plain values and ids:
 * owner, location, manufacturer, parent, eco circle and custom status ids, tag associations,
 * dates, coordinates and attachments. Resolved reference objects and computed values are marked
 * JsonIgnore, so this class neither reads them from JSON nor writes them out. DataAnnotations
 * attributes mark the required fields, the text length limits and the coordinate ranges. A
 * subclass can declare members with the same names to expose them under JSON keys.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tags;
using System;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    public abstract class AssetProjectionMessage<T> : Message<T>, IAssetProjectionMessage
    {
        #region Properties

        [JsonProperty("assetTemplateId")]
        public string AssetTemplateId { get; set; }

        [JsonIgnore]
        public AssetAttribute[] Attributes { get; set; }

        /// <summary>
        /// StringLength allows at most 100 characters; null passes, because only Required rejects
        /// null.
        /// </summary>
        [StringLength(100)]
        [JsonProperty("barcode")]
        public string Barcode { get; set; }

        [JsonIgnore]
        public ResultType CertCheckStatus { get; set; }

        /// <summary>
        /// The property name is singular, but it holds an array and binds to the plural key
        /// "chipIds".
        /// </summary>
        [JsonProperty("chipIds")]
        public string[] ChipId { get; set; }

        [JsonProperty("createdDate")]
        public DateTime? CreatedDate { get; set; }

        /// <summary>
        /// CreatedDate and CreationDate are separate values, each bound to its own JSON key.
        /// </summary>
        [JsonProperty("creationDate")]
        public DateTime? CreationDate { get; set; }

        [JsonIgnore]
        public DateTime? CreationDateWithoutTime
        {
            get
            {
                // Keeps the date part with the time set to midnight and the same DateTimeKind; a
                // null CreationDate stays null.
                return this.CreationDate?.Date;
            }
        }

        [JsonIgnore]
        public IdNameValueObject Creator { get; set; }

        [JsonIgnore]
        public string CreatorId { get; set; }

        [JsonProperty("currentStatus")]
        public AssetStatusType CurrentStatus { get; set; }

        [JsonIgnore]
        public IdNameValueObject CustomStatus { get; set; }

        [JsonProperty("customStatusId")]
        public string CustomStatusId { get; set; }

        [DataType(DataType.Date)]
        [JsonProperty("dateOfManufacture")]
        public DateTime? DateOfManufacture { get; set; }

        /// <summary>
        /// By default Required also rejects empty and whitespace-only strings, and the text may be
        /// at most 250 characters.
        /// </summary>
        [Required]
        [StringLength(250)]
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("diagram")]
        public Attachment Diagram { get; set; }

        [JsonIgnore]
        public IdNameValueObject EcoCircle { get; set; }

        [JsonProperty("ecoCircleId")]
        public string EcoCircleId { get; set; }
        
        [DataType(DataType.Date)]
        [JsonProperty("expiryDate")]
        public DateTime? ExpiryDate { get; set; }

        [JsonIgnore]
        public bool HasChipIds { get; set; }

        [JsonIgnore]
        public bool HasPublicAccess { get; set; }

        [JsonProperty("image")]
        public Attachment Image { get; set; }

        [DataType(DataType.Date)]
        [JsonProperty("inServiceDate")]
        public DateTime? InServiceDate { get; set; }

        [JsonProperty("isCertChecked")]
        public bool IsCertChecked { get; set; }

        [JsonIgnore]
        public bool IsCheckedOut { get; set; }

        [JsonIgnore]
        public bool IsShownByEcoCircle { get; set; }

        [JsonIgnore]
        public AssetCheckInOut LastCheckInOut { get; set; }

        [JsonIgnore]
        public FormStatus? LastCompletionStatus { get; set; }

        /// <summary>
        /// Range bounds are inclusive, and a null latitude passes because Range ignores null
        /// values.
        /// </summary>
        [Range(-90.0, 90.0)]
        [JsonProperty("latitude")]
        public double? Latitude { get; set; }

        [JsonIgnore]
        public IdNameValueObject Location { get; set; }

        [JsonIgnore]
        public string LocationFullName
        {
            get
            {
                // Uses the same join as the output messages: "parent / location" when both are
                // set, the location name alone, or an empty string when Location is null.
                var res = string.Empty;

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

        /// <summary>
        /// LocationId is required even though the resolved Location object is ignored for JSON.
        /// </summary>
        [Required]
        [JsonProperty("locationId")]
        public string LocationId { get; set; }

        [Range(-180.0, 180.0)]
        [JsonProperty("longitude")]
        public double? Longitude { get; set; }

        [JsonIgnore]
        public IdNameValueObject Manufacturer { get; set; }

        [JsonProperty("manufacturerId")]
        public string ManufacturerId { get; set; }

        [StringLength(75)]
        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }

        [JsonIgnore]
        public DateTime? NextDueDate { get; set; }

        [JsonIgnore]
        public DueStatus? NextDueStatus { get; set; }

        /// <summary>
        /// The number is required and may be at most 100 characters.
        /// </summary>
        [Required]
        [StringLength(100)]
        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonIgnore]
        public IdNameValueObject Owner { get; set; }

        [Required]
        [JsonProperty("ownerId")]
        public string OwnerId { get; set; }

        [JsonIgnore]
        public IdNameValueObject Parent { get; set; }

        [JsonProperty("parentContainerId")]
        public string ParentContainerId { get; set; }

        /// <summary>
        /// ParentId and ParentContainerId are separate ids, bound to separate keys.
        /// </summary>
        [JsonProperty("parentId")]
        public string ParentId { get; set; }

        [JsonIgnore]
        public IdNameValueObject ParentLocation { get; set; }

        [StringLength(100)]
        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }

        /// <summary>
        /// This is a settable property here, while the output subclass computes its own
        /// ResolvedStatus.
        /// </summary>
        [JsonIgnore]
        public CustomStatus ResolvedStatus { get; set; }

        [JsonIgnore]
        public AssetSchedule[] Schedules { get; set; }

        [StringLength(100)]
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Required rejects null but accepts an empty array, so an asset can be sent with no tags.
        /// </summary>
        [Required]
        [JsonProperty("tagIds")]
        public TagAssociation[] TagIds { get; set; }

        [JsonIgnore]
        public string TagNames { get; set; }

        [JsonIgnore]
        public TenantIdNameValueObject[] Tags { get; set; }

        [JsonProperty("thumbnail")]
        public string Thumbnail { get; set; }

        #endregion
    }
}
