using System;
using System.Linq;
using Newtonsoft.Json;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.Model.Workflows;
using Xunit;

namespace PribeVio.TESSALink.Model.Tests
{
    /// <summary>
    /// A workflow run on an asset, node by node, as the form and workflow services drive it.
    /// </summary>
    public class WorkflowTests
    {
        // A visual inspection; a pass leads to the pressure test, a fail to the repair form.
        internal const string TemplateJson = @"{
            ""id"": ""workflowTemplate::iron"", ""tenantId"": ""tenant::1"", ""name"": ""Iron recertification"",
            ""workflowTemplateNodes"": [
              { ""id"": ""n1"", ""workflowPassNodeId"": ""n2"", ""workflowFailNodeId"": ""n3"",
                ""formTemplate"": { ""id"": ""formTemplate::visual"", ""name"": ""Visual"", ""isPassFail"": true, ""formTypeId"": ""formType::1"",
                  ""formTemplateSections"": [ { ""name"": ""Inspection"", ""formTemplateFields"": [
                    { ""name"": ""Body"", ""isPassFail"": true, ""isRequired"": true, ""type"": ""DropDown"", ""defaultValues"": [ ""Pass"", ""Fail"", ""N/A"" ] },
                    { ""name"": ""Seat"", ""isPassFail"": true, ""type"": ""DropDown"", ""defaultValues"": [ ""Pass"", ""Fail"", ""N/A"" ] },
                    { ""name"": ""Inspector"", ""isRequired"": true, ""type"": ""Signature"" } ] } ] } },
              { ""id"": ""n2"", ""formTemplate"": { ""id"": ""formTemplate::pressure"", ""name"": ""Pressure test"" } },
              { ""id"": ""n3"", ""formTemplate"": { ""id"": ""formTemplate::repair"", ""name"": ""Repair"" } } ] }";

        internal static WorkflowTemplate LoadTemplate() => JsonConvert.DeserializeObject<WorkflowTemplate>(TemplateJson);

        internal static Asset NewAsset(string tenantId = "tenant::1")
        {
            return Asset.CreateNew(tenantId).SetNumber("IR-100").SetSerialNumber("SN-100").SetDescription("2in plug valve");
        }

        [Fact]
        public void A_failed_first_form_leads_to_the_fail_node_and_the_run_ends_with_its_last_form()
        {
            var asset = NewAsset();
            var workflow = Workflow.CreateNew("tenant::1", LoadTemplate(), asset);

            Assert.Equal(WorkflowStatus.InProgress, workflow.Status);
            Assert.Equal("Iron recertification", workflow.Name);
            Assert.Equal(asset.Id, workflow.Asset.Id);
            Assert.Equal("formTemplate::visual", workflow.NextFormTemplate.Id);

            // The first form is started on the first node; while it is open it stays the next form.
            var visual = Form.CreateNew("tenant::1", workflow.NextFormTemplate, asset).SetWorkflowNodeId("n1");
            workflow.AddForm(visual);
            Assert.Equal("formTemplate::visual", workflow.NextFormTemplate.Id);
            Assert.False(workflow.IsInTheLastForm(FormStatus.Fail));

            // The inspector fails it: the repair node follows.
            visual.SetStatus(FormStatus.Fail).SetCompletedDate(DateTime.UtcNow);
            workflow.SetForms(new[] { WorkflowForm.CreateNew(visual) });
            Assert.Equal("formTemplate::repair", workflow.NextFormTemplate.Id);

            // The repair node names no node after it, so its form is the last one.
            var repair = Form.CreateNew("tenant::1", workflow.NextFormTemplate, asset).SetWorkflowNodeId("n3");
            workflow.AddForm(repair);
            Assert.True(workflow.IsInTheLastForm(FormStatus.Completed));

            repair.SetStatus(FormStatus.Completed);
            workflow.SetForms(workflow.Forms.Take(1).Append(WorkflowForm.CreateNew(repair)).ToArray()).SetStatus(repair.Status);

            Assert.Null(workflow.NextFormTemplate);
            Assert.Equal(WorkflowStatus.Completed, workflow.Status);
        }
    }
}
