/*
 * Contract exposing only a settable collection of asset projections named Data.
 */
using PribeVio.TESSALink.Model.Assets;
using System.Collections.ObjectModel;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    public interface IBeginContinueWorkflowViewModel
    {
        ObservableCollection<IAssetProjection> Data { get; set; }
    }
}
