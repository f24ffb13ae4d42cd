/*
 * Builds an Excel job summary for one job. Generate loads the caller's date preferences, the job,
 * its tasks and the assets those tasks reference. ConvertToReportData flattens them into a report
 * model. The uploaded .xlsx template is then opened with NPOI: FillSummary writes header values
 * and status counts into fixed cells of its first sheet, and CreateInspectorSheet appends one
 * sheet per inspector listing that inspector's asset rows. TimeZoneOffset is instance state set at
 * the start of Generate and read during conversion, so Generate must set it before
 * ConvertToReportData runs. The filled workbook comes back as a byte array.
 */
namespace PribeVio.TESSALink.Domain.Reports.CertPlan.MyJobSymmary
{
    using PribeVio.Ignite;
    using PribeVio.Ignite.Domain.Files;
    using PribeVio.Ignite.Jobs.Reporting;
    using PribeVio.TESSALink.Domain.Reports.Safety;
    using PribeVio.TESSALink.Model.Assets;
    using PribeVio.TESSALink.Model.Forms;
    using PribeVio.TESSALink.Model.Jobs;
    using PribeVio.TESSALink.Model.Reports.CertPlan.MyJobSummaryReport;
    using PribeVio.TESSALink.Model.TenantPreferences;
    using PribeVio.TESSALink.Model.UserPreferences;
    using NPOI.HSSF.UserModel;
    using NPOI.HSSF.Util;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.UserModel;
    using NPOI.XWPF.UserModel;
    using ICell = NPOI.SS.UserModel.ICell;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// My job symmary report domain service class.
    /// </summary>
    public sealed class MyJobSymmaryReportDomainService : ReportDomainService<IMyJobSummaryReportInputParameters>, IMyJobSymmaryReportDomainService
    {
        private const string dataSourceName = "MyJobSummaryReport";
        private readonly ICurrentUser _currentUser;
        private readonly IAssetDomainService _assetDomainService;
        private readonly IJobDomainService _jobDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IUserDomainService _userDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        /// <summary>
        /// Minutes subtracted from each UTC timestamp before it is formatted; an offset of 300
        /// turns 15:00 UTC into 10:00. It holds whatever the latest Generate call stored.
        /// </summary>
        private int TimeZoneOffset;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="MyJobSymmaryReportDomainService"/> class.
        /// </summary>
        /// <param name="applicationContext">The application context.</param>
        /// <param name="domainServiceProxy">The domain service proxy.</param>
        /// <param name="report">The report.</param>
        /// <param name="currentUser">The current user.</param>
        /// <param name="fileDomainService">The file domain service.</param>
        public MyJobSymmaryReportDomainService(IApplicationContext applicationContext, IDomainServiceProxy domainServiceProxy, IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService) : base(applicationContext, report, fileDomainService, currentUser)
        {
            TemplateFileName = "MyJobSummaryReport.xlsx";
            // Each dependent service is resolved once through the proxy here and kept for the life
            // of this instance.
            _assetDomainService = domainServiceProxy.GetServiceProxy<IAssetDomainService>();
            _currentUser = currentUser;
            _jobDomainService = domainServiceProxy.GetServiceProxy<IJobDomainService>();
            _tenantPreferencesDomainService = domainServiceProxy.GetServiceProxy<ITenantPreferencesDomainService>();
            _userDomainService = domainServiceProxy.GetServiceProxy<IUserDomainService>();
            _userPreferencesDomainService = domainServiceProxy.GetServiceProxy<IUserPreferencesDomainService>();
        }

        #endregion // Constructor

        #region Public Methods 

