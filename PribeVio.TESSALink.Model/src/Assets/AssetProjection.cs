using Newtonsoft.Json;

using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;

using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;

using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;

namespace PribeVio.TESSALink.Model.Assets
{
    public class AssetProjection : DomainEntity, IAssetProjection, IAggregateRoot
    {
        private string _assetTemplateId;
        private AssetAttribute[] _attributes;
        private string _barcode;
        private string[] _chipId;
        private DateTime? _creationDate;
        private IdNameValueObject _creator;
        private string _creatorId;
        private AssetStatusType _currentStatus;
        private IdNameValueObject _customStatus;
        private string _customStatusId;
        private DateTime? _dateOfManufacture;
        private string _description;
        private Attachment _diagram;
        private IdNameValueObject _ecoCircle;
        private string _ecoCircleId;
        private DateTime? _expiryDate;
        private bool _hasPublicAccess;
        private Attachment _image;
        private byte[] _imageBytes;
        private DateTime? _inServiceDate;
        private bool _isCertChecked;
        private bool _isCheckedOut;
        private bool _isShownByEcoCircle;
        private AssetCheckInOut _lastCheckInOut;
        private FormStatus? _lastCompletionStatus;
        private double? _latitude;
        private IdNameValueObject _location;
        private string _locationId;
        private double? _longitude;
        private IdNameValueObject _manufacturer;
        private string _manufacturerId;
        private string _modelNumber;
        private DateTime? _nextDueDate;
        private DueStatus? _nextDueStatus;
        private string _number;
        private IdNameValueObject _owner;
        private string _ownerId;
        private IdNameValueObject _parent;
        private string _parentContainerId;
        private string _parentId;
        private IdNameValueObject _parentLocation;
        private string _partNumber;
        private CustomStatus _resolvedStatus;
        private AssetSchedule[] _schedules;
        private string _serialNumber;
        private TagAssociation[] _tagIds;
        private TenantIdNameValueObject[] _tags;
        private string _tenantId;
        private string _thumbnail;

        internal AssetProjection()
        {
            // The collections start empty, so Tags, which has no null fallback in its getter, can
            // be read by AddTag and TagNames straight after construction. Assigning null to Tags
            // later would make AddTag throw.
            Schedules = new AssetSchedule[0];
            Tags = new TenantIdNameValueObject[0];
            this.ChipId = new string[0];
        }

        [JsonProperty("assetTemplateId")]
        public string AssetTemplateId
        {
            get => _assetTemplateId;
            set => SetProperty(ref _assetTemplateId, value, nameof(AssetTemplateId));
        }

        /// <summary>
        /// Gets or sets the assets attributes.
        /// </summary>
        /// <value>
        /// The attributes.
        /// </value>
        /// <remarks>
        /// Not mapped for storage.
        /// </remarks>
        [ProjectionIgnore]
        [JsonProperty("attributes")]
        public AssetAttribute[] Attributes
        {
            // A null array is exposed as a new empty array on each read. Mutating the returned
            // empty array therefore never reaches the field.
            get => _attributes ?? new AssetAttribute[0];
            set => SetProperty(ref _attributes, value, nameof(Attributes));
        }

        /// <summary>
        /// Gets or sets the asset barcode number.
        /// </summary>
        /// <value>
        /// The barcode.
        /// </value>
        [StringLength(100)]
        [JsonProperty("barcode")]
        public string Barcode
        {
            get => _barcode;
            set => SetProperty(ref _barcode, value, nameof(Barcode));
        }

        /// <summary>
        /// Gets the cert check status for the asset.
        /// </summary>
        /// <value>
        /// The cert check status.
        /// </value>
        [JsonIgnore]
        public ResultType CertCheckStatus
        {
            get
            {
                // The checks return NotCertified on the first failure. An asset is Certified only
                // when it is Active, no schedule is Overdue, LastCompletionStatus has a value, and
                // no schedule's last completion status is Fail. An asset with no schedules passes
                // both schedule checks and depends only on its status and LastCompletionStatus.
                if (CurrentStatus != AssetStatusType.Active)
                {
                    return ResultType.NotCertified;
                }

                if (Schedules.Any(x => x.DueStatus == DueStatus.Overdue))
                {
                    return ResultType.NotCertified;
                }

                // Only the presence of a value is tested here. An asset-level LastCompletionStatus
                // of Fail still passes this check; failures are caught only from the schedules.
                if (!LastCompletionStatus.HasValue)
                {
                    return ResultType.NotCertified;
                }

                if (Schedules.Any(n => n.LastCompletionStatus is { } && n.LastCompletionStatus == FormStatus.Fail))
                {
                    return ResultType.NotCertified;
                }

                return ResultType.Certified;
            }
        }

