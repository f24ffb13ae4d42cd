/*
 * Holds a tenant's scheduled report as a domain entity whose properties go through SetProperty and
 * serialize under fixed JSON names. CreateNew makes a fresh instance for a tenant, lets Update
 * copy the editable fields from an IScheduledReport, and then copies UserId, which Update leaves
 * out. SetLastRun and SetUserId each change one of the remaining fields. Every mutator returns the
 * same instance, so calls can be chained.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Intervals;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.ScheduledReports
{
    /// <summary>
    /// A report sent by e-mail on a schedule: which report (ReportType) with which filters, when
    /// it runs (OccurenceType, OccurenceDay, OccurenceOptions) and to whom (Targets). CertBook
    /// reports are kept apart from the other scheduled reports.
    /// </summary>
    public class ScheduledReport : DomainEntity, IScheduledReport, IAggregateRoot
    {
        /// <summary>
        /// Filters is typed as object, so Update stores whatever reference the source holds, with
        /// no shape check here.
        /// </summary>
        private object _filters;
        /// <summary>
        /// IsCertBook and IsCertMap are independent flags, and nothing in this class stops both
        /// from being true.
        /// </summary>
        private bool _isCertBook;
        private bool _isCertMap;
        private DateTime? _lastRun;
        private string _name;
        private int? _occurenceDay;
        private string[] _occurenceOptions;
        private IntervalType? _occurenceType;
        private string _reportType;
        private AssetStatusType[] _status;
        private string[] _targets;
        private string _userId;
        private string _tenantId;

        /// <summary>
        /// Internal, so code outside the assembly gets an instance through CreateNew. The option
        /// and target arrays start empty, while Status, Filters and LastRun start null.
        /// </summary>
        internal ScheduledReport() : base()
        {
            OccurenceOptions = new string[0];
            Targets = new string[0];
        }

        [JsonProperty("filters")]
        public object Filters
        {
            get { return _filters; }
            set { SetProperty(ref _filters, value); }
        }

        [JsonProperty("isCertBook")]
        public bool IsCertBook
        {
            get { return _isCertBook; }
            set { SetProperty(ref _isCertBook, value); }
        }

        [JsonProperty("isCertMap")]
        public bool IsCertMap
        {
            get { return _isCertMap; }
            set { SetProperty(ref _isCertMap, value); }
        }

        [JsonProperty("lastRun")]
        public DateTime? LastRun
        {
            get { return _lastRun; }
            set { SetProperty(ref _lastRun, value); }
        }

        [Required]
        [JsonProperty("name")]
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value); }
        }

        [JsonProperty("occurenceDay")]
        public int? OccurenceDay
        {
            get { return _occurenceDay; }
            set { SetProperty(ref _occurenceDay, value); }
        }

        [JsonProperty("occurenceOptions")]
        public string[] OccurenceOptions
        {
            get { return _occurenceOptions; }
            set { SetProperty(ref _occurenceOptions, value); }
        }

        [JsonProperty("occurenceType")]
        public IntervalType? OccurenceType
        {
            get { return _occurenceType; }
            set { SetProperty(ref _occurenceType, value); }
        }

        [Required]
        [JsonProperty("reportType")]
        public string ReportType
        {
            get { return _reportType; }
            set { SetProperty(ref _reportType, value); }
        }

        /// <summary>
        /// Unlike OccurenceOptions and Targets, Status gets no empty-array default, so it can be
        /// null after construction or Update.
        /// </summary>
        [JsonProperty("status")]
        public AssetStatusType[] Status
        {
            get { return _status; }
            set { SetProperty(ref _status, value); }
        }

        [JsonProperty("targets")]
        public string[] Targets
        {
            get { return _targets; }
            set { SetProperty(ref _targets, value); }
        }

        /// <summary>
        /// Update never touches UserId, so editing a report keeps its user. Only CreateNew and
        /// SetUserId set it.
        /// </summary>
        [ReferencedDomainEntity(typeof(Users.User))]
        [JsonProperty("userId")]
        public string UserId
        {
            get { return _userId; }
            set { SetProperty(ref _userId, value); }
        }

        /// <summary>
        /// The new modifier hides the inherited TenantId, so code that reads TenantId through a
        /// DomainEntity reference reaches the base member, not this field.
        /// </summary>
        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        public new string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        /// <summary>
        /// Copies a scheduled report into the given tenant; it has not run yet. The id is given by
        /// the repository on add.
        /// </summary>
        public static ScheduledReport CreateNew(string tenantId, IScheduledReport scheduledReport)
        {
            // The null check runs before any instance is built, so a failed call creates nothing.
            if (scheduledReport == null)
            {
                throw new TESSALinkException(nameof(scheduledReport));
            }

            // LastRun is not copied, so the new report starts with a null LastRun whatever the
            // source holds.
            var newScheduledReport = new ScheduledReport() { TenantId = tenantId }.Update(scheduledReport);
            newScheduledReport.UserId = scheduledReport.UserId;
            return newScheduledReport;
        }

        /// <summary>
        /// Records when the report was last sent.
        /// </summary>
        public ScheduledReport SetLastRun(DateTime? lastRun)
        {
            // A null argument clears the recorded run.
            LastRun = lastRun;
            return this;
        }

        /// <summary>
        /// Sets the user the report runs for (its creator).
        /// </summary>
        public ScheduledReport SetUserId(string userId)
        {
            UserId = userId;
            return this;
        }

        /// <summary>
        /// Takes what the user edits: name, report type, filters, timing, recipients, statuses and
        /// kind. The tenant, the user and the last run stay as they were.
        /// </summary>
        public ScheduledReport Update(IScheduledReport scheduledReport)
        {
            if (scheduledReport == null)
            {
                throw new TESSALinkException(nameof(scheduledReport));
            }

            Filters = scheduledReport.Filters;
            IsCertBook = scheduledReport.IsCertBook;
            IsCertMap = scheduledReport.IsCertMap;
            Name = scheduledReport.Name;
            OccurenceDay = scheduledReport.OccurenceDay;
            // The ?? keeps the array non-null: a source whose OccurenceOptions is null leaves a
            // zero-length array here, and Targets below is handled the same way.
            OccurenceOptions = scheduledReport.OccurenceOptions ?? new string[0];
            OccurenceType = scheduledReport.OccurenceType;
            ReportType = scheduledReport.ReportType;
            // Status is taken as given, so a null Status on the source clears it here.
            Status = scheduledReport.Status;
            Targets = scheduledReport.Targets ?? new string[0];
            return this;
        }
    }
}
