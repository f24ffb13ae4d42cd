using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Tags;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace PribeVio.TESSALink.Model.AssetTemplates
{
    /// <summary>
    /// Represents a AssetTemplate.
    /// </summary>
    [SynchronizationMetadata]
    public class AssetTemplate : AssetTemplateProjection, IAssetTemplate, IAggregateRoot, IAssetTemplateProjection
    {
        /// <summary>
        /// The attachments field buffer.
        /// </summary>
        private Attachment[] _attachments;

        /// <summary>
        /// The attributes field buffer.
        /// </summary>
        private AssetTemplateAttribute[] _attributes;

        /// <summary>
        /// The schedules field buffer.
        /// </summary>
        private AssetTemplateSchedule[] _schedules;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetTemplate" /> class.
        /// </summary>
        internal AssetTemplate() : base()
        {
            // All three collections start empty, so HasAttachments and the merge code never see
            // null on a new instance. Later null assignments are still possible through the
            // property setters.
            this.Attachments = new Attachment[] { };
            this.Attributes = new AssetTemplateAttribute[] { };
            this.Schedules = new AssetTemplateSchedule[] { };
        }

        /// <summary>
        /// True for a null or empty TenantId (a template of no tenant); not serialized.
        /// </summary>
        [JsonIgnore]
        public bool IsGlobal
        {
            get { return string.IsNullOrEmpty(this.TenantId); }
        }

        /// <summary>
        /// Gets the attachments of the asset template.
        /// </summary>
        [JsonProperty("attachments")]
        public Attachment[] Attachments
        {
            get
            {
                return _attachments;
            }
            set
            {
                this.SetProperty(ref _attachments, value);
            }
        }

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        /// <value>
        /// The attributes.
        /// </value>
        [JsonProperty("attributes")]
        public AssetTemplateAttribute[] Attributes
        {
            get
            {
                return _attributes;
            }
            set
            {
                this.SetProperty(ref _attributes, value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has attachments.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance has attachments; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public bool HasAttachments
        {
            get
            {
                // Guards against a null set directly on the property, because SetAttachments alone
                // replaces null with an empty array.
                if (Attachments != null)
                {
                    return Attachments.Length != 0;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets the schedules.
        /// </summary>
        /// <value>
        /// The schedules.
        /// </value>
        [JsonProperty("schedules")]
        public AssetTemplateSchedule[] Schedules
        {
            get
            {
                return _schedules;
            }
            set
            {
                this.SetProperty(ref _schedules, value);
            }
        }

        /// <summary>
        /// Creates a new instance of the <see cref="AssetTemplate"/> class.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="attachments">The attachments.</param>
        /// <param name="attributes">The attributes.</param>
        /// <param name="tagIds">The tag ids.</param>
        /// <param name="description">The description.</param>
        /// <param name="diagram">The diagram.</param>
        /// <param name="image">The image.</param>
        /// <param name="manufacturerId">The manufacturer ID.</param>
        /// <param name="modelNumber">The model number.</param>
        /// <param name="partNumber">The part number.</param>
        /// <param name="isMasterTemplate">Checks whether an asset is a master template.</param>
        /// <param name="schedules">The schedules.</param>
        /// <returns>A new instance of the <see cref="AssetTemplate" /> class.</returns>
        public static AssetTemplate CreateNew(string tenantId, Attachment[] attachments, AssetTemplateAttribute[] attributes, TagAssociation[] tagIds, string description, Attachment diagram, Attachment image, string manufacturerId, string modelNumber, string partNumber, bool isMasterTemplate, AssetTemplateSchedule[] schedules)
        {
            // The null handling differs per field. Attachments, Diagram, Image and Schedules fall
            // back to empty values, while Attributes and TagIds are stored as given, including
            // null.
            return new AssetTemplate()
                .SetTenantId(tenantId)
                .SetAttachments(attachments)
                .SetAttributes(attributes)
                .SetTagIds(tagIds)
                .SetDescription(description)
                .SetDiagram(diagram)
                .SetImage(image)
                .SetManufacturerId(manufacturerId)
                .SetModelNumber(modelNumber)
                .SetPartNumber(partNumber)
                .SetIsMasterTemplate(isMasterTemplate)
                .SetSchedules(schedules);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="AssetTemplate" /> class.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="assetTemplate">The asset template.</param>
        /// <returns>A new instance of the <see cref="AssetTemplate" /> class.</returns>
        public static AssetTemplate CreateNew(string tenantId, IAssetTemplate assetTemplate)
        {
            return CreateNew(tenantId, assetTemplate.Attachments, assetTemplate.Attributes, assetTemplate.TagIds, assetTemplate.Description, assetTemplate.Diagram, assetTemplate.Image, assetTemplate.ManufacturerId, assetTemplate.ModelNumber, assetTemplate.PartNumber, assetTemplate.IsMasterTemplate, assetTemplate.Schedules);
        }

        /// <summary>
        /// Creates a new instance of the <see cref="AssetTemplate" /> class.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <param name="asset">The asset.</param>
        /// <returns>A new instance of the <see cref="AssetTemplate" /> class.</returns>
        public static AssetTemplate CreateNew(string tenantId, IAsset asset)
        {
            // This copies the asset's attribute values and schedule timing into new template
            // objects. CustomerIds is not copied, so it starts at its default.
            var attributes = asset.Attributes.Select(n => new AssetTemplateAttribute { Id = n.Id, DefaultValues = n.DefaultValues, UnitOfMeasurement = n.UnitOfMeasurement, Value = n.Value }).ToArray();
            // Each schedule keeps its TemplateId, which MergeSchedules later uses as the match
            // key.
            var schedules = asset.Schedules.Select(n => new AssetTemplateSchedule { Frequency = n.Frequency, StartDate = n.StartDate, TemplateId = n.TemplateId, Warning = n.Warning }).ToArray();

            // A template built from an asset is never a master template. Attachments, diagram and
            // image are passed by reference, not cloned.
            return CreateNew(tenantId, asset.Attachments, attributes, asset.TagIds, asset.Description, asset.Diagram, asset.Image, asset.ManufacturerId, asset.ModelNumber, asset.PartNumber, false, schedules);
        }

        /// <summary>
        /// Merges the new schedules into the original schedules.
        /// </summary>
        /// <param name="originalSchedules">The original schedules.</param>
        /// <param name="newSchedules">The new schedules.</param>
        /// <returns>The merged schedules.</returns>
        public static List<AssetTemplateSchedule> MergeSchedules(AssetTemplateSchedule[] originalSchedules, AssetTemplateSchedule[] newSchedules)
        {
            // Works on a new list, but the schedule objects are shared. A CustomerIds merge below
            // changes the schedule inside originalSchedules as well.
            var result = originalSchedules.ToList();

            foreach (var newSchedule in newSchedules)
            {
                // Matches on TemplateId and takes only the first hit, including schedules added
                // earlier in this loop.
                var oSchedule = result.FirstOrDefault(n => n.TemplateId == newSchedule.TemplateId);

                if (oSchedule == null)
                {
                    result.Add(newSchedule);
                }
                else
                {
                    // Only frequency and warning type and unit are compared, not their amounts or
                    // the start date. Differing amounts with the same units still count as the
                    // same schedule.
                    if (oSchedule.Frequency.Type == newSchedule.Frequency.Type &&
                        oSchedule.Frequency.Unit == newSchedule.Frequency.Unit &&
                        oSchedule.Warning.Type == newSchedule.Warning.Type &&
                        oSchedule.Warning.Unit == newSchedule.Warning.Unit)
                    {
                        // Missing customer lists are treated as empty. For example, [a, b] merged
                        // with [b, c] gives [a, b, c].
                        oSchedule.CustomerIds = (oSchedule.CustomerIds ?? new string[0]).Union(newSchedule.CustomerIds ?? new string[0]).Distinct().ToArray();
                    }
                    else
                    {
                        // A schedule with the same TemplateId but different timing units is added
                        // alongside the original, so one TemplateId can appear more than once.
                        result.Add(newSchedule);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Updates an asset-template model from a simple asset-template model.
        /// </summary>
        /// <param name="assetTemplate">The asset template.</param>
        /// <param name="simpleAssetTemplate">The simple asset template.</param>
        /// <returns>The updated asset template.</returns>
        public static AssetTemplate UpdateFromBasicAssetTemplate(AssetTemplate assetTemplate, BasicAssetTemplateProperties simpleAssetTemplate)
        {
            // Stays empty unless new attributes are given. It is only applied inside the guarded
            // block, so the template's attributes are left alone when the update has none.
            AssetTemplateAttribute[] mergedAttrs = new AssetTemplateAttribute[] { };
            List<AssetTemplateSchedule> mergedSchedules = new List<AssetTemplateSchedule>();

            //Merging template attributes.
            if (simpleAssetTemplate.Attributes != null && simpleAssetTemplate.Attributes.Any())
            {
                // With no existing attributes, the incoming array is stored as is, by reference.
                if (assetTemplate.Attributes == null || !assetTemplate.Attributes.Any())//if existing has no attributes then add the new ones straight up
                {
                    mergedAttrs = simpleAssetTemplate.Attributes;
                }
                else
                {
                    // LINQ Union removes duplicates by the element's equality. Unless
                    // AssetTemplateAttribute overrides Equals, two objects with the same Id both
                    // stay.
                    mergedAttrs = assetTemplate.Attributes.Union(simpleAssetTemplate.Attributes).ToArray();
                }

                assetTemplate.SetAttributes(mergedAttrs);
            }

            //Merging template schedules
            if (simpleAssetTemplate.Schedules != null && simpleAssetTemplate.Schedules.Any())
            {
                // With no existing schedules, the incoming ones replace them. Otherwise schedules
                // are merged by TemplateId.
                if (assetTemplate.Schedules == null || !assetTemplate.Schedules.Any())//if existing has no schedules then add the new ones straight up
                {
                    mergedSchedules = simpleAssetTemplate.Schedules.ToList();
                }
                else
                {
                    mergedSchedules = MergeSchedules(assetTemplate.Schedules, simpleAssetTemplate.Schedules);
                }

                assetTemplate.SetSchedules(mergedSchedules.ToArray());
            }

            // Empty or null text fields mean "no change", so this method cannot clear the
            // manufacturer, model number or description.
            if (!string.IsNullOrEmpty(simpleAssetTemplate.ManufacturerId))
            {
                assetTemplate = assetTemplate.SetManufacturerId(simpleAssetTemplate.ManufacturerId);
            }

            if (!string.IsNullOrEmpty(simpleAssetTemplate.ModelNumber))
            {
                assetTemplate = assetTemplate.SetModelNumber(simpleAssetTemplate.ModelNumber);
            }

            if (simpleAssetTemplate.TagIdsToInsert != null && simpleAssetTemplate.TagIdsToInsert.Length > 0)
            {
                // CreateNew and Update can store null TagIds here, which is treated as empty.
                var templateTagsToInsert = (assetTemplate.TagIds ?? new TagAssociation[0]).ToList();

                foreach (var tagToAdd in simpleAssetTemplate.TagIdsToInsert)
                {
                    // Adds only tags whose TagId is missing, so repeated inserts stay idempotent.
                    if (!templateTagsToInsert.Any(n => n.TagId == tagToAdd.TagId))
                    {
                        templateTagsToInsert.Add(tagToAdd);
                    }
                }

                assetTemplate.SetTagIds(templateTagsToInsert.ToArray());
            }

            // Removal runs after insertion, so a TagId listed in both is left removed.
            if (simpleAssetTemplate.TagIdsToRemove != null && simpleAssetTemplate.TagIdsToRemove.Length > 0)
            {
                var templateTagsToRemove = (assetTemplate.TagIds ?? new TagAssociation[0]).ToList();
                foreach (var tagToRemove in simpleAssetTemplate.TagIdsToRemove)
                {
                    if (templateTagsToRemove.Any(n => n.TagId == tagToRemove.TagId))
                    {
                        // Every association with that TagId is removed, not just the first.
                        templateTagsToRemove = templateTagsToRemove.Where(n => n.TagId != tagToRemove.TagId).ToList();
                    }
                }

                assetTemplate.SetTagIds(templateTagsToRemove.ToArray());
            }


            if (!string.IsNullOrEmpty(simpleAssetTemplate.Description))
            {
                assetTemplate = assetTemplate.SetDescription(simpleAssetTemplate.Description);
            }

            // An image or diagram counts only if it has a name. A null or unnamed one leaves the
            // current value in place.
            if (simpleAssetTemplate.Image != null && !string.IsNullOrEmpty(simpleAssetTemplate.Image.Name))
            {
                assetTemplate.SetImage(simpleAssetTemplate.Image);
            }

            if (simpleAssetTemplate.Diagram != null && !string.IsNullOrEmpty(simpleAssetTemplate.Diagram.Name))
            {
                assetTemplate.SetDiagram(simpleAssetTemplate.Diagram);
            }

            return assetTemplate;
        }

        /// <summary>
        /// Adds the tag to the TagIds field.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public AssetTemplate AddTag(ITag tag)
        {
            if (tag != null)
            {
                var tagEntity = tag as DomainEntity;
                var tagBuffer = this.Tags.ToList();

                // The check is on the display Tags by ID. TagIds is not changed here.
                if (!tagBuffer.Any(n => n.Id == tagEntity.Id))
                {
                    tagBuffer.Add(IdNameValueObject.CreateNew(tagEntity.Id, tag.Name));
                }

                this.Tags = tagBuffer.ToArray();
            }

            return this;
        }

        /// <summary>
        /// Sets the attachments.
        /// </summary>
        /// <param name="attachments">The attachments.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public AssetTemplate SetAttachments(Attachment[] attachments)
        {
            this.Attachments = attachments != null ? attachments : new Attachment[] { };
            return this;
        }

        /// <summary>
        /// Sets the attributes.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public AssetTemplate SetAttributes(AssetTemplateAttribute[] attributes)
        {
            this.Attributes = attributes;
            return this;
        }

        /// <summary>
        /// Sets the description.
        /// </summary>
        /// <param name="description">The description.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public AssetTemplate SetDescription(string description)
        {
            this.Description = description;
            return this;
        }

        /// <summary>
        /// Sets the diagram.
        /// </summary>
        /// <param name="diagram">The diagram.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public AssetTemplate SetDiagram(Attachment diagram)
        {
            // Null becomes an empty Attachment, so Diagram and Image stay non-null after this
            // setter runs.
            this.Diagram = diagram != null ? diagram : new Attachment();
            return this;
        }

        /// <summary>
        /// Sets the image.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public AssetTemplate SetImage(Attachment image)
        {
            this.Image = image != null ? image : new Attachment();
            return this;
        }

        /// <summary>
        /// Sets a value that checks whether an asset is a master template.
        /// </summary>
        /// <param name="isMasterTemplate">Checks whether an asset is a master template.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public AssetTemplate SetIsMasterTemplate(bool isMasterTemplate)
        {
            this.IsMasterTemplate = isMasterTemplate;
            return this;
        }

        /// <summary>
        /// Sets the manufacturer.
        /// </summary>
        /// <param name="manufacturer">The manufacturer.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public AssetTemplate SetManufacturer(IManufacturer manufacturer)
        {
            if (manufacturer != null)
            {
                // Depends on the manufacturer also being a DomainEntity. ManufacturerId and the
                // Manufacturer display value are set together.
                var entity = manufacturer as DomainEntity;

                this.SetManufacturerId(entity.Id);
                this.Manufacturer = IdNameValueObject.CreateNew(entity.Id, manufacturer.Name);
            }

            return this;
        }

        /// <summary>
        /// Sets the manufacturer identifier.
        /// </summary>
        /// <param name="manufacturerId">The manufacturer identifier.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public AssetTemplate SetManufacturerId(string manufacturerId)
        {
            this.ManufacturerId = manufacturerId;
            return this;
        }

        /// <summary>
        /// Sets the model number.
        /// </summary>
        /// <param name="modelNumber">The model number.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public AssetTemplate SetModelNumber(string modelNumber)
        {
            this.ModelNumber = modelNumber;
            return this;
        }

        /// <summary>
        /// Sets the part number.
        /// </summary>
        /// <param name="partNumber">The part number.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public AssetTemplate SetPartNumber(string partNumber)
        {
            this.PartNumber = partNumber;
            return this;
        }

        /// <summary>
        /// Sets the tenant ID.
        /// </summary>
        /// <param name="tenantId">The tenant ID.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public AssetTemplate SetTenantId(string tenantId)
        {
            this.TenantId = tenantId;
            return this;
        }

        /// <summary>
        /// Updates the asset-template using the values of the specified asset-template.
        /// </summary>
        /// <param name="assetTemplate">The asset-template.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        public AssetTemplate Update(IAssetTemplate assetTemplate)
        {
            // This is a full replace, unlike UpdateFromBasicAssetTemplate. Null inputs clear
            // attributes and tags, and the tenant is kept.
            return this.SetAttachments(assetTemplate.Attachments).SetAttributes(assetTemplate.Attributes).SetTagIds(assetTemplate.TagIds).SetDescription(assetTemplate.Description).SetDiagram(assetTemplate.Diagram).SetImage(assetTemplate.Image).SetManufacturerId(assetTemplate.ManufacturerId).SetModelNumber(assetTemplate.ModelNumber).SetPartNumber(assetTemplate.PartNumber).SetIsMasterTemplate(assetTemplate.IsMasterTemplate).SetSchedules(assetTemplate.Schedules);
        }

        /// <summary>
        /// Sets the schedules.
        /// </summary>
        /// <param name="schedules">The schedules.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        private AssetTemplate SetSchedules(AssetTemplateSchedule[] schedules)
        {
            // Skips the write when the same array instance is passed, so SetProperty is not called
            // for an unchanged reference.
            if (this.Schedules != schedules)
            {
                // Null is stored as an empty array, so Schedules stays enumerable for
                // MergeSchedules.
                this.Schedules = schedules ?? Array.Empty<AssetTemplateSchedule>();
            }

            return this;
        }

        /// <summary>
        /// Sets the tag ids.
        /// </summary>
        /// <param name="tagIds">The tag ids.</param>
        /// <returns>The current instance of the record for chaining methods.</returns>
        private AssetTemplate SetTagIds(TagAssociation[] tagIds)
        {
            // Stored as given, including null, which the tag merge in
            // UpdateFromBasicAssetTemplate treats as empty.
            this.TagIds = tagIds;
            return this;
        }
    }
}
