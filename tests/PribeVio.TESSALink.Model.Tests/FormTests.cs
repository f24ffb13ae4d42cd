using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Forms;
using Xunit;

namespace PribeVio.TESSALink.Model.Tests
{
    /// <summary>
    /// A form filled in from its template, as the form screens and the mass fill do it.
    /// </summary>
    public class FormTests
    {
        private static Form NewVisualForm()
        {
            var template = WorkflowTests.LoadTemplate().WorkflowTemplateNodes[0].FormTemplate;
            return Form.CreateNew("tenant::1", template, WorkflowTests.NewAsset());
        }

        [Fact]
        public void A_form_started_from_a_template_carries_its_rules_empty_fields_and_a_copy_of_the_asset()
        {
            var form = NewVisualForm();

            Assert.Equal(FormStatus.InProgress, form.Status);
            Assert.Equal("formTemplate::visual", form.FormTemplateId);
            Assert.Equal("formType::1", form.FormTypeId);
            Assert.True(form.IsPassFail);
            Assert.Equal("IR-100", form.Asset.Number);
            Assert.Equal(new[] { "Body", "Seat", "Inspector" }, form.FormSections.Single().FormFields.Select(n => n.Name));
            Assert.All(form.FormSections.Single().FormFields, n => Assert.Null(n.Value));
            Assert.False(form.IsAllRequiredFieldsFilled);

            var json = JObject.Parse(JsonConvert.SerializeObject(form));
            Assert.Equal("In Progress", (string)json["status"]);
            Assert.Equal("IR-100", (string)json["asset"]["number"]);
            Assert.Equal("Body", (string)json["formSections"][0]["formFields"][0]["name"]);
        }

        [Fact]
        public void Failing_the_incomplete_fields_fills_only_empty_pass_fail_fields_with_the_fail_value()
        {
            var form = NewVisualForm();
            form.GetFieldBySectionNameAndFieldName("Inspection", "Seat").Value = "Pass";

            form.FillIncompeteFields(FormStatus.Fail);

            Assert.Equal("Fail", form.GetFieldByName("Body").Value);
            Assert.Equal("Pass", form.GetFieldByName("Seat").Value);
            Assert.Null(form.GetFieldByName("Inspector").Value);
            Assert.True(form.GetSectionBySectionName("Inspection").HasFailedField);
            Assert.False(form.IsAllPassFailFieldsPassed);
        }

        [Fact]
        public void Passing_fills_the_pass_value_and_a_signature_is_needed_before_the_required_fields_count_as_filled()
        {
            var form = NewVisualForm();

            form.FillIncompeteFields(FormStatus.Pass);
            Assert.True(form.IsAllPassFailFieldsPassed);
            Assert.False(form.IsAllRequiredFieldsFilled);

            // Any other status leaves the fields alone.
            form.GetFieldByName("Body").Value = null;
            form.FillIncompeteFields(FormStatus.Completed);
            Assert.Null(form.GetFieldByName("Body").Value);

            form.GetFieldByName("Body").Value = "N/A";
            form.GetFieldByName("Inspector").Signature = new Attachment { InternalName = "signature.png", Name = "signature.png" };
            Assert.True(form.IsAllRequiredFieldsFilled);
            Assert.True(form.IsAllPassFailFieldsPassed);
        }

        [Fact]
        public void A_form_copied_to_another_tenant_keeps_its_answers_but_not_its_id()
        {
            var form = NewVisualForm().SetOrder("WO-7").SetCustPO("PO-1");
            form.Id = "form::1";
            form.FillIncompeteFields(FormStatus.Pass);

            var copy = Form.CreateNew("tenant::2", form);

            Assert.Null(copy.Id);
            Assert.Equal("tenant::2", copy.TenantId);
            Assert.Equal("WO-7", copy.Order);
            Assert.Equal("PO-1", copy.CustPO);
            Assert.Equal("Pass", copy.GetFieldByName("Body").Value);
        }
    }
}
