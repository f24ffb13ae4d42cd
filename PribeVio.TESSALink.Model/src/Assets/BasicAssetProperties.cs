/*
 * Holds optional asset fields as plain auto-properties, which, unlike the other value objects
 * here, do not go through SetProperty.
 */
using System;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Tags;

namespace PribeVio.TESSALink.Model.Assets
{
    public class BasicAssetProperties : ValueObject
    {
        public AssetAttribute[] Attributes { get; set; }
        public string Barcode { get; set; }
        public string[] ChipIds { get; set; }
        public DateTime? DateOfManufacture { get; set; }
        public string Description { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public GpsCoordinate GpsCoordinate { get; set; }
        public DateTime? InServiceDate { get; set; }
        public string LocationId { get; set; }
        public string ManufacturerId { get; set; }
        public string OwnerId { get; set; }
        /// <summary>
        /// Each AssetSchedule gets its own "assetSchedule::" Id from a new Guid when constructed.
        /// </summary>
        public AssetSchedule[] Schedules { get; set; }
        /// <summary>
        /// Its ResolvedStatus prefers a non-empty CustomStatus over the Status enum text.
        /// </summary>
        public AssetStatus Status { get; set; }
        public TagAssociation[] TagIds { get; set; }
        public TagAssociation[] TagIdsToAdd { get; set; }
    }
}
