using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Pallets;

namespace PribeVio.TESSALink.WebApi.Messages.Pallets
{
    /// <summary>
    /// Response shape of the pallet. It reads as IPallet, so the domain factory can copy from it.
    /// </summary>
    public interface IPalletOutputMessage : IPalletMessage, IOutputMessage, IPallet
    {
    }
}
