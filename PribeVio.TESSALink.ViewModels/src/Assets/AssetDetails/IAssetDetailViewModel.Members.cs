/*
 * Members of the partial asset-detail contract. They expose an Asset in Data with its Id and IsNew
 * flag, current and selected template ids, commands that load related record sets, and the Load,
 * Refresh and Unload lifecycle. Events report saving, loading (carrying the Asset), refresh
 * requests, scan requests and navigation to a parent or child asset by string.
 */
using System;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.ViewModels.Assets.AssetDetails
{
    public partial interface IAssetDetailViewModel
    {
        event Action AssetSaved;
        event Action<Asset> DataLoaded;
        event Action RefreshRequested;
        event Action ScanBarcode;
        event Action ScanChip;
        event Action<string> ViewChildAsset;
        event Action<string> ViewParentAsset;

        string AssetTemplateId { get; set; }
        bool CanUpdateMinMax { get; }
        string CurrentAssetTemplateId { get; set; }
        Asset Data { get; }
        RelayCommand GetLatestCertCommand { get; }
        string Id { get; set; }
        bool IsNew { get; }
        /// <summary>
        /// Unlike the other load commands, this one takes a string parameter.
        /// </summary>
        RelayCommand<string> LoadAssetTemplateCommand { get; }
        RelayCommand LoadCheckInOutCommand { get; }
        RelayCommand LoadChildAssetsCommand { get; }
        RelayCommand LoadCompletedWorkCommand { get; }
        RelayCommand LoadLocationHistoryCommand { get; }
        RelayCommand RefreshCommand { get; }

        void ClearLocation();
        void Load();
        void LoadLocations();
        void MergeSchedules();
        void Refresh();
        void Unload();
    }
}
