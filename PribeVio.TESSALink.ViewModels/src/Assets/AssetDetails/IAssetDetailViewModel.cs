using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.ViewModels.Assets.AssetDetails
{
    /// <summary>
    /// Screen-model contract for a single asset; adds no members beyond the generic details
    /// contract for Asset.
    /// </summary>
    public partial interface IAssetDetailViewModel : IDetailsViewModel<Asset>
    {
    }
}
