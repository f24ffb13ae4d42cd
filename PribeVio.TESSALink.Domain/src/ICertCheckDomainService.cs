/*
 * Declares the cert-check contract. Unlike its neighbours, it does not extend IDomainService, and
 * none of its members takes a tenant id.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.WebApi.Messages.CertCheck;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public interface ICertCheckDomainService
    {
        Task<bool> Flag(FlagInputMessage flagInputMessage);
        Task<Result> Get(string query);
        Task<Result> GetByBarcode(string barcode, GpsCoordinate coordinates);
        Task<Result> GetByChipId(string chipId, GpsCoordinate coordinates);
        /// <summary>
        /// Returns a byte array and needs the caller's time zone offset as an int.
        /// </summary>
        Task<byte[]> GetCertificate(string assetId, int timeZoneOffset);
        Task<ICertCheckFlag[]> Search(ISearchCriteria<CertCheckFlag> searchCriteria);
    }
}
