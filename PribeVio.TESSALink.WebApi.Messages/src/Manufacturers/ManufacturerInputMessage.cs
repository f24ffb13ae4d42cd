/*
 * Input form of a manufacturer, adding nothing to ManufacturerMessage.
 */
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.Manufacturers
{
    public class ManufacturerInputMessage : ManufacturerMessage<ManufacturerInputMessage>, IManufacturerInputMessage
    {
    }
}