        /// <summary>
        /// My job summary Report.
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="inputParameter"></param>
        /// <returns>Byte Array.</returns>
        public override async Task<byte[]> Generate(string tenantId, IMyJobSummaryReportInputParameters inputParameter)
        {
            // Stored first because ConvertToReportData reads the field rather than taking the
            // offset as a parameter.
            TimeZoneOffset = inputParameter.TimeZoneOffset;
            IUserPreferences userPreferences = null;
            // Preferences are looked up only when the caller has an authentication provider id and
            // a matching user is found. Otherwise userPreferences stays null and
            // ConvertToReportData keeps its MM/dd/yyyy defaults.
            if (!string.IsNullOrEmpty(_currentUser.AuthenticationProviderId))
            {
                IUser user = await _userDomainService.GetByAuthenticationProviderUserId(tenantId, _currentUser.AuthenticationProviderId, false);
                if (user != null)
                    userPreferences = await GetUserPreferences((user as DomainEntity).TenantId, (user as DomainEntity).Id);
            }

            var myJob = await _jobDomainService.GetById(tenantId, inputParameter.JobId);
            // The tenant and id for the task lookup come from the loaded job cast to MyJob, not
            // from the input parameters.
            var myJobTasks = await _jobDomainService.GetTasksByJobId((myJob as MyJob).TenantId, (myJob as MyJob).Id);
            IAsset[] assets = new IAsset[0];
            // Gathers asset ids across all tasks, treating a null Assets list as empty; an asset
            // listed in two tasks appears twice. The asset service is called only when at least
            // one id exists, so a job without assets keeps the empty array.
            var allAssetIds = myJobTasks.SelectMany(n => n.Assets ?? new MyJobTaskAsset[0]).Select(n => n.AssetId).ToArray();
            if (allAssetIds.Any())
            {
                assets = await _assetDomainService.GetByIds(tenantId, allAssetIds);
            }

            var reportData = await ConvertToReportData(tenantId, _currentUser, userPreferences, myJob as MyJob, myJobTasks.Cast<MyJobTask>().ToArray(), assets);

            byte[] templateByte = await GetTemplate(tenantId);

            // A missing template stops generation before any workbook is built.
            if (templateByte == null)
                throw new TESSALinkException("There is no source file to generate the report. Please upload a template.");

            using (MemoryStream stream = new MemoryStream(templateByte))
            {
                // The workbook is read from an in-memory copy of the template, whose first sheet
                // FillSummary fills.
                XSSFWorkbook workbook = new XSSFWorkbook(stream);

                FillSummary(reportData, workbook);

                // Distinct keeps the first-seen order, and InspectorDetails is already sorted by
                // inspector name, so the inspector sheets follow that order. Inspectors are
                // grouped by the objects' own equality, not by name.
                foreach (var inspector in reportData.InspectorDetails.Select(n => n.Inspector).Distinct())
                {
                    var dataInspectorData = reportData.InspectorDetails.Where(n => n.Inspector == inspector).ToList();
                    CreateInspectorSheet(dataInspectorData, workbook);
                }

                // The workbook is serialized into a fresh stream, and its bytes are returned while
                // both streams are still open.
                using (MemoryStream writeStream = new MemoryStream())
                {
                    workbook.Write(writeStream);
                    return writeStream.ToArray();
                }
            }
        }

        #endregion // Public Methods 

        #region Private Methods

        /// <summary>
        /// Creates one bold, 11-point, royal-blue Calibri font and one centered style with a thick
        /// black bottom border. The style is applied to the cells already in the header row, so it
        /// must be called after all header cells exist. Each call adds a new font and style to the
        /// workbook, which means one pair per inspector sheet.
        /// </summary>
        private static void ApplyHeaderStyle(XSSFWorkbook workbook, IRow headerRow)
        {
            IFont fuenteNegrita = workbook.CreateFont();
            fuenteNegrita.FontHeightInPoints = 11;
            fuenteNegrita.FontName = "Calibri";
            fuenteNegrita.IsBold = true;
            fuenteNegrita.Color = IndexedColors.RoyalBlue.Index;

            ICellStyle estiloNegrita = workbook.CreateCellStyle();
            estiloNegrita.SetFont(fuenteNegrita);
            estiloNegrita.BorderBottom = BorderStyle.Thick;
            estiloNegrita.BottomBorderColor = IndexedColors.Black.Index;
            estiloNegrita.Alignment = HorizontalAlignment.Center;

            foreach (ICell objc in headerRow.Cells)
            {
                objc.CellStyle = estiloNegrita;
            }
        }

