/*
 * A bindable row model that pairs one asset with cycle and total durations, each split into day,
 * hour, minute and second parts, plus a flag for whether the row is expanded. Every property
 * stores its value in a private field through the base class's SetProperty. Nothing here computes
 * or checks the values.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Assets;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// Durations are held as strings rather than numbers, so whoever assigns them must do any
    /// formatting or padding first.
    /// </summary>
    public class HoseSTSTimerConnectionItem : ValueObject
    {
        private IAsset _asset;
        public IAsset Asset
        {
            get => _asset;
            set => SetProperty(ref _asset, value);
        }

        private string _cycleDays;
        public string CycleDays
        {
            get => _cycleDays;
            set => SetProperty(ref _cycleDays, value);
        }

        private string _cycleHours;
        public string CycleHours
        {
            get => _cycleHours;
            set => SetProperty(ref _cycleHours, value);
        }

        private string _cycleMinutes;
        public string CycleMinutes
        {
            get => _cycleMinutes;
            set => SetProperty(ref _cycleMinutes, value);
        }

        private string _cycleSeconds;
        public string CycleSeconds
        {
            get => _cycleSeconds;
            set => SetProperty(ref _cycleSeconds, value);
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set => SetProperty(ref _isExpanded, value);
        }


        /// <summary>
        /// The Total parts use the same four units as the Cycle parts, but they are separate fields
        /// and neither set is derived from the other here.
        /// </summary>
        private string _totalDays;
        public string TotalDays
        {
            get => _totalDays;
            set => SetProperty(ref _totalDays, value);
        }

        private string _totalHours;
        public string TotalHours
        {
            get => _totalHours;
            set => SetProperty(ref _totalHours, value);
        }

        private string _totalMinutes;
        public string TotalMinutes
        {
            get => _totalMinutes;
            set => SetProperty(ref _totalMinutes, value);
        }

        private string _totalSeconds;
        public string TotalSeconds
        {
            get => _totalSeconds;
            set => SetProperty(ref _totalSeconds, value);
        }


    }
}
