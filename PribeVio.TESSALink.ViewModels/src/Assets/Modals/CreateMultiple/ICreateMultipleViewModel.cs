/*
 * Contract for creating several assets. Load takes a first Asset, AddTag accepts any number of tag
 * strings, and Completed hands back an Asset collection.
 */
using PribeVio.TESSALink.Model.Assets;
using System;
using System.Collections.ObjectModel;

namespace PribeVio.TESSALink.ViewModels.Assets.Modals.CreateMultiple
{
    public interface ICreateMultipleViewModel
    {
        ObservableCollection<Asset> AssetModels { get; set; }
        CreateMultipleAssetModel SelectedAsset { get; }

        event Action<ObservableCollection<Asset>> Completed;
        event Action ScanBarcode;
        event Action ScanChip;

        void AddTag(params string[] tags);
        void Load(Asset firstAsset);
    }
}
