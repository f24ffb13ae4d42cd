using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs;
using PribeVio.TESSALink.Model.Exports;

namespace PribeVio.TESSALink.Domain.Export
{
    /// <summary>
    /// The export domain service.
    /// </summary>
    public interface IExportDomainService<T> : Ignite.Jobs.IJobDomainService where T : IExportInputParameters
    {
        /// <summary>
        /// Generates the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="entityIds">The entity identifiers.</param>
        /// <param name="timeZoneOffset">The time zone offset.</param>
        /// <returns></returns>
        Task<byte[]> Generate(string tenantId, string[] entityIds, int timeZoneOffset);

        /// <summary>
        /// Generates the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="inputParameters">The input parameters.</param>
        /// <param name="internalFileName">Internal name of the file.</param>
        /// <returns></returns>
        Task Generate(string tenantId, T inputParameters, string internalFileName);

        /// <summary>
        /// Gets the exported file URL.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="internalName">The internal name.</param>
        /// <returns></returns>
        Task<string> GetExportedFileURL(string tenantId, string internalName);
    }
}
