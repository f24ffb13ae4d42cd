/*
 * Declares tenant-scoped custom report lookups that return either all reports or those matching a
 * code.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.CustomReports;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain
{
    public interface ICustomReportDomainService: IDomainService
    {
        Task<ICustomReport[]> GetAll(string tenantId);
        Task<ICustomReport[]> GetByCode(string tenantId, string code);
    }
}
