/*
 * Keeps a branch as a forward-linked chain of changes by storing only the ids of its first and
 * last change, serialized as JSON. The one-argument AddChange starts the chain by pointing both
 * head and tail at a single change. The two-argument AddChange appends: it checks that the
 * caller's head matches the stored head, links that head to the new change through NextChangeId,
 * and then moves the head.
 */
using Newtonsoft.Json;

namespace PribeVio.Ignite.Domain.Synchronization
{
    public abstract class Branch : DomainEntity, IBranch
    {
        internal Branch()
        { }

        [JsonProperty("headChangeId")]
        public string HeadChangeId { get; set; }

        [JsonProperty("tailChangeId")]
        public string TailChangeId { get; set; }

        public void AddChange(Change headChange, Change newChange)
        {
            if (headChange == null || string.IsNullOrEmpty(headChange.Id))
            {
                throw new IgniteException("Invalid Head Change.");
            }

            if (newChange == null || string.IsNullOrEmpty(newChange.Id))
            {
                throw new IgniteException("Invalid New Change.");
            }

            if (headChange != null)
            {
                // An append from a head that is no longer the stored head fails here, before any
                // link is written.
                if (HeadChangeId != headChange.Id)
                {
                    throw new IgniteException("Invalid Head Change.");
                }

                headChange.NextChangeId = newChange.Id;
            }
            HeadChangeId = newChange.Id;
        }

        public void AddChange(Change newChange)
        {
            // The GetType equality matches only ServerBranch itself, not its subclasses. Other
            // branch types can be restarted even when not empty, which replaces both ids.
            if (!string.IsNullOrEmpty(HeadChangeId) && this.GetType() == typeof(ServerBranch))
            {
                throw new IgniteException("Branch is not empty.");
            }

            if (newChange == null || string.IsNullOrEmpty(newChange.Id))
            {
                throw new IgniteException("Invalid New Change.");
            }

            HeadChangeId = newChange.Id;
            TailChangeId = newChange.Id;
        }
    }
}
