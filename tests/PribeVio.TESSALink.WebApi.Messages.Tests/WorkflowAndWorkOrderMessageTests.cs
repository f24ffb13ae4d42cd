/*
 * Sends workflows, work orders and hose strings through JSON as the HTTP domain services do and
 * checks what arrives on each side. Each test builds a model object and wraps it in an input
 * message to inspect the request JSON. For the answer, it wraps the object in an output message,
 * round-trips it through Wire and converts it back to a model. One test parses a hand-written
 * answer that lacks the customer and location objects.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite;
using PribeVio.Ignite.Messages;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.HoseStrings;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using PribeVio.TESSALink.Model.WorkOrders;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.WebApi.Messages.HoseStrings;
using PribeVio.TESSALink.WebApi.Messages.WorkOrders;
using PribeVio.TESSALink.WebApi.Messages.Workflows;
using Xunit;

namespace PribeVio.TESSALink.WebApi.Messages.Tests
{
    /// <summary>
    /// Workflows, work orders and hose strings as the online services send them to the Web API and
    /// read the answer back.
    /// </summary>
    public class WorkflowAndWorkOrderMessageTests
    {
        // A visual inspection; a fail leads to the repair form, a pass to the pressure test.
        private const string TemplateJson = @"{
            ""id"": ""workflowTemplate::iron"", ""tenantId"": ""tenant::1"", ""name"": ""Iron recertification"",
            ""workflowTemplateNodes"": [
              { ""id"": ""n1"", ""workflowPassNodeId"": ""n2"", ""workflowFailNodeId"": ""n3"",
                ""formTemplate"": { ""id"": ""formTemplate::visual"", ""name"": ""Visual"", ""isPassFail"": true } },
              { ""id"": ""n2"", ""formTemplate"": { ""id"": ""formTemplate::pressure"", ""name"": ""Pressure test"" } },
              { ""id"": ""n3"", ""formTemplate"": { ""id"": ""formTemplate::repair"", ""name"": ""Repair"" } } ] }";

        [Fact]
        public void A_workflow_sent_to_the_api_and_read_back_continues_at_the_node_it_reached()
        {
            // The asset's number "IR-100" is checked again after the round trip.
            var asset = Asset.CreateNew("tenant::1").SetNumber("IR-100").SetSerialNumber("SN-100");
            var workflow = Workflow.CreateNew("tenant::1", JsonConvert.DeserializeObject<WorkflowTemplate>(TemplateJson), asset);
            // A new workflow starts at n1, so NextFormTemplate here is the visual inspection form.
            var visual = Form.CreateNew("tenant::1", workflow.NextFormTemplate, asset).SetWorkflowNodeId("n1");
            // Failing the visual form sends the workflow along n1's fail edge to n3, the repair
            // form.
            visual.SetStatus(FormStatus.Fail);
            workflow.AddForm(visual);

            // The request carries the forms and the template the server needs to go on.
            var request = JObject.Parse(Wire.Send(Message<WorkflowInputMessage>.Create(workflow)));
            // The request must carry the tenant, the single filled form and all three template
            // nodes.
            Assert.Equal("tenant::1", (string)request["tenantId"]);
            Assert.Single(request["forms"]);
            Assert.Equal(3, request["workflowTemplate"]["workflowTemplateNodes"].Count());

            // The server stores it under its own id and answers with the stored workflow.
            workflow.Id = "workflow::1";
            var answer = Wire.Send(Message<WorkflowOutputMessage>.Create(workflow));
            // Output message, then JSON, then output message, then model: the path the client
            // takes when it reads the answer.
            var result = Wire.Receive<WorkflowOutputMessage>(answer).ToWorkflow();

            Assert.Equal("workflow::1", result.Id);
            Assert.Equal("tenant::1", result.TenantId);
            Assert.Equal("Iron recertification", result.Name);
            // One form done and more to come, so the workflow is still in progress.
            Assert.Equal(WorkflowStatus.InProgress, result.Status);
            Assert.Equal("IR-100", result.Asset.Number);
            Assert.Single(result.Forms);
            // The fail recorded on n1 must survive the trip, so the next form is repair rather
            // than the pressure test.
            Assert.Equal("formTemplate::repair", result.NextFormTemplate.Id);
            Assert.False(result.IsInTheLastForm(FormStatus.Fail));
        }

        [Fact]
        public void A_work_order_saved_over_the_api_comes_back_with_its_customer_and_location_names()
        {
            var startedOn = new DateTime(2024, 3, 7, 8, 0, 0, DateTimeKind.Utc);
            // The arguments run tenant, customer id, location id, number, level 2, UT scanner
            // serial, two start dates and band color, as the later checks confirm.
            var workOrder = WorkOrder.CreateNew("tenant::1", "tenant::acme", "location::yard", "WO-7", 2, "UT-1", startedOn, startedOn, "Blue");

            var request = JObject.Parse(Wire.Send(Message<WorkOrderInputMessage>.Create(workOrder)));
            Assert.Equal("tenant::acme", (string)request["customerId"]);
            Assert.Equal("WO-7", (string)request["number"]);

            // The server stores it and resolves the names of the customer and the location.
            workOrder.Id = "workOrder::7";
            // Stand in for the names the server resolves; the request itself carried only the ids.
            workOrder.Customer = IdNameValueObject.CreateNew("tenant::acme", "Acme Drilling");
            workOrder.Location = IdNameValueObject.CreateNew("location::yard", "Yard");
            var result = Wire.Receive<WorkOrderOutputMessage>(Wire.Send(Message<WorkOrderOutputMessage>.Create(workOrder))).ToWorkOrder();

            Assert.Equal("workOrder::7", result.Id);
            Assert.Equal("tenant::1", result.TenantId);
            Assert.Equal(("WO-7", 2, "UT-1", "Blue"), (result.Number, result.Level, result.UTScannerSerial, result.WorkOrderBandColor));
            // Compared in UTC so the check holds whatever DateTimeKind the value has when read
            // back.
            Assert.Equal(startedOn, result.StartedOn.Value.ToUniversalTime());
            Assert.Equal(("tenant::acme", "Acme Drilling"), (result.CustomerId, result.Customer.Name));
            Assert.Equal(("location::yard", "Yard"), (result.LocationId, result.Location.Name));
        }

        [Fact]
        public void A_stopped_hose_string_sent_to_the_api_carries_its_status_and_run_time()
        {
            // Started two hours ago and stopped one hour later, so the total run time is exactly
            // one hour.
            var started = DateTime.UtcNow.AddHours(-2);
            var hoseString = HoseString.CreateNew("tenant::1", "location::pad-3", new[] { "asset::hose-1" },
                new[] { new HoseStringOperation { StartTime = started, StopTime = started.AddHours(1) } });

            var request = JObject.Parse(Wire.Send(Message<HoseStringInputMessage>.Create(hoseString)));

            // The operation has a stop time, so the status goes out as "Stopped" and the duration
            // as "01:00:00".
            Assert.Equal("Stopped", (string)request["currentOperationStatus"]);
            Assert.Equal("01:00:00", (string)request["operationTotalTime"]);
        }

        [Fact]
        public void A_work_order_answer_without_names_keeps_its_customer_and_location_ids()
        {
            var answer = @"{ ""id"": ""workOrder::8"", ""tenantId"": ""tenant::1"", ""customerId"": ""tenant::acme"",
                             ""locationId"": ""location::yard"", ""number"": ""WO-8"", ""level"": 1, ""workOrderBandColor"": ""Red"" }";

            // The answer carries ids but no customer or location objects. The model must keep the
            // ids and leave the objects null.
            var result = Wire.Receive<WorkOrderOutputMessage>(answer).ToWorkOrder();

            Assert.Null(result.Customer);
            Assert.Null(result.Location);
            Assert.Equal("tenant::acme", result.CustomerId);
            Assert.Equal("location::yard", result.LocationId);
        }
    }
}
