/*
 * Bundles an AssetAttribute array with a Form in a ValueObject; neither property sets a JSON name
 * or a validation rule.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;

namespace PribeVio.TESSALink.WebApi.Messages.Attributes
{
    public class AttributeSetFormInputMessage : ValueObject
    {
        public AssetAttribute[] AssetAttributes { get; set; }
        public Form Form { get; set; }
    }
}
