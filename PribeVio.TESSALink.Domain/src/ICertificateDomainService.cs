/*
 * Declares certificate retrieval returning bytes, either by assets, by forms or by one asset
 * schedule, each call with a merge switch and a time zone offset.
 */
using System.Threading.Tasks;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Domain
{
    public interface ICertificateDomainService : IDomainService
    {
        /// <summary>
        /// Because of params, callers can pass asset ids inline or as an array.
        /// </summary>
        Task<byte[]> GetLastCertByAssets(string tenantId, bool mergeCerts, int timeZoneOffset, params string[] assetIds);
        Task<byte[]> GetLastCertByAssetSchedule(string tenantId, bool mergeCerts, int timeZoneOffset, string assetId, string scheduleId);
        Task<byte[]> GetLastCertByForms(string tenantId, bool mergeCerts, int timeZoneOffset, params string[] formIds);
    }
}
