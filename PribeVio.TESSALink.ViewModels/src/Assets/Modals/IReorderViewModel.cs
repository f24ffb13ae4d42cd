/*
 * Contract exposing only a settable Data collection of asset projections.
 */
using PribeVio.TESSALink.Model.Assets;
using System.Collections.ObjectModel;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    public interface IReorderViewModel
    {
        ObservableCollection<IAssetProjection> Data { get; set; }
    }
}
