/*
 * Holds the job fields shared by the input and output forms, with data-annotation limits checked
 * on validation and JSON names fixed by JsonProperty. Color, CustomerId, Name, Number and Status
 * are marked Required, and the text fields have maximum lengths (50 characters, or 500 for
 * Description).
 */
using System;
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Jobs;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Jobs
{
    public abstract class MyJobMessage<T> : Message<T>, IMyJobMessage
    {
        [Required]
        [JsonProperty("color")]
        [StringLength(50)]
        public string Color { get; set; }

        [JsonProperty("completedBy")]
        public string CompletedBy { get; set; }

        [JsonProperty("completedDate")]
        public DateTime? CompletedDate { get; set; }

        /// <summary>
        /// Left out of JSON, so a client sends only CustomerId. MyJobOutputMessage declares its own
        /// serialized Customer that hides this one.
        /// </summary>
        [JsonIgnore]
        public IdNameValueObject Customer { get; set; }

        [Required]
        [JsonProperty("customerId")]
        public string CustomerId { get; set; }

        /// <summary>
        /// At most 500 characters; a 501-character description fails validation.
        /// </summary>
        [JsonProperty("description")]
        [StringLength(500)]
        public string Description { get; set; }

        [JsonProperty("dueBy")]
        public DateTime? DueBy { get; set; }

        [Required]
        [JsonProperty("name")]
        [StringLength(50)]
        public string Name { get; set; }

        [Required]
        [JsonProperty("number")]
        [StringLength(50)]
        public string Number { get; set; }

        [JsonProperty("startDate")]
        public DateTime? StartDate { get; set; }

        [Required]
        [JsonProperty("status")]
        public MyJobStatus Status { get; set; }
    }
}
