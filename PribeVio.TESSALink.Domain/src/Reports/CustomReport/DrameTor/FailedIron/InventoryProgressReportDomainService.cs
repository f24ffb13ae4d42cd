/*
 * Builds the data for an inventory progress report and renders it through the shared report
 * generator. Generate searches for forms whose report title is one of five inspection stages,
 * rejects more than 5000 hits, keeps Pass, Fail and Completed forms, and passes them to
 * ConvertToReportData. That method adds theme logos and tenant page-number settings, groups the
 * forms by order and then by asset, and keeps the form with the latest CompletedDate for each form
 * name. It walks the five stages in a fixed sequence to give each asset one row of stage results.
 * GetComments and SetFormStatusNull fill in the text and status columns of those rows.
 */
using CsvHelper.Configuration;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Domain.Themes;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Manufacturers;
using PribeVio.TESSALink.Model.Reports.CustomReport.DrameTor;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.TenantPreferences;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.DrameTor.FailedIron
{
    /// <summary>
    /// Domain Service for Inventory Progress Report.
    /// </summary>
    public class InventoryProgressReportDomainService : ReportDomainService<ISafetyReportInputParameters>, IInventoryProgressReportDomainService
    {
        #region Constants
        /// <summary>
        /// Name under which the built InventoryProgressModel is registered with the report data
        /// source passed to Report.Generate.
        /// </summary>
        private const string dataSourceName = "InventoryProgressReport";
        /// <summary>
        /// Read in ConvertToReportData for FileRepositoryBaseUrl, which prefixes the header and
        /// footer logo URLs.
        /// </summary>
        private readonly ApplicationOptions _applicationOptions;
        #endregion

        #region Private Properties



        private readonly IAssetDomainService _assetDomainService;
        private readonly IFileDomainService _fileDomainService;
        private readonly IFormDomainService _formDomainService;
        private readonly IManufacturerDomainService _manufacturerDomainService;
        private readonly ITenantPreferencesDomainService _tenantPreferencesDomainService;
        private readonly IThemeDomainService _themeDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;

        /// <summary>
        /// Holds the offset from the input of the most recent Generate call on this instance.
        /// </summary>
        private int TimeZoneOffset;
        #endregion

        #region Constructor

        public InventoryProgressReportDomainService(
            IApplicationContext applicationContext,
            IReport report,
            IFormDomainService formDomainService,
            IAssetDomainService assetDomainService,
            IFileDomainService fileDomainService,
            IThemeDomainService themeDomainService,
            ITenantPreferencesDomainService tenantPreferencesDomainService,
            IManufacturerDomainService manufacturerDomainService,
            IUserPreferencesDomainService userPreferencesDomainService,
            ICurrentUser currentUser
        )
            : base(applicationContext, report, fileDomainService, currentUser)
        {
            // Word template passed to Report.Generate together with the requested output format.
            TemplateFileName = "InventoryProgressReport.docx";

            // Each dependency is checked here, and a missing one throws TESSALinkException
            // carrying the parameter name.
            _formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _fileDomainService = fileDomainService ?? throw new TESSALinkException(nameof(fileDomainService));
            _themeDomainService = themeDomainService ?? throw new TESSALinkException(nameof(themeDomainService));
            _manufacturerDomainService = manufacturerDomainService ?? throw new TESSALinkException(nameof(manufacturerDomainService));
            _applicationOptions = applicationContext.ApplicationOptions.Value;
            _tenantPreferencesDomainService = tenantPreferencesDomainService ?? throw new TESSALinkException(nameof(tenantPreferencesDomainService));
            _userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException(nameof(userPreferencesDomainService));

        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Serves both as the search filter on reportTitle and as the stage lookup by index: 0 is
        /// VI, 1 is UT, 2 is DA, 3 is PT and 4 is Final. Reordering this array changes which status
        /// column each form fills.
        /// </summary>
        private string[] reportTitles = new string[] { "Visual Inspection", "Wall Thickness Inspection", "Assembly / Disassembly", "Pressure Test", "Final Inspection" };
        /// <summary>
        /// Generates a dynamic data for Inventory Progress Report based on selection parameters
        /// </summary>
        public override async Task<byte[]> Generate(string tenantId, ISafetyReportInputParameters inputParameter)
        {
            // Copied from the input onto the instance, so concurrent Generate calls on one
            // instance share this value.
            TimeZoneOffset = inputParameter.TimeZoneOffset;

            // The page size is one above the limit, so a full page of 5001 results shows that more
            // than 5000 forms matched without counting them all.
            int pageSizeLimit = 5000;
            var searchParams = SafetyReportUtils.BuildSearchExpression(inputParameter);
            searchParams.AddItem("reportTitle", SearchCriteriaOperation.In, reportTitles);
            searchParams.PageNumber = 1;
            searchParams.PageSize = pageSizeLimit + 1;
            var data = await _formDomainService.Search(tenantId, searchParams, true, inputParameter.SearchAssetCurrentState);

            // Example: a search matching 6000 forms returns 5001 here, 5001 > 5000, and the
            // request fails before any report work starts.
            if (data.Length > pageSizeLimit)
            {
                throw new TESSALinkException("This report contains more than 5000 forms, please refine your search and try again.");
            }

            // Forms with any other status are dropped. Completed is kept and is treated as a
            // non-failure by the stage checks in ConvertToReportData.
            var reportData = await ConvertToReportData(tenantId, data.Where(c => c.Status == FormStatus.Fail || c.Status == FormStatus.Pass || c.Status == FormStatus.Completed).ToArray(),
                inputParameter.ReportTemplateId, inputParameter.Comments);

            // Wraps the model with the input parameters under dataSourceName so the template can
            // bind to it.
            var reportDataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            return await Report.Generate(tenantId, TemplateFileName, inputParameter.OutputFormat, new[] { reportDataSource });
        }
        #endregion

        #region Private Aysnc Methods
        /// <summary>
        /// Returns a model whose header and footer fields are always set. Its per-order pages are
        /// added only when forms is non-empty, one InventoryProgressModelForm per order, each
        /// holding one row per asset.
        /// </summary>
        private async Task<InventoryProgressModel> ConvertToReportData(string tenantId, IForm[] forms, string? reportTemplateId, string? comments)
        {
            // The date format taken from these preferences is applied to ReportDate on every order
            // page.
            var userPreferences = await _userPreferencesDomainService.GetPreferences();

            // Find user date time format
            var dateTimeFormat = SafetyReportUtils.GetDateTimeFormatPreference(userPreferences.DateFormatPreference);

            // Create SAS Token for use in template
            var sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();

            // The theme supplies the report templates that the logo lookup below chooses from.
            var theme = await _themeDomainService.GetCurrent(tenantId);
            // Only ShowReportPageNumber and ShowReportTotalPages are read from these preferences.
            var tenantPreferences = await _tenantPreferencesDomainService.GetByTenant(tenantId);

            // Uses the template whose Id matches when an id is given, and otherwise the template
            // flagged as default. If neither is found, selectedTemplate is null and the report has
            // no logos.
            ReportTemplate selectedTemplate = !string.IsNullOrEmpty(reportTemplateId) ? theme.ReportTemplate.FirstOrDefault(x => x.Id.Equals(reportTemplateId)) : theme.ReportTemplate.FirstOrDefault(x => x.DefaultTemplate == true);

            // The SAS token generated above is appended to each logo URL so the renderer can fetch
            // the images.
            var reportData = new InventoryProgressModel()
            {
                HeaderImage = selectedTemplate != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, selectedTemplate.ReportHeaderLogo.InternalName, sasToken) : null,
                FooterImage = selectedTemplate != null ? SafetyReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, tenantId, selectedTemplate.ReportFooterLogo.InternalName, sasToken) : null,

                ShowPageNumber = tenantPreferences.ShowReportPageNumber,
                ShowTotalPages = tenantPreferences.ShowReportTotalPages,
            };

            // An empty or null form set still yields the logos and page settings, but
            // InventoryProgressModelForm is left unassigned.
            if (forms == null || forms.Length == 0)
            {
                return reportData;
            }

            List<InventoryProgressModelForm> reportDataForms = new();

            // All assets are loaded in one call, and each per-asset row later looks up its asset
            // in this list.
            var assetIds = forms.Select(c => c.Asset.Id).Distinct().ToArray();
            var assetList = await _assetDomainService.GetByIds(tenantId, assetIds, true);

            // GroupBy keeps groups in the order their first element appears, so sorting by
            // CreatedDate first puts the order with the newest form first. Example: order A's
            // newest form created on day 5 and order B's on day 3 give pages A, then B.
            var orderGrouping = forms.OrderByDescending(x => x.CreatedDate).GroupBy(x => x.Order)
              .Select(x => new
              {
                  Order = x.Key,
                  Forms = x.OrderByDescending(x => x.CompletedDate).Select(c => c)
              });

            foreach (var orderFormData in orderGrouping)
            {
                //Get Unique Owner from the forms list
                string ownerName = string.Join(",", orderFormData.Forms.Select(c => c.Asset.Owner.Name).Distinct());

                // ReportDate is the generation time in UTC, formatted with the user's date format.
                // The same comments text is copied onto every order page.
                var reportDataForm = new InventoryProgressModelForm()
                {
                    Comments = comments,
                    Order = orderFormData.Order,
                    Owner = ownerName,
                    ReportDate = DateTime.UtcNow.ToString(dateTimeFormat),
                };

                // Within one order, assets are ranked by their newest CreatedDate. Each asset's
                // forms are then grouped by exact Name and the first of each group is kept.
                // Because the forms were sorted by CompletedDate descending, that first form is
                // the one completed last. Example: two "Pressure Test" forms completed on days 2
                // and 6 leave only the day 6 form.
                var assetFormGrouping = orderFormData.Forms.OrderByDescending(x => x.CreatedDate).GroupBy(x => x.Asset.Id)
                    .Select(x => new
                    {
                        Id = x.Key,
                        Forms = x.OrderByDescending(x => x.CompletedDate).GroupBy(x => x.Name).Select(c => c.FirstOrDefault())
                    });

                List<InventoryProgressSpecificForm> inventoryProgressSpecificFormList = new List<InventoryProgressSpecificForm>();
                foreach (var assetForm in assetFormGrouping)
                {
                    InventoryProgressSpecificForm inventoryProgressSpecificForm = new InventoryProgressSpecificForm();
                    // First throws if GetByIds did not return an asset for this id.
                    var asset = assetList.First(x => x.Id.Equals(assetForm.Id));
                    inventoryProgressSpecificForm.AssetNumber = asset.Number;
                    inventoryProgressSpecificForm.AssetDescription = asset.Description;
                    if (asset.Location != null)
                    {
                        inventoryProgressSpecificForm.Location = asset.Location.Name;
                    }

                    if (asset.Manufacturer != null)
                    {
                        // One lookup runs per asset that has a manufacturer. Manufacturer stays
                        // null when the lookup returns nothing.
                        inventoryProgressSpecificForm.Manufacturer = (await _manufacturerDomainService.GetById(asset.Manufacturer.Id))?.Name;
                    }

                    // Matching ignores case, but the grouping above is case-sensitive. Names
                    // differing only in case stay separate forms, and the first in grouping order
                    // is used.
                    var visualInspectionForm = assetForm.Forms.FirstOrDefault(x => x.Name.Equals(reportTitles[0], StringComparison.InvariantCultureIgnoreCase));
                    var wallThicknessForm = assetForm.Forms.FirstOrDefault(x => x.Name.Equals(reportTitles[1], StringComparison.InvariantCultureIgnoreCase));
                    var assemblyDisassemblyForm = assetForm.Forms.FirstOrDefault(x => x.Name.Equals(reportTitles[2], StringComparison.InvariantCultureIgnoreCase));
                    var pressureTestForm = assetForm.Forms.FirstOrDefault(x => x.Name.Equals(reportTitles[3], StringComparison.InvariantCultureIgnoreCase));
                    var finalInspectionForm = assetForm.Forms.FirstOrDefault(x => x.Name.Equals(reportTitles[4], StringComparison.InvariantCultureIgnoreCase));

                    // Stages are checked in sequence, and the first stage that failed or is
                    // missing decides the row. Earlier stages show Pass and later ones are left
                    // unassigned. Example: VI passed, UT completed and DA missing give VI=Pass,
                    // UT=Pass, with DA, PT and Final null. A PT failure is not shown while DA is
                    // missing. Every branch adds exactly one row per asset.
                    if (visualInspectionForm != null && visualInspectionForm.Status == FormStatus.Fail)
                    {
                        inventoryProgressSpecificForm.VI = FormStatus.Fail.ToString();
                        inventoryProgressSpecificForm.CommentsFromFails = GetComments(visualInspectionForm.FormSections);
                        inventoryProgressSpecificFormList.Add(inventoryProgressSpecificForm);
                    }
                    else if (visualInspectionForm == null)
                    {
                        // With no visual inspection, no stage is reported, even if later stage
                        // forms exist.
                        SetFormStatusNull(inventoryProgressSpecificForm, vi: true, ut: true, da: true, pt: true, final: true);
                        inventoryProgressSpecificFormList.Add(inventoryProgressSpecificForm);
                    }
                    else if (wallThicknessForm != null && wallThicknessForm.Status == FormStatus.Fail)
                    {
                        inventoryProgressSpecificForm.VI = FormStatus.Pass.ToString();
                        inventoryProgressSpecificForm.UT = FormStatus.Fail.ToString();
                        inventoryProgressSpecificForm.CommentsFromFails = GetComments(wallThicknessForm.FormSections);
                        inventoryProgressSpecificFormList.Add(inventoryProgressSpecificForm);
                    }
                    else if (wallThicknessForm == null)
                    {
                        inventoryProgressSpecificForm.VI = FormStatus.Pass.ToString();
                        // Same row shape as a UT form that is absent: VI passed and the rest null.
                        // The explicit VI assignment repeats what SetFormStatusNull sets with vi
                        // false.
                        SetFormStatusNull(inventoryProgressSpecificForm, vi: false, ut: true, da: true, pt: true, final: true);
                        inventoryProgressSpecificFormList.Add(inventoryProgressSpecificForm);
                    }
                    else if (assemblyDisassemblyForm != null && assemblyDisassemblyForm.Status == FormStatus.Fail)
                    {
                        inventoryProgressSpecificForm.VI = FormStatus.Pass.ToString();
                        inventoryProgressSpecificForm.UT = FormStatus.Pass.ToString();
                        inventoryProgressSpecificForm.DA = FormStatus.Fail.ToString();
                        inventoryProgressSpecificForm.CommentsFromFails = GetComments(assemblyDisassemblyForm.FormSections);
                        inventoryProgressSpecificFormList.Add(inventoryProgressSpecificForm);
                    }
                    else if (assemblyDisassemblyForm == null)
                    {
                        // Reaching this branch means VI and UT were present and not failed, so
                        // both are set to Pass.
                        SetFormStatusNull(inventoryProgressSpecificForm, vi: false, ut: false, da: true, pt: true, final: true);
                        inventoryProgressSpecificFormList.Add(inventoryProgressSpecificForm);
                    }
                    else if (pressureTestForm != null && pressureTestForm.Status == FormStatus.Fail)
                    {
                        inventoryProgressSpecificForm.VI = FormStatus.Pass.ToString();
                        inventoryProgressSpecificForm.UT = FormStatus.Pass.ToString();
                        inventoryProgressSpecificForm.DA = FormStatus.Pass.ToString();
                        inventoryProgressSpecificForm.PT = FormStatus.Fail.ToString();
                        inventoryProgressSpecificForm.CommentsFromFails = GetComments(pressureTestForm.FormSections);
                        inventoryProgressSpecificFormList.Add(inventoryProgressSpecificForm);
                    }
                    else if (pressureTestForm == null)
                    {
                        SetFormStatusNull(inventoryProgressSpecificForm, vi: false, ut: false, da: false, pt: true, final: true);
                        inventoryProgressSpecificFormList.Add(inventoryProgressSpecificForm);
                    }
                    else if (finalInspectionForm != null && finalInspectionForm.Status == FormStatus.Fail)
                    {
                        inventoryProgressSpecificForm.VI = FormStatus.Pass.ToString();
                        inventoryProgressSpecificForm.UT = FormStatus.Pass.ToString();
                        inventoryProgressSpecificForm.DA = FormStatus.Pass.ToString();
                        inventoryProgressSpecificForm.PT = FormStatus.Pass.ToString();
                        inventoryProgressSpecificForm.Final = FormStatus.Fail.ToString();
                        inventoryProgressSpecificForm.CommentsFromFails = GetComments(finalInspectionForm.FormSections);
                        inventoryProgressSpecificFormList.Add(inventoryProgressSpecificForm);
                    }
                    else if (finalInspectionForm == null)
                    {
                        // All four earlier stages are present and not failed, so they show Pass
                        // while Final stays null.
                        SetFormStatusNull(inventoryProgressSpecificForm, vi: false, ut: false, da: false, pt: false, final: true);
                        inventoryProgressSpecificFormList.Add(inventoryProgressSpecificForm);
                    }
                    else
                    {
                        // All five stages are present and none failed, so every column shows Pass
                        // and CommentsFromFails stays unset.
                        SetFormStatusNull(inventoryProgressSpecificForm, vi: false, ut: false, da: false, pt: false, final: false);
                        inventoryProgressSpecificFormList.Add(inventoryProgressSpecificForm);
                    }
                }

                reportDataForm.InventoryProgressSpecificForm = inventoryProgressSpecificFormList.ToArray();
                reportDataForms.Add(reportDataForm);
            }
            // Flags only the final order page, letting the template treat it differently from the
            // pages before it.
            if (reportDataForms.Any())
            {
                reportDataForms.Last().LastPage = true;
            }
            reportData.InventoryProgressModelForm = reportDataForms.ToArray();

            return reportData;
        }

        /// <summary>
        /// Scans every section. Each section containing a field whose trimmed name includes
        /// "comment" (ignoring case) overwrites the result with that section's first such field.
        /// The value returned therefore comes from the last matching section, and it is null when
        /// no section matches. A null field value reaches RemoveEscape as null.
        /// </summary>
        private string GetComments(FormSection[] formSections)
        {
            string comments = null;
            foreach (var section in formSections)
            {
                if (section.FormFields.Where(x => x.Name.Trim().Contains("comment", StringComparison.InvariantCultureIgnoreCase)).Any())
                {
                    //Take the first comment.
                    comments = SafetyReportUtils.RemoveEscape(section.FormFields.Where(x => x.Name.Trim().Contains("comment", StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault()?.Value?.ToString());
                }
            }
            return comments;
        }

        /// <summary>
        /// A true flag clears that stage's column to null and a false flag writes Pass. Example: vi
        /// false, ut false, da true, pt true, final true gives VI=Pass, UT=Pass, with DA, PT and
        /// Final null.
        /// </summary>
        private void SetFormStatusNull(InventoryProgressSpecificForm inventoryProgressSpecificForm, bool vi, bool ut, bool da, bool pt, bool final)
        {
            inventoryProgressSpecificForm.VI = vi ? null : FormStatus.Pass.ToString();
            inventoryProgressSpecificForm.UT = ut ? null : FormStatus.Pass.ToString();
            inventoryProgressSpecificForm.DA = da ? null : FormStatus.Pass.ToString();
            inventoryProgressSpecificForm.PT = pt ? null : FormStatus.Pass.ToString();
            inventoryProgressSpecificForm.Final = final ? null : FormStatus.Pass.ToString();
        }
        #endregion
    }
}
