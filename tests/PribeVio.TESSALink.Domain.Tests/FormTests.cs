/*
 * Exercises the form domain service against a fresh host for each test, with basics seeded first.
 * The tests cover starting or reusing an in-progress form for an asset's schedule and closing it
 * as a pass. They check that the asset and its schedule record that completion, that a status
 * outside the allowed set is refused, and that a mass fail fills every asset's form and can scrap
 * the assets. Stored results are checked through the host's repositories rather than the service's
 * returned objects.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    public class FormTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for each [Fact], so every test gets its own host and
        /// no stored data carries over between tests.
        /// </summary>
        private readonly DomainHost _host = new DomainHost();

        /// <summary>
        /// xUnit calls Dispose after each test, releasing the host that was built for it.
        /// </summary>
        public void Dispose() => _host.Dispose();

        private IFormDomainService Forms => _host.Service<IFormDomainService>();

        [Fact]
        public async Task InspectionIsStartedOnceThenPassedAndTheAssetScheduleRecordsIt()
        {
            await Seed.Basics(_host);
            var template = await Seed.InspectionTemplate(_host);
            var asset = await Seed.Asset(_host, "A-100", new AssetSchedule { Id = "s1", TemplateId = template.Id, TenantId = _host.TenantId });

            // Cast to the concrete Form so that GetFieldByName and SetStatus can be called on it
            // later.
            var started = (Form)await Forms.GetOrCreateInProgress(_host.TenantId, asset.Id, template.Id, "s1");
            // The same tenant, asset, template and schedule id "s1" must give back the form
            // already in progress rather than a second one, which the id comparison below checks.
            var again = await Forms.GetOrCreateInProgress(_host.TenantId, asset.Id, template.Id, "s1");

            Assert.Equal(started.Id, again.Id);
            Assert.Equal(FormStatus.InProgress, started.Status);
            Assert.Equal("A-100", started.Asset.Number);

            // The pass/fail field is answered and the status set on the local form, then the whole
            // form is handed to ChangeStatus with its id.
            started.GetFieldByName("Condition").Value = "Pass";
            started.SetStatus(FormStatus.Pass);
            // The returned form, not the local copy, is checked for the completion date and the
            // performer.
            var passed = await Forms.ChangeStatus(_host.TenantId, started.Id, started);

            Assert.Equal(FormStatus.Pass, passed.Status);
            Assert.NotNull(passed.CompletedDate);
            Assert.Equal("Ivy Inspector", passed.PerformedBy);
            var storedAsset = await _host.Repository<Asset>().FindById(_host.TenantId, asset.Id);
            Assert.Equal(FormStatus.Pass, storedAsset.LastCompletionStatus);
            // Both dates are compared in UTC with one second of tolerance, so a small difference
            // in precision between the returned and stored dates does not fail the test.
            Assert.Equal(passed.CompletedDate.Value.ToUniversalTime(), storedAsset.Schedules.Single().LastCompletedDate.Value.ToUniversalTime(), TimeSpan.FromSeconds(1));
            Assert.Equal(FormStatus.Pass, storedAsset.Schedules.Single().LastCompletionStatus);

            // A closed form is not taken up again: a new one is started.
            var next = await Forms.GetOrCreateInProgress(_host.TenantId, asset.Id, template.Id, "s1");
            Assert.NotEqual(started.Id, next.Id);
        }

        [Fact]
        public async Task StatusOtherThanCompletedPassOrFailIsRefused()
        {
            await Seed.Basics(_host);
            var template = await Seed.InspectionTemplate(_host);
            var asset = await Seed.Asset(_host, "A-101");
            // A null schedule id starts a form for the asset that is tied to no schedule.
            var form = (Form)await Forms.GetOrCreateInProgress(_host.TenantId, asset.Id, template.Id, null);

            // Blackout is neither completed, pass nor fail, so ChangeStatus must reject it.
            form.SetStatus(FormStatus.Blackout);

            await Assert.ThrowsAsync<TESSALinkException>(() => Forms.ChangeStatus(_host.TenantId, form.Id, form));
            // Reading the form back by id shows that the refused change also left the stored
            // status at InProgress.
            Assert.Equal(FormStatus.InProgress, (await Forms.GetById(_host.TenantId, form.Id)).Status);
        }

        [Fact]
        public async Task MassFillFailsEveryAssetsFormAndScrapsTheAssetsWhenAsked()
        {
            await Seed.Basics(_host);
            var template = await Seed.InspectionTemplate(_host);
            var first = await Seed.Asset(_host, "A-200");
            var second = await Seed.Asset(_host, "A-201");
            // The form built from the template carries the answers that the mass action copies
            // onto each asset's form.
            var filled = (Form)await Forms.CreateFromTemplate(_host.TenantId, template.Id);
            filled.GetFieldByName("Notes").Value = "Cracked weld";

            // Fail status for two asset ids, with the filled form's answers and a true flag; the
            // scrapped status checked below is the effect of that flag.
            await Forms.FillForms(_host.TenantId, FormStatus.Fail, new[] { first.Id, second.Id }, filled, true);

            foreach (var asset in new[] { first, second })
            {
                // GetCompletedWork must return exactly one closed form per asset.
                var work = await Forms.GetCompletedWork(_host.TenantId, asset.Id);
                var form = Assert.Single(work);
                Assert.Equal(FormStatus.Fail, form.Status);
                Assert.Equal("Cracked weld", ((Form)form).GetFieldByName("Notes").Value?.ToString());
                // The unanswered pass/fail field takes the fail answer.
                Assert.Equal("Fail", ((Form)form).GetFieldByName("Condition").Value?.ToString());
                Assert.Equal(AssetStatusType.Scrapped, (await _host.Repository<Asset>().FindById(_host.TenantId, asset.Id)).CurrentStatus);
            }

            // The template form of the mass action itself is never stored.
            Assert.Equal(2, (await _host.Repository<Form>().GetAll(_host.TenantId)).Length);
        }
    }
}
