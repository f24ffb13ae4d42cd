/*
 * Output form of a reorder contact that adds id and tenant name and converts itself to a
 * ReorderContact model.
 */
using PribeVio.TESSALink.Model.ReorderContacts;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.ReorderContacts
{
    public class ReorderContactOutputMessage : ReorderContactMessage<ReorderContactOutputMessage>, IReorderContactOutputMessage
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("tenantName")]
        public string TenantName { get; set; }

        /// <summary>
        /// Builds the model with CreateNew from the inherited TenantId and this message, then sets
        /// only the id. TenantName is not passed on.
        /// </summary>
        public ReorderContact ToReorderContact()
        {
            ReorderContact reorderContact = ReorderContact.CreateNew(TenantId, this);
            reorderContact.Id = this.Id;
            return reorderContact;
        }
    }
}
