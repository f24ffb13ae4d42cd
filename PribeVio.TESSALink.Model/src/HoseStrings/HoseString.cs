/*
 * Models a hose string at a location within a tenant, with the assets it links and a history of
 * start/stop operations. Asset ids, the location id and operations are serialized, while the
 * loaded Assets and Location objects and the computed status and timers are JSON-ignored. The
 * status and both timers read Operations on each access and measure against DateTime.UtcNow, so
 * StartTime values must be UTC for the timers to be right. SetAssets and SetLocation keep the id
 * fields in step with the loaded objects.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Assets;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.HoseStrings
{
    public class HoseString : DomainEntity, IHoseString, IAggregateRoot
    {
        #region Private Member Variables

        private string[] _assetIds;
        private Asset[] _assets;
        private IdNameValueObject _location;
        private string _locationId;
        private HoseStringOperation[] _operations;
        private string _tenantId;

        #endregion

        #region Constructors

        public HoseString()
        {
            
        }

        #endregion

        #region Computed Properties

        [JsonProperty("assetIds")]
        public string[] AssetIds
        {
            get { return _assetIds; }
            set { SetProperty(ref _assetIds, value); }
        }

        [JsonIgnore]
        public Asset[] Assets
        {
            get { return _assets; }
            set { SetProperty(ref _assets, value); }
        }

        [JsonIgnore]
        public HoseStringOperationStatus CurrentOperationStatus
        {
            get
            {
                // Started only when the operation with the latest StartTime has no StopTime; a
                // null or empty Operations array, or an open run that is not the latest, gives
                // Stopped.
                var status = HoseStringOperationStatus.Stopped;

                if (Operations != null && Operations.Any())
                {
                    if (Operations.OrderByDescending(x => x.StartTime).First().StopTime == null)
                    {
                        status = HoseStringOperationStatus.Started;
                    }
                }

                return status;
            }
        }

        [JsonIgnore]
        public IdNameValueObject Location
        {
            get { return _location; }
            set { SetProperty(ref _location, value); }
        }

        [Required]
        [JsonProperty("locationId")]
        public string LocationId
        {
            get { return _locationId; }
            set { SetProperty(ref _locationId, value); }
        }


        [JsonIgnore]
        public string OperationCurrentTime
        {
            get
            {
                // Elapsed time of the running operation as hours:minutes:seconds, or 00:00:00 when
                // stopped; hours do not wrap at a day, so a run started 1 day 2 h 3 min 4.7 s ago
                // gives 26:03:04, with components truncated.
                var operationTimeTOCompare = "00:00:00";

                if (Operations != null && Operations.Any() && CurrentOperationStatus == HoseStringOperationStatus.Started)
                {
                    var compareDate = Operations.OrderBy(x => x.StartTime).Last().StartTime;
                    var diffResult = TimeSpan.FromSeconds((DateTime.UtcNow - compareDate).TotalSeconds);
                    operationTimeTOCompare = ((diffResult.Hours + (diffResult.Days * 24)).ToString()).PadLeft(2, '0') + ":" +
                                             (diffResult.Minutes.ToString()).PadLeft(2, '0')
                                             + ":" + (diffResult.Seconds.ToString()).PadLeft(2, '0');
                }

                return operationTimeTOCompare;
            }
        }

        [JsonProperty("operations")]
        public HoseStringOperation[] Operations
        {
            get { return _operations; }
            set { SetProperty(ref _operations, value); }
        }

        [JsonIgnore]
        public string OperationTotalTime
        {
            get
            {
                var operationTimeTOCompare = "00:00:00";

                if (Operations != null && Operations.Any())
                {
                    // Adds every finished run and then, only if the latest run is still open, its
                    // time so far; finished runs of 1800 s and 3600 s plus an open run started 600
                    // s ago sum to 6000 s, shown as 01:40:00.
                    var timeCompleted = Operations.Where(x => x.StopTime != null).Sum(x => (x.StopTime.Value - x.StartTime).TotalSeconds);
                    var diffRun = Operations.OrderByDescending(x => x.StartTime).First();

                    if (diffRun.StopTime == null)
                    {
                        var diffPending = DateTime.UtcNow - diffRun.StartTime;
                        timeCompleted += diffPending.TotalSeconds;
                    }

                    var newTime = TimeSpan.FromSeconds(timeCompleted);
                    // Days are folded into the hour field so totals past a day read like 30:00:00
                    // instead of wrapping.
                    operationTimeTOCompare = ((newTime.Hours + (newTime.Days * 24)).ToString()).PadLeft(2, '0') + ":" +
                                             (newTime.Minutes.ToString()).PadLeft(2, '0')
                                             + ":" + (newTime.Seconds.ToString()).PadLeft(2, '0');
                }

                return operationTimeTOCompare;
            }
        }

        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenants.Tenant))]
        public string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        #endregion
        
        #region Methods

        public static HoseString CreateNew(string tenantId, string locationId, string[] assetIds, HoseStringOperation[] operations)
        {
            return new HoseString()
                .SetTenantId(tenantId)
                .SetLocationId(locationId)
                .SetAssetIds(assetIds)
                .SetOperations(operations);
        }

        /// <summary>
        /// The tenant comes from the argument, not from hoseString; Assets and Location stay unset
        /// until SetAssets or SetLocation is called.
        /// </summary>
        public static HoseString CreateNew(string tenantId, IHoseString hoseString)
        {
            return CreateNew(tenantId, hoseString.LocationId, hoseString.AssetIds, hoseString.Operations);
        }

        public HoseString SetAssetIds(string[] assetIds)
        {
            AssetIds = assetIds;
            return this;
        }

        public HoseString SetAssets(Assets.IAsset[] assets)
        {
            // A null array clears both the ids and the loaded assets so the two cannot disagree.
            if (assets == null)
            {
                AssetIds = null;
                Assets = null;
                return this;
            }

            // Ids and assets stay index-aligned; an element that is not a DomainEntity gives a
            // null id, and one that is not an Asset gives a null entry.
            SetAssetIds((assets.Select(x => (x as DomainEntity)?.Id)).ToArray());
            Assets = assets.Select(x => x as Asset).ToArray();
            return this;
        }

        public HoseString SetLocation(IdNameValueObject location)
        {
            // A null location clears LocationId too, keeping the id and the loaded object in step.
            if (location == null)
            {
                LocationId = null;
                Location = null;
                return this;
            }

            SetLocationId(location.Id);
            Location = location;
            return this;
        }

        public HoseString SetLocationId(string locationId)
        {
            LocationId = locationId;
            return this;
        }

        public HoseString SetOperations(HoseStringOperation[] operations)
        {
            Operations = operations;
            return this;
        }

        public HoseString SetTenantId(string tenantId)
        {
            TenantId = tenantId;
            return this;
        }

        /// <summary>
        /// Copies location id, asset ids and operations from hoseString and leaves TenantId, Assets
        /// and Location as they were; a null hoseString throws TESSALinkException.
        /// </summary>
        public HoseString Update(string tenantId, HoseString hoseString)
            => hoseString == null
                ? throw new TESSALinkException(nameof(hoseString))
                : SetLocationId(hoseString.LocationId)
                    .SetAssetIds(hoseString.AssetIds)
                    .SetOperations(hoseString.Operations);

        #endregion
    }
}
