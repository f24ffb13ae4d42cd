/*
 * Drives the mobile app end to end for one asset whose two-step workflow has passed its first
 * step. OpenFormsList grants the user scopes and builds the asset, a two-node template, the
 * workflow and its two step forms. It installs fake form, workflow and template domain services
 * that answer from these objects, opens the asset's forms list and waits until the list has rows.
 * From that list one test opens the workflow's page, and the other runs the add-new flow and picks
 * the workflow again. The constructor starts the shared app before each test, and the xUnit
 * collection keeps these tests from running in parallel with others in it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Views;
using PribeVio.TESSALink.Mobile.Views.Shared;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using Xamarin.Forms;
using Xunit;

namespace PribeVio.TESSALink.Mobile.Tests
{
    /// <summary>
    /// An asset whose two-step workflow (started without a schedule) has passed step 1: its forms
    /// list, the workflow's page, and choosing the workflow again.
    /// </summary>
    [Collection(nameof(MobileApp))]
    public class WorkflowListTests
    {
        public WorkflowListTests() => MobileApp.Start();

        /// <summary>
        /// Builds a step form with one empty section, tied to the workflow and to a template node.
        /// Its id and template id both come from the node id, so node "pressure" gives
        /// "form::pressure" and "formTemplate::pressure".
        /// </summary>
        static Form StepForm(Asset asset, string workflowId, string name, string nodeId, FormStatus status)
        {
            var form = Form.CreateNew("tenant::t1", new FormAsset(asset), new[] { new FormSection { Name = "Checks", FormFields = new FormField[0] } }, status, "formTemplate::" + nodeId, null, "pat", name)
                .SetWorkflowId(workflowId).SetWorkflowNodeId(nodeId);
            form.Id = "form::" + nodeId;
            return form;
        }

        /// <summary>The asset's forms list, over a server that holds the workflow and its two forms.</summary>
        static async Task<(AssetFormListView Page, AssetFormListViewModel Screen, Form Pressure)> OpenFormsList()
        {
            ((TESSALink.ViewModels.CurrentUser)App.CurrentUser).Scopes = new[] { "browse:form", "create:form", "create:workflow" };
            var asset = Asset.CreateNew("tenant::t1").SetNumber("H-1005");
            asset.Id = "asset::h1005";
            // The visual node names pressure as its pass node, so a passed visual inspection leads
            // to the pressure test; the pressure node names no node after it.
            var nodes = new[]
            {
                new WorkflowTemplateNode { Id = "visual", WorkflowPassNodeId = "pressure" },
                new WorkflowTemplateNode { Id = "pressure" }
            };
            var template = WorkflowTemplate.CreateNew("tenant::t1", nodes, "Hose Recertification", new string[0], null);
            template.Id = "workflowTemplate::hose";
            var workflow = Workflow.CreateNew("tenant::t1", template, asset);
            workflow.Id = "workflow::1";
            var visual = StepForm(asset, workflow.Id, "Visual Inspection", "visual", FormStatus.Pass);
            // Only the passed step gets a completed date; the pressure form stays in progress, and
            // the tests expect it to be the workflow's current step.
            visual.CompletedDate = DateTime.UtcNow;
            var pressure = StepForm(asset, workflow.Id, "Pressure Test", "pressure", FormStatus.InProgress);
            // AddForm returns the workflow, so the calls chain and attach the forms in order:
            // visual first, pressure second.
            workflow.AddForm(visual).AddForm(pressure);
            var forms = new IForm[] { visual, pressure };

            // Search and GetByAssetId both return the two forms, GetById returns the form whose id
            // equals the call's second argument, and every other call returns null.
            MobileApp.Domain.Set(Fake<IFormDomainService>.Create((name, args) =>
                name == "GetByAssetId" || name == "Search" ? forms :
                name == "GetById" ? forms.First(x => ((Form)x).Id == (string)args[1]) : null).Service);
            // GetById and GetOrCreateInProgress both return this same workflow, so the add-new
            // flow in the second test gets this run back.
            MobileApp.Domain.Set(Fake<IWorkflowDomainService>.Create((name, args) =>
                name == "GetByAssetIds" ? new IWorkflow[] { workflow } : name == "GetById" || name == "GetOrCreateInProgress" ? workflow : null).Service);
            MobileApp.Domain.Set(Fake<IWorkflowTemplateDomainService>.Create((name, args) => name == "GetAll" ? new IWorkflowTemplate[] { template } : null).Service);
            MobileApp.Show(null);
            // Navigation is started on the main thread, as Xamarin.Forms page changes need.
            MobileApp.OnMain(() => App.BackgroundProcessingService.Navigate<AssetFormListView>(asset));
            var page = await MobileApp.Shows<AssetFormListView>();
            var screen = (AssetFormListViewModel)page.BindingContext;
            // Items load asynchronously; waiting for the first row keeps the tests from reading an
            // empty list.
            await Wait.Until(() => screen.Items?.Any() == true);
            return (page, screen, pressure);
        }

        [Fact]
        public async Task The_forms_list_shows_the_workflow_in_progress_once_and_its_page_lists_both_steps_in_template_order()
        {
            var (_, screen, pressure) = await OpenFormsList();

            // The two step forms show as one workflow row, and its form is the in-progress
            // pressure test, not the passed visual inspection.
            var row = Assert.Single(screen.Items).Item;
            Assert.True(row.IsWorkflowItem);
            Assert.Same(pressure, row.Form);
            Assert.Equal(1, screen.WorkflowCount);
            Assert.Equal(1, screen.InProgressCount);

            MobileApp.OnMain(() => screen.ViewDetailsCommand.Execute(row));
            var workflowPage = await MobileApp.Shows<AssetWorkflowDetailsView>();
            // The workflow page fills its items asynchronously; a count of two means both nodes
            // are shown.
            await Wait.Until(() => ((AssetWorkflowDetailsViewModel)workflowPage.BindingContext).Items?.Count == 2);
            var labels = MobileApp.Descendants(workflowPage.Content).OfType<Label>().Select(x => x.Text).ToList();
            // Only labels starting with "Step " are compared, so other text on the page doesn't
            // matter, and the null-conditional check skips labels with no text.
            Assert.Equal(new[] { "Step 1", "Step 2" }, labels.Where(x => x?.StartsWith("Step ") == true));
            // The step label comes directly before its form's name in the page's label order, so
            // "Pressure Test" must follow "Step 2" immediately.
            Assert.Equal(labels.IndexOf("Step 2") + 1, labels.IndexOf("Pressure Test"));
        }

        [Fact]
        public async Task Choosing_the_workflow_again_opens_its_current_step()
        {
            var (page, screen, pressure) = await OpenFormsList();
            // AddNewCommand opens the fill-form page, where the choice between a single form and a
            // workflow is made.
            MobileApp.OnMain(() => screen.AddNewCommand.Execute(null));
            var fill = await MobileApp.Shows<FillFormView>();
            var choose = (FillFormViewModel)fill.BindingContext;

            MobileApp.OnMain(() =>
            {
                // The flag, the choice of the only template and the confirm all run in one
                // main-thread call, as a user choosing a new workflow would.
                choose.IsNewWorkflow = true;
                choose.SelectedTemplate = choose.WorkflowTemplates.Single();
                choose.ConfirmCommand.Execute(null);
            });

            // Because the fake returns the existing run, confirming is expected to open its
            // current step, the pressure test, instead of a new first-step form.
            var details = await MobileApp.Shows<AssetFormDetailsView>();
            Assert.Equal(pressure.Id, ((AssetFormDetailsViewModel)details.BindingContext).Model.Id);
            // The forms list still holds a single row after the choice.
            Assert.Single(screen.Items);
        }
    }
}
