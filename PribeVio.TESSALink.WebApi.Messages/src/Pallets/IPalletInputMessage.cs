using PribeVio.Ignite.Messages;

namespace PribeVio.TESSALink.WebApi.Messages.Pallets
{
    /// <summary>
    /// Request body of the pallet.
    /// </summary>
    public interface IPalletInputMessage : IPalletMessage, IInputMessage
    {
    }
}
