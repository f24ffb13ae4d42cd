using System.IO;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace PribeVio.TESSALink.Domain.Import
{
    /// <summary>
    /// The import domain service.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IImportDomainService<T> where T : DomainEntity, IAggregateRoot
    {
        /// <summary>
        /// Gets all entities from the stream.
        /// </summary>
        /// <param name="stream">The stream.</param>
        /// <returns></returns>
        Task<T[]> GetAll(Stream stream);

        /// <summary>
        /// Gets the template.
        /// </summary>
        /// <returns></returns>
        byte[] GetTemplate();

        /// <summary>
        /// Import  entities, set the entity identifier when adding a new entity.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="imports">The imports.</param>
        /// <returns></returns>
        Task<ImportResult<T>> Import(string tenantId, ImportResult<T> imports);

        /// <summary>
        /// Imports the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="importFile">The import file.</param>
        /// <param name="processName">Name of the process.</param>
        /// <param name="importFileName">Name of the import file.</param>
        /// <returns></returns>
        Task<IJob> Import(string tenantId, object importFile, string processName, string importFileName);

        /// <summary>
        /// Verifies the import.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="importFile">The import file.</param>
        /// <param name="importAfterVerify">if set to <c>true</c> [import after verify].</param>
        /// <param name="isZipFile">if set to <c>true</c> [is zip file].</param>
        /// <returns></returns>
        Task<ImportResult<T>> VerifyImport(string tenantId, object importFile, bool importAfterVerify = false, bool isZipFile = false);
    }

    /// <summary>
    /// The import result interface.
    /// </summary>
    public interface IImportResult
    {
        /// <summary>
        /// Gets the added count.
        /// </summary>
        /// <value>
        /// The added count.
        /// </value>
        int AddedCount { get; }

        /// <summary>
        /// Gets the error messages.
        /// </summary>
        /// <value>
        /// The error messages.
        /// </value>
        string[] ErrorMessages { get; }

        /// <summary>
        /// Gets the excluded count.
        /// </summary>
        /// <value>
        /// The excluded count.
        /// </value>
        int ExcludedCount { get; }

        /// <summary>
        /// Gets the type of the import result.
        /// </summary>
        /// <value>
        /// The type of the import result.
        /// </value>
        ImportResultType ImportResultType { get; }
    }

    /// <summary>
    /// The import result enum.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ImportResultType
    {
        /// <summary>
        /// The import.
        /// </summary>
        [EnumMember(Value = "Import")]
        Import,

        /// <summary>
        /// The verify.
        /// </summary>
        [EnumMember(Value = "Verify")]
        Verify
    }
}
