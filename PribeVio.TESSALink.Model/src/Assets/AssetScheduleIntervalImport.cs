using PribeVio.Ignite.Intervals;

namespace PribeVio.TESSALink.Model.Assets
{
    /// <summary>
    /// Represents an import-specific asset schedule interval value object.
    /// </summary>
    /// <seealso cref="PribeVio.Ignite.Intervals.Interval" />
    public class AssetScheduleIntervalImport : Interval
    {
        /// <summary>
        /// The type is kept as text, apparently so imported values can be mapped to an IntervalType
        /// later.
        /// </summary>
        private string _intervalType;

        /// <summary>
        /// Gets or sets the type of the interval.<br/>
        /// 0 - Days<br/>
        /// 1 - Weeks<br/>
        /// 2 - Months<br/>
        /// 3 - Years
        /// </summary>
        /// <value>
        /// The type of the interval.
        /// </value>
        public string IntervalType
        {
            get { return this._intervalType; }
            set { this.SetProperty(ref this._intervalType, value); }
        }
    }
}
