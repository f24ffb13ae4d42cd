/*
 * Declares the cert map contract: three lookups of status lists as IdNameValueObject arrays, owner
 * and location nodes, a search and an export.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.CertCheck;
using PribeVio.TESSALink.Model.CertMap;
using PribeVio.TESSALink.Model.Reports.Safety.PeriodicAssetsReport;
using System;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public interface ICertMapDomainService: IDomainService
    {
        Task<byte[]> ExportResult(string tenantId, CertMapItem[] certMapItems, int timeZoneOffSet);
        Task<IdNameValueObject[]> GetAssetStatus();
        Task<IdNameValueObject[]> GetCertCheckStatus();
        Task<OwnerLocationNode[]> GetOwnerLocationNodes(string tenantId);
        Task<IdNameValueObject[]> GetScheduleDueStatus();
        /// <summary>
        /// Takes many filters. The begin and end dates, order number operation and limit are
        /// nullable, and the map area is given by two GPS corners, bottom right and top left.
        /// </summary>
        Task<CertMapResult> Search(string tenantId, string keyword, IdNameValueObject[] owners, IdNameValueObject[] locations, CertMapSearchType certMapSearchType, string[] assetStatuses, string[] dueDateStatuses, ResultType[] certCheckStatuses, TagParamater[] tags, DateTime? beginDate, DateTime? endDate, string orderNumber, SearchCriteriaOperation? orderNumberOperation, GpsCoordinate bottomRight, GpsCoordinate topLeft, int? limit);
    }
}
