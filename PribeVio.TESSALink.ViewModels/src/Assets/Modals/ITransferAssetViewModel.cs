/*
 * Asset projections in Data, plus an IsMassAction flag that callers can set.
 */
using PribeVio.TESSALink.Model.Assets;
using System.Collections.ObjectModel;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    public interface ITransferAssetViewModel
    {
        ObservableCollection<IAssetProjection> Data { get; set; }
        bool IsMassAction { get; set; }
    }
}
