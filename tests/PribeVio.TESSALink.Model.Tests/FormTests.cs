/*
 * Checks how a form's unanswered fields are filled according to a status. NewVisualForm creates a
 * form from the first node of the template that WorkflowTests.LoadTemplate parses. That node has
 * the pass/fail drop-downs Body (required) and Seat and a required signature field, Inspector, all
 * in the Inspection section. Each test sets some values, calls FillIncompeteFields with a status,
 * then checks field values and the form's pass/fail and required-field summaries.
 */
using System.Linq;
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
            // Node 0 is the visual inspection node, the only node in that template whose form
            // template has sections and fields.
            var template = WorkflowTests.LoadTemplate().WorkflowTemplateNodes[0].FormTemplate;
            return Form.CreateNew("tenant::1", template, WorkflowTests.NewAsset());
        }

        [Fact]
        public void Failing_the_incomplete_fields_fills_only_empty_pass_fail_fields_with_the_fail_value()
        {
            var form = NewVisualForm();
            form.GetFieldBySectionNameAndFieldName("Inspection", "Seat").Value = "Pass";

            // Seat already holds Pass, so only Body is filled; Inspector is not a pass/fail field
            // and stays null.
            form.FillIncompeteFields(FormStatus.Fail);

            Assert.Equal("Fail", form.GetFieldByName("Body").Value);
            Assert.Equal("Pass", form.GetFieldByName("Seat").Value);
            Assert.Null(form.GetFieldByName("Inspector").Value);
            Assert.True(form.GetSectionBySectionName("Inspection").HasFailedField);
            Assert.False(form.IsAllPassFailFieldsPassed);
        }

        [Fact]
        public void A_pass_fail_field_with_only_a_pass_and_a_fail_value_counts_as_failed_when_failed()
        {
            var form = NewVisualForm();
            // Takes N/A out of Body's choices, and the Fail value must still be filled in when
            // only Pass and Fail are left.
            form.GetFieldByName("Body").DefaultValues = new[] { "Pass", "Fail" };
            form.GetFieldBySectionNameAndFieldName("Inspection", "Seat").Value = "Pass";

            form.FillIncompeteFields(FormStatus.Fail);

            Assert.Equal("Fail", form.GetFieldByName("Body").Value);
            Assert.True(form.GetSectionBySectionName("Inspection").HasFailedField);
            Assert.False(form.IsAllPassFailFieldsPassed);
        }

        [Fact]
        public void Passing_fills_the_pass_value_and_a_signature_is_needed_before_the_required_fields_count_as_filled()
        {
            var form = NewVisualForm();

            // Passing fills Body and Seat with Pass, but Inspector still has no signature, so the
            // required fields do not all count as filled.
            form.FillIncompeteFields(FormStatus.Pass);
            Assert.True(form.IsAllPassFailFieldsPassed);
            Assert.False(form.IsAllRequiredFieldsFilled);

            // Any other status leaves the fields alone.
            form.GetFieldByName("Body").Value = null;
            form.FillIncompeteFields(FormStatus.Completed);
            Assert.Null(form.GetFieldByName("Body").Value);

            // N/A keeps the pass/fail summary true, and the signature attachment is what the
            // required signature field needs to count as filled.
            form.GetFieldByName("Body").Value = "N/A";
            form.GetFieldByName("Inspector").Signature = new Attachment { InternalName = "signature.png", Name = "signature.png" };
            Assert.True(form.IsAllRequiredFieldsFilled);
            Assert.True(form.IsAllPassFailFieldsPassed);
        }
    }
}
