/*
 * Builds an xlsx valve survey report from a tenant's assets. Generate searches for the assets that
 * match the input parameters, turns them into a WOValveSurveyReportModel, wraps that model in a
 * data source named dataSourceName and renders it against TemplateFileName. ConvertToReportData
 * stamps the current UTC date in the user's preferred format and joins the distinct job names. It
 * then maps each asset's named attributes to report columns, trying fallback attribute names in a
 * fixed order when the earlier ones are missing or empty. It also attaches up to ten image URLs
 * per asset, all built with one token generated per call.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Domain.Reports.AssetReport;
using PribeVio.TESSALink.Model.Reports.AssetReport;
using PribeVio.TESSALink.Model.Reports.CustomReport.WO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;
using AssetModel = PribeVio.TESSALink.Model.Assets;
using AttributeModel = PribeVio.TESSALink.Model.Attributes;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.WO
{
    /// <summary>
    /// Report service for the valve survey workbook; the rendering itself is delegated to the
    /// inherited Report and the template set in the constructor.
    /// </summary>
    public class WOValveSurveyReportDomainService : ReportDomainService<IAssetReportInputParameter>, IWOValveSurveyReportDomainService
    {
        /// <summary>
        /// Name under which the report model is registered in the data source handed to
        /// Report.Generate.
        /// </summary>
        private const string dataSourceName = "WOValveSurveyReport";
        private readonly ApplicationOptions _applicationOptions;
        private readonly IAssetDomainService _assetDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;


        /// <summary>
        /// Throws TESSALinkException when assetDomainService or userPreferencesDomainService is
        /// null; currentUser is stored without a check and is only dereferenced later in Generate.
        /// </summary>
        public WOValveSurveyReportDomainService(IReport report, ICurrentUser currentUser, IFileDomainService fileDomainService, IApplicationContext applicationContext, IAssetDomainService assetDomainService, IUserPreferencesDomainService userPreferencesDomainService) : base(applicationContext, report, fileDomainService, currentUser)
        {
            TemplateFileName = "WOValveSurveyReport.xlsx";
            _assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException(nameof(userPreferencesDomainService));
            _currentUser = currentUser;
            // Options are read once here; FileRepositoryBaseUrl from them is the base of every
            // photo URL in the report.
            _applicationOptions = applicationContext.ApplicationOptions.Value;
        }

        /// <summary>
        /// Search, convert and render run in sequence, each awaiting the previous step, so the
        /// workbook always reflects one search result.
        /// </summary>
        public async override Task<byte[]> Generate(string tenantId, IAssetReportInputParameter inputParameter)
        {
            var searchCriteria = AssetReportUtils.BuildSearchExpression(inputParameter);
            // The search result may be null or empty; ConvertToReportData handles both by
            // returning a model with only the date set.
            var assets = await _assetDomainService.Search(tenantId, searchCriteria, true, false, true, true);

            var reportData = await ConvertToReportData(tenantId, _currentUser.Name, assets, inputParameter.ReportTemplateId);

            var reportDataSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, reportData);

            // Output format is fixed to xlsx regardless of the input parameters.
            return await Report.Generate(tenantId, TemplateFileName, ReportOutputFormat.xlsx, reportDataSource);

        }

        private async Task<WOValveSurveyReportModel> ConvertToReportData(string tenantId, string userName, AssetModel.IAsset[] assets, string reportTemplateId)
        {
            // Preferences are fetched for the caller on every report and not cached on the
            // service.
            var userPreferences = await _userPreferencesDomainService.GetPreferences();
            // "MM/dd/yyyy" is passed as the default format to GetDateFormatPreference.
            var dateFormat = Safety.SafetyReportUtils.GetDateFormatPreference(userPreferences.DateFormatPreference, "MM/dd/yyyy");

            WOValveSurveyReportModel data = new WOValveSurveyReportModel
            {                
                Date = DateTime.UtcNow.ToString(dateFormat)
            };
            // With no assets, JobName and Assets are left unset and the report carries only the
            // date.
            if (assets != null && assets.Length > 0)
            {
                // Gathers every "Job_Name" value across all assets, removes duplicates in
                // first-seen order and joins them with ", ", so assets with job names A, A, B give
                // "A, B".
                data.JobName = string.Join(", ", assets.SelectMany(x => x.Attributes).Where(x => x.Attribute != null && x.Attribute.Name == "Job_Name").Select(x => x.Value?.ToString()).Distinct().ToList());

                List<WOValveSurveyReportAsset> valveSurveyReportAssets = new List<WOValveSurveyReportAsset>();

                // Generate SAS token once for all attachments in all assets
                var sasToken = UnitOfWork.GetFileRepository<File>().GenerateSasToken();

                // Each asset produces exactly one row, in the order the search returned them.
                foreach (var asset in assets)
                {
                    // Pressure uses "Pressure" and falls back to "Pressure Rating"; IsNullOrEmpty
                    // means an empty string also triggers the fallback.
                    var pressure = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Pressure")?.Value?.ToString();

                    if (string.IsNullOrEmpty(pressure))
                        pressure = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Pressure Rating")?.Value?.ToString();


                    // Face to face accepts either the spaced or the underscored attribute name,
                    // the spaced one winning when both are non-empty.
                    var faceToFace = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Face To Face")?.Value?.ToString();

                    if (string.IsNullOrEmpty(faceToFace))
                        faceToFace = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Face_To_Face")?.Value?.ToString();


                    // Valve size tries "Valve Size", then a Text-typed "Valve Diameter", then a
                    // Number-typed one; a "Valve Diameter" of any other data type is never used
                    // here.
                    var valveSize = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Valve Size")?.Value?.ToString();

                    if (string.IsNullOrEmpty(valveSize))
                        valveSize = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Valve Diameter" && x.Attribute?.DataType == AttributeModel.AttributeDataType.Text)?.Value?.ToString();

                    if (string.IsNullOrEmpty(valveSize))
                        valveSize = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Valve Diameter" && x.Attribute?.DataType == AttributeModel.AttributeDataType.Number)?.Value?.ToString();

                    // Body material tries "Body", "Body Material", then "Valve Body" as Text and
                    // finally as Number, stopping at the first non-empty value.
                    var bodyMaterial = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Body")?.Value?.ToString();

                    if (string.IsNullOrEmpty(bodyMaterial))
                        bodyMaterial = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Body Material")?.Value?.ToString();

                    if (string.IsNullOrEmpty(bodyMaterial))
                        bodyMaterial = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Valve Body" && x.Attribute?.DataType == AttributeModel.AttributeDataType.Text)?.Value?.ToString();

                    if (string.IsNullOrEmpty(bodyMaterial))
                        bodyMaterial = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Valve Body" && x.Attribute?.DataType == AttributeModel.AttributeDataType.Number)?.Value?.ToString();

                    // Disc material walks six candidates in order, from "Disc" through the Text
                    // and Number "Disc/Trim" variants to "Disc / Trim Material".
                    var discMaterial = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Disc")?.Value?.ToString();

                    if (string.IsNullOrEmpty(discMaterial))
                        discMaterial = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Disc Material")?.Value?.ToString();

                    if (string.IsNullOrEmpty(discMaterial))
                        discMaterial = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Disc Materials")?.Value?.ToString();

                    if (string.IsNullOrEmpty(discMaterial))
                        discMaterial = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Disc/Trim" && x.Attribute?.DataType == AttributeModel.AttributeDataType.Text)?.Value?.ToString();

                    if (string.IsNullOrEmpty(discMaterial))
                        discMaterial = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Disc/Trim" && x.Attribute?.DataType == AttributeModel.AttributeDataType.Number)?.Value?.ToString();

                    if (string.IsNullOrEmpty(discMaterial))
                        discMaterial = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Disc / Trim Material")?.Value?.ToString();

                    // Operator falls back to "Actuation", preferring the Text-typed attribute over
                    // the Number-typed one.
                    var operat = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Operator")?.Value?.ToString();

                    if (string.IsNullOrEmpty(operat))
                        operat = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Actuation" && x.Attribute?.DataType == AttributeModel.AttributeDataType.Text)?.Value?.ToString();

                    if (string.IsNullOrEmpty(operat))
                        operat = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Actuation" && x.Attribute?.DataType == AttributeModel.AttributeDataType.Number)?.Value?.ToString();

                    // Columns without a fallback chain take the first attribute with the exact
                    // name; they are null when the asset has no such attribute or no attribute
                    // list. ChipId entries are joined with commas.
                    valveSurveyReportAssets.Add(new WOValveSurveyReportAsset
                    {
                        AssetNumber = asset.Number,
                        ChipId = string.Join(",", asset.ChipId),
                        ValveLocation = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Valve Location")?.Value?.ToString(),
                        VesselNumber = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Vessel_Number")?.Value?.ToString(),
                        SystemDescription = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "System Description")?.Value?.ToString(),
                        ValveType = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Valve Type")?.Value?.ToString(),
                        ValveDiameter = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Valve Diameter")?.Value?.ToString(),
                        SubsetOfPressureRating = pressure,
                        FaceToFace = faceToFace,
                        SupplierName = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Supplier_Name")?.Value?.ToString(),
                        Actuation = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Actuation")?.Value?.ToString(),
                        Photos = asset.Attachments == null || !asset.Attachments.Any() ? Array.Empty<IdNameValueObject>() : asset.Attachments.
                        Where(x => x.InternalName != null && AssetReportUtils.ImageExtension.Any(n => x.InternalName.ToLowerInvariant().EndsWith(n))).Select(x => IdNameValueObject.CreateNew(AssetReportUtils.GetImageURL(_applicationOptions.FileRepositoryBaseUrl, ((AssetModel.Asset)asset).TenantId, x.InternalName, sasToken), x.Name)).Take(10).ToArray(),
                        HeatNumber = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Heat Number")?.Value?.ToString(),
                        JobNotes = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Job Notes")?.Value?.ToString(),
                        ValveSize = valveSize,
                        ValveSizeOther = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Valve Size - Other")?.Value?.ToString(),
                        PressureRatingOther = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Pressure Rating - Other")?.Value?.ToString(),
                        ValveTypeOther = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Valve Type - Other")?.Value?.ToString(),
                        FlangeStandard = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Flange Standard")?.Value?.ToString(),
                        BodyMaterial = bodyMaterial,
                        BodyMaterialOther = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Body Material - Other")?.Value?.ToString(),
                        CertRequired = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Cert Required")?.Value?.ToString(),
                        DiscMaterialOther = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Disc Material - Other")?.Value?.ToString(),
                        DiscTrimMaterial = discMaterial,
                        LinerMaterial = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Liner Material")?.Value?.ToString(),
                        LinerMaterialOther = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Liner Material - Other")?.Value?.ToString(),
                        Manufacturer = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Manufacturer")?.Value?.ToString(),
                        ManufacturerOther = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Manufacturer - Other")?.Value?.ToString(),
                        Operator = operat,
                        OperatorOther = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Operator - Other")?.Value?.ToString(),
                        ValveTopFlange = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Valve Top Flange")?.Value?.ToString(),
                        ValveTopFlangeOther = asset.Attributes?.FirstOrDefault(x => x.Attribute?.Name == "Valve Top Flange - Other")?.Value?.ToString()
                    });
                }
                // Rows are copied into an array only after every asset has been mapped, so a
                // failure partway leaves Assets unset in a model that is never returned.
                data.Assets = valveSurveyReportAssets.ToArray();
            }
            // The same model instance is returned whether or not any assets were found.
            return data;
        }
    }
}
