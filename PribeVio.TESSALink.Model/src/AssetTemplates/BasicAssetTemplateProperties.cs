using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Tags;

namespace PribeVio.TESSALink.Model.AssetTemplates
{
    /// <summary>
    /// The properties a mass edit applies to several asset templates. Empty fields mean "no
    /// change"; attributes and schedules are merged into the existing ones, and tags are added
    /// and removed by TagId.
    /// </summary>
    public class BasicAssetTemplateProperties : ValueObject
    {
        public AssetTemplateAttribute[] Attributes { get; set; }
        public string Description { get; set; }
        public Attachment Diagram { get; set; }
        public Attachment Image { get; set; }
        public string ManufacturerId { get; set; }
        public string ModelNumber { get; set; }
        public AssetTemplateSchedule[] Schedules { get; set; }
        public TagAssociation[] TagIdsToInsert { get; set; }
        public TagAssociation[] TagIdsToRemove { get; set; }
    }
}
