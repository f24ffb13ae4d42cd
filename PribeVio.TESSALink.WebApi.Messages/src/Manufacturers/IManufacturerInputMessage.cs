using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Manufacturers
{
    /// <summary>
    /// Request body of the manufacturer.
    /// </summary>
    public interface IManufacturerInputMessage : IManufacturerMessage, IInputMessage
    {
    }
}
