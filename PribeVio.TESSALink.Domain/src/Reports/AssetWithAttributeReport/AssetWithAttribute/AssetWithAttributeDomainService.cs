/*
 * Builds an asset-with-attributes spreadsheet report for a tenant. Generate records the caller's
 * time-zone offset, loads the requested assets through the asset domain service, and passes them
 * to ConvertToReportData. That method flattens each asset and its attributes into report models,
 * formatting dates with the current user's date preferences. The resulting model is wrapped in one
 * named data source and rendered by the base report against the xlsx template in the requested
 * output format. The offset is kept in an instance field, so conversion depends on Generate having
 * set it first.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Reports.AssetWithAttribute;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.Domain.Reports.AssetWithAttributeReport.AssetWithAttribute
{
    public class AssetWithAttributeDomainService : ReportDomainService<IAssetWithAttributeReportInputParameters>, IAssetWithAttributeDomainService
    {
        /// <summary>
        /// Name under which the report model is registered as the data source handed to the
        /// template.
        /// </summary>
        private const string dataSourceName = "AssetWithAttribute";

        private readonly IAssetDomainService _assetDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        /// <summary>
        /// Set at the start of each Generate call and read while converting created and modified
        /// dates, so it holds the offset from the most recent call on this instance.
        /// </summary>
        private int TimeZoneOffset;

        public AssetWithAttributeDomainService(IApplicationContext applicationContext, IReport report, IAssetDomainService assetDomainService, IFileDomainService fileDomainService, ICurrentUser currentUser, IUserPreferencesDomainService userPreferencesDomainService) :
            base(applicationContext, report, fileDomainService, currentUser)
        {
            // Template file name that Generate passes to Report.Generate.
            base.TemplateFileName = "AssetWithAttribute.xlsx";

            // Missing dependencies fail at construction with a TESSALinkException carrying the
            // parameter name, instead of failing during the first report.
            this._assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
            _userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException(nameof(userPreferencesDomainService));
        }

        public override async Task<byte[]> Generate(string tenantId, IAssetWithAttributeReportInputParameters inputParameter)
        {
            // Must be stored before ConvertToReportData runs, because the conversion reads this
            // field rather than taking the offset as a parameter.
            TimeZoneOffset = inputParameter.TimeZoneOffset;
            var assetWithAttributeData = await _assetDomainService.GetByIds(tenantId, inputParameter.AssetIds, true, true, false);

            var assetWithAttributeReportModel = await ConvertToReportData(assetWithAttributeData);

            var assetWithAttributeSource = ReportDataSource.CreateNew(dataSourceName, inputParameter, assetWithAttributeReportModel);

            return await base.Report.Generate(tenantId, this.TemplateFileName, inputParameter.OutputFormat, new IReportDataSource[] { assetWithAttributeSource });
        }

        /// <summary>
        /// Every element must be an Asset at runtime, because audit and tenant fields are read
        /// through casts that throw InvalidCastException for any other IAsset implementation.
        /// </summary>
        private async Task<AssetWithAttributeReportModel> ConvertToReportData(IAsset[] assets)
        {
            AssetWithAttributeReportModel reportData = new AssetWithAttributeReportModel();

            List<AssetReportModel> assetWithAttributeList = new List<AssetReportModel>();
            List<int> countList = new List<int>();
            int maxAttr = 0;

            // Preferences are fetched once per report, so every row shares the same date and
            // date-time formats; "MM/dd/yyyy" is passed as the second argument to both format
            // helpers.
            var userPreferences = await _userPreferencesDomainService.GetPreferences();
            var datePreference = userPreferences.DateFormatPreference;
            string dateFormatPreference = SafetyReportUtils.GetDateFormatPreference(datePreference, "MM/dd/yyyy");
            string dateTimeFormatPreference = SafetyReportUtils.GetDateTimeFormatPreference(datePreference, "MM/dd/yyyy");

            foreach (var asset in assets)
            {
                // Plain dates use the date format with no offset applied, while CreatedDate and
                // ModifiedDate are shifted by TimeZoneOffset and use the date-time format; null
                // dates stay null.
                var assetReportModel = new AssetReportModel
                {
                    CreatedBy = ((Asset)asset).CreatedBy,
                    CreatedDate = ((Asset)asset).CreatedDate == null ? null : SafetyReportUtils.GetDateWithTimeZoneOffset(((Asset)asset).CreatedDate.Value, TimeZoneOffset, dateTimeFormatPreference),
                    CurrentStatus = asset.CurrentStatus.ToString(),
                    DateOfManufacture = asset.DateOfManufacture?.ToString(dateFormatPreference),
                    Description = asset.Description,
                    EcoCircle = asset.EcoCircleId,
                    ExpiryDate = asset.ExpiryDate?.ToString(dateFormatPreference),
                    InServiceDate = asset.InServiceDate?.ToString(dateFormatPreference),
                    Location = asset.Location?.Name,
                    Manufacturer = asset.Manufacturer?.Name,
                    ModelNumber = asset.ModelNumber,
                    ModifiedDate = ((Asset)asset).ModifiedDate == null ? null : SafetyReportUtils.GetDateWithTimeZoneOffset(((Asset)asset).ModifiedDate.Value, TimeZoneOffset, dateTimeFormatPreference),
                    NextDueDate = asset.NextDueDate?.ToString(dateFormatPreference),
                    Number = asset.Number,
                    Owner = asset.Owner?.Name,
                    PartNumber = asset.PartNumber,
                    SerialNumber = asset.SerialNumber,
                    TenantName = ((Asset)asset).TenantName,
                    TagNames = asset.TagNames,
                    HasChipIds = asset.HasChipIds.ToString(),
                    Barcode = asset.Barcode
                };
                List<AttributeReportModel> attributeList = new List<AttributeReportModel>();
                // Assets whose attribute array is null or empty leave AttributeReportModel
                // unassigned and do not change maxAttr.
                if (asset.Attributes != null && asset.Attributes.Length > 0)
                {
                    foreach (var attributeData in asset.Attributes)
                    {
                        var attributeReport = new AttributeReportModel
                        {
                            AttributeName = attributeData.Attribute?.Name,
                            UnitOfMeasurement = attributeData.UnitOfMeasurement,
                            Value = attributeData.Value?.ToString()
                        };

                        attributeList.Add(attributeReport);
                    }
                    assetReportModel.AttributeReportModel = attributeList.ToArray();
                    // Keeps the largest attribute count seen across all assets.
                    maxAttr = asset.Attributes.Length > maxAttr ?
                              asset.Attributes.Length : maxAttr;
                }
                assetWithAttributeList.Add(assetReportModel);
            }
            // Builds the index list 0 to maxAttr-1; for example, assets with 2 and 5 attributes
            // give maxAttr 5 and the array [0,1,2,3,4], and if no asset has attributes the array
            // is empty.
            for (int i = 0; i < maxAttr; i++)
            {
                countList.Add(i);
            }
            reportData.HighestNumberOfAttributes = countList.ToArray();

            // Rows keep the order in which GetByIds returned the assets.
            reportData.AssetModel = assetWithAttributeList.ToArray();

            return reportData;
        }
    }
}
