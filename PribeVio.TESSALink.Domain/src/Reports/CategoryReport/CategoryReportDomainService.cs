/*
 * Produces a category report by fetching all tags through the tag domain service and rendering
 * them with the CategoryReport.docx template. Generate wraps the tag collection in one data source
 * named "CategoryReport" and delegates rendering to the base report, taking only the output format
 * from the input parameters.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Model.Reports.CategoryReport;
using System;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CategoryReport
{
    public sealed class CategoryReportDomainService : ReportDomainService<ICategoryReportInputParameter>, ICategoryReportDomainService
    {
        private const string dataSourceName = "CategoryReport";

        private readonly ITagDomainService _tagDomainService;


        public CategoryReportDomainService(IApplicationContext applicationContext, IReport report, ITagDomainService tagDomainService, IFileDomainService fileDomainService, ICurrentUser currentUser) :
            base(applicationContext, report, fileDomainService, currentUser)
        {
            base.TemplateFileName = "CategoryReport.docx";

            // A null tag service fails construction with a TESSALinkException naming the
            // parameter.
            _tagDomainService = tagDomainService ?? throw new TESSALinkException(nameof(tagDomainService));
        }


        public override async Task<byte[]> Generate(string tenantId, ICategoryReportInputParameter testReportInputParameter)
        {
            // Tags are loaded with GetAll(true) without using tenantId or other input fields;
            // tenantId is used only by the rendering call.
            var getTags = await _tagDomainService.GetAll(true);

            var reportDataSource = ReportDataSource.CreateNew(dataSourceName, testReportInputParameter, getTags);

            return await base.Report.Generate(tenantId, base.TemplateFileName, testReportInputParameter.OutputFormat, new IReportDataSource[] { reportDataSource });
        }
    }
}