        /// <summary>
        /// Gets or sets the chip ids.
        /// </summary>
        /// <value>
        /// The chip ids.
        /// </value>
        [JsonProperty("chipId")]
        public string[] ChipId
        {
            // A null field reads as empty, so the null tests in ChipIdAsString and HasChipIds can
            // never be true through this getter.
            get => _chipId ?? new string[0];
            set
            {
                SetProperty(ref _chipId, value, nameof(ChipId));
                // ChipIdAsString is derived from ChipId, so a separate notice is raised for it.
                // This happens even when SetProperty found no change.
                OnPropertyChanged(nameof(ChipIdAsString));
            }
        }

        /// <summary>
        /// Gets the chip identifier as string.
        /// </summary>
        /// <value>
        /// The chip identifier as string.
        /// </value>
        [JsonIgnore]
        public string ChipIdAsString
        {
            // The chip ids are joined with ", ". For example, {"A1","B2"} gives "A1, B2", and an
            // empty array gives an empty string.
            get => ChipId == null || !ChipId.Any() ? string.Empty : string.Join(", ", ChipId);
        }

        /// <summary>
        /// Gets or sets the creation date.
        /// </summary>
        /// <value>
        /// The creation date.
        /// </value>
        [JsonProperty("creationDate")]
        public DateTime? CreationDate
        {
            get => _creationDate;
            set => SetProperty(ref _creationDate, value, nameof(CreationDate));
        }

        /// <summary>
        /// Gets the creation date without time.
        /// </summary>
        /// <value>
        /// The creation date without time.
        /// </value>
        [JsonIgnore]
        public DateTime? CreationDateWithoutTime
        {
            // Null stays null. Otherwise the time part is dropped while Kind is kept, so
            // 2020-05-01 14:30 becomes 2020-05-01 00:00.
            get => CreationDate == null ? CreationDate : CreationDate.Value.Date;
        }

        /// <summary>
        /// Gets or sets the data collector info.
        /// </summary>
        /// <value>
        /// The creator.
        /// </value>
        /// <remarks>
        /// Not mapped for storage, the creatorId is mapped.
        /// </remarks>
        [JsonIgnore]
        public IdNameValueObject Creator
        {
            get => _creator;
            set => SetProperty(ref _creator, value, nameof(Creator));
        }

        /// <summary>
        /// Gets or sets the data submitter identifier.
        /// </summary>
        /// <value>
        /// The data collector identifier.
        /// </value>
        [Required]
        [JsonProperty("creatorId")]
        public string CreatorId
        {
            get => _creatorId;
            set => SetProperty(ref _creatorId, value, nameof(CreatorId));
        }

        /// <summary>
        /// Gets or sets the current status.
        /// </summary>
        /// <value>
        /// The current status.
        /// </value>
        [JsonProperty("currentStatus")]
        public AssetStatusType CurrentStatus
        {
            get => _currentStatus;
            set => SetProperty(ref _currentStatus, value, nameof(CurrentStatus));
        }

        /// <summary>
        /// Gets or sets the custom status.
        /// </summary>
        /// <value>
        /// The custom status.
        /// </value>
        /// <remarks>
        /// Not mapped with storage, customStatusId is mapped. Will be null if customStatusId is null.
        /// </remarks>
        [JsonIgnore]
        public IdNameValueObject CustomStatus
        {
            get => _customStatus;
            set
            {
                SetProperty(ref _customStatus, value, nameof(CustomStatus));
                // CustomStatusId is kept in step with the assigned object, and a null object
                // clears the id. The reverse is not done: setting CustomStatusId alone leaves
                // CustomStatus unchanged.
                CustomStatusId = value?.Id;
            }
        }

