using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Manufacturers;

namespace PribeVio.TESSALink.WebApi.Messages.Manufacturers
{
    /// <summary>
    /// Response shape of the manufacturer. It reads as IManufacturer, so the domain factory can
    /// copy from it.
    /// </summary>
    public interface IManufacturerOutputMessage : IManufacturerMessage, IOutputMessage, IManufacturer
    {
    }
}
