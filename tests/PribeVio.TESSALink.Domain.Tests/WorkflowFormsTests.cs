/*
 * Checks workflows started without a schedule, using the domain services of a DomainHost that each
 * test creates and disposes. TwoAssetsWithAWorkflowEach seeds a two-step workflow template, starts
 * it on assets W-1 and W-2, and passes each asset's first form, so each asset ends with two forms
 * and the tenant with four. The tests then start the workflow again, search forms by workflow id,
 * and project forms by asset number against that state.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Workflows;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    /// <summary>
    /// A workflow started without a schedule on two assets: choosing it again continues it, its page
    /// lists only its own forms, and the forms list's filters narrow the forms found.
    /// </summary>
    public class WorkflowFormsTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so each test gets its own host
        /// and seeded data.
        /// </summary>
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        private IFormDomainService Forms => _host.Service<IFormDomainService>();

        private IWorkflowDomainService Workflows => _host.Service<IWorkflowDomainService>();

        /// <summary>
        /// Returns the two asset ids and the workflow template id; passing the single first form is
        /// what leads the workflow to add its second form.
        /// </summary>
        private async Task<(string First, string Second, string TemplateId)> TwoAssetsWithAWorkflowEach()
        {
            await Seed.Basics(_host);
            var workflowTemplate = await Seed.TwoStepWorkflow(_host, await Seed.InspectionTemplate(_host, "Visual Inspection"), await Seed.InspectionTemplate(_host, "Pressure Test"));
            var first = await Seed.Asset(_host, "W-1");
            var second = await Seed.Asset(_host, "W-2");
            foreach (var asset in new[] { first, second })
            {
                // A null schedule id starts the workflow unscheduled; it begins with exactly one
                // form, which Single relies on.
                var workflow = await Workflows.GetOrCreateInProgress(_host.TenantId, asset.Id, workflowTemplate.Id, null);
                var form = (Form)await Forms.GetById(_host.TenantId, workflow.Forms.Single().Id);
                // The result of SetStatus is handed to ChangeStatus as the form to save.
                await Forms.ChangeStatus(_host.TenantId, form.Id, form.SetStatus(FormStatus.Pass));
            }
            return (first.Id, second.Id, workflowTemplate.Id);
        }

        [Fact]
        public async Task Choosing_a_workflow_without_a_schedule_again_continues_the_one_in_progress()
        {
            var (first, _, templateId) = await TwoAssetsWithAWorkflowEach();

            var again = await Workflows.GetOrCreateInProgress(_host.TenantId, first, templateId, null);

            // Two forms, not one: the passed first form plus the second it started, so the call
            // continued the existing workflow instead of starting a new one.
            Assert.Equal(2, again.Forms.Length);
            Assert.Single(await Workflows.GetInProgressByAssetIds(_host.TenantId, first));
        }

        [Fact]
        public async Task A_workflow_page_finds_only_its_own_forms()
        {
            var (first, _, templateId) = await TwoAssetsWithAWorkflowEach();
            var workflow = (Workflow)(await Workflows.GetInProgressByAssetIds(_host.TenantId, first)).Single();

            // Filters only by workflow id; the other asset's workflow also has forms at n1 and n2,
            // so the asset check below is what tells the two apart.
            var forms = await Forms.Search(_host.TenantId, SearchCriteria<Form>.CreateNew(new[] { SearchCriteriaItem<Form>.CreateNew("workflowId", SearchCriteriaOperation.Equal, workflow.Id) }));

            Assert.Equal(new[] { "n1", "n2" }, forms.Select(x => x.WorkflowNodeId).OrderBy(x => x));
            Assert.All(forms, x => Assert.Equal(first, x.Asset.Id));
        }

        [Fact]
        public async Task The_forms_list_finds_the_forms_of_the_asset_number_asked_for()
        {
            var (_, second, _) = await TwoAssetsWithAWorkflowEach();

            var criteria = SearchCriteria<FormProjection>.CreateNew(new[] { SearchCriteriaItem<FormProjection>.CreateNew("asset.number", SearchCriteriaOperation.Equal, "W-2") });
            var found = await Forms.Project(_host.TenantId, criteria);

            Assert.Equal(2, found.Length);
            Assert.All(found, x => Assert.Equal(second, x.Asset.Id));
            // Empty criteria count every form in the tenant: two per asset.
            Assert.Equal(4, await Forms.SearchCount(_host.TenantId, SearchCriteria<FormProjection>.CreateNew()));
        }
    }
}
