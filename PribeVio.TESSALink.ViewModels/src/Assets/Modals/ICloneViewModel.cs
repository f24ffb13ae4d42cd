/*
 * Contract exposing a single settable IAsset named Data.
 */
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals
{
    public interface ICloneViewModel
    {
        IAsset Data { get; set; }
    }
}
