/*
 * Custom status input with no members of its own; it also marks itself as an IInputMessage.
 */
using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.CustomStatuses
{
    public class CustomStatusInputMessage : CustomStatusMessage<CustomStatusInputMessage>, ICustomStatusInputMessage, IInputMessage
    {

    }
}
