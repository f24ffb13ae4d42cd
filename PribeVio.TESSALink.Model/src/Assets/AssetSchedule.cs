using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using PribeVio.TESSALink.Model.Forms;

namespace PribeVio.TESSALink.Model.Assets
{
    /// <summary>
    /// Represents an asset schedule value object.
    /// </summary>
    public class AssetSchedule : ValueObject
    {
        private BlackoutPeriod[] _blackoutPeriods;
        private DateTime _dueDate;
        private DueStatus _dueStatus;
        private Interval _frequency;
        private string _id;
        private DateTime? _lastCompletedDate;
        private FormStatus? _lastCompletionStatus;
        private DateTime _startDate;
        private IdNameValueObject _template;
        private string _templateId;
        private string _tenantId;
        private Interval _warning;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetSchedule"/> class.
        /// </summary>
        public AssetSchedule()
        {
            // TemplateId starts as an empty string rather than null, so a new schedule serialises
            // "templateId" with a value before any template is chosen.
            this.TemplateId = string.Empty;
            // Each new instance gets its own "assetSchedule::" prefixed GUID; a value read from
            // JSON replaces it through the Id setter.
            this.Id = $"assetSchedule::{Guid.NewGuid().ToString()}";
        }

        /// <summary>
        /// Gets or sets the blackout periods.
        /// </summary>
        /// <value>
        /// The blackout periods.
        /// </value>
        [JsonProperty("blackoutPeriods")]
        public BlackoutPeriod[] BlackoutPeriods
        {
            get { return this._blackoutPeriods; }
            set { this.SetProperty(ref this._blackoutPeriods, value); }
        }

        /// <summary>
        /// Gets or sets the due date.
        /// </summary>
        /// <value>
        /// The due date.
        /// </value>
        [DataType(DataType.Date)]
        [JsonProperty("dueDate")]
        public DateTime DueDate
        {
            get { return this._dueDate; }
            set { this.SetProperty(ref this._dueDate, value); }
        }

