/*
 * Contract for a job domain service that builds reports from typed input parameters and exposes
 * its template file name and template bytes.
 */
using System.Threading.Tasks;

namespace PribeVio.Ignite.Jobs.Reporting;

public interface IReportDomainService<T> : IJobDomainService where T: IReportInputParameter
{
    #region Properties 
    string TemplateFileName { get; } 
    #endregion

    #region Methods 
    Task<byte[]> GetTemplate(string tenantId);
    Task<byte[]> Generate(string tenantId, T testReportInputParameters); 
    #endregion
}
