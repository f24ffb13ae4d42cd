/*
 * Filter set for an export, read-only except for EntityIds. Six text filters, AssetNumber, CustPO,
 * ModelNumber, Order, PartNumber and SerialNumber, each come with a nullable Exact flag and an
 * Operation string. Five dates come as Start and End pairs of nullable DateTime values.
 */
using PribeVio.Ignite;

using System;

namespace PribeVio.TESSALink.Model.Exports
{
    public interface IExportInputParameters
    {
        string AssetNumber { get; }
        /// <summary>
        /// Nullable, so an unset value is null, which is distinct from false; the other Exact flags
        /// and bool? switches work the same way.
        /// </summary>
        bool? AssetNumberExact { get; }
        string AssetNumberOperation { get; }
        string Barcode { get; }
        string[] ChipIds { get; }
        DateTime? CompletedDateEnd { get; }
        DateTime? CompletedDateStart { get; }
        DateTime? CreatedDateEnd { get; }
        DateTime? CreatedDateStart { get; }
        string CustPO { get; }
        bool? CustPOExact { get; }
        string CustPOOperation { get; }
        string DataType { get; }
        DateTime? DateOfManufactureEnd { get; }
        DateTime? DateOfManufactureStart { get; }
        string Description { get; }
        /// <summary>
        /// The only settable member, so code that holds the interface can replace the entity ids
        /// but nothing else.
        /// </summary>
        string[] EntityIds { get; set; }
        string EntityType { get; }
        DateTime? ExpiryDateEnd { get; }
        DateTime? ExpiryDateStart { get; }
        IdNameValueObject FormTemplate { get; }
        string FormTemplateId { get; }
        IdNameValueObject FormType { get; }
        string FormTypeId { get; }
        bool? HasDiagram { get; }
        bool? HasImage { get; }
        bool? IncludeAttachments { get; }
        bool? IncludeOptOut { get; }
        DateTime? InServiceDateEnd { get; }
        DateTime? InServiceDateStart { get; }
        bool? IsGlobal { get; }
        bool? IsMasterTemplate { get; }
        bool? IsPassFail { get; }
        /// <summary>
        /// Location is given four ways: a reference, an id string, an array of references and a
        /// parent location id.
        /// </summary>
        IdNameValueObject Location { get; }
        string LocationId { get; }
        IdNameValueObject[] Locations { get; }
        IdNameValueObject Manufacturer { get; }
        string ManufacturerId { get; }
        string ModelNumber { get; }
        bool? ModelNumberExact { get; }
        string ModelNumberOperation { get; }
        string Name { get; }
        string Order { get; }
        bool? OrderExact { get; }
        string OrderOperation { get; }
        IdNameValueObject Owner { get; }
        string OwnerId { get; }
        string ParentLocationId { get; }
        string PartNumber { get; }
        bool? PartNumberExact { get; }
        string PartNumberOperation { get; }
        string PerformedBy { get; }
        string Result { get; }
        bool SearchByAsset { get; }
        string SerialNumber { get; }
        bool? SerialNumberExact { get; }
        string SerialNumberOperation { get; }
        string Status { get; }
        string[] TagIds { get; }

        /// <summary>
        /// A plain int with no unit stated; unlike the flags it cannot be null, so an unset value
        /// reads as 0.
        /// </summary>
        int TimeZoneOffset { get; }
    }
}
