using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.WebApi.Messages.CustomStatuses
{
    /// <summary>
    /// Fields of the custom status message, shared by its input and output forms.
    /// </summary>
    public interface ICustomStatusMessage : IMessage
    {
        AssetStatusType BasedOn { get; set; }
        string Name { get; set; }
    }
}
