/*
 * JSON input shapes for reorder contacts: one assigns contacts to customers by two id lists, and a
 * generic base with an empty concrete subclass holds a contact's fields and their length limits.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.ReorderContacts;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.ReorderContacts
{
    public class AssignReorderContactsInputMessage : IInputMessage
    {
        /// <summary>
        /// Required only rejects a null array; an empty array still passes validation.
        /// </summary>
        [Required]
        [JsonProperty("customerIds")]
        public string[] CustomerIds { get; set; }

        [Required]
        [JsonProperty("reorderContactIds")]
        public string[] ReorderContactIds { get; set; }
    }

    public class ReorderContactInputMessage : ReorderContactMessage<ReorderContactInputMessage>, IReorderContactInputMessage
    {
    }

    public abstract class ReorderContactMessage<T> : Message<T>, IReorderContactMessage
    {
        [JsonProperty("assignedTo")]
        public string[] AssignedTo { get; set; }

        /// <summary>
        /// StringLength accepts null, so Description may be omitted; when present it may hold at
        /// most 250 characters.
        /// </summary>
        [StringLength(250)]
        [JsonProperty("description")]
        public string Description { get; set; }

        /// <summary>
        /// Must be non-blank and at most 100 characters.
        /// </summary>
        [Required]
        [StringLength(100)]
        [JsonProperty("email")]
        public string Email { get; set; }

        [Required]
        [StringLength(50)]
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [Required]
        [StringLength(50)]
        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [Required]
        [JsonProperty("tenantId")]
        public string TenantId { get; set; }
    }
}
