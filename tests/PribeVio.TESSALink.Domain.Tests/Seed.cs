/*
 * Static helpers that write the starting records of the tests straight into the host's
 * repositories. Call order matters: `Tenant` (or `Basics`, which calls it) must run before
 * `Asset`, because `Asset` reads the tenant back to set it as creator. `InspectionTemplate` refers
 * to "formType::inspection", which `Basics` adds. `FinishedForm` is the one helper that goes
 * through a domain service rather than a repository, and `TwoStepWorkflow` embeds converted copies
 * of the templates it is given.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.FormTypes;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;
using PribeVio.TESSALink.Model.WorkflowTemplates;

namespace PribeVio.TESSALink.Domain.Tests
{
    /// <summary>
    /// Records the tests start from, written straight to the local database as a sync would.
    /// </summary>
    public static class Seed
    {
        /// <summary>
        /// The new tenant's id is replaced by the host's tenant id, so every other seeded record
        /// and every service call with `host.TenantId` refers to it.
        /// </summary>
        public static async Task<Tenant> Tenant(DomainHost host, string name = "Acme Rigs")
        {
            await host.SyncedBefore(null, host.TenantId);
            // Inside this class the bare name `Tenant` would resolve to this method, so the type
            // is written with its namespace. `Asset` below does the same for `Asset`.
            var tenant = Model.Tenants.Tenant.CreateNew(name);
            tenant.Id = host.TenantId;
            await host.Repository<Tenant>().Add(host.TenantId, tenant);
            return tenant;
        }

        /// <summary>
        /// A pass/fail inspection template: "Condition" answers Pass / Fail / N/A.
        /// </summary>
        public static async Task<FormTemplate> InspectionTemplate(DomainHost host, string name = "Visual Inspection")
        {
            // One section, with a pass/fail drop-down "Condition" that offers Pass, Fail and N/A,
            // plus a free-text "Notes" field.
            var sections = new[]
            {
                new FormTemplateSection
                {
                    Name = "Inspection",
                    FormTemplateFields = new[]
                    {
                        new FormTemplateField { Id = "condition", Name = "Condition", IsPassFail = true, DefaultValues = new[] { "Pass", "Fail", "N/A" }, Type = FormFieldType.DropDown },
                        new FormTemplateField { Id = "notes", Name = "Notes", Type = FormFieldType.Text }
                    }
                }
            };
            // The form type id must match the one `Basics` stores. The report name is derived from
            // the template name, e.g. "Visual Inspection Report".
            var template = FormTemplate.CreateNew(host.TenantId, sections, "formType::inspection", true, false, true, true, name, new string[0], name + " Report", null, false, false);
            await host.Repository<FormTemplate>().Add(host.TenantId, template);
            return template;
        }

        /// <summary>
        /// The tenant, a yard and a form type, which every asset and template below refers to.
        /// </summary>
        public static async Task Basics(DomainHost host)
        {
            await Tenant(host);
            var yard = Location.CreateNew(host.TenantId, "Yard");
            // The id is fixed so that assets, tasks and work orders in the tests can refer to the
            // literal "location::yard".
            yard.Id = "location::yard";
            await host.Repository<Location>().Add(host.TenantId, yard);
            var formType = FormType.CreateNew(host.TenantId, "Inspection", "Periodic inspection", null);
            formType.Id = "formType::inspection";
            await host.Repository<FormType>().Add(host.TenantId, formType);
        }

        /// <summary>
        /// The asset's form of the template, started and then saved with the status (and, when
        /// given, the completion date) as the form screen saves it.
        /// </summary>
        public static async Task<Form> FinishedForm(DomainHost host, string assetId, string templateId, FormStatus status, DateTime? completedDate = null)
        {
            var forms = host.Service<IFormDomainService>();
            // The in-progress form for the asset and template is fetched or started through the
            // service, so the form is set up as the service sets it up.
            var form = (Form)await forms.GetOrCreateInProgress(host.TenantId, assetId, templateId, null);
            form.SetStatus(status);
            // The completed date is set only when one is given. Otherwise the form is saved with
            // whatever date it already has.
            if (completedDate != null)
            {
                form.SetCompletedDate(completedDate);
            }

            // The status change is saved through `ChangeStatus` rather than a repository write, so
            // the service's status handling runs.
            await forms.ChangeStatus(host.TenantId, form.Id, form);
            return form;
        }

        public static async Task<Asset> Asset(DomainHost host, string number, params AssetSchedule[] schedules)
        {
            // The tenant is read back with a null tenant argument. It must already exist, so
            // `Tenant` or `Basics` has to run first.
            var tenant = await host.Repository<Tenant>().FindById(null, host.TenantId);
            // The serial number is "SN-" plus the number, e.g. "SN-IRON-1" for "IRON-1". Owner and
            // location are always the host's tenant and the yard.
            var asset = Model.Assets.Asset.CreateNew(host.TenantId).SetNumber(number).SetSerialNumber("SN-" + number)
                .SetOwnerId(host.TenantId).SetCreator(tenant).SetLocationId("location::yard").SetSchedules(schedules);
            await host.Repository<Asset>().Add(host.TenantId, asset);
            return asset;
        }

        /// <summary>
        /// Two steps: the first form's pass leads to the second, its fail ends the workflow.
        /// </summary>
        public static async Task<WorkflowTemplate> TwoStepWorkflow(DomainHost host, FormTemplate first, FormTemplate second)
        {
            // From n1, a pass or a completion leads to n2 and a fail leads nowhere. n2 has no next
            // nodes, so the workflow ends after it.
            var nodes = new[]
            {
                new WorkflowTemplateNode { Id = "n1", FormTemplate = Basic(first), WorkflowPassNodeId = "n2", WorkflowFailNodeId = null, WorfklowCompletedNodeId = "n2" },
                new WorkflowTemplateNode { Id = "n2", FormTemplate = Basic(second) }
            };
            var template = WorkflowTemplate.CreateNew(host.TenantId, nodes, "Recertification", new string[0], null);
            await host.Repository<WorkflowTemplate>().Add(host.TenantId, template);
            return template;
        }

        /// <summary>
        /// Converts a full template to the embedded `BasicFormTemplate` by a JSON round trip.
        /// Properties whose names match carry over and the rest are dropped. The settings let
        /// Json.NET use a non-public parameterless constructor.
        /// </summary>
        private static BasicFormTemplate Basic(FormTemplate template)
        {
            var settings = new JsonSerializerSettings { ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor };
            return JsonConvert.DeserializeObject<BasicFormTemplate>(JsonConvert.SerializeObject(template), settings);
        }
    }
}
