/*
 * Models a tenant-owned asset as a mutable object whose Set, Add and Remove methods return the
 * same instance so calls can be chained. The constructor is internal, so code outside this
 * assembly builds assets through the static CreateNew overloads. The tenant-only and IAsset
 * overloads pass everything to the long overload, which makes fresh schedule copies, stamps the
 * creation time in UTC and then calls GenerateId. UpdateFromBasicAsset, UpdateFromTemplate and
 * MergeSchedules fold partial input or template data into an existing asset, while the instance
 * Update overwrites most fields from another IAsset. Schedules, chip ids and the status log follow
 * extra rules in their setters.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.EcoCircles;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PribeVio.TESSALink.Model.Assets
{
    /// <summary>
    /// Mutable asset entity; every public mutator returns this, so a chain such as
    /// SetOwnerId(...).SetLocationId(...) changes one shared instance rather than producing copies.
    /// </summary>
    public class Asset : AssetProjection, IAsset
    {
        /// <summary>
        /// Backing fields for the properties below; each setter routes through SetProperty rather
        /// than assigning directly.
        /// </summary>
        private Attachment[] _attachments;
        private AssetAttribute[] _attributes;
        /// <summary>
        /// Holds only the last value built or assigned; the getter rebuilds it from Latitude and
        /// Longitude on every read, so it never serves as the real source of the coordinates.
        /// </summary>
        private GpsCoordinate _gpsCoordinate;
        private AssetStatus[] _statusLog;

        /// <summary>
        /// Starts every collection as an empty array rather than null, so code that reads a fresh
        /// asset, such as Tags or ChipId checks, can enumerate without a null test.
        /// </summary>
        internal Asset()
        {
            Attachments = new Attachment[0];
            Attributes = new AssetAttribute[0];
            StatusLog = new AssetStatus[0];
            ChipId = new string[0];
            Schedules = new AssetSchedule[0];
        }

        [JsonProperty("attachments")]
        public Attachment[] Attachments
        {
            get
            {
                return _attachments;
            }
            set
            {
                SetProperty(ref _attachments, value);
            }
        }

        [JsonProperty("attributes")]
        public AssetAttribute[] Attributes
        {
            get
            {
                return _attributes;
            }
            set
            {
                SetProperty(ref _attributes, value);
            }
        }

        /// <summary>
        /// Not serialized; the coordinate is derived from Latitude and Longitude, and only those
        /// two values carry it.
        /// </summary>
        [JsonIgnore]
        public GpsCoordinate GpsCoordinate
        {
            get
            {
                // Both parts must be present; with only one of them set, the getter returns null
                // rather than a half-filled coordinate.
                if (Latitude != null && Longitude != null)
                {
                    _gpsCoordinate = new GpsCoordinate(Latitude, Longitude);
                }
                else
                {
                    _gpsCoordinate = null;
                }
                return _gpsCoordinate;
            }
            set
            {
                // Assigning null clears both Latitude and Longitude, so setting GpsCoordinate =
                // null removes the position entirely.
                if (value == null)
                {
                    Latitude = null;
                    Longitude = null;
                }
                else
                {
                    Latitude = value.Latitude;
                    Longitude = value.Longitude;
                }
                SetProperty(ref _gpsCoordinate, value);
            }
        }

        [JsonProperty("status")]
        public AssetStatus[] StatusLog
        {
            get
            {
                return _statusLog;
            }
            set
            {
                SetProperty(ref _statusLog, value);
            }
        }

        /// <summary>
        /// Builds an empty asset for a tenant with Active status, empty collections and new blank
        /// Attachment objects for Diagram and Image, then relies on the long overload for the id
        /// and creation date.
        /// </summary>
        public static Asset CreateNew(string tenantId)
        {
            return Asset.CreateNew(tenantId, null, new Attachment[0], new AssetAttribute[0], null, new TagAssociation[0], null, null, null, new Attachment(), null, null, null, new Attachment(), null, null, null, null, null, null, null, null, null, null, new AssetSchedule[0], new AssetStatus[0], null, null, AssetStatusType.Active, null);
        }

        /// <summary>
        /// Copies another asset's fields into a new asset for the given tenant; the long overload
        /// rebuilds its schedules as new objects with new ids, so the copy never shares schedule
        /// instances with the source.
        /// </summary>
        public static Asset CreateNew(string tenantId, IAsset asset)
        {
            return Asset.CreateNew(tenantId, asset.AssetTemplateId, asset.Attachments, asset.Attributes, asset.Barcode, asset.TagIds, asset.ChipId, asset.DateOfManufacture, asset.Description, asset.Diagram, asset.ExpiryDate, asset.Latitude, asset.Longitude, asset.Image, asset.InServiceDate, asset.LocationId, asset.ManufacturerId, asset.ModelNumber, asset.Number, asset.OwnerId, asset.ParentContainerId, asset.ParentId, asset.PartNumber, asset.SerialNumber, asset.Schedules, asset.StatusLog, asset.Thumbnail, asset.EcoCircleId, asset.CurrentStatus, asset.CustomStatusId);
        }

        /// <summary>
        /// The template's attributes are copied into new AssetAttribute objects so later edits to
        /// the asset's attributes cannot change the template's own objects; a template with null
        /// Attributes gives an empty array.
        /// </summary>
        public static Asset CreateNew(string tenantId, IAssetTemplate assetTemplate)
        {
            var newAttributes = assetTemplate.Attributes != null ? assetTemplate.Attributes.Select(n =>
            {
                return new AssetAttribute()
                {
                    Id = n.Id,
                    UnitOfMeasurement = n.UnitOfMeasurement,
                    Value = n.Value,
                    DefaultValues = n.DefaultValues,
                    MaxThresholdValue = n.MaxThresholdValue,
                    MaxValue = n.MaxValue,
                    MinThresholdValue = n.MinThresholdValue,
                    MinValue = n.MinValue
                };
            }).ToArray() : Array.Empty<AssetAttribute>();

            // The cast to AssetTemplate throws InvalidCastException for any other IAssetTemplate
            // implementation. Owner and location start null, and template schedules are not
            // applied here, so Schedules stays the empty array set in the constructor until
            // UpdateFromTemplate or MergeSchedules is used.
            var x = new Asset().SetOwnerId(null)
                               .SetLocationId(null)
                               .SetAssetTemplateId(((AssetTemplate)assetTemplate).Id)
                               .SetTenant(tenantId)
                               .SetAttachments(assetTemplate.Attachments)
                               .SetAttributes(newAttributes)
                               .SetCreationDate(DateTime.UtcNow)
                               .SetTagIds(assetTemplate.TagIds)
                               .SetDescription(assetTemplate.Description)
                               .SetDiagram(assetTemplate.Diagram)
                               .SetImage(assetTemplate.Image)
                               .SetManufacturerId(assetTemplate.ManufacturerId)
                               .SetModelNumber(assetTemplate.ModelNumber)
                               .SetPartNumber(assetTemplate.PartNumber);
            // Called after all fields are set so the id is generated on the finished object.
            x.GenerateId();
            return x;
        }

        public static Asset CreateNew(string tenantId, string assetTemplateId, Attachment[] attachments, AssetAttribute[] attributes, string barcode, TagAssociation[] tagIds, string[] chipId, DateTime? dateOfManufacture, string description, Attachment diagram, DateTime? expiryDate, double? latitude, double? longitude, Attachment image, DateTime? inServiceDate, string locationId, string manufacturerId, string modelNumber, string number, string owner, string parentContainerId, string parentId, string partNumber, string serialNumber, AssetSchedule[] schedules, AssetStatus[] status, string thumbnail, string ecoCircleId, AssetStatusType currentStatus, string customStatusId)
        {
            // Rebuilds each schedule with an "assetSchedule::" plus new GUID id, carrying only
            // DueStatus, Frequency, StartDate, TemplateId, Warning and TenantId into the new
            // objects; a null schedules argument becomes an empty array.
            schedules = schedules != null ? schedules.Select(n => new AssetSchedule() { Id = "assetSchedule::" + Guid.NewGuid().ToString(), DueStatus = n.DueStatus, Frequency = n.Frequency, StartDate = n.StartDate, TemplateId = n.TemplateId, Warning = n.Warning, TenantId = n.TenantId }).ToArray() : Array.Empty<AssetSchedule>();
            // SetTenant also sets CreatorId to the same tenant, and SetChipId upper-cases the chip
            // ids, so the stored values can differ from the arguments.
            var x = new Asset().SetTenant(tenantId)
                               .SetAssetTemplateId(assetTemplateId)
                               .SetAttachments(attachments)
                               .SetAttributes(attributes)
                               .SetBarcode(barcode)
                               .SetTagIds(tagIds)
                               .SetChipId(chipId)
                               .SetCreationDate(DateTime.UtcNow)
                               .SetDateOfManufacture(dateOfManufacture)
                               .SetDescription(description)
                               .SetDiagram(diagram)
                               .SetExpiryDate(expiryDate)
                               .SetLatitude(latitude)
                               .SetLongitude(longitude)
                               .SetImage(image)
                               .SetInServiceDate(inServiceDate)
                               .SetLocationId(locationId)
                               .SetManufacturerId(manufacturerId)
                               .SetModelNumber(modelNumber)
                               .SetNumber(number)
                               .SetOwnerId(owner)
                               .SetParentContainerId(parentContainerId)
                               .SetParentId(parentId)
                               .SetPartNumber(partNumber)
                               .SetSerialNumber(serialNumber)
                               .SetSchedules(schedules)
                               .SetThumbnail(thumbnail)
                               .SetEcoCircleId(ecoCircleId)
                               .SetCurrentStatus(currentStatus)
                               .SetCustomStatusId(customStatusId);
            x.GenerateId();
            return x;
        }

        /// <summary>
        /// Returns the asset's schedules plus new entries for template schedules the asset lacks;
        /// existing schedules are never removed or altered, and a null originalSchedules list
        /// counts as empty.
        /// </summary>
        public static List<AssetSchedule> MergeSchedules(AssetSchedule[] originalSchedules, AssetTemplateSchedule[] newSchedules)
        {
            var schedules = (originalSchedules ?? Array.Empty<AssetSchedule>()).ToList();
            foreach (var newSchedule in newSchedules)
            {
                // Lazy query re-evaluated by each Any call below, so it always reflects the list,
                // including entries added for earlier template schedules.
                var matchingSchedules = schedules.Where(n => n.TemplateId == newSchedule.TemplateId);
                // Case one: no existing schedule shares this TemplateId, so a new Current schedule
                // is added.
                if (!matchingSchedules.Any())
                {
                    // The DueDate is computed from DefaultStartDate plus one interval.
                    schedules.Add(new AssetSchedule()
                    {
                        DueStatus = DueStatus.Current,
                        Frequency = newSchedule.Frequency,
                        StartDate = newSchedule.DefaultStartDate,
                        TemplateId = newSchedule.TemplateId,
                        Warning = newSchedule.Warning,
                        TenantId = newSchedule.TenantId,
                        DueDate = CalculateNewScheduleDueDate(newSchedule)
                    });
                }
                else if (!matchingSchedules.Any(schedule => schedule.Frequency.Type == newSchedule.Frequency.Type && schedule.Frequency.Unit == newSchedule.Frequency.Unit && schedule.Warning.Type == newSchedule.Warning.Type && schedule.Warning.Unit == newSchedule.Warning.Unit))
                {
                    // Case two: schedules with this TemplateId exist, but none has the same
                    // frequency type and unit and the same warning type and unit. A template
                    // schedule that changed from every 1 month to every 2 months therefore adds a
                    // second entry and keeps the old one.
                    schedules.Add(new AssetSchedule()
                    {
                        DueStatus = DueStatus.Current,
                        Frequency = newSchedule.Frequency,
                        StartDate = newSchedule.DefaultStartDate,
                        TemplateId = newSchedule.TemplateId,
                        Warning = newSchedule.Warning,
                        TenantId = newSchedule.TenantId,
                        DueDate = CalculateNewScheduleDueDate(newSchedule)
                    });
                }
            }

            return schedules;
        }

        /// <summary>
        /// Applies only the values that are present in simpleAsset; null, empty strings and empty
        /// arrays leave the asset's current value in place, so this method cannot clear a field.
        /// </summary>
        public static Asset UpdateFromBasicAsset(Asset asset, BasicAssetProperties simpleAsset)
        {
            AssetAttribute[] newAttributes = new AssetAttribute[0];
            AssetSchedule[] newSchedules = new AssetSchedule[0];

            if (simpleAsset.Attributes != null && simpleAsset.Attributes.Any())
            {
                if (asset.Attributes == null || !asset.Attributes.Any())
                {
                    newAttributes = simpleAsset.Attributes;
                }
                else
                {
                    // Union removes duplicates using AssetAttribute's equality, keeping the
                    // asset's attributes first and then the incoming ones.
                    newAttributes = asset.Attributes.Union(simpleAsset.Attributes).ToArray();
                }

                asset.SetAttributes(newAttributes);
            }

            if (simpleAsset.Schedules != null && simpleAsset.Schedules.Any())
            {
                if (asset.Schedules == null || !asset.Schedules.Any())
                {
                    newSchedules = simpleAsset.Schedules;
                }
                else
                {
                    // Incoming schedules whose TemplateId the asset already has are skipped.
                    // Example: asset has templates A and B, incoming has A and C, so the result is
                    // the asset's A, B, then the incoming C. SetSchedules then fills missing ids
                    // and recomputes NextDueDate.
                    newSchedules = asset.Schedules.Union(simpleAsset.Schedules.Where(n => !asset.Schedules.Any(x => x.TemplateId == n.TemplateId))).ToArray();
                }
                asset.SetSchedules(newSchedules);
            }
            // Array.Resize assigns a new array to the local statusLog, which is then stored back on
            // the item.
            var statusLog = asset.StatusLog != null ? asset.StatusLog : new AssetStatus[0];
            // The incoming status is appended to the end of the log with no check against the last
            // entry, unlike AddStatus and SetStatus.
            if (simpleAsset.Status != null)
            {
                Array.Resize(ref statusLog, statusLog.Length + 1);
                statusLog[statusLog.Length - 1] = simpleAsset.Status;
                asset.StatusLog = statusLog;
            }
            if (!string.IsNullOrEmpty(simpleAsset.OwnerId))
            {
                // Each setter returns the same instance, so reassigning asset here and below keeps
                // the reference unchanged.
                asset = asset.SetOwnerId(simpleAsset.OwnerId);
            }
            if (!string.IsNullOrEmpty(simpleAsset.ManufacturerId))
            {
                asset = asset.SetManufacturerId(simpleAsset.ManufacturerId);
            }
            if (simpleAsset.TagIds != null && simpleAsset.TagIds.Length > 0)
            {
                asset = asset.SetTagIds(simpleAsset.TagIds);
            }
            if (simpleAsset.TagIdsToAdd != null && simpleAsset.TagIdsToAdd.Length > 0)
            {
                // Adds to the current TagIds without replacing them; a tag the asset already has
                // is not added again. If TagIds is null this throws.
                asset = asset.SetTagIds(asset.TagIds.Union(simpleAsset.TagIdsToAdd.Where(n => !asset.TagIds.Any(x => x.TagId == n.TagId))).ToArray());
            }
            if (!string.IsNullOrEmpty(simpleAsset.LocationId))
            {
                asset = asset.SetLocationId(simpleAsset.LocationId);
            }
            if (simpleAsset.ExpiryDate != null)
            {
                asset = asset.SetExpiryDate(simpleAsset.ExpiryDate);
            }
            if (simpleAsset.InServiceDate != null)
            {
                asset = asset.SetInServiceDate(simpleAsset.InServiceDate);
            }
            if (simpleAsset.DateOfManufacture != null)
            {
                asset = asset.SetDateOfManufacture(simpleAsset.DateOfManufacture);
            }
            if (!string.IsNullOrEmpty(simpleAsset.Description))
            {
                asset = asset.SetDescription(simpleAsset.Description);
            }
            // CurrentStatus and CustomStatusId change only when the incoming status carries a
            // Status value; the cast from the nullable value relies on that check.
            if (simpleAsset.Status != null)
            {
                if (simpleAsset.Status.Status != null)
                {
                    if (simpleAsset.Status.Status != null)
                    {
                        asset.CurrentStatus = (AssetStatusType)simpleAsset.Status.Status;
                        asset.CustomStatusId = simpleAsset.Status.CustomStatus;
                    }
                }
            }
            // Coordinates are written only when both latitude and longitude are supplied, so a
            // partial coordinate leaves the stored position as it was.
            if (simpleAsset.GpsCoordinate != null)
            {
                if (simpleAsset.GpsCoordinate.Latitude != null)
                {
                    if (simpleAsset.GpsCoordinate.Longitude != null)
                    {
                        asset.SetLatitude((double)simpleAsset.GpsCoordinate.Latitude);
                        asset.SetLongitude((double)simpleAsset.GpsCoordinate.Longitude);
                    }
                }
            }
            if (!string.IsNullOrEmpty(simpleAsset.Barcode))
            {
                asset = asset.SetBarcode(simpleAsset.Barcode);
            }
            // Goes through AddChipId for each value, so chip ids already on the asset in
            // upper-case form are not added a second time.
            if (simpleAsset.ChipIds != null && simpleAsset.ChipIds.Any())
            {
                asset = asset.AddChipIds(simpleAsset.ChipIds);
            }
            return asset;
        }

        /// <summary>
        /// Merges template data into an existing asset: attributes are matched by Id, schedules are
        /// merged by MergeSchedules, and the descriptive fields, tags and attachments are replaced
        /// outright with the template's values.
        /// </summary>
        public static Asset UpdateFromTemplate(Asset asset, IAssetTemplate assetTemplate)
        {
            // A new list, but it holds the asset's own attribute objects, so the fills below
            // modify those objects in place.
            var updatedAttributes = (asset.Attributes ?? Array.Empty<AssetAttribute>()).ToList();
            if (assetTemplate?.Attributes != null)
            {
                foreach (var attribute in assetTemplate.Attributes)
                {
                    var existingAttribute = updatedAttributes.FirstOrDefault(n => n.Id == attribute.Id);
                    if (existingAttribute == null)
                    {
                        updatedAttributes.Add(new AssetAttribute()
                        {
                            Id = attribute.Id,
                            UnitOfMeasurement = attribute.UnitOfMeasurement,
                            Value = attribute.Value,
                            DefaultValues = attribute.DefaultValues,
                            MaxThresholdValue = attribute.MaxThresholdValue,
                            MaxValue = attribute.MaxValue,
                            MinThresholdValue = attribute.MinThresholdValue,
                            MinValue = attribute.MinValue
                        });
                    }
                    else
                    {
                        // For an attribute the asset already has, only UnitOfMeasurement and Value
                        // are filled, and only when the asset's value is null; min, max,
                        // thresholds and defaults stay as the asset has them.
                        if (existingAttribute.UnitOfMeasurement == null)
                        {
                            if (attribute.UnitOfMeasurement != null)
                            {
                                existingAttribute.UnitOfMeasurement = attribute.UnitOfMeasurement;
                            }
                        }

                        if (existingAttribute.Value == null && attribute.Value != null)
                        {
                            existingAttribute.Value = attribute.Value;
                        }
                    }
                }
            }

            // A template schedule applies when its CustomerIds is null, empty, or contains this
            // asset's OwnerId. Example: CustomerIds holding only another owner's id is skipped for
            // this asset.
            var updatedSchedules = MergeSchedules(asset.Schedules, assetTemplate.Schedules.Where(n => (n.CustomerIds == null || n.CustomerIds.Any(x => x == asset.OwnerId)) || (n.CustomerIds != null && n.CustomerIds.Length == 0)).ToArray());

            // The cast to AssetTemplate throws InvalidCastException for other IAssetTemplate
            // implementations. TagIds and Attachments are replaced rather than merged, so tags set
            // on the asset but absent from the template are dropped.
            return asset.SetAssetTemplateId(((AssetTemplate)assetTemplate).Id)
                        .SetModelNumber(assetTemplate.ModelNumber)
                        .SetPartNumber(assetTemplate.PartNumber)
                        .SetImage(assetTemplate.Image)
                        .SetDiagram(assetTemplate.Diagram)
                        .SetDescription(assetTemplate.Description)
                        .SetTagIds(assetTemplate.TagIds)
                        .SetManufacturerId(assetTemplate.ManufacturerId)
                        .SetAttributes(updatedAttributes.ToArray())
                        .SetAttachments(assetTemplate.Attachments)
                        .SetSchedules(updatedSchedules.ToArray());
        }

        /// <summary>
        /// A null attachment is ignored; duplicates are not checked, so adding the same attachment
        /// twice stores it twice.
        /// </summary>
        public Asset AddAttachment(Attachment attachment)
        {
            if (attachment == null)
            {
                return this;
            }

            if (Attachments == null)
            {
                Attachments = new Attachment[] { attachment };
                return this;
            }

            // Builds a new array rather than changing the current one, so the property is
            // reassigned through SetAttachments.
            var list = Attachments.ToList();
            list.Add(attachment);
            SetAttachments(list.ToArray());

            return this;
        }

        /// <summary>
        /// Same pattern as AddAttachment: null is ignored, a null list becomes a one-item array,
        /// otherwise a new longer array is stored.
        /// </summary>
        public Asset AddAttribute(AssetAttribute assetAttribute)
        {
            if (assetAttribute == null)
            {
                return this;
            }

            if (Attributes == null)
            {
                Attributes = new AssetAttribute[] { assetAttribute };
                return this;
            }

            var list = Attributes.ToList();
            list.Add(assetAttribute);
            SetAttributes(list.ToArray());

            return this;
        }

        /// <summary>
        /// A null chip id is ignored. With no list yet, the value is stored as passed.
        /// </summary>
        public Asset AddChipId(string chipId)
        {
            if (chipId == null)
            {
                return this;
            }

            if (ChipId == null)
            {
                ChipId = new string[] { chipId };
                return this;
            }

            var list = ChipId.ToList();
            // The duplicate check compares the upper-cased value with the stored list. Example:
            // with ["AB"] stored, adding "ab" or "AB" changes nothing, while adding "cd" appends
            // "cd" as passed.
            if (!list.Contains(chipId.ToUpperInvariant()))
            {
                list.Add(chipId);
            }
            ChipId = list.ToArray();

            return this;
        }

        /// <summary>
        /// Null or empty input returns the asset unchanged; otherwise each id goes through
        /// AddChipId and its duplicate check.
        /// </summary>
        public Asset AddChipIds(string[] chipIds)
        {
            if (chipIds == null || !chipIds.Any())
            {
                return this;
            }

            foreach (var chipId in chipIds)
            {
                AddChipId(chipId);
            }

            return this;
        }

        /// <summary>
        /// A status whose Status is null is ignored. The new entry is appended only when its Status
        /// differs from the last entry's Status; CustomStatus is not compared here and
        /// CurrentStatus is not changed.
        /// </summary>
        public Asset AddStatus(AssetStatus status)
        {
            if (status.Status == null)
            {
                return this;
            }

            if (StatusLog == null || !StatusLog.Any())
            {
                StatusLog = new AssetStatus[] { status };
                return this;
            }

            var list = StatusLog.ToList();
            if (list.Last().Status != status.Status)
            {
                list.Add(status);
            }
            StatusLog = list.ToArray();

            return this;
        }

        /// <summary>
        /// A null tag is ignored, and a tag whose Id is already in Tags is not added again. The tag
        /// must be a DomainEntity so its Id can be read.
        /// </summary>
        public Asset AddTag(string tenantId, ITag tag)
        {
            if (tag != null)
            {
                var tagEntity = tag as DomainEntity;
                var existingTags = Tags.ToList();
                if (!existingTags.Any(n => n.Id == tagEntity.Id))
                {
                    existingTags.Add(TenantIdNameValueObject.CreateNew(tagEntity.Id, tag.Name, tenantId));
                }
                Tags = existingTags.ToArray();
                // TagIds is rebuilt entirely from Tags using this asset's TenantId, not the
                // tenantId argument, so any TagIds entry without a matching Tags entry is dropped.
                TagIds = existingTags.Select(n => new TagAssociation() { TagId = n.Id, TenantId = TenantId }).ToArray();
            }
            return this;
        }

        /// <summary>
        /// List.Remove drops only the first element equal to the argument; if none matches, an
        /// equal-length copy of the array is stored.
        /// </summary>
        public Asset RemoveAttachment(Attachment attachment)
        {
            if (attachment == null)
            {
                return this;
            }

            if (Attachments == null)
            {
                return this;
            }
            var list = Attachments.ToList();
            list.Remove(attachment);
            SetAttachments(list.ToArray());

            return this;
        }

        public Asset RemoveAttribute(AssetAttribute assetAttribute)
        {
            if (assetAttribute == null)
            {
                return this;
            }

            if (Attributes == null)
            {
                return this;
            }
            var list = Attributes.ToList();
            list.Remove(assetAttribute);
            SetAttributes(list.ToArray());

            return this;
        }

        /// <summary>
        /// The match is exact and case-sensitive. Example: with "AB" stored, RemoveChipId("ab")
        /// leaves the list unchanged. A null ChipId list is left alone.
        /// </summary>
        public Asset RemoveChipId(string chipId)
        {
            var list = ChipId?.ToList();
            if (list != null && list.Contains(chipId))
            {
                list.Remove(chipId);
                ChipId = list.ToArray();
            }
            return this;
        }

        /// <summary>
        /// Sets ChipId to null rather than an empty array; AddChipId and SetChipId both accept that
        /// state.
        /// </summary>
        public Asset RemoveChipIds()
        {
            ChipId = null;
            return this;
        }

        public Asset RemoveStatus(AssetStatus status)
        {
            if (StatusLog.Any())
            {
                var list = StatusLog.ToList();
                if (list.Contains(status))
                {
                    list.Remove(status);
                    StatusLog = list.ToArray();
                }
            }
            return this;
        }

        public Asset SetAssetTemplateId(string assetTemplateId)
        {
            AssetTemplateId = assetTemplateId;
            return this;
        }

        public Asset SetAttachments(Attachment[] attachments)
        {
            Attachments = attachments;
            return this;
        }

        public Asset SetAttributes(AssetAttribute[] attributes)
        {
            Attributes = attributes;
            return this;
        }

        public Asset SetBarcode(string barcode)
        {
            Barcode = barcode;
            return this;
        }

        /// <summary>
        /// A null argument becomes an empty array. The incoming array replaces ChipId only when its
        /// contents differ; otherwise the existing array is kept.
        /// </summary>
        public Asset SetChipId(string[] chipId)
        {
            chipId = chipId == null ? new string[0] : chipId;
            if (ChipId == null || !ChipId.SequenceEqual(chipId))
            {
                ChipId = chipId;
            }
            // Upper-cases in place, which also changes the caller's array when it was just
            // assigned. Example: ["ab", "Cd"] is stored as ["AB", "CD"].
            for (var i = 0; i < ChipId.Length; i++)
            {
                ChipId[i] = ChipId[i].ToUpperInvariant();
            }
            return this;
        }

        public Asset SetCoordinates(double? latitude, double? longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            return this;
        }

        /// <summary>
        /// The creator must be a DomainEntity; its Id becomes CreatorId and its corporate contact
        /// name becomes the Creator display value.
        /// </summary>
        public Asset SetCreator(ITenant creator)
        {
            var entity = creator as DomainEntity;
            SetCreatorId(entity.Id);
            Creator = IdNameValueObject.CreateNew(entity.Id, creator.CorporateContact.Name);
            return this;
        }

        public Asset SetCustomStatusId(string customStatusId)
        {
            CustomStatusId = customStatusId;
            return this;
        }

        public Asset SetDescription(string description)
        {
            Description = description;
            return this;
        }

        public Asset SetDiagram(Attachment diagram)
        {
            Diagram = diagram;
            return this;
        }

        /// <summary>
        /// Null clears both the id and the display object; otherwise both are set from the same
        /// entity so they stay in step.
        /// </summary>
        public Asset SetEcoCircle(IEcoCircle ecoCircle)
        {
            if (ecoCircle == null)
            {
                EcoCircleId = null;
                EcoCircle = null;
                return this;
            }
            var entity = ecoCircle as DomainEntity;
            SetEcoCircleId(entity.Id);
            EcoCircle = IdNameValueObject.CreateNew(entity.Id, ecoCircle.Name);
            return this;
        }

        public Asset SetEcoCircleId(string ecoCircleId)
        {
            EcoCircleId = ecoCircleId;
            return this;
        }

        public Asset SetHasPublicAccess(bool hasPublicAccess)
        {
            HasPublicAccess = hasPublicAccess;
            return this;
        }

        public Asset SetImage(Attachment image)
        {
            Image = image;
            return this;
        }

        public Asset SetIsShownByEcoCircle(bool isShownByEcoCircle)
        {
            IsShownByEcoCircle = isShownByEcoCircle;
            return this;
        }

        public Asset SetLastCompletionStatus(FormStatus? formStatus)
        {
            LastCompletionStatus = formStatus;
            return this;
        }

        /// <summary>
        /// Delegates to the base implementation and returns this as Asset so the call fits the
        /// fluent chains.
        /// </summary>
        public Asset SetLocation(ILocation location)
        {
            base.SetLocation(location);
            return this;
        }

        public Asset SetLocationId(string locationId)
        {
            LocationId = locationId;
            return this;
        }

        /// <summary>
        /// Unlike SetEcoCircle, a null manufacturer leaves ManufacturerId and Manufacturer
        /// unchanged rather than clearing them.
        /// </summary>
        public Asset SetManufacturer(IManufacturer manufacturer)
        {
            if (manufacturer != null)
            {
                var entity = manufacturer as DomainEntity;
                SetManufacturerId(entity.Id);
                Manufacturer = IdNameValueObject.CreateNew(entity.Id, manufacturer.Name);
            }
            return this;
        }

        public Asset SetManufacturerId(string manufacturerId)
        {
            ManufacturerId = manufacturerId;
            return this;
        }

        public Asset SetNumber(string number)
        {
            // Leading and trailing whitespace is removed, so "  A-12 " is stored as "A-12"; null
            // stays null.
            Number = number?.Trim();
            return this;
        }

        /// <summary>
        /// The owner must be a DomainEntity; its Id becomes OwnerId and its corporate contact name
        /// becomes the Owner display value.
        /// </summary>
        public Asset SetOwner(ITenant owner)
        {
            var entity = owner as DomainEntity;
            SetOwnerId(entity.Id);
            Owner = IdNameValueObject.CreateNew(entity.Id, owner.CorporateContact.Name);
            return this;
        }

        public Asset SetOwnerId(string ownerId)
        {
            OwnerId = ownerId;
            return this;
        }

        /// <summary>
        /// The parent's display name is its Number; null clears both Parent and ParentId.
        /// </summary>
        public Asset SetParent(IAsset asset)
        {
            if (asset != null)
            {
                var entity = asset as DomainEntity;
                SetParentId(entity.Id);
                Parent = IdNameValueObject.CreateNew(entity.Id, asset.Number);
            }
            else
            {
                Parent = null;
                ParentId = null;
            }
            return this;
        }

        /// <summary>
        /// Schedules with a null or empty Id get an "assetSchedule::" plus GUID id, which changes
        /// the schedule objects that were passed in.
        /// </summary>
        public Asset SetSchedules(AssetSchedule[] schedules)
        {
            if (schedules != null)
            {
                foreach (var schedule in schedules.Where(n => string.IsNullOrEmpty(n.Id)))
                {
                    schedule.Id = "assetSchedule::" + Guid.NewGuid().ToString();
                }
                // NextDueDate becomes the earliest DueDate among schedules that have a TemplateId
                // and a complete frequency. Example: qualifying schedules due in 10 and 3 days set
                // it to the one due in 3 days. With none qualifying, NextDueDate keeps its old
                // value.
                if (schedules.Where(n => n.TemplateId != null && n.Frequency != null && n.Frequency.Type != null && n.Frequency.Unit != null).Count() > 0)
                {
                    var nextDueInterval = schedules.Where(n => n.TemplateId != null && n.Frequency != null && n.Frequency.Type != null && n.Frequency.Unit != null).OrderBy(n => n.DueDate).FirstOrDefault();
                    if (nextDueInterval != null)
                    {
                        NextDueDate = nextDueInterval.DueDate;
                    }
                }
            }
            Schedules = schedules;
            return this;
        }

        public Asset SetSerialNumber(string serialNumber)
        {
            SerialNumber = serialNumber;
            return this;
        }

        /// <summary>
        /// With an empty or null log, the status becomes the only entry and CurrentStatus is left
        /// unchanged.
        /// </summary>
        public Asset SetStatus(AssetStatus status)
        {
            if (StatusLog == null || !StatusLog.Any())
            {
                StatusLog = new AssetStatus[] { status };
                return this;
            }

            // The newest entry by Date is compared on both Status and CustomStatus; a change in
            // either appends the new status and updates CurrentStatus. The stored log is the
            // existing entries in descending date order followed by the new one.
            var list = StatusLog.OrderByDescending(x => x.Date).ToList();
            if (list.First().Status?.GetHashCode() != status.Status?.GetHashCode() || list.First().CustomStatus?.GetHashCode() != status.CustomStatus?.GetHashCode())
            {
                list.Add(status);
                StatusLog = list.ToArray();
                CurrentStatus = (AssetStatusType)status.Status;
            }
            return this;
        }

        public Asset SetTagIds(TagAssociation[] tagIds)
        {
            TagIds = tagIds;
            return this;
        }

        public Asset SetThumbnail(string filename)
        {
            Thumbnail = filename;
            return this;
        }

        /// <summary>
        /// Changes only the owner and location ids; the Owner and Location display objects are left
        /// as they were.
        /// </summary>
        public Asset Transfer(string ownerId, string locationId)
        {
            SetOwnerId(ownerId);
            SetLocationId(locationId);
            return this;
        }

        /// <summary>
        /// A null source throws TESSALinkException. TenantId, CreatorId, CreationDate,
        /// HasPublicAccess, IsShownByEcoCircle and the status log are not copied; the existing log
        /// is kept, or set to an empty array if it was null.
        /// </summary>
        public Asset Update(IAsset asset)
        {
            if (asset == null)
            {
                throw new TESSALinkException(nameof(asset));
            }

            CurrentStatus = asset.CurrentStatus;
            IsCertChecked = asset.IsCertChecked;
            if (StatusLog == null)
            {
                StatusLog = new AssetStatus[0];
            }

            // Values pass through the same setters as elsewhere, so chip ids are upper-cased,
            // Number is trimmed, and schedule ids and NextDueDate are filled.
            return SetAttachments(asset.Attachments)
                  .SetAttributes(asset.Attributes)
                  .SetBarcode(asset.Barcode)
                  .SetTagIds(asset.TagIds)
                  .SetChipId(asset.ChipId)
                  .SetDateOfManufacture(asset.DateOfManufacture)
                  .SetDescription(asset.Description)
                  .SetDiagram(asset.Diagram)
                  .SetExpiryDate(asset.ExpiryDate)
                  .SetImage(asset.Image)
                  .SetInServiceDate(asset.InServiceDate)
                  .SetLatitude(asset.Latitude)
                  .SetLongitude(asset.Longitude)
                  .SetLocationId(asset.LocationId)
                  .SetManufacturerId(asset.ManufacturerId)
                  .SetModelNumber(asset.ModelNumber)
                  .SetNumber(asset.Number)
                  .SetOwnerId(asset.OwnerId)
                  .SetParentContainerId(asset.ParentContainerId)
                  .SetParentId(asset.ParentId)
                  .SetPartNumber(asset.PartNumber)
                  .SetSerialNumber(asset.SerialNumber)
                  .SetSchedules(asset.Schedules)
                  .SetThumbnail(asset.Thumbnail)
                  .SetEcoCircleId(asset.EcoCircleId)
                  .SetLastCompletionStatus(asset.LastCompletionStatus)
                  .SetAssetTemplateId(asset.AssetTemplateId)
                  .SetCustomStatusId(asset.CustomStatusId);
        }

        /// <summary>
        /// Adds one frequency interval to the template's DefaultStartDate. Example: Week with Unit
        /// 3 adds 21 days, and Month with Unit 2 adds two calendar months.
        /// </summary>
        private static DateTime CalculateNewScheduleDueDate(AssetTemplateSchedule newSchedule)
        {
            if (newSchedule.Frequency != null && newSchedule.Frequency.Type != null && newSchedule.Frequency.Unit != null)
            {
                switch (newSchedule.Frequency.Type)
                {
                    case IntervalType.Day:
                        return newSchedule.DefaultStartDate.AddDays((int)newSchedule.Frequency.Unit);

                    case IntervalType.Month:
                        return newSchedule.DefaultStartDate.AddMonths((int)newSchedule.Frequency.Unit);

                    case IntervalType.Week:
                        return newSchedule.DefaultStartDate.AddDays(((int)newSchedule.Frequency.Unit) * 7);

                    case IntervalType.Year:
                        return newSchedule.DefaultStartDate.AddYears((int)newSchedule.Frequency.Unit);
                }
            }

            // A missing frequency, type or unit, or an interval type not handled above, leaves the
            // due date equal to the start date.
            return newSchedule.DefaultStartDate;
        }

        /// <summary>
        /// The private setters below can only be called inside this class, where the factories,
        /// UpdateFromBasicAsset and Update use them in their fluent chains.
        /// </summary>
        private Asset SetCreationDate(DateTime? creationDate)
        {
            CreationDate = creationDate;
            return this;
        }

        private Asset SetCurrentStatus(AssetStatusType currentStatus)
        {
            CurrentStatus = currentStatus;
            return this;
        }

        private Asset SetDateOfManufacture(DateTime? dateOfManufacture)
        {
            DateOfManufacture = dateOfManufacture;
            return this;
        }

        private Asset SetExpiryDate(DateTime? expiryDate)
        {
            ExpiryDate = expiryDate;
            return this;
        }

        private Asset SetInServiceDate(DateTime? inServiceDate)
        {
            InServiceDate = inServiceDate;
            return this;
        }

        private Asset SetLatitude(double? latitude)
        {
            Latitude = latitude;
            return this;
        }

        private Asset SetLongitude(double? longitude)
        {
            Longitude = longitude;
            return this;
        }

        private Asset SetModelNumber(string modelNumber)
        {
            ModelNumber = modelNumber;
            return this;
        }

        private Asset SetParentContainerId(string parentContainerId)
        {
            ParentContainerId = parentContainerId;
            return this;
        }

        private Asset SetParentId(string parentId)
        {
            ParentId = parentId;
            return this;
        }

        private Asset SetPartNumber(string partNumber)
        {
            PartNumber = partNumber;
            return this;
        }

        /// <summary>
        /// Sets both TenantId and CreatorId, so a newly created asset names its tenant as its
        /// creator until SetCreator changes it.
        /// </summary>
        private Asset SetTenant(string tenantId)
        {
            TenantId = tenantId;
            CreatorId = tenantId;
            return this;
        }
    }
}