        private async Task<MyJobSummaryReportModel> ConvertToReportData(string tenantId, ICurrentUser currentUser, IUserPreferences userPreferences, MyJob myJob, MyJobTask[] myJobTasks, IAsset[] assets)
        {
            // Defaults used when no user preferences were found.
            string dateFormat = "MM/dd/yyyy";
            string dateTimeFormat = "MM/dd/yyyy  HH:mm:ss";
            if (userPreferences != null)
            {
                dateFormat = SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");
                // Both formats derive from the same DateFormatPreference, each with MM/dd/yyyy as
                // the fallback.
                dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");
            }

            ITenantPreferences tenant = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            // Every date in the model is a UTC value shifted by TimeZoneOffset and formatted with
            // dateTimeFormat. A job without a start or completion date gets an empty string, not a
            // placeholder date.
            MyJobSummaryReportModel data = new MyJobSummaryReportModel
            {
                UserName = currentUser.Name,
                UserEmail = currentUser.Email,
                ReportDate = DateTime.UtcNow.AddMinutes(-1 * TimeZoneOffset).ToString(dateTimeFormat),
                ShowPageNumber = tenant.ShowReportPageNumber,
                ShowTotalPages = tenant.ShowReportTotalPages,
                MyJob = myJob,
                MyJobTasks = myJobTasks,
                StartDate = myJob.StartDate == null ? string.Empty : myJob.StartDate.Value.AddMinutes(-1 * TimeZoneOffset).ToString(dateTimeFormat),
                CompletedDate = myJob.CompletedDate == null ? string.Empty : myJob.CompletedDate.Value.AddMinutes(-1 * TimeZoneOffset).ToString(dateTimeFormat),
            };

            List<MyJobSummaryReportInspectDetailModel> dataJobDetails = new List<MyJobSummaryReportInspectDetailModel>();
            // Emits one detail row per combination of task, loaded asset referenced by that task,
            // and inspector assigned to it. For example, a task with 2 matching assets and 3
            // inspectors yields 6 rows. Tasks with null Assets produce none, and ids the asset
            // service did not return are dropped.
            foreach (var task in myJobTasks.Where(n => n.Assets != null))
            {
                foreach (var asset in assets.Where(n => task.Assets.Any(a => a.AssetId == (n as DomainEntity).Id)).ToList())
                {
                    // The cast to the concrete Asset gives access to Number, Barcode,
                    // ChipIdAsString and the resolved status.
                    Asset networkAsset = (Asset)asset;
                    // If a task lists the same asset id more than once, the first entry supplies
                    // the statuses and form result.
                    var taskAsset = task.Assets.FirstOrDefault(n => n.AssetId == networkAsset.Id);
                    foreach (var inspector in task.AssignedTo)
                    {
                        // RegistryStatus reads "Created" when the task entry carries the Created
                        // flag and "Existed" otherwise. Reordered likewise maps the Reordered flag
                        // to "Yes" or "No".
                        MyJobSummaryReportInspectDetailModel item = new MyJobSummaryReportInspectDetailModel
                        {
                            Inspector = inspector,
                            AssetNumber = networkAsset.Number,
                            AssetStatus = networkAsset.ResolvedStatus?.Name,
                            Barcode = networkAsset.Barcode,
                            ChipId = networkAsset.ChipIdAsString,
                            Location = task.Location?.Name,
                            PONumber = task.CustomerPoNumber,
                            RegistryStatus = taskAsset.Status.Any(x => x == MyJobTaskAssetStatus.Created) ? "Created" : "Existed",
                            Reordered = taskAsset.Status.Any(x => x == MyJobTaskAssetStatus.Reordered) ? "Yes" : "No",
                            SerialNumber = networkAsset.SerialNumber,
                            TaskName = task.Title,
                            WorkOrder = task.OrderNumber,
                        };
                        // Inspection date, status and performer stay unset when the asset has no
                        // form result. A result without a completion date gives an empty date
                        // string.
                        if (taskAsset.MyJobTaskFormResult != null)
                        {
                            item.InspectionDate = taskAsset.MyJobTaskFormResult.CompletedDate == null ? string.Empty : taskAsset.MyJobTaskFormResult.CompletedDate.Value.AddMinutes(-1 * TimeZoneOffset).ToString(dateTimeFormat);
                            item.InspectionStatus = taskAsset.MyJobTaskFormResult.Status.GetEnumMemberAttrValue();
                            item.PerformedBy = taskAsset.MyJobTaskFormResult.PerformedBy;
                        }
                        dataJobDetails.Add(item);
                    }
                }
            }
            // Sorting by inspector name, then asset number, sets both the order of the inspector
            // sheets and the order of rows inside each sheet.
            data.InspectorDetails = dataJobDetails.OrderBy(n => n.Inspector.Name).ThenBy(n => n.AssetNumber).ToArray();

            return data;
        }

