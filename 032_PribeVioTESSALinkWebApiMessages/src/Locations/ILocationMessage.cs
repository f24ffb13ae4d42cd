using PribeVio.Ignite;
using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Locations
{
    /// <summary>
    /// Fields of the location message, shared by its input and output forms.
    /// </summary>
    public interface ILocationMessage : IMessage
    {
        double? Latitude { get; set; }
        double? Longitude { get; set; }
        string Name { get; set; }
        string Notes { get; set; }
        int? Order { get; set; }
        IdNameValueObject ParentLocation { get; set; }
        string ParentLocationId { get; set; }
        string TenantId { get; set; }
    }
}
