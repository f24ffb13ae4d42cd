/*
 * Attribute input with no members of its own; all fields come from AttributeMessage.
 */
using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Attributes
{
    public class AttributeInputMessage : AttributeMessage<AttributeInputMessage>, IAttributeInputMessage
    {
    }
}
