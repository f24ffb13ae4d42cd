/*
 * Contract holding a settable Assets collection of projections, with an awaitable Load.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.ViewModels.Forms
{
    public interface IChangeOrderAndPoNumberViewModel
    {
        ObservableCollection<IAssetProjection> Assets { get; set; }
        Task Load();
    }
}
