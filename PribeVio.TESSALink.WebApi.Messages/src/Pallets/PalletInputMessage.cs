/*
 * Input form of a pallet, adding nothing to PalletMessage.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Pallets
{
    public class PalletInputMessage : PalletMessage<PalletInputMessage>, IPalletInputMessage
    {
    }
}
