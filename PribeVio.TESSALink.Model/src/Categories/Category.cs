using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PribeVio.TESSALink.Model.Categories
{
    /// <summary>
    /// Represents a Category.
    /// </summary>
    [SynchronizationMetadata]
    public class Category : DomainEntity, ICategory, IAggregateRoot
    {
        /// <summary>
        /// The description field buffer.
        /// </summary>
        private string _description;

        /// <summary>
        /// The name field buffer.
        /// </summary>
        private string _name;

        /// <summary>
        /// The parent category field buffer.
        /// </summary>
        private IdNameValueObject _parentCategory;

        /// <summary>
        /// The parent category ID field buffer.
        /// </summary>
        private string _parentCategoryId;

        /// <summary>
        /// The tag IDs field buffer.
        /// </summary>
        private string[] _tagIds;

        /// <summary>
        /// The tags field buffer.
        /// </summary>
        private IdNameValueObject[] _tags;

        /// <summary>
        /// The tenant ID field buffer.
        /// </summary>
        private string _tenantId;

        /// <summary>
        /// Initializes a new instance of the <see cref="Category" /> class.
        /// </summary>
        internal Category() : base()
        {
            // Starts Tags as an empty array so AddTag and TagNames can enumerate it without a null
            // check on a freshly built category.
            this.Tags = new IdNameValueObject[] { };
        }

        /// <summary>
        /// Gets the description of the object.
        /// </summary>
        [StringLength(250)]
        [JsonProperty("description")]
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                // Every setter goes through SetProperty on the base entity rather than assigning
                // the buffer directly, so change handling stays in one place.
                this.SetProperty(ref _description, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a global object or locally to a tenant.
        /// </summary>
        /// <value>
        ///   <c>True</c> if this instance is global; otherwise, <c>False</c>, belongs to a tenant.
        /// </value>
        [JsonIgnore]
        public bool IsGlobal
        {
            get
            {
                // A null or empty tenant ID marks the category as global. Setting TenantId to ""
                // therefore has the same effect as clearing it.
                return string.IsNullOrEmpty(TenantId);
            }
        }

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        [Required]
        [StringLength(100)]
        [JsonProperty("name")]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                this.SetProperty(ref _name, value);
            }
        }

        /// <summary>
        /// Gets the parent category of the object.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject ParentCategory
        {
            // ParentCategory is a JSON-ignored display value. Only ParentCategoryId is serialized,
            // so after a round trip ParentCategory comes back unset.
            get
            {
                return _parentCategory;
            }
            set
            {
                this.SetProperty(ref _parentCategory, value);
            }
        }

        /// <summary>
        /// Gets the parent categoryID the object.
        /// </summary>
        [ReferencedDomainEntity(typeof(Category))]
        [JsonProperty("parentCategoryId")]
        public string ParentCategoryId
        {
            get
            {
                return _parentCategoryId;
            }
            set
            {
                // Changing the ID here leaves ParentCategory untouched, so the two can disagree
                // until SetParentCategory is called.
                this.SetProperty(ref _parentCategoryId, value);
            }
        }

        /// <summary>
        /// Gets the tags of the category.
        /// </summary>
        [ReferencedDomainEntity(typeof(Tag))]
        [JsonProperty("tagIds")]
        public string[] TagIds
        {
            get
            {
                return _tagIds;
            }
            set
            {
                this.SetProperty(ref _tagIds, value);
            }
        }

        /// <summary>
        /// Gets the string associated with the tags array.
        /// </summary>
        [JsonIgnore]
        public string TagNames
        {
            get
            {
                // A null or empty Tags array yields an empty string rather than null.
                if (this.Tags != null && this.Tags.Length != 0)
                {
                    // Names are joined in array order with a comma and space, e.g. tags "Pump" and
                    // "Valve" give "Pump, Valve".
                    return string.Join(", ", this.Tags.Select(n => n.Name));
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the tags of the category.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject[] Tags
        {
            get
            {
                return _tags;
            }
            set
            {
                this.SetProperty(ref _tags, value);
            }
        }

        /// <summary>
        /// Gets the tenant ID of the object.
        /// </summary>
        [ReferencedDomainEntity(typeof(Tenant))]
        [JsonProperty("tenantId")]
        public string TenantId
        {
            get
            {
                return _tenantId;
            }
            set
            {
                this.SetProperty(ref _tenantId, value);
            }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Category" /> class.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="description">The description.</param>
        /// <param name="name">The name.</param>
        /// <param name="parentCategoryId">The parent category ID.</param>
        /// <param name="tagIds">The tag IDs.</param>
        /// <returns>
        /// A new instance of the <see cref="Category" /> class.
        /// </returns>
        public static Category CreateNew(string tenantId, string description, string name, string parentCategoryId, string[] tagIds)
        {
            // The tenant is set before the other fields. Tags are not filled in here; only the raw
            // tag IDs are copied.
            return new Category().SetTenantId(tenantId).SetDescription(description).SetName(name).SetParentCategoryId(parentCategoryId).SetTagIds(tagIds);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Category" /> class.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="category">The category.</param>
        /// <returns>A new instance of the <see cref="Category" /> class.</returns>
        public static Category CreateNew(string tenantId, ICategory category)
        {
            // The tenant comes from the argument, not from the source category, so a category can
            // be copied into another tenant.
            return CreateNew(tenantId, category.Description, category.Name, category.ParentCategoryId, category.TagIds);
        }

        /// <summary>
        /// Adds the tag to the TagIds field.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public Category AddTag(ITag tag)
        {
            // A null tag is ignored and the instance is returned unchanged.
            if (tag != null)
            {
                // The tag is expected to also be a DomainEntity. If it is not, the cast gives null
                // and reading Id throws.
                var tagEntity = tag as DomainEntity;
                var tagBuffer = this.Tags.ToList();

                // The check is by ID, so adding the same tag twice keeps one entry. TagIds is not
                // updated here; only the display Tags array changes.
                if (!tagBuffer.Any(n => n.Id == tagEntity.Id))
                {
                    tagBuffer.Add(IdNameValueObject.CreateNew(tagEntity.Id, tag.Name));
                }

                // Tags is reassigned even when nothing was added, so the setter sees a new array
                // instance.
                this.Tags = tagBuffer.ToArray();
            }

            return this;
        }

        /// <summary>
        /// Sets the description.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public Category SetDescription(string description)
        {
            this.Description = description;
            return this;
        }

        /// <summary>
        /// Sets the name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public Category SetName(string name)
        {
            this.Name = name;
            return this;
        }

        /// <summary>
        /// Sets the parent category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public Category SetParentCategory(ICategory category)
        {
            if (category != null)
            {
                // Like AddTag, this depends on the category also being a DomainEntity for its Id.
                var entity = category as DomainEntity;

                // The ID and the display value are set together so the two stay in step. A null
                // category leaves both unchanged.
                this.SetParentCategoryId(entity.Id);
                this.ParentCategory = IdNameValueObject.CreateNew(entity.Id, category.Name);
            }

            return this;
        }

        /// <summary>
        /// Sets the parent category identifier.
        /// </summary>
        /// <param name="parentCategoryId">The parent category identifier.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public Category SetParentCategoryId(string parentCategoryId)
        {
            this.ParentCategoryId = parentCategoryId;
            return this;
        }

        /// <summary>
        /// Sets the tenant ID.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public Category SetTenantId(string tenantId)
        {
            this.TenantId = tenantId;
            return this;
        }

        /// <summary>
        /// Updates the category using the values of the specified category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public Category Update(ICategory category)
        {
            // Tenant is not copied, so an update cannot move a category between tenants. Tags is
            // not rebuilt from the new TagIds.
            return this.SetDescription(category.Description).SetName(category.Name).SetParentCategoryId(category.ParentCategoryId).SetTagIds(category.TagIds);
        }

        /// <summary>
        /// Sets the tag ids.
        /// </summary>
        /// <param name="tagIds">The tag ids.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        private Category SetTagIds(string[] tagIds)
        {
            this.TagIds = tagIds;
            return this;
        }
    }
}