        /// <summary>
        /// Gets or sets the asset schedule due status.
        /// </summary>
        /// <value>
        /// The due status.
        /// </value>
        [JsonProperty("dueStatus")]
        public DueStatus DueStatus
        {
            get { return this._dueStatus; }
            set { this.SetProperty(ref this._dueStatus, value); }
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
            set
            {
                // Store the new interval first so that listeners notified below read the updated
                // value.
                this.SetProperty(ref this._frequency, value);
                // DueStatus and NextOccurDate depend on the frequency, so bindings are told to
                // refresh them even though only Frequency was assigned.
                this.OnPropertyChanged(nameof(this.DueStatus));
                this.OnPropertyChanged(nameof(this.NextOccurDate));
            }
        }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [JsonProperty("id")]
        public string Id
        {
            get { return this._id; }
            set { this.SetProperty(ref this._id, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is on blackout period.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is on blackout period; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public bool IsOnBlackoutPeriod
        {
            get
            {
                // A null or empty array means no blackout applies.
                if (this.BlackoutPeriods is null || this.BlackoutPeriods.Length == 0)
                    return false;

                bool ret = false;

                // The first matching period decides the result; later periods are not inspected
                // once one matches.
                foreach (var blackoutPeriod in this.BlackoutPeriods)
                {
                    // One-time blackout period that has already started (but not ended).
                    if (blackoutPeriod.Frequency is null && blackoutPeriod.StartDate <= DateTime.UtcNow && (blackoutPeriod.EndDate == null || blackoutPeriod.EndDate.HasValue == false || blackoutPeriod.EndDate >= DateTime.UtcNow))
                    {
                        ret = true;
                        break;
                    }
                    // Recurring blackout period that during its cycle, there's a blackout period occurring right now.
                    else if (blackoutPeriod.Frequency != null && blackoutPeriod.Frequency.Unit.HasValue && blackoutPeriod.Frequency.Type.HasValue && blackoutPeriod.FrequencyCurrentStartDate <= DateTime.UtcNow && blackoutPeriod.FrequencyCurrentEndDate >= DateTime.UtcNow)
                    {
                        ret = true;
                        break;
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Gets or sets the last completed date.
        /// </summary>
        /// <value>
        /// The last completed date.
        /// </value>
        [JsonProperty("lastCompletedDate")]
        public DateTime? LastCompletedDate
        {
            get { return this._lastCompletedDate; }
            set { this.SetProperty(ref this._lastCompletedDate, value); }
        }

        /// <summary>
        /// Gets or sets the last completion status.
        /// </summary>
        /// <value>
        /// The last completion status.
        /// </value>
        [JsonProperty("lastCompletionStatus")]
        public FormStatus? LastCompletionStatus
        {
            get { return this._lastCompletionStatus; }
            set { this.SetProperty(ref this._lastCompletionStatus, value); }
        }

        /// <summary>
        /// Gets the next occur date.
        /// </summary>
        [JsonIgnore]
        public DateTime? NextOccurDate
        {
            get
            {
                // Without a complete frequency there is no next date, and null is returned.
                if (this.Frequency != null && this.Frequency.Unit.HasValue && this.Frequency.Type.HasValue)
                {
                    // A start date of today or later is returned as the next date; comparison is
                    // on the date part only, in UTC.
                    if (StartDate.Date >= DateTime.UtcNow.Date)
                    {
                        return StartDate.Date;
                    }
                    else
                    {
                        // Once the start has passed, the start date is stepped on by the frequency
                        // until it reaches today; for example a start 20 days ago every 2 weeks
                        // gives 8 days from now. A frequency unit below 1 cannot step.
                        var next = StartDate.Date;
                        while (this.Frequency.Unit.Value > 0 && next < DateTime.UtcNow.Date)
                        {
                            switch (this.Frequency.Type.Value)
                            {
                                case IntervalType.Day:
                                    next = next.AddDays(this.Frequency.Unit.Value);
                                    break;
                                case IntervalType.Month:
                                    next = next.AddMonths(this.Frequency.Unit.Value);
                                    break;
                                case IntervalType.Week:
                                    next = next.AddDays(this.Frequency.Unit.Value * 7);
                                    break;
                                case IntervalType.Year:
                                    next = next.AddYears(this.Frequency.Unit.Value);
                                    break;
                            }
                        }

                        return next;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>
        /// The start date.
        /// </value>
        [Required]
        [DataType(DataType.Date)]
        [JsonProperty("startDate")]
        public DateTime StartDate
        {
            get { return this._startDate; }
            set
            {
                // As with Frequency, changing the start date re-notifies the two dependent values.
                this.SetProperty(ref this._startDate, value);
                this.OnPropertyChanged(nameof(this.DueStatus));
                this.OnPropertyChanged(nameof(this.NextOccurDate));
            }
        }

        [JsonIgnore]
        public IdNameValueObject Template
        {
            get { return this._template; }
            set
            {
                this.SetProperty(ref this._template, value);
                // Setting the template keeps TemplateId in step; a null template sets TemplateId
                // to null.
                this.TemplateId = Template?.Id;
            }
        }

        /// <summary>
        /// Gets or sets the template identifier.
        /// </summary>
        /// <value>
        /// The template identifier.
        /// </value>
        [Required]
        [Display(Name = "Form/Workflow")]
        [JsonProperty("templateId")]
        public string TemplateId
        {
            get { return this._templateId; }
            set { this.SetProperty(ref this._templateId, value); }
        }

        /// <summary>
        /// Gets or sets the tenant identifier.
        /// </summary>
        /// <value>
        /// The tenant identifier.
        /// </value>
        [JsonProperty("tenantId")]
        public string TenantId
        {
            get { return this._tenantId; }
            set { this.SetProperty(ref this._tenantId, value); }
        }

        /// <summary>
        /// Gets or sets the warning.
        /// </summary>
        /// <value>
        /// The warning.
        /// </value>
        [JsonProperty("warning")]
        public Interval Warning
        {
            get { return this._warning; }
            set { this.SetProperty(ref this._warning, value); }
        }

        /// <summary>
        /// Gets the warning date.
        /// </summary>
        /// <value>
        /// The warning date.
        /// </value>
        [JsonIgnore]
        public DateTime? WarningDate
        {
            get
            {
                // dueDate holds the unadjusted value only until a warning case overwrites it from
                // DueDate.
                DateTime dueDate = this.DueDate;

                // An unset DueDate (DateTime.MinValue) is replaced with the current UTC time, so
                // reading this getter can change DueDate and raise its change notification.
                if (dueDate.Date == DateTime.MinValue.Date)
                {
                    this.DueDate = DateTime.UtcNow;
                }

                // Only a warning with both Unit and Type yields a date; otherwise null.
                if (this.Warning != null && this.Warning.Unit.HasValue && this.Warning.Type.HasValue)
                {
                    switch (this.Warning.Type.Value)
                    {
                        // The warning date is the due date minus the warning interval, at
                        // midnight; for example due on the 20th with 3 days gives the 17th.
                        case IntervalType.Day:
                            dueDate = this.DueDate;
                            dueDate = dueDate.AddDays(this.Warning.Unit.Value * -1);
                            return dueDate.Date;
                        case IntervalType.Month:
                            dueDate = this.DueDate;
                            dueDate = dueDate.AddMonths(this.Warning.Unit.Value * -1);
                            return dueDate.Date;
                        // Weeks are handled as seven days each.
                        case IntervalType.Week:
                            dueDate = this.DueDate;
                            dueDate = dueDate.AddDays(this.Warning.Unit.Value * 7 * -1);
                            return dueDate.Date;
                        case IntervalType.Year:
                            dueDate = this.DueDate;
                            dueDate = dueDate.AddYears(this.Warning.Unit.Value * -1);
                            return dueDate.Date;
                    }
                }

                return null;
            }
        }
    }
}
