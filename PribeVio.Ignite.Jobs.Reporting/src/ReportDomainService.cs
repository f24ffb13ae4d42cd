/*
 * Base class for report jobs. Run reads the tenant, job id and typed parameters from the job. It
 * then calls the subclass's Generate, publishes the bytes through the file service, and marks the
 * job completed with an attachment or failed with the exception. Run saves the job through base
 * Update after either outcome. Subclasses implement Generate and set TemplateFileName, which
 * GetTemplate passes to IReport.
 */
using System;
using System.Threading.Tasks;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting.Extensions;

namespace PribeVio.Ignite.Jobs.Reporting;

public abstract class ReportDomainService<T> : JobDomainService, IReportDomainService<T> where T : IReportInputParameter
{
    #region Constructors
    public ReportDomainService(IApplicationContext applicationContext, IReport report, IFileDomainService fileDomainService, ICurrentUser currentUser)
        : base(applicationContext, currentUser, fileDomainService)
    {
        Report = report ?? throw new IgniteException("report");
        _fileDomainService = fileDomainService ?? throw new IgniteException("fileDomainService");
        Type = JobType.Report;
    }
    #endregion

    #region Dependencies 
    private readonly IFileDomainService _fileDomainService; 
    #endregion

    #region Properties 
    public IReport Report { get; set; } 
    public string TemplateFileName { get; protected set; }
    #endregion

    #region Methods 
    public async Task<byte[]> GetTemplate(string tenantId)
    {
        return await Report.GetReportTemplateBytes(tenantId, TemplateFileName);
    }

    public override async Task Run(IJob job)
    {
        string tenantId = ((Job)job).TenantId;
        string jobId = ((Job)job).Id;
        // These casts run before the try block. A job that is not a Job, or whose parameters are
        // not T, throws out of Run without SetFailure or Update.
        T reportInputParameters = (T)job.Parameters;

        // Example: id "t::42" with pdf gives "t__42.pdf", the key under which the bytes are
        // published.
        string internalName = jobId.Replace("::", "__") + "." + reportInputParameters.OutputFormat.ToString();
        string reportFileName = $"{job.Name}_{DateTime.UtcNow.Ticks}.{reportInputParameters.OutputFormat.ToString()}";

        try
        {
            // Responsible for generate bytes for template we want
            var reportBytes = await Generate(tenantId, reportInputParameters);

            var attachment = new Attachment
            {
                InternalName = internalName,
                Name = reportFileName,
                TenantId = tenantId,
                ContentType = reportInputParameters.OutputFormat.ToContentTypeString()
            };

            string path = await _fileDomainService.PublishFile(tenantId, internalName, reportBytes);

            ((Job)job).SetCompleted(attachment);
        }
        catch (Exception e)
        {
            ((Job)job).SetFailure(e);
        }

        await base.Update(tenantId, jobId, job);
    }

    public abstract Task<byte[]> Generate(string tenantId, T testReportInputParameters); 
    #endregion
}
