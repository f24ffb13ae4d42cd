/*
 * Builds an asset check-in/out history report and returns the rendered bytes. Generate picks
 * assets either by explicit ids or by a search capped at 5000 results. It then loads their
 * check-in/out records and resolves header and footer logo URLs from the current theme's report
 * template. ConvertToReportData flattens these into one history row per record. The model is
 * wrapped in a named data source and rendered with a fixed document template.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Themes;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Reports.AssetReport;
using PribeVio.TESSALink.Model.Reports.AssetReports.AssetCheckInOutHistory;
using PribeVio.TESSALink.Domain.Reports.Safety;
using IDomainServiceProxy = PribeVio.Ignite.IDomainServiceProxy;

namespace PribeVio.TESSALink.Domain.Reports.AssetReport.AssetCheckInOutReport
{
    public sealed class AssetCheckInOutReport : ReportDomainService<IAssetReportInputParameter>, IAssetCheckInOutReport
    {
        /// <summary>
        /// Name under which the report model is registered in the data source handed to the report
        /// engine.
        /// </summary>
        private const string dataSourceName = "AssetCheckInOutHistoryReport";
        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetCheckInOutDomainService _assetCheckInOutDomainService;
        private readonly IAssetDomainService _assetDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        /// <summary>
        /// Set from the input at the start of each Generate call and read by ConvertToReportData
        /// when formatting dates, so conversion relies on Generate having assigned it first.
        /// </summary>
        private int TimeZoneOffset;

        public AssetCheckInOutReport(
            IApplicationContext applicationContext,
            IReport report,
            ICurrentUser currentUser,
            IFileDomainService fileDomainService,
            IDomainServiceProxy domainServiceProxy,
            IApplicationMode applicationMode
        )
            : base(applicationContext, report, fileDomainService, currentUser)
        {
            TemplateFileName = "AssetCheckInOutHistoryReport.docx";
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(false);
            _assetCheckInOutDomainService = domainServiceProxy.GetServiceProxy<IAssetCheckInOutDomainService>();
            _themeDomainService = domainServiceProxy.GetServiceProxy<IThemeDomainService>();
            _userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>();
            _currentUser = currentUser;
            _applicationOptions = applicationContext.ApplicationOptions.Value;
        }

        public override async Task<byte[]> Generate(
            string tenantId,
            IAssetReportInputParameter inputParameter
        )
        {
            IAssetProjection[] assets = new IAssetProjection[]{};
            IAssetCheckInOut[] assetCheckInOuts = new IAssetCheckInOut[]{};
            TimeZoneOffset = inputParameter.TimeZoneOffset;
            
            string headerImage = String.Empty;
            string footerImage = String.Empty;

            // A non-empty id list takes precedence over the search criteria; a null or empty list
            // falls through to the projection search.
            if (inputParameter.Ids != null && inputParameter.Ids.Length > 0)
            {
                assets = await _assetDomainService.GetByIds(
                    tenantId,
                    ids: inputParameter.Ids,
                    resolveDependecies: true,
                    resolveAttributesDependecies: false,
                    resolveFormDependencies: false
                );
            }
            else
            {
                int pageSizeLimit = 5000;
                var criteria = AssetReportUtils.BuildProjectionExpression(inputParameter);
                criteria.PageNumber = 1;
                // Asking for one row more than the limit detects overflow without a separate
                // count: 5001 returned rows means more than 5000 matched and the check below
                // throws, while exactly 5000 passes.
                criteria.PageSize = pageSizeLimit + 1;
                assets = await _assetDomainService.Project(
                    tenantId,
                    criteria,
                    resolveDependecies: true,
                    recursive: false,
                    orderBy: true
                );

                if (assets.Length > pageSizeLimit)
                {
                    throw new TESSALinkException(
                        "This report contains more than 5000 assets, please refine your search and try again.");
                }
            }

            // With no assets the record lookup is skipped and assetCheckInOuts stays empty, so the
            // report still renders with an empty history; ids are read through the concrete
            // AssetProjection type.
            if (assets.Length>0)
            {
                assetCheckInOuts = await _assetCheckInOutDomainService.GetByAssetIds(
                    tenantId,
                    assets.Select(n => ((AssetProjection)n).Id).ToArray());
            }
            
            // Token generated once and used to build the header and footer logo URLs below.
            var templateUrl = UnitOfWork
                .GetFileRepository<File>()
                .GenerateSasToken();
            
            var theme = await _themeDomainService.GetCurrent(tenantId);
            // Without a template id the theme's default template is chosen, otherwise the one
            // whose Id matches; if none matches, template is null and both images remain empty
            // strings.
            var template = string.IsNullOrEmpty(inputParameter.ReportTemplateId)
                ? theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate)
                : theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(inputParameter.ReportTemplateId));

            if (template != null)
            {
                headerImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, template.ReportHeaderLogo.InternalName, templateUrl);
                footerImage = SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, template.ReportFooterLogo.InternalName, templateUrl);
            }

            var reportData = await ConvertToReportData(
                tenantId,
                _currentUser.Name,
                assets,
                assetCheckInOuts,
                headerImage, 
                footerImage,
                templateUrl
            );

            var dataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            // Renders TemplateFileName with the data source in the requested output format and
            // returns the resulting bytes.
            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, dataSource);
        }
        
        private async Task<AssetCheckInOutHistoryReportModel> ConvertToReportData(
            string tenantId,
            string userName,
            IAssetProjection[] assets,
            IAssetCheckInOut[] assetCheckInOuts,
            string headerImage, 
            string footerImage,
            string sasToken)
        {
            // The user's date format preference drives both the report date and every row's
            // operation date.
            var userPreferences = await _userPreferencesDomainService.GetPreferences();
            var dateFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreferences.DateFormatPreference);
            
            var reportModel = new AssetCheckInOutHistoryReportModel()
            {
                HeaderImage = headerImage,
                FooterImage = footerImage,
                UserName = userName,
                ReportDate = SafetyReportUtils.GetDateWithTimeZoneOffset(DateTime.UtcNow, TimeZoneOffset, dateFormat)
            };

            var historyData = new List<AssetCheckInOutHistoryDataModel>();

            // Rows are grouped by asset in ascending Number order; assets with no check-in/out
            // records contribute no rows.
            foreach (AssetProjection asset in assets.OrderBy(n => n.Number))
            {

                // Each asset scans the whole record array for its own entries and lists them
                // newest first. For example, records for one asset on the 3rd and the 10th of a
                // month yield the 10th's row before the 3rd's.
                foreach (var assetCheckInOut in assetCheckInOuts.Where(n => n.AssetId == asset.Id)
                             .OrderByDescending(n => n.OperationDate).ToList())
                {
                    historyData.Add(new AssetCheckInOutHistoryDataModel()
                    {
                        AssetNumber = asset.Number,
                        Location = asset.Location?.Name,
                        Owner = asset.Owner?.Name,
                        SerialNumber = asset.SerialNumber,
                        Date = SafetyReportUtils.GetDateWithTimeZoneOffset(assetCheckInOut.OperationDate,
                            TimeZoneOffset, dateFormat),
                        Operation = assetCheckInOut.OperationType.GetEnumMemberAttrValue(),
                        PerformedBy = assetCheckInOut.PerformedBy?.Name,
                        checkedBy = assetCheckInOut.CheckedBy?.Name,
                    });
                }
            }
             
            // Rows are copied into an array only after all assets are processed, preserving the
            // asset and date ordering built above.
            reportModel.HistoryData = historyData.ToArray();   
            return reportModel;
        }
    }
}
