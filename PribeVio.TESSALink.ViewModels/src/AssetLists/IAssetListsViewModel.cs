/*
 * Contract with a search command, a Load method and an event that passes one IAsset to add to a
 * personal list.
 */
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using System;

namespace PribeVio.TESSALink.ViewModels.AssetLists
{
    public interface IAssetListsViewModel
    {
        event Action<IAsset> AddAssetToMyList;

        RelayCommand SearchCommand { get; }

        void Load();
    }
}
