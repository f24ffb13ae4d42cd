using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Themes;

namespace PribeVio.TESSALink.Domain.Themes
{
    /// <summary>
    /// The theme domain service.
    /// </summary>
    public interface IThemeDomainService : IDomainService
    {
        /// <summary>
        /// Changes the theme.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        Task<ITheme> ChangeTheme(string tenantId, SupportedTheme name);

        /// <summary>
        /// Clears the cache.
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Creates the default.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns></returns>
        Task<ITheme> CreateDefault(string tenantId);

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <returns></returns>
        Task<string[]> GetAll();

        /// <summary>
        /// Gets the current.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns></returns>
        Task<ITheme> GetCurrent(string tenantId);

        /// <summary>
        /// Gets the current base64 logo.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns></returns>
        Task<string> GetCurrentBase64Logo(string tenantId);

        /// <summary>
        /// Gets the current base64 report footer.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns></returns>
        Task<string> GetCurrentBase64ReportFooter(string tenantId);

        /// <summary>
        /// Gets the current base64 report header.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns></returns>
        Task<string> GetCurrentBase64ReportHeader(string tenantId);

        /// <summary>
        /// Gets the current no cache.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <returns></returns>
        Task<ITheme> GetCurrentNoCache(string tenantId);

        /// <summary>
        /// Updates the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="theme">The theme.</param>
        /// <returns></returns>
        Task<ITheme> Update(string tenantId, ITheme theme);
    }
}
