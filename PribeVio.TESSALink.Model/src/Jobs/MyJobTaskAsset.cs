using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.Model.Jobs
{
    /// <summary>
    /// Defines a MyJobTaskAsset
    /// </summary>
    public class MyJobTaskAsset : ValueObject, IMyJobTaskAsset, IAggregateRoot
    {
        #region Private Fields

        private DateTime? _addedOn;
        private IAsset _asset;
        private string _assetId;
        private bool _isAddedByBarcode;
        private bool _isAddedByChipId;
        private bool _isPending;
        private MyJobTaskFormResult _myJobTaskFormResult;
        private MyJobTaskAssetStatus[] _status;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// A task asset has no identity of its own: as an aggregate it is known by its asset, so
        /// Id is the asset id and TenantId the asset's tenant (null until the asset is set).
        /// </summary>
        string IAggregateRoot.Id => AssetId;

        string IAggregateRoot.TenantId => Asset?.TenantId;

        /// <summary>
        /// Gets or sets the date this asset was added
        /// </summary>
        [JsonProperty("addedOn")]
        public DateTime? AddedOn
        {
            get { return _addedOn; }
            set { SetProperty(ref _addedOn, value); }
        }

        /// <summary>
        /// Gets or sets the details of the asset
        /// </summary>
        [JsonIgnore]
        public IAsset Asset
        {
            get { return _asset; }
            set { SetProperty(ref _asset, value); }
        }

        /// <summary>
        /// Gets or sets the Id of the asset
        /// </summary>
        [JsonProperty("assetId")]
        public string AssetId
        {
            get { return _assetId; }
            set { SetProperty(ref _assetId, value); }
        }

        /// <summary>
        /// Returns a bool whether or not this asset was added via a barcode
        /// </summary>
        [JsonProperty("isAddedByBarcode")]
        public bool IsAddedByBarcode
        {
            get { return _isAddedByBarcode; }
            set { SetProperty(ref _isAddedByBarcode, value); }
        }

        /// <summary>
        /// Returns a bool whether or not this asset was added via a chip Id
        /// </summary>
        [JsonProperty("isAddedByChipId")]
        public bool IsAddedByChipId
        {
            get { return _isAddedByChipId; }
            set { SetProperty(ref _isAddedByChipId, value); }
        }

        /// <summary>
        /// Returns a bool whethern or not this is still pending
        /// </summary>
        [JsonProperty("isPending")]
        public bool IsPending
        {
            get { return _isPending; }
            set { SetProperty(ref _isPending, value); }
        }

        [JsonProperty("myJobTaskFormResult")]
        public MyJobTaskFormResult MyJobTaskFormResult
        {
            get { return _myJobTaskFormResult; }
            set { SetProperty(ref _myJobTaskFormResult, value); }
        }

        /// <summary>
        /// Gets or sets a list of statuses for the asset
        /// </summary>
        [JsonProperty("status")]
        public MyJobTaskAssetStatus[] Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Creates a new job task asset based on the passed in asset
        /// </summary>
        /// <param name="asset"></param>
        /// <returns></returns>
        public static MyJobTaskAsset CreateNew(IAsset asset)
        {
            MyJobTaskAsset jobTaskAsset = new MyJobTaskAsset();
            jobTaskAsset.AssetId = asset.Id;
            jobTaskAsset.Asset = asset;
            jobTaskAsset.IsPending = true;
            // Starts with an empty array, so no status is recorded until one is added.
            jobTaskAsset.Status = new MyJobTaskAssetStatus[0];
            return jobTaskAsset;
        }

        /// <summary>
        /// Adds status to end of list of statuses
        /// </summary>
        /// <param name="statusList">List of statuses to add</param>
        public void AddStatus(params MyJobTaskAssetStatus[] statusList)
        {
            // A null or empty list returns early and leaves IsPending unchanged.
            if (statusList == null || !statusList.Any()) return;

            if (Status == null) Status = new MyJobTaskAssetStatus[0];

            List<MyJobTaskAssetStatus> statuses = Status.ToList();
            foreach (MyJobTaskAssetStatus status in statusList)
            {
                // Each status is kept once and in first-seen order, e.g. [A] plus (B, A) gives [A,
                // B].
                if (!statuses.Contains(status))
                {
                    statuses.Add(status);
                }
            }
            Status = statuses.ToArray();
            // Adding any status marks the asset as no longer pending.
            if (IsPending) IsPending = false;
        }

        /// <summary>
        /// Sets the asset for this task
        /// </summary>
        /// <param name="asset">asset to use for task</param>
        public MyJobTaskAsset SetAsset(IAsset asset)
        {
            // Setting null first ensures a change is raised even when the same reference is
            // assigned again, assuming SetProperty skips equal values.
            Asset = null;
            Asset = asset;
            return this;
        }

        #endregion Public Methods
    }
}
