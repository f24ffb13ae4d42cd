using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Pallets;
using System;

namespace PribeVio.TESSALink.WebApi.Messages.Pallets
{
    /// <summary>
    /// Response shape of the pallet. It reads as IPallet, so the domain factory can copy from it.
    /// </summary>
    public interface IPalletOutputMessage : IPalletMessage, IOutputMessage, IPallet
    {
        Asset[] Assets { get; set; }
        string Code { get; set; }
        String TenantName { get; set; }
        Pallet ToPallet();
    }
}
