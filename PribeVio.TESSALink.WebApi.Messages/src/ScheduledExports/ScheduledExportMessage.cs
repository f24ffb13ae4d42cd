using PribeVio.Ignite;
using PribeVio.Ignite.Intervals;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.ScheduledExports;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.ScheduledExports
{
    /// <summary>
    /// Represents an input message used for creating and updating scheduled export.
    /// </summary>
    public abstract class ScheduledExportMessage<T> : Message<T>, IScheduledExportMessage
        where T : Message<T>
    {
        /// <summary>
        /// Gets or sets the type of the scheduled export.
        /// </summary>
        [Required]
        [JsonProperty("exportType")]
        public string ExportType { get; set; }

        /// <summary>
        /// Gets or sets the filters to be used in the export.
        /// </summary>
        [JsonProperty("filters")]
        public object Filters { get; set; }

        /// <summary>
        /// Gets or sets the last date this export has been generated.
        /// </summary>
        [JsonProperty("lastRun")]
        public DateTime? LastRun { get; set; }

        /// <summary>
        /// Gets or sets the name of the scheduled export.
        /// </summary>
        [Required]
        [StringLength(100)]
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the scheduled day the export should generate.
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
        /// Gets or sets the export frequency.
        /// </summary>
        [Required]
        [JsonProperty("occurenceType")]
        public IntervalType OccurenceType { get; set; }

        /// <summary>
        /// Gets or sets the targets of the export file.
        /// </summary>
        [Required]
        [JsonProperty("targets")]
        public string[] Targets { get; set; }
    }
}
