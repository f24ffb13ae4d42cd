namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.Search;
    using PribeVio.TESSALink.Model.Assets;
    using PribeVio.TESSALink.Model.Schedules;
    using System.Threading.Tasks;

    /// <summary>
    /// Schedule domain service contract
    /// </summary>
    public interface IScheduleDomainService : IDomainService
    {
        /// <summary>
        /// Clears the blackout periods.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="keys">The keys.</param>
        /// <returns></returns>
        Task<bool> ClearBlackoutPeriods(string tenantId, ScheduleKey[] keys);

        /// <summary>
        /// Creates the blackout periods.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="keys">The keys.</param>
        /// <param name="blackoutPeriods">The blackout periods.</param>
        /// <returns></returns>
        Task<bool> CreateBlackoutPeriods(string tenantId, ScheduleKey[] keys, BlackoutPeriod[] blackoutPeriods);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <returns></returns>
        Task<ISchedule[]> GetAll(string tenantId);

        /// <summary>
        /// Search.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="searchCriteria">The search criteria.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <returns></returns>
        Task<ISchedule[]> Search(string tenantId, ISearchCriteria<Asset> searchCriteria, bool recursive = false);

        /// <summary>
        /// Updates the specified tenant id.
        /// </summary>
        /// <param name="tenantId">The tenant id.</param>
        /// <param name="keys">The keys.</param>
        /// <param name="schedule">The schedule.</param>
        /// <returns></returns>
        Task Update(string tenantId, ScheduleKey[] keys, MassActionSchedule schedule);
    }
}
