using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using Newtonsoft.Json;
using System;

namespace PribeVio.TESSALink.Model.Assets
{
    /// <summary>
    /// Represents a blackout period value object.
    /// </summary>
    public class BlackoutPeriod : ValueObject
    {
        /// <summary>
        /// Backing fields use SetProperty, so setters raise change notification only when the value
        /// differs.
        /// </summary>
        private Interval _duration;
        private DateTime? _endDate;
        private Interval _frequency;
        private bool _isActive;
        private DateTime _startDate;

        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>
        /// The duration.
        /// </value>
        [JsonProperty("duration")]
        public Interval Duration
        {
            get { return this._duration; }
            set { this.SetProperty(ref this._duration, value); }
        }

        /// <summary>
        /// Gets or sets the end date.
        /// </summary>
        /// <value>
        /// The end date.
        /// </value>
        [JsonProperty("endDate")]
        public DateTime? EndDate
        {
            get { return this._endDate; }
            set { this.SetProperty(ref this._endDate, value); }
        }

        /// <summary>
        /// Gets or sets the frequency.
        /// </summary>
        /// <value>
        /// The frequency.
        /// </value>
        [JsonProperty("frequency")]
        public Interval Frequency
        {
            get { return this._frequency; }
            set { this.SetProperty(ref this._frequency, value); }
        }

        /// <summary>
        /// Gets the frequency current end date.
        /// </summary>
        [JsonIgnore]
        public DateTime? FrequencyCurrentEndDate
        {
            get
            {
                // Without a full frequency there is no cycle end, so null is returned.
                if (this.Frequency == null || this.Frequency.Type.HasValue == false || this.Frequency.Unit.HasValue == false)
                    return null;

                switch (this.Frequency.Type.Value)
                {
                    case IntervalType.Day:
                        return FrequencyCurrentStartDate.AddDays(this.Frequency.Unit.Value);
                    case IntervalType.Month:
                        return FrequencyCurrentStartDate.AddMonths(this.Frequency.Unit.Value);
                    case IntervalType.Week:
                        return FrequencyCurrentStartDate.AddDays(this.Frequency.Unit.Value * 7);
                    case IntervalType.Year:
                        return FrequencyCurrentStartDate.AddYears(this.Frequency.Unit.Value);
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the frequency current start date.
        /// </summary>
        [JsonIgnore]
        public DateTime FrequencyCurrentStartDate
        {
            get
            {
                // The loop below steps from StartDate one frequency at a time while the next cycle
                // has already started, so the result is the start of the cycle running now (or
                // StartDate while the first cycle has not begun). A frequency unit below 1 cannot
                // step.
                DateTime start = this.StartDate;
                DateTime next = start;

                // Stepping happens only with a complete frequency; otherwise StartDate is returned
                // unchanged.
                if (this.Frequency != null && this.Frequency.Unit.HasValue && this.Frequency.Type.HasValue)
                {                    
                    while (this.Frequency.Unit.Value > 0 && next <= DateTime.UtcNow)
                    {
                        start = next;
                        switch (this.Frequency.Type.Value)
                        {
                            case IntervalType.Day:
                                next = start.AddDays(this.Frequency.Unit.Value);
                                break;
                            case IntervalType.Month:
                                next = start.AddMonths(this.Frequency.Unit.Value);
                                break;
                            case IntervalType.Week:
                                next = start.AddDays(this.Frequency.Unit.Value * 7);
                                break;
                            case IntervalType.Year:
                                next = start.AddYears(this.Frequency.Unit.Value);
                                break;
                        }
                    }
                }

                return start;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is active.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is active; otherwise, <c>false</c>.
        /// </value>
        [JsonProperty("isActive")]
        public bool IsActive
        {
            get { return this._isActive; }
            set { this.SetProperty(ref this._isActive, value); }
        }
        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>
        /// The start date.
        /// </value>
        [JsonProperty("startDate")]
        public DateTime StartDate
        {
            get { return this._startDate; }
            set { this.SetProperty(ref this._startDate, value); }
        }
    }
}
