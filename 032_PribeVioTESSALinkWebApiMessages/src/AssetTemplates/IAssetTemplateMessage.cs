using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Tags;

namespace PribeVio.TESSALink.WebApi.Messages.AssetTemplates
{
    /// <summary>
    /// Fields of the asset template message, shared by its input and output forms.
    /// </summary>
    public interface IAssetTemplateMessage : IMessage
    {
        Attachment[] Attachments { get; set; }
        AssetTemplateAttribute[] Attributes { get; set; }
        string Description { get; set; }
        Attachment Diagram { get; set; }
        Attachment Image { get; set; }
        bool IsMasterTemplate { get; set; }
        IdNameValueObject Manufacturer { get; set; }
        string ManufacturerId { get; set; }
        string ModelNumber { get; set; }
        string PartNumber { get; set; }
        AssetTemplateSchedule[] Schedules { get; set; }
        TagAssociation[] TagIds { get; set; }
        string TagNames { get; set; }
        IdNameValueObject[] Tags { get; set; }
    }
}
