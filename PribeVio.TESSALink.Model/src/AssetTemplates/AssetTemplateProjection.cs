using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PribeVio.TESSALink.Model.AssetTemplates
{
    /// <summary>
    /// The asset template fields used for lists and search: identification (part and model
    /// number, manufacturer), pictures and tags. AssetTemplate adds attachments, attributes and
    /// schedules.
    /// </summary>
    public class AssetTemplateProjection : DomainEntity, IAssetTemplateProjection, IAggregateRoot
    {
        private string _description;
        private Attachment _diagram;
        private Attachment _image;
        private byte[] _imageBytes;
        private bool _isMasterTemplate;
        private IdNameValueObject _manufacturer;
        private string _manufacturerId;
        private string _modelNumber;
        private string _partNumber;
        private TagAssociation[] _tagIds;
        private IdNameValueObject[] _tags;
        private string _tenantId;

        internal AssetTemplateProjection() : base()
        {
            // Tags starts empty so AddTag and TagNames can read it on a new template.
            Tags = new IdNameValueObject[0];
        }

        [StringLength(250)]
        [JsonProperty("description")]
        public string Description
        {
            get { return _description; }
            set { SetProperty(ref _description, value); }
        }

        [JsonProperty("diagram")]
        public Attachment Diagram
        {
            get { return _diagram; }
            set { SetProperty(ref _diagram, value); }
        }

        [JsonProperty("image")]
        public Attachment Image
        {
            get { return _image; }
            set { SetProperty(ref _image, value); }
        }

        /// <summary>
        /// Gets/Sets the image in byte array format, loaded for display and never stored.
        /// </summary>
        [JsonIgnore]
        public byte[] ImageBytes
        {
            get => _imageBytes;
            set => SetProperty(ref _imageBytes, value, nameof(ImageBytes));
        }

        [JsonProperty("isMasterTemplate")]
        public bool IsMasterTemplate
        {
            get { return _isMasterTemplate; }
            set { SetProperty(ref _isMasterTemplate, value); }
        }

        /// <summary>
        /// Display value resolved at read time; only ManufacturerId is stored.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject Manufacturer
        {
            get { return _manufacturer; }
            set { SetProperty(ref _manufacturer, value); }
        }

        [JsonProperty("manufacturerId")]
        [ReferencedDomainEntity(typeof(Manufacturer))]
        public string ManufacturerId
        {
            get { return _manufacturerId; }
            set { SetProperty(ref _manufacturerId, value); }
        }

        [JsonProperty("modelNumber")]
        public string ModelNumber
        {
            get { return _modelNumber; }
            set { SetProperty(ref _modelNumber, value); }
        }

        [StringLength(100)]
        [JsonProperty("partNumber")]
        public string PartNumber
        {
            get { return _partNumber; }
            set { SetProperty(ref _partNumber, value); }
        }

        [JsonProperty("tagIds")]
        public TagAssociation[] TagIds
        {
            get { return _tagIds; }
            set { SetProperty(ref _tagIds, value); }
        }

        /// <summary>
        /// The tag names joined with ", "; empty when there are no tags.
        /// </summary>
        [JsonIgnore]
        public string TagNames
        {
            get { return Tags == null || !Tags.Any() ? string.Empty : string.Join(", ", Tags.Select(n => n.Name)); }
        }

        /// <summary>
        /// Display values resolved at read time from TagIds.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject[] Tags
        {
            get { return _tags; }
            set { SetProperty(ref _tags, value); }
        }

        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        public new string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }
    
        /// <summary>
        /// Adds the tag to the display Tags (once per tag id). TagIds is not changed here.
        /// </summary>
        public AssetTemplateProjection AddTag(ITag tag)
        {
            if (tag != null)
            {
                var tagEntity = tag as DomainEntity;
                var tagBuffer = (this.Tags ?? new IdNameValueObject[0]).ToList();

                if (!tagBuffer.Any(n => n.Id == tagEntity.Id))
                {
                    tagBuffer.Add(IdNameValueObject.CreateNew(tagEntity.Id, tag.Name));
                }

                this.Tags = tagBuffer.ToArray();
            }

            return this;
        }

        /// <summary>
        /// Sets the manufacturer id and its display value together.
        /// </summary>
        public AssetTemplateProjection SetManufacturer(IManufacturer manufacturer)
        {
            if (manufacturer != null)
            {
                var entity = manufacturer as DomainEntity;

                this.ManufacturerId = entity.Id;
                this.Manufacturer = IdNameValueObject.CreateNew(entity.Id, manufacturer.Name);
            }

            return this;
        }
}
}
