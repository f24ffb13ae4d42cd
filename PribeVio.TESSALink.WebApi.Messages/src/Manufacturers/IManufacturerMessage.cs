using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Manufacturers
{
    /// <summary>
    /// Fields of the manufacturer message, shared by its input and output forms.
    /// </summary>
    public interface IManufacturerMessage : IMessage
    {
    }
}
