/*
 * Builds a reorder email as a Word document. Generate loads the requested assets and the tenant,
 * then turns the assets into report rows. When asked, those rows also carry attribute names, units
 * and values, with date values reformatted using the user's date preference and the caller's time
 * zone offset. The rows go into a content model under a named data source, and the base Report
 * renders it from a template. TimeZoneOffset is instance state: Generate writes it and the
 * conversion step reads it later, so conversion relies on Generate running first.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Domain.Reports.Safety;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Reports.ReorderEmailReport;
using PribeVio.TESSALink.Model.UserPreferences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Attribute = PribeVio.TESSALink.Model.Attributes.Attribute;

namespace PribeVio.TESSALink.Domain.Reports.ReorderEmailReport {
    public sealed class ReorderEmailReportDomainService : ReportDomainService<IReorderEmailParameters>, IReorderEmailReportDomainService {
        /// <summary>
        /// Name under which the content model is handed to the report engine in Generate.
        /// </summary>
        private const string dataSourceName = @"ReorderEmailReport";
        private readonly IAssetDomainService _assetDomainService;
        private readonly IAttributeDomainService _attributeDomainService;
        private readonly ICurrentUser _currentUser;
        private readonly ITenantDomainService _tenantDomainService;
        private readonly IUserPreferencesDomainService _userPreferencesDomainService;
        /// <summary>
        /// Overwritten from the parameters on every Generate call, so concurrent Generate calls on
        /// one instance share the same value.
        /// </summary>
        private int TimeZoneOffset;

        /// <summary>
        /// Each injected service is null-checked and throws TESSALinkException with the argument's
        /// name, except currentUser. The kept _currentUser comes from applicationContext, while the
        /// currentUser argument only reaches the base constructor.
        /// </summary>
        public ReorderEmailReportDomainService(IApplicationContext applicationContext, IReport report, ITenantDomainService tenantDomainService, IAttributeDomainService attributeDomainService, IAssetDomainService assetDomainService, IFileDomainService fileDomainService, ICurrentUser currentUser, IUserPreferencesDomainService userPreferencesDomainService)
            : base(applicationContext, report, fileDomainService, currentUser) {
            _currentUser = applicationContext.CurrentUser;
            TemplateFileName = @"ReorderEmailReport.docx";
            _tenantDomainService = tenantDomainService ?? throw new TESSALinkException("tenantDomainService");
            _attributeDomainService = attributeDomainService ?? throw new TESSALinkException("attributeDomainService");
            _assetDomainService = assetDomainService ?? throw new TESSALinkException("assetDomainService");
            _userPreferencesDomainService = userPreferencesDomainService ?? throw new TESSALinkException("userPreferencesDomainService");
        }

        public override async Task<byte[]> Generate(string tenantId, IReorderEmailParameters parameters) {
            // Must be set before ConvertToReportAsset runs, because the date conversion reads this
            // field rather than taking the offset as an argument.
            TimeZoneOffset = parameters.TimeZoneOffset;
            var assets = await _assetDomainService.GetByIds(tenantId, parameters.AssetIds, true, false, false);
            var tenant = await _tenantDomainService.GetById(tenantId);
            var reportAssets = await ConvertToReportAsset(assets, parameters.Reorder.IncludeAttributes);
            // The tenant's corporate contact name is passed into the content model along with the
            // reorder settings and the converted rows.
            var model = ReorderEmailContent.Create(_currentUser, parameters.Reorder, reportAssets, tenant.CorporateContact.Name);
            var firstDataSource = ReportDataSource.CreateNew(dataSourceName, parameters, model);
            // Renders the template file chosen in the constructor as docx and returns the raw
            // bytes.
            return await Report.Generate(tenantId, TemplateFileName, ReportOutputFormat.docx, firstDataSource);
        }

        /// <summary>
        /// Produces one row per input asset, in input order. All needed attribute definitions are
        /// fetched in a single batched lookup rather than once per asset.
        /// </summary>
        private async Task<ReorderEmailAsset[]> ConvertToReportAsset(IAsset[] assets, bool includeAttributes) {
            var preference = await _userPreferencesDomainService.GetPreferences();
            var dateFormat = preference.DateFormatPreference;
            // Both format strings are derived from the user's stored date preference, with
            // MM/dd/yyyy passed alongside it.
            var dateFormatPreference = SafetyReportUtils.GetDateFormatPreference(dateFormat, "MM/dd/yyyy");
            var dateTimeFormatPreference = SafetyReportUtils.GetDateTimeFormatPreference(dateFormat, "MM/dd/yyyy");
            var reorderAssets = new List<ReorderEmailAsset>();
            var attributes = Array.Empty<Attribute>();

            if (includeAttributes) {
                // Example: asset A with attribute ids 1 and 2 and asset B with ids 2 and 3 lead to
                // one lookup for 1, 2 and 3. Assets whose Attributes is null add nothing.
                var attributeNames = assets.Where(n => n.Attributes != null).SelectMany(n => n.Attributes.Select(x => x.Id)).Distinct().ToArray();
                attributes = (await _attributeDomainService.GetByIds(attributeNames)).Cast<Attribute>().ToArray();
            }

            foreach (var asset in assets) {
                var reportAsset = new ReorderEmailAsset {
                    Tags = asset.Tags,
                    Description = asset.Description,
                    Location = asset.Location,
                    Number = asset.Number
                };

                if (includeAttributes) {
                    var reportAttributes = new List<ReorderEmailAttribute>();

                    if (asset.Attributes != null) {
                        // Individually process each asset attribute.
                        foreach (var attr in asset.Attributes) {

                            // Assign associated Attribute values.
                            var attribute = attributes.FirstOrDefault(n => n.Id == attr.Id);
                            // An asset attribute whose id was not returned by the lookup is
                            // dropped from the row, not shown without a name.
                            if (attribute != null) {
                                var reportAttribute = new ReorderEmailAttribute {
                                    Attribute = IdNameValueObject.CreateNew(attribute.Id, attribute.Name),
                                    UnitOfMeasurement = attr.UnitOfMeasurement,
                                    Value = attr.Value?.ToString()
                                };

                                // A null value stays null and skips date handling.
                                if (reportAttribute.Value != null) {
                                    // Update value of DateTime/DateTime Local
                                    if (attribute.DataType == AttributeDataType.DateTime || attribute.DataType == AttributeDataType.DateTime) {
                                        // DateTime.Parse reads the string with the current
                                        // culture. It throws FormatException on text it cannot
                                        // read, which aborts the whole report.
                                        var dateWithZoneOffset = DateTime.Parse(reportAttribute.Value.ToString());
                                        var dateFormatStr = attribute.DataType == AttributeDataType.DateTime ? dateFormatPreference : dateTimeFormatPreference;
                                        reportAttribute.Value = SafetyReportUtils.GetDateWithTimeZoneOffset(dateWithZoneOffset, TimeZoneOffset, dateFormatStr);
                                    }
                                }

                                reportAttributes.Add(reportAttribute);
                            }

                            reportAsset.Attributes = reportAttributes.ToArray();
                        }
                    }
                }

                // Every asset gets a row even when attributes are not requested.
                reorderAssets.Add(reportAsset);
            }

            return reorderAssets.ToArray();
        }
    }
}
