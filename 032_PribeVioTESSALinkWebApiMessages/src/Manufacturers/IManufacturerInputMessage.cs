using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Manufacturers;

namespace PribeVio.TESSALink.WebApi.Messages.Manufacturers
{
    /// <summary>
    /// Request body of the manufacturer.
    /// </summary>
    public interface IManufacturerInputMessage : IManufacturer, IInputMessage
    {
    }
}
