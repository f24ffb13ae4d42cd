using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Attributes;

namespace PribeVio.TESSALink.WebApi.Messages.Attributes
{
    /// <summary>
    /// Fields of the attribute message, shared by its input and output forms.
    /// </summary>
    public interface IAttributeMessage : IMessage
    {
        AttributeDataType DataType { get; set; }
        string Name { get; set; }
    }
}
