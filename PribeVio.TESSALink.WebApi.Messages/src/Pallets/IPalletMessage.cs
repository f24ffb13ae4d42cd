using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Pallets
{
    /// <summary>
    /// Fields of the pallet message, shared by its input and output forms.
    /// </summary>
    public interface IPalletMessage : IMessage
    {
    }
}