        /// <summary>
        /// Gets or sets the custom status identifier.
        /// </summary>
        /// <value>
        /// The custom status identifier.
        /// </value>
        [JsonProperty("customStatusId")]
        public string CustomStatusId
        {
            get => _customStatusId;
            set => SetProperty(ref _customStatusId, value, nameof(CustomStatusId));
        }

        /// <summary>
        /// Gets or sets the date of manufacture.
        /// </summary>
        /// <value>
        /// The date of manufacture.
        /// </value>
        [JsonProperty("dateOfManufacture")]
        public DateTime? DateOfManufacture
        {
            get => _dateOfManufacture;
            set => SetProperty(ref _dateOfManufacture, value, nameof(DateOfManufacture));
        }

        /// <summary>
        /// Gets or sets the asset description.
        /// </summary>
        /// <value>
        /// The description.
        /// </value>
        [Required]
        [StringLength(250)]
        [JsonProperty("description")]
        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value, nameof(Description));
        }

        [JsonProperty("diagram")]
        public Attachment Diagram
        {
            get => _diagram;
            set => SetProperty(ref _diagram, value, nameof(Diagram));
        }

        /// <summary>
        /// Gets or sets the EcoCircle.
        /// </summary>
        /// <value>
        /// The eco circle.
        /// </value>
        /// <remarks>
        /// Not mapped with storage, ecoCircleId is mapped.
        /// </remarks>
        [JsonIgnore]
        public IdNameValueObject EcoCircle
        {
            get => _ecoCircle;
            set => SetProperty(ref _ecoCircle, value, nameof(EcoCircle));
        }

        /// <summary>
        /// Gets or sets the eco circle identifier.
        /// </summary>
        /// <value>
        /// The eco circle identifier.
        /// </value>
        [JsonProperty("ecoCircleId")]
        public string EcoCircleId
        {
            get => _ecoCircleId;
            set => SetProperty(ref _ecoCircleId, value, nameof(EcoCircleId));
        }

        /// <summary>
        /// Gets or sets the expiry date.
        /// </summary>
        /// <value>
        /// The expiry date.
        /// </value>
        [JsonProperty("expiryDate")]
        public DateTime? ExpiryDate
        {
            get => _expiryDate;
            set => SetProperty(ref _expiryDate, value, nameof(ExpiryDate));
        }

        /// <summary>
        /// Gets the has chip ids.
        /// </summary>
        /// <value>
        /// The has chip ids.
        /// </value>
        [JsonIgnore]
        public bool HasChipIds => ChipId != null && ChipId.Length != 0;

        /// <summary>
        /// Gets a value indicating whether this instance has protected access.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has protected access; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public bool HasProtectedAccess => IsShownByEcoCircle && !HasPublicAccess;

        /// <summary>
        /// Gets or sets if public access to asset is granted.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [has public access]; otherwise, <c>false</c>.
        /// </value>
        /// <remarks>
        /// If not ecocircle id assigned, public access is granted - setter should always reflect true.
        /// </remarks>
        [JsonIgnore]
        public bool HasPublicAccess
        {
            // With no eco circle id the getter always returns true, whatever was stored. The
            // stored flag is kept and takes effect again once an EcoCircleId is assigned.
            // SetProperty compares against the field, not the getter, so a change notice can fire
            // while the visible value stays true.
            get => string.IsNullOrEmpty(EcoCircleId) || _hasPublicAccess;
            set => SetProperty(ref _hasPublicAccess, value, nameof(HasPublicAccess));
        }

        [JsonProperty("image")]
        public Attachment Image
        {
            get => _image;
            set => SetProperty(ref _image, value, nameof(Image));
        }

        /// <summary>
        /// Gets/Sets an image in byte array format.
        /// </summary>
        [JsonIgnore]
        public byte[] ImageBytes
        {
            get => _imageBytes;
            set => SetProperty(ref _imageBytes, value, nameof(ImageBytes));
        }

        /// <summary>
        /// Gets or sets the in service date.
        /// </summary>
        /// <value>
        /// The in service date.
        /// </value>
        [JsonProperty("inServiceDate")]
        public DateTime? InServiceDate
        {
            get => _inServiceDate;
            set => SetProperty(ref _inServiceDate, value, nameof(InServiceDate));
        }

        /// <summary>
        /// Gets or sets the is cert checked.
        /// </summary>
        /// <value>
        /// The is cert checked.
        /// </value>
        [JsonProperty("isCertChecked")]
        public bool IsCertChecked
        {
            get => _isCertChecked;
            set => SetProperty(ref _isCertChecked, value, nameof(IsCertChecked));
        }

        /// <summary>
        /// Gets or sets the is checked out.
        /// </summary>
        /// <value>
        /// The is checked out.
        /// </value>
        [JsonIgnore]
        public bool IsCheckedOut
        {
            get => _isCheckedOut;
            set => SetProperty(ref _isCheckedOut, value, nameof(IsCheckedOut));
        }
        
        [JsonIgnore]
        public bool IsShownByEcoCircle
        {
            get => _isShownByEcoCircle; 
            set => SetProperty(ref _isShownByEcoCircle, value, nameof(IsShownByEcoCircle));
        }

        /// <summary>
        /// Gets or sets the last check in out.
        /// </summary>
        /// <value>
        /// The last check in out.
        /// </value>
        /// <remarks>
        /// Not mapped.
        /// </remarks>
        [JsonIgnore]
        public AssetCheckInOut LastCheckInOut
        {
            get => _lastCheckInOut;
            set => SetProperty(ref _lastCheckInOut, value, nameof(LastCheckInOut));
        }

        /// <summary>
        /// Gets the last completion date.
        /// </summary>
        /// <value>
        /// The last completion date.
        /// </value>
        /// <remarks>
        /// Queries the schedules property for the completion date.
        /// </remarks>
        [JsonIgnore]
        public DateTime? LastCompletionDate => (Schedules ?? new AssetSchedule[0]).OrderByDescending(n => n.LastCompletedDate).FirstOrDefault()?.LastCompletedDate;

        /// <summary>
        /// Gets or sets the last completion status.
        /// </summary>
        /// <value>
        /// The last completion status.
        /// </value>
        [JsonProperty("lastCompletionStatus")]
        public FormStatus? LastCompletionStatus
        {
            get => _lastCompletionStatus;
            set => SetProperty(ref _lastCompletionStatus, value, nameof(LastCompletionStatus));
        }

        /// <summary>
        /// Gets or sets the latitude.
        /// </summary>
        /// <value>
        /// The latitude.
        /// </value>
        [Range(-90.0, 90.0)]
        [JsonProperty("latitude")]
        public double? Latitude
        {
            get => _latitude;
            set => SetProperty(ref _latitude, value, nameof(Latitude));
        }

        /// <summary>
        /// Gets or sets the asset location.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        /// <remarks>
        /// Not mapped for storage, locationId is mapped.
        /// </remarks>
        [JsonIgnore]
        public IdNameValueObject Location
        {
            get => _location;
            set
            {
                SetProperty(ref _location, value, nameof(Location));
                // LocationId follows the assigned object, and a null location clears it.
                // ParentLocation is not touched here, so LocationFullName can still use a parent
                // from an earlier SetLocation call.
                LocationId = value?.Id;
            }
        }

        /// <summary>
        /// Gets the location full name.
        /// </summary>
        /// <value>
        /// The location full name.
        /// </value>
        [JsonIgnore]
        public string LocationFullName
        {
            get
            {
                string fullName = string.Empty;

                // The name is built as "Parent / Location" only when both are set. A parent
                // without a location gives an empty string. For example, parent "Site A" with
                // location "Bay 3" gives "Site A / Bay 3".
                if (ParentLocation != null && Location != null)
                {
                    fullName = ParentLocation.Name + " / " + Location.Name;
                }
                else if (Location != null)
                {
                    fullName = Location.Name;
                }
                return fullName;
            }
        }

        /// <summary>
        /// Gets or sets the asset location identifier.
        /// </summary>
        /// <value>
        /// The location identifier.
        /// </value>
        [Required]
        [Display(Name = "Location")]
        [JsonProperty("locationId")]
        [ReferencedDomainEntity(typeof(Location))]
        [SynchronizationMetadata]
        public string LocationId
        {
            get => _locationId;
            set => SetProperty(ref _locationId, value, nameof(LocationId));
        }

        /// <summary>
        /// Gets or sets the longitude.
        /// </summary>
        /// <value>
        /// The longitude.
        /// </value>
        [Range(-180.0, 180.0)]
        [JsonProperty("longitude")]
        public double? Longitude
        {
            get => _longitude;
            set => SetProperty(ref _longitude, value, nameof(Longitude));
        }

        /// <summary>
        /// Gets or sets the manufacturer.
        /// </summary>
        /// <value>
        /// The manufacturer.
        /// </value>
        /// <remarks>
        /// Not mapped with storage, manufacturerId is mapped.
        /// </remarks>
        [JsonIgnore]
        public IdNameValueObject Manufacturer
        {
            get => _manufacturer;
            set
            {
                SetProperty(ref _manufacturer, value, nameof(Manufacturer));
                // ManufacturerId follows the assigned object, and null clears it.
                ManufacturerId = value?.Id;
            }
        }

        /// <summary>
        /// Gets or sets the manufacturer identifier.
        /// </summary>
        /// <value>
        /// The manufacturer identifier.
        /// </value>
        [JsonProperty("manufacturerId")]
        public string ManufacturerId
        {
            get => _manufacturerId;
            set => SetProperty(ref _manufacturerId, value, nameof(ManufacturerId));
        }

        /// <summary>
        /// Gets or sets the asset model number.
        /// </summary>
        /// <value>
        /// The model number.
        /// </value>
        [StringLength(75)]
        [JsonProperty("modelNumber")]
        public string ModelNumber
        {
            get => _modelNumber;
            set => SetProperty(ref _modelNumber, value, nameof(ModelNumber));
        }

        /// <summary>
        /// Gets or sets the next due date.
        /// </summary>
        /// <value>
        /// The next due date.
        /// </value>
        /// <remarks>
        /// calculated when schedule is assigned to asset and after check in/out.
        /// </remarks>
        [JsonIgnore]
        public DateTime? NextDueDate
        {
            get => _nextDueDate;
            set => SetProperty(ref _nextDueDate, value, nameof(NextDueDate));
        }

        /// <summary>
        /// Gets or sets the next due status.
        /// </summary>
        /// <value>
        /// The next due status.
        /// </value>
        [JsonIgnore]
        public DueStatus? NextDueStatus
        {
            get => _nextDueStatus;
            set => SetProperty(ref _nextDueStatus, value, nameof(NextDueStatus));
        }

        /// <summary>
        /// Gets or sets the asset number.
        /// </summary>
        /// <value>
        /// The number.
        /// </value>
        [Required]
        [Display(Name = "Asset Number")]
        [JsonProperty("number")]
        public string Number
        {
            get => _number;
            set => SetProperty(ref _number, value, nameof(Number));
        }

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        /// <value>
        /// The owner.
        /// </value>
        /// <remarks>
        /// Not mapped for storage, ownerId is mapped.
        /// </remarks>
        [JsonIgnore]
        public IdNameValueObject Owner
        {
            get => _owner;
            set
            {
                // Only an owner change away from an existing owner clears the location; setting
                // the first owner, or the same owner again, leaves the location as it is. Location
                // is cleared before _owner is replaced, so Owner still holds the old value for
                // this comparison. Clearing Location also sets LocationId to null through its
                // setter.
                if (Owner != null)
                {
                    // null any assigned location when changing tenant owners.
                    if (value?.Id != Owner.Id)
                    {
                        Location = null;
                    }
                }
                SetProperty(ref _owner, value, nameof(Owner));
                // OwnerId follows the new owner object, and null clears it.
                OwnerId = value?.Id;
            }
        }

        /// <summary>
        /// Gets or sets the owner identifier.
        /// </summary>
        /// <value>
        /// The owner identifier.
        /// </value>
        [Required]
        [Display(Name = "Owner")]
        [JsonProperty("ownerId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        [SynchronizationMetadata]
        public string OwnerId
        {
            get => _ownerId;
            set => SetProperty(ref _ownerId, value, nameof(OwnerId));
        }

        [JsonIgnore]
        public IdNameValueObject Parent
        {
            get => _parent;
            set => SetProperty(ref _parent, value, nameof(Parent));
        }

        /// <summary>
        /// Gets or sets the parent container identifier.
        /// </summary>
        /// <value>
        /// The parent container identifier.
        /// </value>
        [JsonProperty("parentContainerId")]
        public string ParentContainerId
        {
            get => _parentContainerId;
            set => SetProperty(ref _parentContainerId, value, nameof(ParentContainerId));
        }

        /// <summary>
        /// Gets or sets the parent identifier.
        /// </summary>
        /// <value>
        /// The parent identifier.
        /// </value>
        [JsonProperty("parentId")]
        public string ParentId
        {
            get => _parentId;
            set => SetProperty(ref _parentId, value, nameof(ParentId));
        }

        /// <summary>
        /// Gets or sets the parent location.
        /// </summary>
        /// <value>
        /// The parent location.
        /// </value>
        [JsonIgnore]
        public IdNameValueObject ParentLocation
        {
            get => _parentLocation;
            set => SetProperty(ref _parentLocation, value, nameof(ParentLocation));
        }

        /// <summary>
        /// Gets or sets the part number.
        /// </summary>
        /// <value>
        /// The part number.
        /// </value>
        [StringLength(100)]
        [JsonProperty("partNumber")]
        public string PartNumber
        {
            get => _partNumber;
            set => SetProperty(ref _partNumber, value, nameof(PartNumber));
        }

        /// <summary>
        /// Gets or sets the resolved status of the asset.
        /// </summary>
        /// <value>
        /// The resolved status.
        /// </value>
        [JsonIgnore]
        public CustomStatus ResolvedStatus
        {
            get
            {
                // The getter builds a new CustomStatus on every read and never reads
                // _resolvedStatus. With no custom status, the id is the enum member name and the
                // name is its EnumMember attribute value. The enum-name id is what the setter
                // parses back to a built-in status.
                return CustomStatus != null
                    ? CustomStatuses.CustomStatus.CreateNew(CustomStatus.Id, CustomStatus.Name, CurrentStatus)
                    : CustomStatuses.CustomStatus.CreateNew(CurrentStatus.ToString(), CurrentStatus.GetEnumMemberAttrValue(), CurrentStatus);
            }
            set
            {
                if (value != null)
                {
                    // An id that parses as an AssetStatusType name, ignoring case, is taken as a
                    // built-in status: CustomStatus is cleared and the parsed value becomes
                    // CurrentStatus. Any other id is treated as a custom status, whose BasedOn
                    // value becomes CurrentStatus. For example, an id of "active" selects
                    // AssetStatusType.Active and drops any custom status.
                    if (Enum.TryParse(typeof(AssetStatusType), value.Id, true, out var result))
                    {
                        CustomStatus = null;
                        CurrentStatus = (AssetStatusType)result;
                    }
                    else
                    {
                        CurrentStatus = value.BasedOn;
                        CustomStatus = IdNameValueObject.CreateNew(value.Id, value.Name);
                    }
                }
                else
                {
                    // Assigning null resets the asset to Active with no custom status, rather than
                    // leaving the previous status in place.
                    CurrentStatus = AssetStatusType.Active;
                    CustomStatus = null;
                }
                // CurrentStatus and CustomStatus are set before the stored value and its change
                // notice, so handlers of the ResolvedStatus notice already see the new status.
                SetProperty(ref _resolvedStatus, value, nameof(ResolvedStatus));
            }
        }

        /// <summary>
        /// Gets or sets the schedules.
        /// </summary>
        /// <value>
        /// The schedules.
        /// </value>
        [JsonProperty("schedules")]
        public AssetSchedule[] Schedules
        {
            get => _schedules ?? new AssetSchedule[0];
            set => SetProperty(ref _schedules, value, nameof(Schedules));
        }

        /// <summary>
        /// Gets or sets the serial number.
        /// </summary>
        /// <value>
        /// The serial number.
        /// </value>
        [StringLength(100)]
        [JsonProperty("serialNumber")]
        public string SerialNumber
        {
            get => _serialNumber;
            set => SetProperty(ref _serialNumber, value, nameof(SerialNumber));
        }

        /// <summary>
        /// Gets or sets the tag associations used to store assets.
        /// </summary>
        /// <value>
        /// The tag ids.
        /// </value>
        [Required]
        [Display(Name = "Tags")]
        [MinLength(1)]
        [JsonProperty("tagIds")]
        public TagAssociation[] TagIds
        {
            get => _tagIds ?? new TagAssociation[0];
            set => SetProperty(ref _tagIds, value, nameof(TagIds));
        }

        /// <summary>
        /// Gets the tag names.
        /// </summary>
        /// <value>
        /// The tag names.
        /// </value>
        [JsonIgnore]
        public string TagNames
        {
            // The tag names are joined with ", "; null or empty Tags give an empty string.
            get => Tags == null || !Tags.Any() ? string.Empty : string.Join(", ", Tags.Select(n => n.Name));
        }

        /// <summary>
        /// Gets or sets the tags.
        /// </summary>
        /// <value>
        /// The tag.
        /// </value>
        [JsonIgnore]
        public TenantIdNameValueObject[] Tags
        {
            get => _tags;
            set
            {
                SetProperty(ref _tags, value, nameof(Tags));
                // TagNames is derived from Tags, so a separate notice is raised for it.
                OnPropertyChanged(nameof(TagNames));
            }
        }

        /// <summary>
        /// Gets or sets the tenant identifier.
        /// </summary>
        /// <value>
        /// The tenant identifier.
        /// </value>
        /// <remarks>
        /// Used for administrators to manage content across tenants.
        /// </remarks>
        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        public new string TenantId
        {
            get => _tenantId;
            set => SetProperty(ref _tenantId, value, nameof(TenantId));
        }

        /// <summary>
        /// Gets or sets the thumbnail.
        /// </summary>
        [JsonProperty("thumbnail")]
        public string Thumbnail
        {
            get => _thumbnail;
            set => SetProperty(ref _thumbnail, value, nameof(Thumbnail));
        }

        /// <summary>
        /// A tag already present by id is not added again. The array is reassigned anyway, which
        /// replaces the Tags reference. A null tag is ignored. A tag that is not a DomainEntity
        /// makes the cast yield null and the id lookup throw.
        /// </summary>
        public AssetProjection AddTag(string tenantId, ITag tag)
        {
            if (tag != null)
            {
                var entity = tag as DomainEntity;
                var tags = Tags.ToList();

                if (!tags.Any(n => n.Id == entity.Id))
                {
                    // The tenantId argument is stored with the tag as given. It is not checked
                    // against TenantId or OwnerId.
                    tags.Add(TenantIdNameValueObject.CreateNew(entity.Id, tag.Name, tenantId));
                }

                Tags = tags.ToArray();
            }

            return this;
        }

        public AssetProjection SetAssetTemplateId(string assetTemplateId)
        {
            AssetTemplateId = assetTemplateId;
            return this;
        }

        /// <summary>
        /// The creator must be a DomainEntity with a CorporateContact; otherwise the cast or the
        /// name lookup throws. The id is set first, and the Creator setter does not set the id
        /// itself.
        /// </summary>
        public AssetProjection SetCreator(ITenant creator)
        {
            var tenant = creator as DomainEntity;
            SetCreatorId(tenant.Id);
            Creator = IdNameValueObject.CreateNew(tenant.Id, creator.CorporateContact.Name);
            return this;
        }

        public AssetProjection SetCreatorId(string creatorId)
        {
            CreatorId = creatorId;
            return this;
        }

        /// <summary>
        /// A null status leaves the current custom status unchanged. To clear the status, assign
        /// ResolvedStatus or CustomStatus instead.
        /// </summary>
        public AssetProjection SetCustomStatus(ICustomStatus customStatus)
        {
            if (customStatus != null)
            {
                var status = customStatus as DomainEntity;
                SetCustomStatusId(status.Id);
                CustomStatus = IdNameValueObject.CreateNew(status.Id, customStatus.Name);
            }
            return this;
        }

        public AssetProjection SetCustomStatusId(string customStatusId)

        {
            CustomStatusId = customStatusId;
            return this;
        }

        /// <summary>
        /// A null eco circle clears both the id and the object. After that HasPublicAccess reads
        /// true.
        /// </summary>
        public AssetProjection SetEcoCircle(IEcoCircle ecoCircle)
        {
            if (ecoCircle == null)
            {
                EcoCircleId = null;
                EcoCircle = null;
                return this;
            }

            var circle = ecoCircle as DomainEntity;
            SetEcoCircleId(circle.Id);
            EcoCircle = IdNameValueObject.CreateNew(circle.Id, ecoCircle.Name);
            return this;
        }

        public AssetProjection SetEcoCircleId(string ecoCircleId)
        {
            EcoCircleId = ecoCircleId;
            return this;
        }

        public AssetProjection SetHasPublicAccess(bool hasPublicAccess)
        {
            HasPublicAccess = hasPublicAccess;
            return this;
        }

        public AssetProjection SetIsShownByEcoCircle(bool isShownByEcoCircle)
        {
            IsShownByEcoCircle = isShownByEcoCircle;
            return this;
        }

        public AssetProjection SetLastCheckInOut(AssetCheckInOut assetCheckInOut)
        {
            LastCheckInOut = assetCheckInOut;
            return this;
        }

        public AssetProjection SetLastCompletionStatus(FormStatus? formStatus)
        {
            LastCompletionStatus = formStatus;
            return this;
        }

        /// <summary>
        /// Unlike the IdNameValueObject overload, this copies the parent from the location, so
        /// LocationFullName can include it. The LocationFullName notice is raised explicitly
        /// because the Location setter does not raise it.
        /// </summary>
        public AssetProjection SetLocation(ILocation location)
        {
            if (location == null)
            {
                LocationId = null;
                Location = null;
                OnPropertyChanged(nameof(LocationFullName));
                return this;
            }

            ParentLocation = location.ParentLocation;

            var entity = location as DomainEntity;
            SetLocationId(entity.Id);
            Location = IdNameValueObject.CreateNew(entity.Id, location.Name);

            OnPropertyChanged("LocationFullName");
            return this;
        }

        public AssetProjection SetLocation(IdNameValueObject location)
        {
            if (location == null)
            {
                LocationId = null;
                Location = null;
                OnPropertyChanged("LocationFullName");
                return this;
            }

            // A plain id and name carry no parent, so any earlier parent is cleared to keep
            // LocationFullName from showing a stale one.
            ParentLocation = null;
            SetLocationId(location.Id);
            Location = location;
            OnPropertyChanged("LocationFullName");
            return this;
        }

        public AssetProjection SetLocationId(string locationId)
        {
            LocationId = locationId;
            return this;
        }

        /// <summary>
        /// A null manufacturer leaves the existing manufacturer in place.
        /// </summary>
        public AssetProjection SetManufacturer(IManufacturer manufacturer)
        {
            if (manufacturer != null)
            {
                var entity = manufacturer as DomainEntity;
                SetManufacturerId(entity.Id);
                Manufacturer = IdNameValueObject.CreateNew(entity.Id, manufacturer.Name);
            }

            return this;
        }

        public AssetProjection SetManufacturerId(string manufacturerId)
        {
            ManufacturerId = manufacturerId;
            return this;
        }

        /// <summary>
        /// The owner's id is set before Owner changes. Through the Owner setter, a different owner
        /// clears the location and LocationId. The owner must be a DomainEntity with a
        /// CorporateContact; otherwise this throws.
        /// </summary>
        public AssetProjection SetOwner(ITenant owner)
        {
            var entity = owner as DomainEntity;
            SetOwnerId(entity.Id);
            Owner = IdNameValueObject.CreateNew(entity.Id, owner.CorporateContact.Name);
            return this;
        }

        /// <summary>
        /// A null owner throws on reading its id. To clear the owner, assign the Owner property
        /// directly.
        /// </summary>
        public AssetProjection SetOwner(IdNameValueObject owner)
        {
            SetOwnerId(owner.Id);
            Owner = owner;
            return this;
        }

        public AssetProjection SetOwnerId(string ownerId)
        {
            OwnerId = ownerId;
            return this;
        }
    }
}
