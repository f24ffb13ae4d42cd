/*
 * Adds no members; every field comes from AssetMessage, which is closed over this same type.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CustomStatuses;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    public class AssetInputMessage : AssetMessage<AssetInputMessage>, IAssetInputMessage
    {
    }
}
