using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Tags;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    /// <summary>
    /// Fields of the asset message, shared by its input and output forms.
    /// </summary>
    public interface IAssetMessage : IMessage
    {
        string AssetTemplateId { get; set; }
        Attachment[] Attachments { get; set; }
        AssetAttribute[] Attributes { get; set; }
        string Barcode { get; set; }
        bool HasChipIds { get; set; }
        string[] ChipId { get; set; }
        DateTime? CreatedDate { get; set; }
        DateTime? CreationDate { get; set; }
        DateTime? CreationDateWithoutTime { get; }
        Model.CertCheck.ResultType CertCheckStatus { get; set; }
        IdNameValueObject Creator { get; set; }
        string CreatorId { get; set; }
        AssetStatusType CurrentStatus { get; set; }
        IdNameValueObject CustomStatus { get; set; }
        string CustomStatusId { get; set; }
        DateTime? DateOfManufacture { get; set; }
        string Description { get; set; }
        Attachment Diagram { get; set; }
        IdNameValueObject EcoCircle { get; set; }
        string EcoCircleId { get; set; }
        DateTime? ExpiryDate { get; set; }
        bool HasPublicAccess { get; set; }
        Attachment Image { get; set; }
        DateTime? InServiceDate { get; set; }
        bool IsCertChecked { get; set; }
        bool IsCheckedOut { get; set; }
        bool IsShownByEcoCircle { get; set; }
        AssetCheckInOut LastCheckInOut { get; set; }
        FormStatus? LastCompletionStatus { get; set; }
        double? Latitude { get; set; }
        IdNameValueObject Location { get; set; }
        string LocationFullName { get; }
        string LocationId { get; set; }
        double? Longitude { get; set; }
        IdNameValueObject Manufacturer { get; set; }
        string ManufacturerId { get; set; }
        string ModelNumber { get; set; }
        DateTime? NextDueDate { get; set; }
        DueStatus? NextDueStatus { get; set; }
        string Number { get; set; }
        IdNameValueObject Owner { get; set; }
        string OwnerId { get; set; }
        IdNameValueObject Parent { get; set; }
        string ParentContainerId { get; set; }
        string ParentId { get; set; }
        IdNameValueObject ParentLocation { get; set; }
        string PartNumber { get; set; }
        CustomStatus ResolvedStatus { get; }
        AssetSchedule[] Schedules { get; set; }
        string SerialNumber { get; set; }
        AssetStatus[] StatusLog { get; set; }
        TagAssociation[] TagIds { get; set; }
        string TagNames { get; set; }
        TenantIdNameValueObject[] Tags { get; set; }
        string Thumbnail { get; set; }
    }
}
