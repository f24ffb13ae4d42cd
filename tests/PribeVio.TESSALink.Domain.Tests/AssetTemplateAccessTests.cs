/*
 * Checks that `IAssetTemplateDomainService` refuses or filters out asset templates of a rival
 * tenant and still serves the host tenant's own. It also checks that schedules follow a template
 * into a branch when the template is distributed or when a head office edits several templates at
 * once. `RivalTemplate` seeds the basics, registers the rival tenant and stores one rival template
 * with part number PN-1. `Template` builds templates that differ only in tenant, part number and
 * schedules.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.TESSALink.Model.AssetTemplates;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Tags;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    /// <summary>
    /// Another company's asset templates stay out of reach of the signed-in tenant.
    /// </summary>
    public class AssetTemplateAccessTests : IDisposable
    {
        /// <summary>
        /// The rival's tenant id, distinct from `_host.TenantId`, under which its tenant record and
        /// template are stored.
        /// </summary>
        private const string Rival = "tenant::rival";

        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        private IAssetTemplateDomainService Templates => _host.Service<IAssetTemplateDomainService>();

        /// <summary>
        /// Every template gets the same name and the model number "PV-2", which the model-number
        /// test searches for, so part number and tenant are what tell templates apart.
        /// </summary>
        private static AssetTemplate Template(string tenantId, string partNumber, params AssetTemplateSchedule[] schedules) =>
            AssetTemplate.CreateNew(tenantId, new Attachment[0], new AssetTemplateAttribute[0], new TagAssociation[0], "Plug valve", null, null, null, "PV-2", partNumber, false, schedules);

        /// <summary>
        /// Calls `SyncedBefore(Rival)` before anything is written for the rival. It then adds the
        /// tenant record and the template under the rival's own id.
        /// </summary>
        private async Task<AssetTemplate> RivalTemplate()
        {
            await Seed.Basics(_host);
            var other = Tenant.CreateNew("Rival Rentals");
            other.Id = Rival;
            await _host.SyncedBefore(Rival);
            await _host.Repository<Tenant>().Add(Rival, other);
            var template = Template(Rival, "PN-1");
            await _host.Repository<AssetTemplate>().Add(Rival, template);
            return template;
        }

        [Fact]
        public async Task AttachmentsCannotBeAppliedForAnotherTenant()
        {
            await RivalTemplate();
            var files = _host.Service<IFileDomainService>();
            var manual = await files.PublishFile(Rival, "manual.pdf", new byte[] { 1, 2, 3 });

            // Naming the rival tenant in `ApplyAttachments` must raise `TESSALinkException`.
            await Assert.ThrowsAsync<TESSALinkException>(() => Templates.ApplyAttachments(Rival, new[] { new Attachment { Name = "manual.pdf", InternalName = manual } }, new string[0]));

            // The refused call must leave the rival's published file in place.
            Assert.True(await files.Exists(Rival, manual));
        }

        [Fact]
        public async Task AnotherTenantsTemplateCannotBeUpdatedUnderMyTenant()
        {
            var foreign = await RivalTemplate();

            // The call uses the host's tenant with the rival template's id. Reading the template
            // back under the rival afterwards proves its part number stayed PN-1.
            await Assert.ThrowsAsync<TESSALinkException>(() => Templates.Update(_host.TenantId, foreign.Id, Template(_host.TenantId, "PN-9")));

            Assert.Equal("PN-1", (await _host.Repository<AssetTemplate>().FindById(Rival, foreign.Id)).PartNumber);
        }

        [Fact]
        public async Task SearchByExpressionFindsOnlyMyTemplates()
        {
            await RivalTemplate();
            // Carries the same part number as the rival's template, so the expression matches both
            // and only tenant scoping can narrow the result to one.
            var mine = Template(_host.TenantId, "PN-1");
            await _host.Repository<AssetTemplate>().Add(_host.TenantId, mine);

            var found = await Templates.Search(_host.TenantId, x => x.PartNumber == "PN-1", false);

            // `Assert.Single` fails if the rival's PN-1 template also comes back.
            Assert.Equal(mine.Id, ((AssetTemplate)Assert.Single(found)).Id);
        }

        /// <summary>
        /// A model number two templates share finds both; an unknown one finds none.
        /// </summary>
        [Fact]
        public async Task ModelNumberFindsEveryTemplateOfThatModel()
        {
            await Seed.Basics(_host);
            await _host.Repository<AssetTemplate>().Add(_host.TenantId, Template(_host.TenantId, "PN-1"));
            await _host.Repository<AssetTemplate>().Add(_host.TenantId, Template(_host.TenantId, "PN-2"));

            var found = await Templates.GetByModelNumber(_host.TenantId, "PV-2");

            Assert.Equal(new[] { "PN-1", "PN-2" }, found.Select(x => x.PartNumber).OrderBy(x => x));
            // An unknown model number yields an empty result rather than an exception.
            Assert.Empty(await Templates.GetByModelNumber(_host.TenantId, "PV-9"));
        }

        [Fact]
        public async Task AnotherTenantsTemplatesCannotBeProjected()
        {
            await RivalTemplate();

            // Projection naming the rival tenant is refused with `TESSALinkException`, as the
            // update and attachment calls are.
            await Assert.ThrowsAsync<TESSALinkException>(() => Templates.Project(Rival, x => x.PartNumber == "PN-1", false));
        }

        [Fact]
        public async Task DistributingATemplateTakesItsWorkflowTemplateToTheBranch()
        {
            const string branchId = "tenant::branch";
            await _host.SyncedBefore(null, _host.TenantId, branchId);
            // The head office is created with `branchId` in its branch list, and its id is set to
            // the host's tenant id before it is stored.
            var headOffice = Tenant.CreateNew(new[] { branchId }, Contact.CreateNew("Acme Rigs"), null, string.Empty, null, new TenantSettings(), string.Empty, false, new string[0], new string[0], new string[0]);
            headOffice.Id = _host.TenantId;
            await _host.Repository<Tenant>().Add(_host.TenantId, headOffice);
            var branch = Tenant.CreateNew("Acme Rigs North");
            branch.Id = branchId;
            await _host.Repository<Tenant>().Add(branchId, branch);
            var inspection = await Seed.InspectionTemplate(_host);
            // Both steps use the same inspection template. The branch copy is later found by the
            // name "Recertification", which the test expects this seeded workflow to carry.
            var workflow = await Seed.TwoStepWorkflow(_host, inspection, inspection);
            // The schedule points at the head office's workflow id.
            var template = Template(_host.TenantId, "PN-1", new AssetTemplateSchedule { TemplateId = workflow.Id, TenantId = _host.TenantId });
            await _host.Repository<AssetTemplate>().Add(_host.TenantId, template);

            await Templates.Distribute(_host.TenantId, new[] { branchId }, new[] { template.Id });

            var branchWorkflow = Assert.Single(await _host.Repository<WorkflowTemplate>().Find(branchId, x => x.Name == "Recertification"));
            var branchTemplate = Assert.Single(await _host.Repository<AssetTemplate>().Find(branchId, x => x.PartNumber == "PN-1"));
            // The branch's template must point at the branch's own copy of the workflow, not at
            // the head office's id.
            Assert.Equal(branchWorkflow.Id, Assert.Single(branchTemplate.Schedules).TemplateId);
        }

        /// <summary>
        /// A head office edits the schedules of a branch's template and of its own at once: the
        /// branch's template gets the schedule in the branch, its own keeps it in the head office.
        /// </summary>
        [Fact]
        public async Task EditedSchedulesOfTemplatesInTwoTenantsEachBelongToTheirTenant()
        {
            const string branchId = "tenant::branch";
            await Seed.Basics(_host);
            await _host.SyncedBefore(branchId);
            // The head office record is round-tripped through JSON so its "branches" list can be
            // replaced before it is written back.
            var head = Newtonsoft.Json.Linq.JObject.FromObject(await _host.Repository<Tenant>().FindById(null, _host.TenantId));
            head["branches"] = Newtonsoft.Json.Linq.JArray.FromObject(new[] { branchId });
            await _host.Repository<Tenant>().Update(_host.TenantId, _host.TenantId, head.ToObject<Tenant>());
            var branch = Tenant.CreateNew("Acme Rigs North");
            branch.Id = branchId;
            await _host.Repository<Tenant>().Add(branchId, branch);
            var inspection = await Seed.InspectionTemplate(_host);
            var branchTemplate = Template(branchId, "PN-1");
            await _host.Repository<AssetTemplate>().Add(branchId, branchTemplate);
            var ownTemplate = Template(_host.TenantId, "PN-2");
            await _host.Repository<AssetTemplate>().Add(_host.TenantId, ownTemplate);

            // One call edits both templates, one in the branch and one in the head office, with a
            // schedule that names the head office.
            await Templates.EditProperties(_host.TenantId, new BasicAssetTemplateProperties
            {
                Schedules = new[] { new AssetTemplateSchedule { TemplateId = inspection.Id, TenantId = _host.TenantId } }
            }, new[] { branchTemplate.Id, ownTemplate.Id });

            var branchSchedule = Assert.Single((await _host.Repository<AssetTemplate>().FindById(branchId, branchTemplate.Id)).Schedules);
            var ownSchedule = Assert.Single((await _host.Repository<AssetTemplate>().FindById(_host.TenantId, ownTemplate.Id)).Schedules);
            Assert.Equal(branchId, branchSchedule.TenantId);
            // The branch schedule must point at a template other than the head office's inspection
            // template, while the head office's own schedule keeps the original id.
            Assert.NotEqual(inspection.Id, branchSchedule.TemplateId);
            Assert.Equal(_host.TenantId, ownSchedule.TenantId);
            Assert.Equal(inspection.Id, ownSchedule.TemplateId);
        }
    }
}
