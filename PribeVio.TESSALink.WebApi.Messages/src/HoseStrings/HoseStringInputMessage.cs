/*
 * Input form of a hose string, with no members of its own beyond what HoseStringMessage supplies.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.HoseStrings
{
    public class HoseStringInputMessage : HoseStringMessage<HoseStringInputMessage>, IHoseStringInputMessage
    {
    }
}
