/*
 * Asset projections in Data, an awaitable Load and a synchronous Unload make up this contract.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    public interface IFillFormViewModel
    {
        ObservableCollection<IAssetProjection> Data { get; set; }
        Task Load();
        void Unload();
    }
}
