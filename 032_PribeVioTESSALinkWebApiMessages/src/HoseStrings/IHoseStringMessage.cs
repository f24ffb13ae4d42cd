using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.HoseStrings;

namespace PribeVio.TESSALink.WebApi.Messages.HoseStrings
{
    /// <summary>
    /// Fields of the hose string message, shared by its input and output forms.
    /// </summary>
    public interface IHoseStringMessage : IMessage
    {
        string[] AssetIds { get; set; }
        Asset[] Assets { get; set; }
        HoseStringOperationStatus CurrentOperationStatus { get; }
        IdNameValueObject Location { get; set; }
        string LocationId { get; set; }
        string OperationCurrentTime { get; }
        HoseStringOperation[] Operations { get; set; }
        string OperationTotalTime { get; }
        string TenantId { get; set; }
    }
}
