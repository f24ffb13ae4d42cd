using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Manufacturers;

namespace PribeVio.TESSALink.WebApi.Messages.Manufacturers
{
    /// <summary>
    /// Response shape of the manufacturer.
    /// </summary>
    public interface IManufacturerOutputMessage : IManufacturer, IOutputMessage
    {
        Manufacturer ToManufacturer();
    }
}
