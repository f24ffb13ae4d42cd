/*
 * Drives a scheduled two-step workflow on asset W-1 through its forms and checks the workflow, its
 * forms and the asset's schedule after each status change. Arrange seeds two inspection templates
 * joined into a workflow template and an asset whose schedule "s9" points at that template. Close
 * reloads a form by id, sets its status and saves it through ChangeStatus, which is what moves the
 * workflow on. Each test starts the workflow for schedule "s9" and then closes its forms in order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Workflows;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    public class WorkflowTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        private IFormDomainService Forms => _host.Service<IFormDomainService>();

        private IWorkflowDomainService Workflows => _host.Service<IWorkflowDomainService>();

        private async Task<(Asset asset, string workflowTemplateId)> Arrange()
        {
            await Seed.Basics(_host);
            var inspection = await Seed.InspectionTemplate(_host, "Visual Inspection");
            var pressureTest = await Seed.InspectionTemplate(_host, "Pressure Test");
            var workflowTemplate = await Seed.TwoStepWorkflow(_host, inspection, pressureTest);
            // The schedule's TemplateId is the workflow template's, and its id "s9" is the one
            // passed when the workflow is started.
            var asset = await Seed.Asset(_host, "W-1", new AssetSchedule { Id = "s9", TemplateId = workflowTemplate.Id, TenantId = _host.TenantId });
            return (asset, workflowTemplate.Id);
        }

        private async Task<IForm> Close(string formId, FormStatus status)
        {
            var form = (Form)await Forms.GetById(_host.TenantId, formId);
            form.SetStatus(status);
            return await Forms.ChangeStatus(_host.TenantId, form.Id, form);
        }

        [Fact]
        public async Task PassingTheFirstFormStartsTheSecondAndClosingTheSecondEndsTheWorkflow()
        {
            var (asset, templateId) = await Arrange();

            var workflow = await Workflows.GetOrCreateInProgress(_host.TenantId, asset.Id, templateId, "s9");
            var first = Assert.Single(workflow.Forms);
            Assert.Equal(FormStatus.InProgress, first.Status);

            await Close(first.Id, FormStatus.Pass);

            // After Pass the workflow stays in progress and has gained the second step's form, at
            // node n2, built from the Pressure Test template and linked back to this workflow.
            workflow = await Workflows.GetById(_host.TenantId, ((Workflow)workflow).Id);
            Assert.Equal(WorkflowStatus.InProgress, workflow.Status);
            Assert.Equal(2, workflow.Forms.Length);
            Assert.Equal(FormStatus.Pass, workflow.Forms[0].Status);
            Assert.Equal("n2", workflow.Forms[1].WorkflowNodeId);
            var second = (Form)await Forms.GetById(_host.TenantId, workflow.Forms[1].Id);
            Assert.Equal("Pressure Test", second.Name);
            Assert.Equal(((Workflow)workflow).Id, second.WorkflowId);

            // Completed on the last form ends the workflow without adding a form, and the result
            // is recorded on the asset's schedule together with a completion date.
            await Close(second.Id, FormStatus.Completed);

            workflow = await Workflows.GetById(_host.TenantId, ((Workflow)workflow).Id);
            Assert.Equal(WorkflowStatus.Completed, workflow.Status);
            Assert.Equal(2, workflow.Forms.Length);
            var schedule = (await _host.Repository<Asset>().FindById(_host.TenantId, asset.Id)).Schedules.Single();
            Assert.Equal(FormStatus.Completed, schedule.LastCompletionStatus);
            Assert.NotNull(schedule.LastCompletedDate);
        }

        [Fact]
        public async Task FailingTheFirstFormEndsTheWorkflowAsFailedWithoutANextForm()
        {
            var (asset, templateId) = await Arrange();
            var workflow = await Workflows.GetOrCreateInProgress(_host.TenantId, asset.Id, templateId, "s9");

            // Fail on the first step ends the workflow at once: no second form exists anywhere in
            // the tenant, as the repository count shows.
            await Close(workflow.Forms.Single().Id, FormStatus.Fail);

            workflow = await Workflows.GetById(_host.TenantId, ((Workflow)workflow).Id);
            Assert.Equal(WorkflowStatus.Fail, workflow.Status);
            Assert.Single(workflow.Forms);
            Assert.Single(await _host.Repository<Form>().GetAll(_host.TenantId));
        }
    }
}
