/*
 * Starts the seeded recertification workflow for one asset twice through the connected services,
 * then checks that it opens with its Visual Inspection form and that the second call returns the
 * same workflow.
 */
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Workflows;
using Xunit;

namespace TESSALink.Server.Tests
{
    /// <summary>
    /// The seeded workflows, started online from an asset's forms list as the app does
    /// (IWorkflowDomainService.GetOrCreateInProgress over the Web API).
    /// </summary>
    [Collection(BackendCollection.Name)]
    public class WorkflowSeedTests
    {
        private readonly Backend _backend;

        public WorkflowSeedTests(Backend backend)
        {
            _backend = backend;
        }

        [Fact]
        public async Task The_seeded_Annual_Recertification_starts_with_its_Visual_Inspection_and_is_continued_when_chosen_again()
        {
            SignInTests.Copy(await SignInTests.SignIn(_backend, "tech@tessalink.test", "Tech!2024"), _backend.User);
            var workflows = _backend.Connected<IWorkflowDomainService>();

            var workflow = (Workflow)await workflows.GetOrCreateInProgress(Backend.Tenant, "asset::hose-0006", "workflowTemplate::recert-0001", null);
            var again = (Workflow)await workflows.GetOrCreateInProgress(Backend.Tenant, "asset::hose-0006", "workflowTemplate::recert-0001", null);

            // Single() throws unless the workflow holds exactly one form, so a newly started
            // workflow must carry just its first form.
            var form = await _backend.Connected<IFormDomainService>().GetById(Backend.Tenant, workflow.Forms.Single().Id);
            Assert.Equal("Visual Inspection", form.Name);
            // Equal ids mean the second call continued the in-progress workflow instead of
            // creating another.
            Assert.Equal(workflow.Id, again.Id);
        }
    }
}
