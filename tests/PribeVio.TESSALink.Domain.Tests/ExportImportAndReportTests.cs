/*
 * Tests for exports, attachment-label HTTP queries and several report services, all run against
 * the offline DomainHost. RecordingReport stands in for the report engine and keeps the data
 * object that a report service passes to Generate, so each test can cast it to the expected report
 * model and inspect it. RecordingHttpRepository is a DispatchProxy behind IHttpRepository that
 * records the requested address. Report tests first seed the tenant's basics, assets, templates
 * and forms, and sometimes themes, custom reports or report options. They then build the service
 * through Create so that the recorder is injected.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Domain.Export;
using PribeVio.TESSALink.Domain.Http;
using PribeVio.TESSALink.Domain.Reports.AssetReport.AssetCheckInOutReport;
using PribeVio.TESSALink.Domain.Reports.CustomReport.DrameTor.FailedIron;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CLP.PowerRotatingHookAdapters;
using PribeVio.TESSALink.Domain.Reports.CustomReport.TaldeNex.CrownBlock;
using PribeVio.TESSALink.Model.CustomReports;
using PribeVio.TESSALink.Model.Exports;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.ReportOptions;
using PribeVio.TESSALink.Model.Reports.AssetReport;
using PribeVio.TESSALink.Model.Reports.AssetReports.AssetCheckInOutHistory;
using PribeVio.TESSALink.Model.Reports.CustomReport.DrameTor;
using PribeVio.TESSALink.Model.Reports.CustomReport.TaldeNex.CLP;
using PribeVio.TESSALink.Model.Reports.Safety;
using PribeVio.TESSALink.Model.Themes;
using PribeVio.TESSALink.WebApi.Messages.AttachmentLabels;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    /// <summary>
    /// Keeps the report's data source instead of rendering it.
    /// </summary>
    public class RecordingReport : IReport
    {
        /// <summary>
        /// Null until Generate runs, then holds the data from the most recent call.
        /// </summary>
        public object Data { get; private set; }

        public Task<byte[]> Generate(string tenantId, string templateFileName, ReportOutputFormat reportType, params IReportDataSource[] dataSources)
        {
            // Single requires exactly one data source and throws for none or for several.
            var wrapper = dataSources.Single().Data;
            // The wrapper's type is not named here, so its public Data property is read by
            // reflection; a wrapper with no such property would leave GetProperty returning null.
            Data = wrapper.GetType().GetProperty("Data").GetValue(wrapper);
            // Returns an empty byte array as the rendered output, since no PDF is needed.
            return Task.FromResult(new byte[0]);
        }

        public Task<byte[]> GetReportTemplateBytes(string tenantId, string templateFileName) => Task.FromResult(new byte[0]);
    }

    /// <summary>
    /// Keeps the address of the last GET and answers it with no records.
    /// </summary>
    public class RecordingHttpRepository : DispatchProxy
    {
        public string LastUrl { get; private set; }

        /// <summary>
        /// Every IHttpRepository method called on the proxy lands here. The first argument is taken
        /// as the request address, and the answer is always an empty array of attachment labels.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            LastUrl = (string)args[0];
            return Task.FromResult(new AttachmentLabelOutputMessage[0]);
        }
    }

    public class ExportImportAndReportTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// Builds T with ActivatorUtilities: the given report fills T's IReport parameter in place
        /// of the host's NoReportEngine, and all other parameters are resolved from the host.
        /// </summary>
        private T Create<T>(IReport report) => ActivatorUtilities.CreateInstance<T>(_host.Get<IServiceProvider>(), report);

        /// <summary>
        /// The tenant's custom report of the code, as the server syncs it down.
        /// </summary>
        private Task AddCustomReport(string code, string name)
        {
            // The JSON mirrors the server's shape. For example, name "CLP" gives the id
            // "customReport::clp" and the permission "report:clp".
            // AllowNonPublicDefaultConstructor lets Json.NET create the entity through a
            // non-public parameterless constructor.
            var custom = JsonConvert.DeserializeObject<CustomReport>("{\"id\":\"customReport::" + name.ToLower() + "\",\"code\":\"" + code + "\",\"name\":\"" + name + "\",\"permission\":\"report:" + name.ToLower() + "\",\"options\":{},\"tenantId\":\"" + _host.TenantId + "\"}",
                new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor });
            return _host.Repository<CustomReport>().Add(_host.TenantId, custom);
        }

        /// <summary>
        /// An export filtered by manufacturer id asks for that id.
        /// </summary>
        [Fact]
        public void ExportFilteredByManufacturerIdSearchesForThatId()
        {
            var parameters = new ExportInputParameters { ManufacturerId = "manufacturer::m1" };

            // Single asserts that the expression holds exactly one manufacturerId item.
            var item = ExportUtils.BuildAssetSearchExpression(parameters).Items.Single(x => x.PropertyName == "manufacturerId");
            Assert.Equal("manufacturer::m1", item.Value1);
            Assert.Equal("manufacturer::m1", ExportUtils.BuildAssetTemplateSearchExpression(parameters).Items.Single(x => x.PropertyName == "manufacturerId").Value1);
        }

        /// <summary>
        /// Asking the server for the labels not for assets sends that flag.
        /// </summary>
        [Fact]
        public async Task AttachmentLabelsNotForAssetsAreAskedForWithTheFlag()
        {
            // DispatchProxy.Create returns an object that implements IHttpRepository and is also a
            // RecordingHttpRepository, so its calls go to Invoke.
            var http = DispatchProxy.Create<IHttpRepository, RecordingHttpRepository>();
            // The service is built by hand with the proxy, so no real HTTP repository is involved.
            var service = new AttachmentLabelHttpDomainService(_host.Get<IApplicationContext>(), http, _host.User);

            await service.GetByForAsset(_host.TenantId, false);

            // bool.ToString() writes false as "False", which is why the query ends in
            // isForAsset=False.
            Assert.EndsWith("/attachmentLabel/getByForAsset?isForAsset=False", ((RecordingHttpRepository)(object)http).LastUrl);
        }

        /// <summary>
        /// The check-in/out history shows the header and footer logos of the theme's default
        /// report template.
        /// </summary>
        [Fact]
        public async Task CheckInOutHistoryShowsTheDefaultTemplatesLogos()
        {
            await Seed.Basics(_host);
            var asset = await Seed.Asset(_host, "H-1");
            await _host.Repository<Theme>().Add(_host.TenantId, Theme.CreateDefault(_host.TenantId));
            var report = new RecordingReport();

            // Only the one seeded asset is asked for, so its history is the report's only content.
            await Create<AssetCheckInOutReport>(report).Generate(_host.TenantId, new AssetReportInputParameter { Ids = new[] { asset.Id } });

            var data = (AssetCheckInOutHistoryReportModel)report.Data;
            // Contains rather than Equal: the value must only include the logo file name, whatever
            // path or prefix surrounds it.
            Assert.Contains("REPORTHEADERLOGO.PNG", data.HeaderImage);
            Assert.Contains("REPORTFOOTERLOGO.PNG", data.FooterImage);
        }

        /// <summary>
        /// A critical load path report for a tenant that has only the combined report configured
        /// (none for its parts) is still produced.
        /// </summary>
        [Fact]
        public async Task CriticalLoadPathReportWithoutPartReportsIsProduced()
        {
            await Seed.Basics(_host);
            var template = await Seed.InspectionTemplate(_host);
            var asset = await Seed.Asset(_host, "CLP-1");
            await Seed.FinishedForm(_host, asset.Id, template.Id, FormStatus.Completed);
            // Only the combined criticalLoadPath custom report exists; no custom report is added
            // for its parts.
            await AddCustomReport("criticalLoadPath", "CLP");
            var report = new RecordingReport();

            // Default parameters, with no filters set.
            await Create<CriticalLoadPathReportDomainService>(report).Generate(_host.TenantId, new SafetyReportParameters());

            Assert.False(((CriticalLoadPathReportModel)report.Data).NoDataFound);
        }

        /// <summary>
        /// A power rotating hook adapters report over a form with no fields still gives its
        /// section, with the disassembly note as the only measurement.
        /// </summary>
        [Fact]
        public async Task PowerRotatingHookAdaptersReportOfAFormWithoutFieldsShowsTheDisassemblyNote()
        {
            await Seed.Basics(_host);
            // One section named Adapter with an empty field array, so the form has no measurements
            // of its own to report.
            var template = FormTemplate.CreateNew(_host.TenantId, new[] { new FormTemplateSection { Name = "Adapter", FormTemplateFields = new FormTemplateField[0] } },
                "formType::inspection", true, false, true, true, "Hook Adapter", new string[0], "Hook Adapter Report", null, false, false);
            await _host.Repository<FormTemplate>().Add(_host.TenantId, template);
            var asset = await Seed.Asset(_host, "PRHA-1");
            await Seed.FinishedForm(_host, asset.Id, template.Id, FormStatus.Pass);
            await AddCustomReport("powerRotatingHookAdapters", "PRHA");
            // The option name, tenant, section image and description give the report a section for
            // the adapters even without fields.
            await _host.Repository<ReportOption>().Add(_host.TenantId, new ReportOption
            {
                Name = "Power rotating hook adapters",
                ReportId = "powerRotatingHookAdapters",
                Options = new[] { new Options { OptionName = "power rotating hook adapters", TenantIds = new[] { _host.TenantId }, SectionImage = "hook.png", Description = "Hook adapter" } }
            });
            var report = new RecordingReport();

            await Create<PowerRotatingHookAdaptersReportDomainService>(report).Generate(_host.TenantId, new SafetyReportParameters());

            // Both Single calls require exactly one adapter entry and exactly one section in it.
            var section = ((CriticalLoadPathReportModel)report.Data).PowerRotatingHookAdapters.Single().CriticalLoadPathSection.Single();
            // With no fields, the disassembly note is the only measurement, so Single must find
            // it.
            Assert.Contains("Disassembly required.", section.CriticalLoadPathMeasurement.Single().FieldName);
        }

        /// <summary>
        /// The failed iron report shows a form's failure date in the user's time zone (an offset
        /// of 300 minutes is UTC-5).
        /// </summary>
        [Fact]
        public async Task FailedIronReportShowsTheFailureDateInTheUsersTimeZone()
        {
            await Seed.Basics(_host);
            var template = await Seed.InspectionTemplate(_host);
            var asset = await Seed.Asset(_host, "FI-1");
            await _host.Repository<Theme>().Add(_host.TenantId, Theme.CreateDefault(_host.TenantId));
            // The form's completion time is 14:30 UTC.
            await Seed.FinishedForm(_host, asset.Id, template.Id, FormStatus.Completed, new DateTime(2026, 3, 2, 14, 30, 0, DateTimeKind.Utc));
            var report = new RecordingReport();

            // An offset of 300 minutes is 5 hours, so 14:30 UTC is shown as 09:30.
            await Create<FailedIronReportDomainService>(report).Generate(_host.TenantId, new SafetyReportParameters { TimeZoneOffset = 300 });

            // EndsWith checks only the tail of the formatted date, which must end with the year
            // and then the shifted time 09:30:00 after two spaces.
            Assert.EndsWith("2026  09:30:00", ((FailedIronReportModel)report.Data).FailedIronReportModelForm.Single().DateFormFailed);
        }
    }
}
