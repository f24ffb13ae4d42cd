using System;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.ReportOptions;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    public class CertificateReportOptionTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        /// <summary>
        /// The certificate (completed ops form details) shows a form's photo only where its report
        /// option names that option for the tenant: one element of the options must match both.
        /// </summary>
        [Fact]
        public async Task A_report_option_is_visible_only_for_its_option_and_the_tenants_it_lists()
        {
            // The tenant and the option name have to match the same element of Options. A tenant
            // listed under a different option does not count.
            await _host.Repository<ReportOption>().Add(_host.TenantId, new ReportOption
            {
                Name = "Completed ops forms details",
                ReportId = "completedOpsFormsDetails",
                Options = new[]
                {
                    new Options { OptionName = "ShowFormAttchmentImage", TenantIds = new[] { "tenant::t1" } },
                    new Options { OptionName = "ShowSignature", TenantIds = new[] { "tenant::t2" } }
                }
            });
            var options = _host.Service<IReportOptionsDomainService>();

            Assert.True(await options.CheckReportOptionVisible("completedOpsFormsDetails", "ShowFormAttchmentImage", "tenant::t1"));
            // "tenant::t2" is listed only under ShowSignature, so it doesn't see the image option.
            Assert.False(await options.CheckReportOptionVisible("completedOpsFormsDetails", "ShowFormAttchmentImage", "tenant::t2"));
            Assert.False(await options.CheckReportOptionVisible("completedOpsFormsDetails", "ShowSignature", "tenant::t1"));
            // The same option name under a different report id is not visible.
            Assert.False(await options.CheckReportOptionVisible("ironCertification", "ShowFormAttchmentImage", "tenant::t1"));
        }
    }
}
