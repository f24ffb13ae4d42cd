/*
 * Pairs an asset id with a schedule id in a value object whose setters go through SetProperty.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.TESSALink.Model.Assets;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.Model.Schedules
{
    /// <summary>
    /// Names one schedule of one asset, for mass actions on schedules.
    /// </summary>
    public class ScheduleKey : ValueObject
    {
        private string _assetId;
        private string _scheduleId;

        /// <summary>
        /// Only AssetId carries ReferencedDomainEntity, pointing at Asset; ScheduleId has no such
        /// link.
        /// </summary>
        [JsonProperty("assetId")]
        [ReferencedDomainEntity(typeof(Asset))]
        public string AssetId
        {
            get { return _assetId; }
            set { SetProperty(ref _assetId, value); }
        }

        [JsonProperty("scheduleId")]
        public string ScheduleId
        {
            get { return _scheduleId; }
            set { SetProperty(ref _scheduleId, value); }
        }
    }
}
