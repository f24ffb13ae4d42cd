/*
 * Concrete input form of the asset list message, adding no members.
 */
using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.AssetLists
{
    public class AssetListInputMessage : AssetListMessage<AssetListInputMessage>, IAssetListInputMessage
    {
    }
}
