using PribeVio.Ignite;
using PribeVio.Ignite.Attributes;
using PribeVio.Ignite.Intervals;
using PribeVio.TESSALink.Model.Tenants;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.Model.ScheduledExports
{
    /// <summary>
    /// An export (ExportType, e.g. assets) sent by e-mail on a schedule with the filters chosen,
    /// when it runs (OccurenceType, OccurenceDay, OccurenceOptions) and to whom (Targets).
    /// </summary>
    public class ScheduledExport : DomainEntity, IScheduledExport, IAggregateRoot
    {
        private string _exportType;
        private object _filters;
        private DateTime? _lastRun;
        private string _name;
        private int? _occurenceDay;
        private string[] _occurenceOptions;
        private IntervalType? _occurenceType;
        private string[] _targets;
        private string _tenantId;

        internal ScheduledExport() : base()
        {
            OccurenceOptions = new string[0];
            Targets = new string[0];
        }

        [Required]
        [JsonProperty("exportType")]
        public string ExportType
        {
            get { return _exportType; }
            set { SetProperty(ref _exportType, value); }
        }

        [JsonProperty("filters")]
        public object Filters
        {
            get { return _filters; }
            set { SetProperty(ref _filters, value); }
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

        [JsonProperty("targets")]
        public string[] Targets
        {
            get { return _targets; }
            set { SetProperty(ref _targets, value); }
        }

        [Required]
        [JsonProperty("tenantId")]
        [ReferencedDomainEntity(typeof(Tenant))]
        public new string TenantId
        {
            get { return _tenantId; }
            set { SetProperty(ref _tenantId, value); }
        }

        /// <summary>
        /// Copies a scheduled export into the given tenant; it has not run yet. The id is given by
        /// the repository on add.
        /// </summary>
        public static ScheduledExport CreateNew(string tenantId, IScheduledExport scheduledExport)
        {
            if (scheduledExport == null)
            {
                throw new TESSALinkException(nameof(scheduledExport));
            }

            return new ScheduledExport() { TenantId = tenantId }.Update(scheduledExport);
        }

        /// <summary>
        /// Replaces the filters, e.g. with the stored filters resolved to display values.
        /// </summary>
        public ScheduledExport SetFilters(object filters)
        {
            Filters = filters;
            return this;
        }

        /// <summary>
        /// Takes what the user edits: name, export type, filters, timing and recipients. The tenant
        /// and the last run stay as they were.
        /// </summary>
        public ScheduledExport Update(IScheduledExport scheduledExport)
        {
            if (scheduledExport == null)
            {
                throw new TESSALinkException(nameof(scheduledExport));
            }

            ExportType = scheduledExport.ExportType;
            Filters = scheduledExport.Filters;
            Name = scheduledExport.Name;
            OccurenceDay = scheduledExport.OccurenceDay;
            OccurenceOptions = scheduledExport.OccurenceOptions ?? new string[0];
            OccurenceType = scheduledExport.OccurenceType;
            Targets = scheduledExport.Targets ?? new string[0];
            return this;
        }
    }
}
