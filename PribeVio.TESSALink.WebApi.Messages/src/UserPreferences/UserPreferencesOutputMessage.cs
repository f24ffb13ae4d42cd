using PribeVio.TESSALink.Model.TenantPreferences;
using Newtonsoft.Json;

namespace PribeVio.TESSALink.WebApi.Messages.UserPreferences
{
    /// <summary>
    /// Response shape of a user's preferences. Besides the user's own choices it carries the record
    /// limit and due-date rule, which the service takes from the tenant on every read.
    /// </summary>
    public class UserPreferencesOutputMessage : UserPreferencesMessage<UserPreferencesOutputMessage>, IUserPreferencesOutputMessage
    {
        [JsonProperty("dueDateCalculationType")]
        public DueDateCalculationType DueDateCalculationType { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("maximumFetchedRecords")]
        public int MaximumFetchedRecords { get; set; }

        /// <summary>
        /// CreateNew copies the user's choices but neither tenant-set value, so the record limit and
        /// due-date rule are set afterwards, and the id last.
        /// </summary>
        public global::PribeVio.TESSALink.Model.UserPreferences.UserPreferences ToUserPreferences()
        {
            var userPreferences = global::PribeVio.TESSALink.Model.UserPreferences.UserPreferences.CreateNew(TenantId, this)
                .SetMaximumFetchedRecords(MaximumFetchedRecords)
                .SetDueDateCalculationType(DueDateCalculationType);
            userPreferences.Id = Id;
            return userPreferences;
        }
    }
}