        private void CreateInspectorSheet(List<MyJobSummaryReportInspectDetailModel> dataInspectorData, XSSFWorkbook workbook)
        {
            // Names the sheet after the group's inspector and reads the first element, so the list
            // must be non-empty. Generate only builds groups from inspectors present in the data,
            // which meets that.
            ISheet sheet = workbook.CreateSheet(dataInspectorData.First().Inspector.Name);

            // Row 0 holds the 14 column titles (indexes 0 to 13). Each data row below writes the
            // same columns in the same order.
            IRow header = sheet.CreateRow(0);

            header.CreateCell(0).SetCellValue("Asset ID");
            header.CreateCell(1).SetCellValue("Task");
            header.CreateCell(2).SetCellValue("Location");
            header.CreateCell(3).SetCellValue("Work Order");
            header.CreateCell(4).SetCellValue("Po Number");
            header.CreateCell(5).SetCellValue("Asset Status");
            header.CreateCell(6).SetCellValue("Inspection Status");
            header.CreateCell(7).SetCellValue("Registry Status");
            header.CreateCell(8).SetCellValue("Reordered");
            header.CreateCell(9).SetCellValue("Inspection Date");
            header.CreateCell(10).SetCellValue("Performed By");
            header.CreateCell(11).SetCellValue("Serial #");
            header.CreateCell(12).SetCellValue("Barcode ID");
            header.CreateCell(13).SetCellValue("Chip ID");
            ApplyHeaderStyle(workbook, header);

            for (int i = 0; i < dataInspectorData.Count; i++)
            {
                // Data rows start at index 1, directly under the header.
                IRow row = sheet.CreateRow(i + 1);

                row.CreateCell(0).SetCellValue(dataInspectorData[i].AssetNumber);
                row.CreateCell(1).SetCellValue(dataInspectorData[i].TaskName);
                row.CreateCell(2).SetCellValue(dataInspectorData[i].Location);
                row.CreateCell(3).SetCellValue(dataInspectorData[i].WorkOrder);
                row.CreateCell(4).SetCellValue(dataInspectorData[i].PONumber);
                row.CreateCell(5).SetCellValue(dataInspectorData[i].AssetStatus);
                row.CreateCell(6).SetCellValue(dataInspectorData[i].InspectionStatus);
                row.CreateCell(7).SetCellValue(dataInspectorData[i].RegistryStatus);
                row.CreateCell(8).SetCellValue(dataInspectorData[i].Reordered);
                row.CreateCell(9).SetCellValue(dataInspectorData[i].InspectionDate);
                row.CreateCell(10).SetCellValue(dataInspectorData[i].PerformedBy);
                row.CreateCell(11).SetCellValue(dataInspectorData[i].SerialNumber);
                row.CreateCell(12).SetCellValue(dataInspectorData[i].Barcode);
                row.CreateCell(13).SetCellValue(dataInspectorData[i].ChipId);
            }

            // Autosizing runs after all rows are written so widths fit the data. The loop bound 13
            // matches the last column index used above.
            for (int i = 0; i <= 13; i++)
                sheet.AutoSizeColumn(i);
        }

