/*
 * Read-only fields of an asset, except attachments and the status log, which IAsset adds. Many
 * references come in pairs of an IdNameValueObject and a matching id string, such as Owner and
 * OwnerId or Location and LocationId. Status is held three ways: a built-in AssetStatusType, a
 * custom status reference with its id, and a resolved CustomStatus.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tags;

using System;

namespace PribeVio.TESSALink.Model.Assets
{
    public interface IAssetProjection : IAggregateRoot
    {
        string AssetTemplateId { get; }
        AssetAttribute[] Attributes { get; }
        string Barcode { get; }
        /// <summary>
        /// Non-nullable, so an unset value is the enum's zero member, Unknown.
        /// </summary>
        ResultType CertCheckStatus { get; }
        /// <summary>
        /// An array despite the singular name, so an asset can carry several chip ids; HasChipIds
        /// is a separate flag.
        /// </summary>
        string[] ChipId { get; }
        DateTime? CreationDate { get; }
        DateTime? CreationDateWithoutTime { get; }
        IdNameValueObject Creator { get; }
        string CreatorId { get; }
        AssetStatusType CurrentStatus { get; }
        IdNameValueObject CustomStatus { get; }
        string CustomStatusId { get; }
        DateTime? DateOfManufacture { get; }
        string Description { get; }
        Attachment Diagram { get; }
        string EcoCircleId { get; }
        DateTime? ExpiryDate { get; }
        bool HasChipIds { get; }
        bool HasPublicAccess { get; }
        Attachment Image { get; }
        DateTime? InServiceDate { get; }
        bool IsCertChecked { get; }
        bool IsCheckedOut { get; }
        bool IsShownByEcoCircle { get; }
        AssetCheckInOut LastCheckInOut { get; }
        /// <summary>
        /// Nullable, so an absent status is null, which stays distinct from the zero member
        /// InProgress.
        /// </summary>
        FormStatus? LastCompletionStatus { get; }
        double? Latitude { get; }
        IdNameValueObject Location { get; }
        string LocationFullName { get; }
        string LocationId { get; }
        double? Longitude { get; }
        IdNameValueObject Manufacturer { get; }
        string ManufacturerId { get; }
        string ModelNumber { get; }
        DateTime? NextDueDate { get; }
        DueStatus? NextDueStatus { get; }
        string Number { get; }
        IdNameValueObject Owner { get; }
        string OwnerId { get; }
        IdNameValueObject Parent { get; }
        string ParentContainerId { get; }
        string ParentId { get; }
        IdNameValueObject ParentLocation { get; }
        string PartNumber { get; }
        CustomStatus ResolvedStatus { get; }
        AssetSchedule[] Schedules { get; }
        string SerialNumber { get; }
        TagAssociation[] TagIds { get; }
        string TagNames { get; }
        /// <summary>
        /// Holds TenantIdNameValueObject items, unlike the IdNameValueObject tags of templates and
        /// categories.
        /// </summary>
        TenantIdNameValueObject[] Tags { get; }
        string Thumbnail { get; }
    }
}
