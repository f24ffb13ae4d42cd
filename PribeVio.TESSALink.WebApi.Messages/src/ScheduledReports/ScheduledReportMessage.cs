using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledReports
{
    /// <summary>
    /// Represents an input message used for creating and updating scheduled report.
    /// </summary>
    public abstract class ScheduledReportMessage<T> : Message<T>, IScheduledReportMessage
        where T : Message<T>
    {
        /// <summary>
        /// Gets or sets the filters to be used in the report.
        /// </summary>
        [JsonProperty("filters")]
        public object Filters { get; set; }

        /// <summary>
        /// Gets or sets whether this report should include CertBook documents.
        /// </summary>
        [JsonProperty("isCertBook")]
        public bool IsCertBook { get; set; }

        /// <summary>
        /// Gets or sets whether this report should include CertMap documents.
        /// </summary>
        [JsonProperty("isCertMap")]
        public bool IsCertMap { get; set; }

        /// <summary>
        /// Gets or sets the last date this report has been generated.
        /// </summary>
        [JsonProperty("lastRun")]
        public DateTime? LastRun { get; set; }

        /// <summary>
        /// Gets or sets the name of the scheduled report.
        /// </summary>
        [Required]
        [StringLength(100)]
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the scheduled day the report should generate.
        /// </summary>
        [JsonProperty("occurenceDay")]
        public int? OccurenceDay { get; set; }

        /// <summary>
        /// Gets or sets the additional options specific to the type.
        /// </summary>
        [Required]
        [JsonProperty("occurenceOptions")]
        public string[] OccurenceOptions { get; set; }

        /// <summary>
        /// Gets or sets the report frequency.
        /// </summary>
        [JsonProperty("occurenceType")]
        public IntervalType? OccurenceType { get; set; }

        /// <summary>
        /// Gets or sets the type of the scheduled report.
        /// </summary>
        [Required]
        [JsonProperty("reportType")]
        public string ReportType { get; set; }

        /// <summary>
        /// Gets or sets the asset statuses to include in the report.
        /// </summary>
        [JsonProperty("status")]
        public AssetStatusType[] Status { get; set; }

        /// <summary>
        /// Gets or sets the targets of the report.
        /// </summary>
        [JsonProperty("targets")]
        public string[] Targets { get; set; }
    }
}
