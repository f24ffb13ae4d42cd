/*
 * Holds the job task fields shared by input and output forms: assets, assignees, forms, start and
 * completion details, the owning job and the location. JobId, Status, TaskType and Title are
 * Required. Title and OrderNumber are limited to 50 characters and Description to 500. Location is
 * kept out of JSON, so clients send LocationId instead, while the output form adds a serialized
 * location.
 */
using System;
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Jobs;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Jobs
{
    public abstract class MyJobTaskMessage<T> : Message<T>, IMyJobTaskMessage
    {
        /// <summary>
        /// Array of task assets; nothing here requires it, so it may arrive null.
        /// </summary>
        [JsonProperty("assets")]
        public MyJobTaskAsset[] Assets { get; set; }

        [JsonProperty("assignedTo")]
        public IdNameValueObject[] AssignedTo { get; set; }

        [JsonProperty("completedBy")]
        public string CompletedBy { get; set; }

        [JsonProperty("completedOn")]
        public DateTime? CompletedOn { get; set; }

        [JsonProperty("customerPoNumber")]
        public string CustomerPoNumber { get; set; }

        [JsonProperty("description")]
        [StringLength(500)]
        public string Description { get; set; }

        [JsonProperty("forms")]
        public MyJobTaskForm[] Forms { get; set; }

        [Required]
        [JsonProperty("jobId")]
        public string JobId { get; set; }

        /// <summary>
        /// Not serialized; MyJobTaskOutputMessage hides it with a Location that is written as
        /// "location".
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject Location { get; set; }

        [JsonProperty("locationId")]
        public string LocationId { get; set; }

        /// <summary>
        /// At most 50 characters, checked by data-annotation validation.
        /// </summary>
        [JsonProperty("orderNumber")]
        [StringLength(50)]
        public string OrderNumber { get; set; }

        [JsonProperty("startedBy")]
        public string StartedBy { get; set; }

        [JsonProperty("startedOn")]
        public DateTime? StartedOn { get; set; }

        [Required]
        [JsonProperty("status")]
        public MyJobTaskStatus Status { get; set; }

        [Required]
        [JsonProperty("taskType")]
        public MyJobTaskType TaskType { get; set; }

        [Required]
        [JsonProperty("title")]
        [StringLength(50)]
        public string Title { get; set; }
    }
}
