using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Assets
{
    /// <summary>
    /// Fields of the asset message, shared by its input and output forms.
    /// </summary>
    public interface IAssetMessage : IMessage
    {
    }
}
