/*
 * Closes the generic check-in/out message base over itself to give a concrete input message type
 * that adds no members of its own.
 */
using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.AssetCheckInOuts
{
    public class AssetCheckInOutInputMessage : AssetCheckInOutMessage<AssetCheckInOutInputMessage>, IAssetCheckInOutInputMessage
    {
    }
}
