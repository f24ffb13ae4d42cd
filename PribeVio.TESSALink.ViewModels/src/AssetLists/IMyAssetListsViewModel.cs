/*
 * Same member set as IAssetListsViewModel: an AddAssetToMyList event carrying an IAsset, a
 * SearchCommand and Load.
 */
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using System;

namespace PribeVio.TESSALink.ViewModels.AssetLists
{
    public interface IMyAssetListsViewModel
    {
        event Action<IAsset> AddAssetToMyList;

        RelayCommand SearchCommand { get; }

        void Load();
    }
}
