using PribeVio.Ignite;

namespace PribeVio.TESSALink.Model.Reports.ReorderEmailReport
{
    /// <summary>
    /// An asset as listed in a reorder e-mail: number, description, location, tags and, when
    /// asked for, its attributes.
    /// </summary>
    public class ReorderEmailAsset
    {
        public ReorderEmailAttribute[] Attributes { get; set; }
        public string Description { get; set; }
        public IdNameValueObject Location { get; set; }
        public string Number { get; set; }
        public TenantIdNameValueObject[] Tags { get; set; }
    }
}
