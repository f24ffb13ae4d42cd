using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Reorders;

namespace PribeVio.TESSALink.WebApi.Messages.Reorder
{
    /// <summary>
    /// Request body of the reorder.
    /// </summary>
    public interface IReorderInputMessage : IReorderMessage, IInputMessage
    {
        string[] AssetIds { get; set; }
    }
}
