namespace PribeVio.TESSALink.Domain
{
    using PribeVio.Ignite;
    using System.Threading.Tasks;

    /// <summary>
    /// Permission domain service contract
    /// </summary>
    public interface IPermissionDomainService : IDomainService
    {
        /// <summary>
        /// Gets all.
        /// </summary>
        /// <returns></returns>
        Task<string[]> GetAll();
        
        /// <summary>
        /// Gets the by name.
        /// </summary>
        /// <param name="permission">The permission.</param>
        /// <returns></returns>
        Task<string> GetByName(string permission);
    }
}
