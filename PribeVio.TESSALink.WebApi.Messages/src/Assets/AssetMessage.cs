/*
 * Defines the shared base for asset messages: one abstract generic type that carries the fields
 * every asset payload has. Newtonsoft.Json maps each property to a camelCase JSON key.
 * DataAnnotations attributes limit lengths, require fields and bound coordinates. Two computed
 * getters, CreationDateWithoutTime and LocationFullName, build display values from other
 * properties. Many JSON-carried ids sit beside an ignored IdNameValueObject with the same stem,
 * such as OwnerId and Owner.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tags;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    /// <summary>
    /// Shared asset fields. JsonIgnore members are server-side display or state data, never read
    /// from or written to JSON. Required rules cover description, locationId, number, ownerId and
    /// tagIds.
    /// </summary>
    public abstract class AssetMessage<T> : Message<T>, IAssetMessage
        where T : IAssetMessage
    {
        [JsonProperty("assetTemplateId")]
        public string AssetTemplateId { get; set; }

        [JsonProperty("attachments")]
        public Attachment[] Attachments { get; set; }

        [JsonProperty("attributes")]
        public AssetAttribute[] Attributes { get; set; }

        /// <summary>
        /// StringLength caps the value at 100 characters; a null barcode passes, because
        /// StringLength only checks non-null strings.
        /// </summary>
        [StringLength(100)]
        [JsonProperty("barcode")]
        public string Barcode { get; set; }
        
        /// <summary>
        /// Set on its own; this class never derives it from the ChipId array.
        /// </summary>
        [JsonIgnore]
        public bool HasChipIds { get; set; }

        /// <summary>
        /// Plural JSON name "chipIds" on a singular property name; clients must send the plural
        /// key.
        /// </summary>
        [JsonProperty("chipIds")]
        public string[] ChipId { get; set; }

        /// <summary>
        /// CreatedDate and CreationDate are separate JSON fields; only CreationDate feeds
        /// CreationDateWithoutTime.
        /// </summary>
        [JsonProperty("createdDate")]
        public DateTime? CreatedDate { get; set; }

        [JsonProperty("creationDate")]
        public DateTime? CreationDate { get; set; }

        [JsonIgnore]
        public DateTime? CreationDateWithoutTime
        {
            get
            {
                // The null check returns null instead of reading Value on an empty nullable; Date
                // keeps the day and zeroes the time, so 14:35 becomes 00:00 on the same day.
                return CreationDate == null ? null : (DateTime?)CreationDate.Value.Date;
            }
        }

        /// <summary>
        /// The namespace-qualified name selects the ResultType from the CertCheck model.
        /// </summary>
        [JsonIgnore]
        public Model.CertCheck.ResultType CertCheckStatus { get; set; }

        [JsonIgnore]
        public IdNameValueObject Creator { get; set; }

        [JsonIgnore]
        public string CreatorId { get; set; }

        /// <summary>
        /// The enum is non-nullable, so if the JSON leaves out currentStatus it keeps the enum's
        /// default value.
        /// </summary>
        [JsonProperty("currentStatus")]
        public AssetStatusType CurrentStatus { get; set; }

        /// <summary>
        /// Display form of CustomStatusId; only the id travels in JSON.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject CustomStatus { get; set; }

        [JsonProperty("customStatusId")]
        public string CustomStatusId { get; set; }

        /// <summary>
        /// DataType(Date) is a formatting hint only; it does not validate the value or strip a time
        /// part.
        /// </summary>
        [JsonProperty("dateOfManufacture")]
        [DataType(DataType.Date)]
        public DateTime? DateOfManufacture { get; set; }

        /// <summary>
        /// Required rejects null, empty and whitespace-only strings by default; StringLength then
        /// caps the value at 250 characters.
        /// </summary>
        [Required, StringLength(250)]
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("diagram")]
        public Attachment Diagram { get; set; }

        [JsonIgnore]
        public IdNameValueObject EcoCircle { get; set; }

        [JsonProperty("ecoCircleId")]
        public string EcoCircleId { get; set; }

        [JsonProperty("expiryDate")]
        [DataType(DataType.Date)]
        public DateTime? ExpiryDate { get; set; }

        [JsonIgnore]
        public bool HasPublicAccess { get; set; }

        [JsonProperty("image")]
        public Attachment Image { get; set; }

        [JsonProperty("inServiceDate")]
        [DataType(DataType.Date)]
        public DateTime? InServiceDate { get; set; }

        /// <summary>
        /// Travels in JSON, unlike the ignored CertCheckStatus result.
        /// </summary>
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
        /// Range rejects values outside -90 to 90 degrees; null passes because Range skips null.
        /// </summary>
        [JsonProperty("latitude")]
        [Range(-90.0, 90.0)]
        public double? Latitude { get; set; }

        [JsonIgnore]
        public IdNameValueObject Location { get; set; }

        [JsonIgnore]
        public string LocationFullName
        {
            get
            {
                // Starts empty, so a ParentLocation with no Location still yields an empty string.
                string fullName = String.Empty;

                if (ParentLocation != null && Location != null)
                {
                    // For parent "Plant" and location "Bay 2" this yields "Plant / Bay 2".
                    fullName = ParentLocation.Name + " / " + Location.Name;
                }
                else if (Location != null)
                {
                    // Location's Name is returned as it stands, so a null Name makes the result
                    // null.
                    fullName = Location.Name;
                }

                return fullName;
            }
        }

        [Required]
        [JsonProperty("locationId")]
        public string LocationId { get; set; }

        /// <summary>
        /// Range rejects values outside -180 to 180 degrees; null passes.
        /// </summary>
        [JsonProperty("longitude"), Range(-180.0, 180.0)]
        public double? Longitude { get; set; }

        [JsonIgnore]
        public IdNameValueObject Manufacturer { get; set; }

        [JsonProperty("manufacturerId")]
        public string ManufacturerId { get; set; }

        /// <summary>
        /// ModelNumber has a tighter cap of 75 characters than the other identifiers, which allow
        /// 100.
        /// </summary>
        [StringLength(75)]
        [JsonProperty("modelNumber")]
        public string ModelNumber { get; set; }

        /// <summary>
        /// NextDueDate and NextDueStatus are not read from JSON; other code on the server fills
        /// them.
        /// </summary>
        [JsonIgnore]
        public DateTime? NextDueDate { get; set; }
        
        [JsonIgnore]
        public DueStatus? NextDueStatus { get; set; }

        [Required, StringLength(100)]
        [JsonProperty("number")]
        public string Number { get; set; }

        [JsonIgnore]
        public IdNameValueObject Owner { get; set; }
        
        [Required]
        [JsonProperty("ownerId")]
        public string OwnerId { get; set; }
        
        [JsonIgnore]
        public IdNameValueObject Parent { get; set; }

        /// <summary>
        /// ParentContainerId and ParentId are separate JSON keys; neither one fills the ignored
        /// Parent object.
        /// </summary>
        [JsonProperty("parentContainerId")]
        public string ParentContainerId { get; set; }

        [JsonProperty("parentId")]
        public string ParentId { get; set; }

        /// <summary>
        /// Read by LocationFullName as the first part of the joined name.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject ParentLocation { get; set; }
        
        [StringLength(100)]
        [JsonProperty("partNumber")]
        public string PartNumber { get; set; }

        /// <summary>
        /// Get-only with no initializer, so it always returns null unless a derived type overrides
        /// it.
        /// </summary>
        [JsonIgnore]
        public CustomStatus ResolvedStatus { get; }

        [JsonProperty("schedules")]
        public AssetSchedule[] Schedules { get; set; }

        [StringLength(100)]
        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("statusLog")]
        public AssetStatus[] StatusLog { get; set; }
       
        /// <summary>
        /// For an array, Required only rejects null, so an empty tagIds array passes validation.
        /// </summary>
        [JsonProperty("tagIds")]
        [Required]
        public TagAssociation[] TagIds { get; set; }

        /// <summary>
        /// A flat string set on its own; this class does not build it from Tags.
        /// </summary>
        [JsonIgnore]
        public string TagNames { get; set; }

        /// <summary>
        /// Uses TenantIdNameValueObject, unlike the IdNameValueObject tags on template messages.
        /// </summary>
        [JsonIgnore]
        public TenantIdNameValueObject[] Tags { get; set; }

        /// <summary>
        /// A plain string, unlike Image, which is an Attachment.
        /// </summary>
        [JsonProperty("thumbnail")]
        public string Thumbnail { get; set; }
    }
}
