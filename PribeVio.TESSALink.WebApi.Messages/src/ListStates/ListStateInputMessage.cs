/*
 * Input form of a saved list state, adding nothing to ListStateMessage.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.ListStates
{
    public class ListStateInputMessage : ListStateMessage<ListStateInputMessage>, IListStateInputMessage
    {
    }
}
