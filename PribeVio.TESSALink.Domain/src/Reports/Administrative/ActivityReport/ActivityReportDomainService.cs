/*
 * Builds a yearly activity workbook in XLSX form from a spreadsheet list of tenants, and returns
 * the file as bytes. Generate first reads the tenant rows, either from an uploaded workbook (which
 * then replaces the stored copy) or from the copy stored under Tenant.Any. It then fills in
 * per-month counts of workflows, forms and assets for each tenant from the domain services. One
 * in-memory ActivityReportModel then feeds the sheet builders in turn: a flat Data Source list, a
 * Payers sheet that sums each payer with its customers, an All Tenants sheet that lists each payer
 * followed by its customers, and a Call List sheet. A payer is a row whose tenant id equals its
 * parent tenant id, and each monthly sheet has six fixed columns followed by an eleven-column
 * block for every month up to the reference month.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.CustomStatuses;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Reports.Administrative;
using PribeVio.TESSALink.Model.Reports.Administrative.ActivityReport;
using PribeVio.TESSALink.Model.Tenants;
using Microsoft.Extensions.Logging;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace PribeVio.TESSALink.Domain.Reports.Administrative.ActivityReport;

/// <summary>
/// Report job for the activity report; the base class receives the report, the file service and the
/// current user, and calls Generate with the tenant and the input parameters.
/// </summary>
public sealed class ActivityReportDomainService : PribeVio.Ignite.Jobs.Reporting.ReportDomainService<IAdministrativeReportInputParameter>, IActivityReportDomainService
{
    /// <summary>
    /// Shared name of the stored source workbook; the constructor turns it into TemplateFileName,
    /// which is read and written under Tenant.Any.
    /// </summary>
    private const string dataSourceName = "_ACTIVITYREPORTSOURCE_";
    private readonly IAssetDomainService _assetDomainService;
    private readonly ICustomStatusDomainService _customStatusDomainService;
    private readonly PribeVio.Ignite.Domain.Files.IFileDomainService _fileDomainService;
    private readonly IFormDomainService _formDomainService;
    private readonly ILogger<ActivityReportDomainService> _logger;
    private readonly ITenantDomainService _tenantDomainService;
    private readonly IWorkflowDomainService _workflowDomainService;

    /// <summary>
    /// The domain services are resolved through the proxy rather than taken as parameters, so only
    /// the logger is checked for null here.
    /// </summary>
    public ActivityReportDomainService(IApplicationContext applicationContext, PribeVio.Ignite.Jobs.Reporting.IReport report, PribeVio.Ignite.Domain.Files.IFileDomainService fileDomainService,
        ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode,
        ILogger<ActivityReportDomainService> logger) : base(applicationContext, report, fileDomainService, currentUser)
    {
        // The source workbook is always stored under this one fixed name, so uploading a new one
        // replaces the old file instead of adding another.
        TemplateFileName = $"{dataSourceName}.XLSX";

        _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>(false);
        _customStatusDomainService = domainServiceProxy.GetServiceProxy<ICustomStatusDomainService>(false);
        _formDomainService = domainServiceProxy.GetServiceProxy<IFormDomainService>(false);
        _tenantDomainService = domainServiceProxy.GetServiceProxy<ITenantDomainService>(false);
        _workflowDomainService = domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(false);
        // Assigned from the proxy after the other services.
        _fileDomainService = domainServiceProxy.GetServiceProxy<PribeVio.Ignite.Domain.Files.IFileDomainService>(false);

        // A null logger stops construction with a TESSALinkException rather than failing later on
        // first use.
        _logger = logger ?? throw new TESSALinkException(nameof(logger));

    }

    /// <summary>
    /// The order of the steps matters: the entity list must exist before the months can be filled,
    /// and every sheet reads both. Each sheet is appended to the workbook in call order, which
    /// gives the tab order Data Source, Payers, All Tenants, Call List.
    /// </summary>
    public override async Task<byte[]> Generate(string tenantId, IAdministrativeReportInputParameter administrativeReportInputParameter)
    {
        // Date is the current UTC time, formatted as text in the current culture.
        ActivityReportModel data = new ActivityReportModel
        {
            TenantId = tenantId,
            Date = DateTime.UtcNow.ToString()
        };
        // The whole workbook is written into this stream in memory, and its bytes are returned.
        // Nothing is saved to disk.
        MemoryStream stream = new MemoryStream();
        IWorkbook wb = new XSSFWorkbook();


        #region Fill up Used Entities
        // Sets data.ActivityEntitites with one entity per non-empty source row. The later steps
        // all read that array.
        await FillActivityEntities(tenantId, administrativeReportInputParameter, data);

        // Adds an ActivityMonths array to each entity in place, covering month 1 up to
        // RefDate.Month.
        await FillActivityMonths(data.ActivityEntitites, administrativeReportInputParameter);
        #endregion

        #region CreateSheets
        await CreateDataSourceSheet(data, wb);

        await CreatePayersSheet(data, wb, administrativeReportInputParameter);

        await CreateAllTenantsSheet(data, wb, administrativeReportInputParameter);

        await CreateCallListSheet(data, wb);

        #endregion
        // Serialises the finished workbook. Any cell or style added after this point would be
        // missing from the returned bytes.
        wb.Write(stream);
        return stream.ToArray();
    }

    /// <summary>
    /// Styles the two header rows of a monthly sheet. Row one holds the merged month titles and row
    /// two the column names. It is called after the data rows are written, so AutoSizeColumn
    /// measures the data as well as the header text.
    /// </summary>
    private void ApplyCellStyle(IWorkbook workbook, ISheet excelSheet, IRow header1, IRow header2)
    {
        IFont font = workbook.CreateFont();
        font.FontHeightInPoints = 11;
        font.FontName = "Calibri";
        font.IsBold = true;
        // Every row-one cell gets its own style, because the fill colour depends on the column.
        foreach (ICell cell in header1.Cells)
        {
            var style = workbook.CreateCellStyle();
            style.SetFont(font);
            style.FillPattern = FillPattern.SolidForeground;
            // Columns 0 to 5 are the fixed account columns and are left unfilled. The coloured
            // cases begin at 6 and step by 11, which are the first columns of month blocks 1 to
            // 12. For example, case 28 is March, because 2*11+6=28.
            switch (cell.ColumnIndex)
            {
                case 0:
                    style.FillPattern = FillPattern.NoFill;
                    break;
                case 1:
                    style.FillPattern = FillPattern.NoFill;
                    break;
                case 2:
                    style.FillPattern = FillPattern.NoFill;
                    break;
                case 3:
                    style.FillPattern = FillPattern.NoFill;
                    break;
                case 4:
                    style.FillPattern = FillPattern.NoFill;
                    break;
                case 5:
                    style.FillPattern = FillPattern.NoFill;
                    break;
                case 6:
                    style.FillForegroundColor = IndexedColors.Yellow.Index;
                    break;
                case 17:
                    style.FillForegroundColor = IndexedColors.Green.Index;
                    break;
                case 28:
                    style.FillForegroundColor = IndexedColors.Blue.Index;
                    break;
                case 39:
                    style.FillForegroundColor = IndexedColors.Orange.Index;
                    break;
                case 50:
                    style.FillForegroundColor = IndexedColors.DarkRed.Index;
                    break;
                case 61:
                    style.FillForegroundColor = IndexedColors.Grey50Percent.Index;
                    break;
                case 72:
                    style.FillForegroundColor = IndexedColors.LightYellow.Index;
                    break;
                case 83:
                    style.FillForegroundColor = IndexedColors.LightGreen.Index;
                    break;
                case 94:
                    style.FillForegroundColor = IndexedColors.LightBlue.Index;
                    break;
                case 105:
                    style.FillForegroundColor = IndexedColors.LightOrange.Index;
                    break;
                case 116:
                    style.FillForegroundColor = IndexedColors.Red.Index;
                    break;
                case 127:
                    style.FillForegroundColor = IndexedColors.Grey25Percent.Index;
                    break;
                // Any other column, including a cell that is covered by a merged month title, gets
                // no fill.
                default:
                    style.FillPattern = FillPattern.NoFill;
                    break;
            }
            cell.CellStyle = style;


        }

        // All row-two cells share one bold style. Each row-two column is also auto-sized, so every
        // data column is covered.
        ICellStyle style2 = workbook.CreateCellStyle();
        style2.SetFont(font);
        foreach (ICell cell in header2.Cells)
        {
            cell.CellStyle = style2;
            excelSheet.AutoSizeColumn(cell.ColumnIndex);
        }
    }

    /// <summary>
    /// Lists every payer in bold, each followed by its customers, with the same month columns as
    /// the Payers sheet. The values are per tenant, not summed.
    /// </summary>
    private async Task CreateAllTenantsSheet(ActivityReportModel data, IWorkbook workbook, IAdministrativeReportInputParameter administrativeReportInputParameter)
    {
        var allTenantsSheet = workbook.CreateSheet("All Tenants");

        // The six fixed columns of row one get empty cells so that ApplyCellStyle, which walks the
        // existing cells, still styles them.
        var header1 = allTenantsSheet.CreateRow(0);
        header1.CreateCell(0);
        header1.CreateCell(1);
        header1.CreateCell(2);
        header1.CreateCell(3);
        header1.CreateCell(4);
        header1.CreateCell(5);

        var header2 = allTenantsSheet.CreateRow(1);
        header2.CreateCell(0).SetCellValue("Account");
        header2.CreateCell(1).SetCellValue("Tenant ID");
        header2.CreateCell(2).SetCellValue("MRR");
        header2.CreateCell(3).SetCellValue("Status");
        header2.CreateCell(4).SetCellValue("Category");
        header2.CreateCell(5).SetCellValue("Total Customers");


        // Only the months from January up to the reference month are shown. For example, a RefDate
        // in March gives three month blocks.
        int monthCount = administrativeReportInputParameter.RefDate.Month;

        for (int i = 0; i < monthCount; i++)
        {
            // Month block i starts at column 6+11*i. For example, i=0 gives columns 6–16, and i=2
            // gives columns 28–38. The i==0 branch returns the same value as the formula.
            int start = i == 0 ? 6 : (i * 11) + 6;
            int end = start + 10;
            // Only the month part of this DateTime is used. It is turned into the month name in
            // the current culture and upper-cased as the block title.
            header1.CreateCell(start).SetCellValue(new DateTime(1, i + 1, 1).ToString("MMMM").ToUpper());
            // The title spans the block's eleven columns on row 0.
            allTenantsSheet.AddMergedRegion(new CellRangeAddress(0, 0, start, end));
            header2.CreateCell(start).SetCellValue("Workflows");
            header2.CreateCell(start + 1).SetCellValue("Total Forms");
            header2.CreateCell(start + 2).SetCellValue("Total Overdue");
            header2.CreateCell(start + 3).SetCellValue("No Schedules");
            header2.CreateCell(start + 4).SetCellValue("Average");
            header2.CreateCell(start + 5).SetCellValue("Delta");
            header2.CreateCell(start + 6).SetCellValue("Total Assets");
            header2.CreateCell(start + 7).SetCellValue("Active");
            header2.CreateCell(start + 8).SetCellValue("Scrapped");
            header2.CreateCell(start + 9).SetCellValue("Other");
            header2.CreateCell(start + 10).SetCellValue("Delta");

        }

        // Only payers are passed in here. Their customers are added by the recursive call inside
        // FillAllTenantsCells, so each customer row lands right under its payer.
        var payers = data.ActivityEntitites.Where(entity => entity.TenantId == entity.ParentTenantId).ToList();
        foreach (var payer in payers)
        {
            await FillAllTenantsCells(data, monthCount, payer, workbook, allTenantsSheet, true);
        }
        ApplyCellStyle(workbook, allTenantsSheet, header1, header2);

    }

    /// <summary>
    /// Adds the Call List sheet to the workbook. No rows are written into it.
    /// </summary>
    private async Task CreateCallListSheet(ActivityReportModel data, IWorkbook workbook)
    {
        var callListSheet = workbook.CreateSheet("Call List");
    }

    /// <summary>
    /// Writes one row for each entity, using the same seven-column layout that FillActivityEntities
    /// reads from the source workbook.
    /// </summary>
    private async Task CreateDataSourceSheet(ActivityReportModel data, IWorkbook workbook)
    {
        var dataSourceSheet = workbook.CreateSheet("Data Source");

        var header = dataSourceSheet.CreateRow(0);
        header.CreateCell(0).SetCellValue("Payer Tenant ID");
        header.CreateCell(1).SetCellValue("Payer Name");
        header.CreateCell(2).SetCellValue("Tenant ID");
        header.CreateCell(3).SetCellValue("Tenant Name");
        header.CreateCell(4).SetCellValue("MRR");
        header.CreateCell(5).SetCellValue("Status");
        header.CreateCell(6).SetCellValue("Category");

        IFont font = workbook.CreateFont();
        font.FontHeightInPoints = 11;
        font.FontName = "Calibri";
        font.IsBold = true;

        // Columns are auto-sized here before any data rows exist, so their widths follow the
        // header text only.
        foreach (ICell cell in header.Cells)
        {

            ICellStyle style = workbook.CreateCellStyle();
            style.SetFont(font);
            cell.CellStyle = style;

            dataSourceSheet.AutoSizeColumn(cell.ColumnIndex);
        }


        // Sorting by parent and then by tenant keeps each payer's group together in the listing.
        foreach (ActivityReportEntityModel entity in data.ActivityEntitites.OrderBy(x => x.ParentTenantId).ThenBy(x => x.TenantId))
        {
            // Row 0 is the header, so the first data row goes to index 1, and each later row
            // follows the last.
            var row = dataSourceSheet.CreateRow(dataSourceSheet.LastRowNum + 1);
            row.CreateCell(0).SetCellValue(entity.ParentTenantId);
            row.CreateCell(1).SetCellValue(entity.ParentTenantName);
            row.CreateCell(2).SetCellValue(entity.TenantId);
            row.CreateCell(3).SetCellValue(entity.TenantName);
            row.CreateCell(4, CellType.Numeric).SetCellValue(entity.MRR);
            row.CreateCell(5).SetCellValue(entity.Status);
            row.CreateCell(6).SetCellValue(entity.Category);
        }
    }

    /// <summary>
    /// Writes one row per payer. Each month's values sum that payer and all entities whose parent
    /// tenant id equals the payer's id.
    /// </summary>
    private async Task CreatePayersSheet(ActivityReportModel data, IWorkbook workbook, IAdministrativeReportInputParameter administrativeReportInputParameter)
    {
        var payersSheet = workbook.CreateSheet("Payers");

        var header1 = payersSheet.CreateRow(0);
        header1.CreateCell(0);
        header1.CreateCell(1);
        header1.CreateCell(2);
        header1.CreateCell(3);
        header1.CreateCell(4);
        header1.CreateCell(5);

        var header2 = payersSheet.CreateRow(1);
        header2.CreateCell(0).SetCellValue("Billing Entity");
        header2.CreateCell(1).SetCellValue("Tenant ID");
        header2.CreateCell(2).SetCellValue("MRR");
        header2.CreateCell(3).SetCellValue("Status");
        header2.CreateCell(4).SetCellValue("Category");
        header2.CreateCell(5).SetCellValue("Total Customers");


        int monthCount = administrativeReportInputParameter.RefDate.Month;

        for (int i = 0; i < monthCount; i++)
        {
            int start = i == 0 ? 6 : (i * 11) + 6;
            int end = start + 10;
            header1.CreateCell(start).SetCellValue(new DateTime(1, i + 1, 1).ToString("MMMM").ToUpper());
            payersSheet.AddMergedRegion(new CellRangeAddress(0, 0, start, end));
            header2.CreateCell(start).SetCellValue("Workflows");
            header2.CreateCell(start + 1).SetCellValue("Total Forms");
            header2.CreateCell(start + 2).SetCellValue("Total Overdue");
            header2.CreateCell(start + 3).SetCellValue("No Schedules");
            header2.CreateCell(start + 4).SetCellValue("Average");
            header2.CreateCell(start + 5).SetCellValue("Delta");
            header2.CreateCell(start + 6).SetCellValue("Total Assets");
            header2.CreateCell(start + 7).SetCellValue("Active");
            header2.CreateCell(start + 8).SetCellValue("Scrapped");
            header2.CreateCell(start + 9).SetCellValue("Other");
            header2.CreateCell(start + 10).SetCellValue("Delta");

        }

        // Rows 0 and 1 are the headers, so payer rows start at index 2.
        int rowStart = 2;
        var payers = data.ActivityEntitites.Where(x => x.ParentTenantId == x.TenantId).ToList();
        var dataFormat = workbook.CreateCellStyle();
        // Standard Excel number format that shows negative deltas in parentheses. It is applied
        // only to the two Delta columns.
        dataFormat.DataFormat = workbook.CreateDataFormat().GetFormat("##0_);(##0)");
        foreach (ActivityReportEntityModel payer in payers)
        {
            var row = payersSheet.CreateRow(rowStart);
            row.CreateCell(0).SetCellValue(payer.TenantName);
            row.CreateCell(1).SetCellValue(payer.TenantId);
            row.CreateCell(2, CellType.Numeric).SetCellValue(payer.MRR);
            row.CreateCell(3).SetCellValue(payer.Status);
            row.CreateCell(4).SetCellValue(payer.Category);
            row.CreateCell(5).SetCellValue(payer.TotalCustomers);

            for (int i = 0; i < monthCount; i++)
            {
                var start = i == 0 ? 6 : (i * 11) + 6;
                // The filter also matches the payer itself, since its parent id equals its own id,
                // so the payer's own activity is part of the totals. The query is lazy and is run
                // again for each aggregate below. For example, a payer with two customers sums
                // three entities' values for the month.
                var chilTenantsMonthsData = data.ActivityEntitites.Where(x => x.ParentTenantId == payer.TenantId).ToList().SelectMany(x => x.ActivityMonths).Where(x => x.Month == i + 1);
                row.CreateCell(start).SetCellValue(chilTenantsMonthsData.Sum(x => x.TotalWorkflows));
                row.CreateCell(start + 1).SetCellValue(chilTenantsMonthsData.Sum(x => x.TotalForms));
                row.CreateCell(start + 2).SetCellValue(chilTenantsMonthsData.Sum(x => x.TotalAssetsOverdue));
                row.CreateCell(start + 3).SetCellValue(chilTenantsMonthsData.Sum(x => x.TotalAssetsWithNoSchedules));
                // Average takes the mean of the entities' FormsAverage values for the month,
                // rounded, instead of summing them.
                row.CreateCell(start + 4).SetCellValue(Math.Round(chilTenantsMonthsData.Average(x => x.FormsAverage)));
                row.CreateCell(start + 5, CellType.Numeric).SetCellValue(chilTenantsMonthsData.Sum(x => x.FormsDelta));
                row.CreateCell(start + 6).SetCellValue(chilTenantsMonthsData.Sum(x => x.TotalAssets));
                row.CreateCell(start + 7).SetCellValue(chilTenantsMonthsData.Sum(x => x.TotalAssetsActive));
                row.CreateCell(start + 8).SetCellValue(chilTenantsMonthsData.Sum(x => x.TotalAssetsScrapped));
                row.CreateCell(start + 9).SetCellValue(chilTenantsMonthsData.Sum(x => x.TotalAssetsOther));
                row.CreateCell(start + 10, CellType.Numeric).SetCellValue(chilTenantsMonthsData.Sum(x => x.AssetsDelta));
                // The negative-in-parentheses format is applied after the cells are created, so it
                // replaces their default style.
                row.GetCell(start + 5).CellStyle = dataFormat;
                row.GetCell(start + 10).CellStyle = dataFormat;
            }

            rowStart++;
        }

        // Header styling and auto-sizing run last, so the column widths take the payer rows into
        // account.
        ApplyCellStyle(workbook, payersSheet, header1, header2);

    }

    /// <summary>
    /// Loads the tenant list from the first sheet of a workbook. An uploaded SourceFile takes
    /// priority and also replaces the stored copy. With no upload, the stored copy is used, and the
    /// method throws if none exists.
    /// </summary>
    private async Task FillActivityEntities(string tenantId, IAdministrativeReportInputParameter administrativeReportInputParameter, ActivityReportModel data)
    {
        List<ActivityReportEntityModel> activityEntities = new List<ActivityReportEntityModel>();
        ISheet sourceSheet;
        if (administrativeReportInputParameter.SourceFile != null)
        {
            byte[] sourceBytes;
            using (var memoryStream = new MemoryStream())
            {
                ((Stream)administrativeReportInputParameter.SourceFile).CopyTo(memoryStream);
                sourceBytes = memoryStream.ToArray();
                memoryStream.Position = 0;
                // The buffer is rewound so that XSSFWorkbook reads the bytes just copied from the
                // start.
                var wb = new XSSFWorkbook(memoryStream);
                sourceSheet = wb.GetSheetAt(0);
            }
            // Any existing stored copy is removed first, so that SyncFile writes the new upload
            // under the same name.
            if (await _fileDomainService.Exists(Tenant.Any, TemplateFileName))
            {
                await _fileDomainService.Remove(Tenant.Any, TemplateFileName);
            }

            using (MemoryStream copyStream = new MemoryStream())
            {
                // The upload was already read once for parsing. It is rewound only when the stream
                // supports seeking, and the bytes already read are copied for storage.
                if (((Stream)administrativeReportInputParameter.SourceFile).CanSeek)
                {
                    ((Stream)administrativeReportInputParameter.SourceFile).Position = 0;
                }
                // Stores the bytes captured during parsing rather than reading the upload again.
                copyStream.Write(sourceBytes, 0, sourceBytes.Length);
                copyStream.Position = 0;
                await _fileDomainService.SyncFile(Tenant.Any, TemplateFileName, copyStream.ToArray());
            }
        }
        else
        {
            // Without an upload, the copy saved by an earlier upload is read from storage.
            var file = await _fileDomainService.GetFileByName(Tenant.Any, TemplateFileName);
            if (file == null)
            {
                throw new TESSALinkException("There is no source file to generate the report. Please upload a template.");
            }
            var wb = new XSSFWorkbook(new MemoryStream(file.Contents));
            sourceSheet = wb.GetSheetAt(0);
        }
        // Row 0 of the source sheet is treated as a header and skipped. Rows that are missing
        // return null and are not added.
        for (int i = 1; i <= sourceSheet.LastRowNum; i++)
        {
            IRow row = sourceSheet.GetRow(i);
            if (row != null)
            {
                // The column order matches the Data Source sheet. The ids are trimmed so that the
                // payer and customer matching by equality is not broken by stray spaces. A missing
                // MRR cell becomes 0.
                activityEntities.Add(new ActivityReportEntityModel
                {
                    TenantId = row.GetCell(2)?.StringCellValue?.Trim(),
                    TenantName = row.GetCell(3)?.StringCellValue,
                    Status = row.GetCell(5)?.StringCellValue,
                    Category = row.GetCell(6)?.StringCellValue,
                    MRR = row.GetCell(4)?.NumericCellValue ?? 0,
                    ParentTenantId = row.GetCell(0)?.StringCellValue?.Trim(),
                    ParentTenantName = row.GetCell(1)?.StringCellValue
                });
            }

        }
        // Replaces the model's entity array with the rows just read.
        data.ActivityEntitites = activityEntities.ToArray();
    }

    /// <summary>
    /// Fetches each entity's assets, forms and workflows and turns them into per-month counts. It
    /// needs the custom status list so that custom statuses can be counted as active or scrapped.
    /// </summary>
    private async Task FillActivityMonths(ActivityReportEntityModel[] entities, IAdministrativeReportInputParameter administrativeReportInputParameter)
    {
        // Fetched once and reused for every entity and month, not fetched again per asset.
        ICustomStatus[] customStatuses = await _customStatusDomainService.GetAll(false);
        // With RefDate in year Y, this is January 1 of Y-1. That gives every month a full
        // year-earlier month for the Delta columns, and the six months before January for
        // FormsAverage.
        var startDate = new DateTime(administrativeReportInputParameter.RefDate.Year, 1, 1).AddMonths(-12);
        var count = 0;
        foreach (ActivityReportEntityModel entity in entities)
        {
            count++;
            var criteria = SearchCriteria<AssetProjection>.CreateNew();
            criteria.AddItem(SearchCriteriaItem<AssetProjection>.CreateNew("createdDate", SearchCriteriaOperation.GreaterThanOrEqual, startDate));
            // After projecting, only the records whose TenantId equals the entity's own id are
            // kept. The forms and workflows below follow the same pattern.
            var assets = await _assetDomainService.Project(entity.TenantId, criteria, true, false, true);
            assets = assets.Where(x => x.TenantId == entity.TenantId).ToArray();
            var formCriteria = SearchCriteria<FormProjection>.CreateNew();
            formCriteria.AddItem(SearchCriteriaItem<FormProjection>.CreateNew("createdDate", SearchCriteriaOperation.GreaterThanOrEqual, startDate));
            var forms = await _formDomainService.Project(entity.TenantId, formCriteria, false, false);
            forms = forms.Where(x => x.TenantId == entity.TenantId).ToArray();
            var workflowCriteria = SearchCriteria<PribeVio.TESSALink.Model.Workflows.Workflow>.CreateNew();
            workflowCriteria.AddItem(SearchCriteriaItem<PribeVio.TESSALink.Model.Workflows.Workflow>.CreateNew("createdDate", SearchCriteriaOperation.GreaterThanOrEqual, startDate));
            var workflows = await _workflowDomainService.Search(entity.TenantId, workflowCriteria, false);
            workflows = workflows.Where(x => x.TenantId == entity.TenantId).ToArray();
            var entityMonths = new List<ActivityReportMonthModel>();
            var childTenants = await _tenantDomainService.GetCustomers(entity.TenantId?.Trim());
            // TotalCustomers is the number of customers that the tenant service returns for this
            // tenant.
            entity.TotalCustomers = childTenants.Count();
            // One month model is built for each month from 1 up to RefDate.Month, in order.
            for (int month = 1; month <= administrativeReportInputParameter.RefDate.Month; month++)
            {
                var refStartDate = new DateTime(administrativeReportInputParameter.RefDate.Year, month, 1, 0, 0, 0);
                // The month window runs from the first day at 00:00:00 to the last day at
                // 23:59:59, using DaysInMonth. For example, February in a leap year ends on day
                // 29.
                var refEndDate = new DateTime(refStartDate.Year, refStartDate.Month, DateTime.DaysInMonth(refStartDate.Year, refStartDate.Month), 23, 59, 59);
                // Assets created inside the window. Every asset count in the month model below is
                // taken from this list.
                var monthAssets = assets.Where(x => ((DomainEntity)x).CreatedDate >= refStartDate && ((DomainEntity)x).CreatedDate <= refEndDate).ToList();

                // The Active and Scrapped counts include assets whose custom status has the same
                // name as a custom status based on Active or Scrapped.
                ActivityReportMonthModel data = new ActivityReportMonthModel()
                {
                    Month = month,
                    TotalWorkflows = workflows.Where(x => ((DomainEntity)x).CreatedDate >= refStartDate && ((DomainEntity)x).CreatedDate <= refEndDate).Count(),
                    TotalForms = forms.Where(x => x.CreatedDate >= refStartDate && x.CreatedDate <= refEndDate).Count(),
                    TotalAssetsOverdue = monthAssets.Where(x => x.Schedules != null && x.Schedules.Any(y => y.DueStatus == DueStatus.Overdue)).Count(),
                    TotalAssetsWithNoSchedules = monthAssets.Where(x => x.Schedules == null || !x.Schedules.Any()).Count(),
                    TotalAssets = monthAssets.Count(),
                    TotalAssetsActive = monthAssets.Where(x => x.CurrentStatus == AssetStatusType.Active || (x.CustomStatus != null && customStatuses.Any(y => y.Name == x.CustomStatus.Name && y.BasedOn == AssetStatusType.Active))).Count(),
                    TotalAssetsScrapped = monthAssets.Where(x => x.CurrentStatus == AssetStatusType.Scrapped || (x.CustomStatus != null && customStatuses.Any(y => y.Name == x.CustomStatus.Name && y.BasedOn == AssetStatusType.Scrapped))).Count(),
                };
                // Other is whatever is neither active nor scrapped. For example, 10 assets with 6
                // active and 1 scrapped give 3 other.
                data.TotalAssetsOther = data.TotalAssets - data.TotalAssetsActive - data.TotalAssetsScrapped;
                // Delta compares this month with the same month one year earlier. For example, 12
                // assets now against 15 a year ago gives -3, which the sheets show as (3).
                data.AssetsDelta = data.TotalAssets - assets.Where(x => ((DomainEntity)x).CreatedDate >= refStartDate.AddYears(-1) && ((DomainEntity)x).CreatedDate <= refEndDate.AddYears(-1)).Count();
                data.FormsDelta = data.TotalForms - forms.Where(x => x.CreatedDate >= refStartDate.AddYears(-1) && x.CreatedDate <= refEndDate.AddYears(-1)).Count();
                // Takes the forms from the six months before this month and groups them by
                // calendar month. The window is shorter than a year, so the month number alone
                // keeps the groups apart.
                var formGroup = forms.Where(x => x.CreatedDate >= refStartDate.AddMonths(-6) && x.CreatedDate < refStartDate)
                                     .GroupBy(x => x.CreatedDate.Value.Month);
                // The average is over the months that have at least one form. For example, 4 forms
                // in one month and 2 in another give 3. With no forms, FormsAverage keeps its
                // default.
                if (formGroup.Any())
                {
                    data.FormsAverage = formGroup.Average(x => x.Count());
                }
                entityMonths.Add(data);
            }
            // Replaces the entity's month array with the new one.
            entity.ActivityMonths = entityMonths.ToArray();
        }
    }

    /// <summary>
    /// Appends one row for the entity below the last used row. When IsPayer is true, it then
    /// appends the payer's customers by calling itself with IsPayer false, so the recursion goes
    /// only one level deep.
    /// </summary>
    private async Task FillAllTenantsCells(ActivityReportModel data, int monthCount, ActivityReportEntityModel entity, IWorkbook workbook, ISheet allTenantsSheet, bool IsPayer)
    {
        var row = allTenantsSheet.CreateRow(allTenantsSheet.LastRowNum + 1);


        // Payer names are bold. Customer names are indented by three spaces instead, which shows
        // the grouping in column 0.
        if (IsPayer)
        {
            row.CreateCell(0).SetCellValue(entity.TenantName);
            IFont font = workbook.CreateFont();
            font.FontHeightInPoints = 11;
            font.FontName = "Calibri";
            font.IsBold = true;

            ICellStyle style = workbook.CreateCellStyle();
            style.SetFont(font);
            row.GetCell(0).CellStyle = style;
        }
        else
        {
            row.CreateCell(0).SetCellValue("   " + entity.TenantName);
        }

        row.CreateCell(1).SetCellValue(entity.TenantId);
        row.CreateCell(2, CellType.Numeric).SetCellValue(entity.MRR);
        row.CreateCell(3).SetCellValue(entity.Status);
        row.CreateCell(4).SetCellValue(entity.Category);
        row.CreateCell(5).SetCellValue(entity.TotalCustomers);

        // Format for the two Delta columns. Negative values are shown in parentheses.
        var dataFormat = workbook.CreateCellStyle();
        dataFormat.DataFormat = workbook.CreateDataFormat().GetFormat("##0_);(##0)");

        for (int i = 0; i < monthCount; i++)
        {
            var start = i == 0 ? 6 : (i * 11) + 6;
            // A month missing from ActivityMonths is written as a new month model, with its
            // default values.
            var month = entity.ActivityMonths.FirstOrDefault(x => x.Month == i + 1) ?? new ActivityReportMonthModel();

            row.CreateCell(start).SetCellValue(month.TotalWorkflows);
            row.CreateCell(start + 1).SetCellValue(month.TotalForms);
            row.CreateCell(start + 2).SetCellValue(month.TotalAssetsOverdue);
            row.CreateCell(start + 3).SetCellValue(month.TotalAssetsWithNoSchedules);
            row.CreateCell(start + 4).SetCellValue(Math.Round(month.FormsAverage));
            row.CreateCell(start + 5, CellType.Numeric).SetCellValue(month.FormsDelta);
            row.CreateCell(start + 6).SetCellValue(month.TotalAssets);
            row.CreateCell(start + 7).SetCellValue(month.TotalAssetsActive);
            row.CreateCell(start + 8).SetCellValue(month.TotalAssetsScrapped);
            row.CreateCell(start + 9).SetCellValue(month.TotalAssetsOther);
            row.CreateCell(start + 10, CellType.Numeric).SetCellValue(month.AssetsDelta);
            row.GetCell(start + 5).CellStyle = dataFormat;
            row.GetCell(start + 10).CellStyle = dataFormat;
        }

        if (IsPayer)
        {
            // A customer is an entity whose parent id is the payer's id. The payer itself is
            // excluded here so that it is not written twice.
            var chils = data.ActivityEntitites.Where(x => x.ParentTenantId == entity.TenantId && x.TenantId != entity.TenantId).ToList();
            foreach (var item in chils)
            {
                await FillAllTenantsCells(data, monthCount, item, workbook, allTenantsSheet, false);
            }
        }

    }
}
