using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Reorders;

namespace PribeVio.TESSALink.WebApi.Messages.Reorder
{
    /// <summary>
    /// Response shape of the reorder. It reads as IReorder, so the domain factory can copy from it.
    /// </summary>
    public interface IReorderOutputMessage : IReorderMessage, IOutputMessage, IReorder
    {
    }
}