        private void FillSummary(MyJobSummaryReportModel data, XSSFWorkbook workbook)
        {
            // Fills column B of the template's first sheet at fixed rows. GetRow and GetCell only
            // return rows and cells that already exist, so the template must contain every one of
            // them.
            ISheet sheet = workbook.GetSheetAt(0);
            sheet.GetRow(1).GetCell(1).SetCellValue(data.MyJob.Customer.Name);
            sheet.GetRow(2).GetCell(1).SetCellValue(data.ReportDate);
            sheet.GetRow(3).GetCell(1).SetCellValue(data.UserName);
            sheet.GetRow(4).GetCell(1).SetCellValue(data.UserEmail);
            sheet.GetRow(6).GetCell(1).SetCellValue(data.MyJob.Name);
            sheet.GetRow(7).GetCell(1).SetCellValue(data.MyJob.Number);

            // The task count and the model's Inspectors length are written as numeric cells. The
            // dates are written as the preformatted strings.
            sheet.GetRow(9).GetCell(1).SetCellValue(data.MyJobTasks.Length);
            sheet.GetRow(10).GetCell(1).SetCellValue(data.Inspectors.Length);
            sheet.GetRow(11).GetCell(1).SetCellValue(data.StartDate);
            sheet.GetRow(12).GetCell(1).SetCellValue(data.CompletedDate);

            // Each count walks all tasks and adds up their assets that carry the given flag. One
            // asset can count in several rows when it has several flags, and the same asset in two
            // tasks counts twice. "No status" counts assets with no outcome yet (none, or only None).
            sheet.GetRow(14).GetCell(1).SetCellValue(data.MyJobTasks.Sum(n => (n.Assets ?? new MyJobTaskAsset[0]).Where(x => x.Status.Any(s => s == MyJobTaskAssetStatus.Inspected)).Count()));
            sheet.GetRow(15).GetCell(1).SetCellValue(data.MyJobTasks.Sum(n => (n.Assets ?? new MyJobTaskAsset[0]).Where(x => x.Status.Any(s => s == MyJobTaskAssetStatus.Failed)).Count()));
            sheet.GetRow(16).GetCell(1).SetCellValue(data.MyJobTasks.Sum(n => (n.Assets ?? new MyJobTaskAsset[0]).Where(x => x.Status.Any(s => s == MyJobTaskAssetStatus.Created)).Count()));
            sheet.GetRow(17).GetCell(1).SetCellValue(data.MyJobTasks.Sum(n => (n.Assets ?? new MyJobTaskAsset[0]).Where(x => x.Status.All(s => s == MyJobTaskAssetStatus.None)).Count()));
            sheet.GetRow(18).GetCell(1).SetCellValue(data.MyJobTasks.Sum(n => (n.Assets ?? new MyJobTaskAsset[0]).Where(x => x.Status.Any(s => s == MyJobTaskAssetStatus.Reordered)).Count()));
            sheet.GetRow(19).GetCell(1).SetCellValue(data.MyJobTasks.Sum(n => (n.Assets ?? new MyJobTaskAsset[0]).Where(x => x.Status.Any(s => s == MyJobTaskAssetStatus.UTI)).Count()));
        }

        /// <summary>
        /// With a null userId, the service's parameterless GetPreferences is used. Otherwise any
        /// exception from the tenant and user lookup is swallowed, and preferences with M/d/yyyy
        /// formats take its place. Generate only calls this with the id of a user it found.
        /// </summary>
        private async Task<IUserPreferences> GetUserPreferences(string tenantId, string userId)
        {
            IUserPreferences userPreferences;
            if (userId == null)
                userPreferences = await _userPreferencesDomainService.GetPreferences();
            else
            {
                try
                {
                    userPreferences = await _userPreferencesDomainService.GetPreferences(tenantId, userId);
                }
                catch
                {
                    // This fallback still goes through ConvertToReportData's preference helpers,
                    // so it yields M/d/yyyy-based formats instead of the MM/dd/yyyy defaults.
                    userPreferences = new UserPreferences().SetDateFormat(new DateFormatPreference()
                    {
                        GeneralDateFormat = "M/d/yyyy",
                        KendoDateFormat = "M/d/yyyy"
                    });
                }
            }

            return userPreferences;
        }
        #endregion // Private Methods
    }
}
