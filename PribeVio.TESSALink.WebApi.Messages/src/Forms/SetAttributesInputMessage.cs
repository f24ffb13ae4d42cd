/*
 * Input pairing an Asset model and a Form model, bound by their C# property names.
 */
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;

namespace PribeVio.TESSALink.WebApi.Messages.Forms
{
    public class SetAttributesInputMessage : IInputMessage
    {
        public Asset Asset { get; set; }
        public Form Form { get; set; }
    }
}
