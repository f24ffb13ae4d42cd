/*
 * Contact form message whose four fields are all required. Required rejects null, empty and
 * whitespace-only strings, so each field needs at least one non-whitespace character.
 */
using PribeVio.Ignite.Messages;
using System.ComponentModel.DataAnnotations;

namespace PribeVio.TESSALink.WebApi.Messages.Custom.TessalinkWebsite
{
    public class ContactInputMessage : Message<ContactInputMessage>, IContactInputMessage
    {
        /// <summary>
        /// No format check is applied, so any non-blank string passes.
        /// </summary>
        [Required]
        [Newtonsoft.Json.JsonProperty("email")]
        public string Email { get; set; }
        [Required]
        [Newtonsoft.Json.JsonProperty("message")]
        public string Message { get; set; }
        [Required]
        [Newtonsoft.Json.JsonProperty("name")]
        public string Name { get; set; }
        [Required]
        [Newtonsoft.Json.JsonProperty("subject")]
        public string Subject { get; set; }
    }
}
