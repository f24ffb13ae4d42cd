/*
 * Contract holding a settable collection of asset projections, with an awaitable Load.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    public interface IApplyAttachmentsViewModel
    {
        ObservableCollection<IAssetProjection> Assets { get; set; }
        Task Load();
    }
}
