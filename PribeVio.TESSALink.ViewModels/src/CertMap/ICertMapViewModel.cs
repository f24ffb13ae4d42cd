/*
 * Awaitable Load and ApplyFilter, plus a RefreshMapCamera event with no payload.
 */
using System;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.CertMap
{
    public interface ICertMapViewModel
    {
        event Action RefreshMapCamera;

        Task ApplyFilter();
        Task Load();
    }
}
