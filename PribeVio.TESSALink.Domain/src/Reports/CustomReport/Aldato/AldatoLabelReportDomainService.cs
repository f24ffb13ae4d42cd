/*
 * Builds a label report from an array of asset projections and has the reporting engine render it
 * to bytes. Generate first settles the date format into an instance field. ConvertToReportData
 * then reads that field when formatting manufacture dates, so the order of these calls matters.
 * Each asset's pressure rating and client data come from its attribute list, matched by lowercased
 * attribute name.
 */
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Model.Reports.CustomReport.Aldato;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;

namespace PribeVio.TESSALink.Domain.Reports.CustomReport.Aldato
{
    public class AldatoLabelReportDomainService : ReportDomainService<IAldatoLabelReportInputParameters>, IAldatoLabelReportDomainService
    {
        #region PRIVATE VARIABLES

        private const string dataSourceName = "AldatoLabelReport";

        /// <summary>
        /// Generate overwrites this on every call, so each call passes the previous call's result
        /// as its default.
        /// </summary>
        private string dateFormat = "M/d/yyyy";

        #endregion

        #region CONSTRUCTORS

        public AldatoLabelReportDomainService(IApplicationContext applicationContext, IReport report, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy) : base(applicationContext, report, domainServiceProxy.GetServiceProxy<IFileDomainService>(), currentUser)
        { }

        #endregion

        #region PUBLIC METHODS

        public override async Task<byte[]> Generate(string tenantId, IAldatoLabelReportInputParameters inputParameter)
        {
            // This must run before ConvertToReportData, which reads dateFormat.
            dateFormat = SafetyReportUtils.GetDateFormatPreference(inputParameter.DateFormatPreference, dateFormat);

            var reportModel = ConvertToReportData(inputParameter.Assets, inputParameter.TimeZoneOffset);
            var dataSource1 = ReportDataSource.CreateNew(dataSourceName, dataSourceName, string.Empty, null, null);
            // This source carries both the input parameters and the built model, with the asset
            // list addressed at "$.data.assetList".
            var dataSource2 = ReportDataSource.CreateNew("AldatoLabelDataSource", "AssetList", "$.data.assetList", inputParameter, reportModel);
            return await Report.Generate(tenantId, inputParameter.TemplateName, inputParameter.OutputFormat, dataSource1, dataSource2);
        }

        #endregion

        #region PRIVATE METHODS

        private AldatoLabelReportModel ConvertToReportData(Model.Assets.IAssetProjection[] assets, int timeZoneOffset)
        {
            List<AldatoLabelReportAssetModel> aldatoLabelReportAssetModels = new List<AldatoLabelReportAssetModel>();

            foreach (var asset in assets)
            {
                // A missing attribute list, attribute or value leaves p90 null.
                string? p90 = asset.Attributes?.FirstOrDefault(n => n.Attribute?.Name?.ToLowerInvariant() == "assembly max wp (bar)")?.Value?.ToString();
                if (!String.IsNullOrEmpty(p90))
                {
                    // The prefix match is case-sensitive; for example, "Max WP (Bar): 690 "
                    // becomes "690".
                    p90 = p90.Replace("Max WP (Bar):", "").Trim();
                }

                // A null DateOfManufacture becomes an empty string, while a missing client data
                // attribute stays null.
                aldatoLabelReportAssetModels.Add(new AldatoLabelReportAssetModel()
                {
                    AssemblyMaxWPBar = p90,
                    Barcode = asset.Barcode,
                    Description = asset.Description,
                    DateOfManufacture = asset.DateOfManufacture == null ? string.Empty : SafetyReportUtils.GetDateWithTimeZoneOffset(asset.DateOfManufacture.Value, timeZoneOffset, dateFormat),
                    Number = asset.Number,
                    SerialNumber = asset.SerialNumber,
                    AdditionalClientData = asset.Attributes?.FirstOrDefault(n => n.Attribute?.Name?.ToLowerInvariant() == "additional client data")?.Value?.ToString(),
                });
            }

            var aldatoLabelReportModel = new AldatoLabelReportModel()
            {
                AssetList = aldatoLabelReportAssetModels.ToArray()
            };

            return aldatoLabelReportModel;
        }

        #endregion        
    }
}
