using System.Threading.Tasks;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Domain.Http
{
    /// <summary>
    /// The login domain service.
    /// </summary>
    public interface ILoginDomainService : IDomainService
    {
        /// <summary>
        /// Logins the specified username.
        /// </summary>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        Task<bool> Login(string username, string password);
    }
}
