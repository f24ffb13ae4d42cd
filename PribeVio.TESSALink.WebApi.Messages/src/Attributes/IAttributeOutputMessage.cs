using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Attributes;

namespace PribeVio.TESSALink.WebApi.Messages.Attributes
{
    /// <summary>
    /// Response shape of the attribute. It reads as IAttribute, so the domain factory can copy from
    /// it.
    /// </summary>
    public interface IAttributeOutputMessage : IAttributeMessage, IOutputMessage, IAttribute
    {
    }
}
