/*
 * Checks that cloning form and workflow templates and looking up a category's siblings stay within
 * the calling tenant. Each test seeds records for the host's tenant and, where tenants are
 * crossed, for a second tenant, writing them through `Seed` or straight into repositories. It then
 * calls the domain services and checks either the returned names or a thrown `TESSALinkException`.
 * The second tenant is passed to `SyncedBefore` before any of its records are added.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Categories;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    public class FormTemplateAndCategoryAccessTests : IDisposable
    {
        /// <summary>
        /// Owner of the records that the host's tenant must not reach through clone or category
        /// lookups.
        /// </summary>
        private const string OtherTenantId = "tenant::t2";

        /// <summary>
        /// xUnit builds a new class instance per test, so every test gets a fresh host, and
        /// `Dispose` releases it afterwards.
        /// </summary>
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        private IFormTemplateDomainService FormTemplates => _host.Service<IFormTemplateDomainService>();

        private ICategoryDomainService Categories => _host.Service<ICategoryDomainService>();

        private async Task<Category> AddCategory(string tenantId, string name, string parentCategoryId)
        {
            // A null `tenantId` is how the tests create the shared "Equipment" category that both
            // tenants' categories hang under.
            var category = Category.CreateNew(tenantId, null, name, parentCategoryId, new string[0]);
            await _host.Repository<Category>().Add(tenantId, category);
            return category;
        }

        [Fact]
        public async Task CloneCopiesOwnTemplateButRefusesAnotherTenantsTemplates()
        {
            await Seed.Basics(_host);
            await _host.SyncedBefore(OtherTenantId);
            var own = await Seed.InspectionTemplate(_host);
            // The other tenant's template is built from the host's own template. A refusal to
            // clone it therefore comes from who holds it, not from its content.
            var others = FormTemplate.CreateNew(OtherTenantId, own).SetName("Their Inspection");
            await _host.Repository<FormTemplate>().Add(OtherTenantId, others);

            Assert.Equal("Own Copy", (await FormTemplates.Clone(_host.TenantId, own.Id, "Own Copy")).Name);
            // The same clone call that worked for the host's own id at the line above throws when
            // given the other tenant's template id.
            await Assert.ThrowsAsync<TESSALinkException>(() => FormTemplates.Clone(_host.TenantId, others.Id, "Their Copy"));

            // `Seed.TwoStepWorkflow` stores a workflow under the host's tenant. That workflow is
            // then used to build one held by the other tenant, which the workflow service must
            // also refuse to clone.
            var theirWorkflow = WorkflowTemplate.CreateNew(OtherTenantId, await Seed.TwoStepWorkflow(_host, own, own)).SetName("Their Recertification");
            await _host.Repository<WorkflowTemplate>().Add(OtherTenantId, theirWorkflow);
            await Assert.ThrowsAsync<TESSALinkException>(() => _host.Service<IWorkflowTemplateDomainService>().Clone(_host.TenantId, theirWorkflow.Id, "Their Copy"));
        }

        /// <summary>
        /// A template without a form type is still listed, and can be cloned.
        /// </summary>
        [Fact]
        public async Task TemplateWithoutAFormTypeIsListedAndCanBeCloned()
        {
            await Seed.Basics(_host);
            var typed = await Seed.InspectionTemplate(_host);
            // The form type is cleared after copying, so this template differs from the seeded one
            // only in its name and its missing form type.
            var untyped = FormTemplate.CreateNew(_host.TenantId, typed).SetName("Walkaround").SetFormTypeId(null);
            await _host.Repository<FormTemplate>().Add(_host.TenantId, untyped);

            Assert.Equal(new[] { "Visual Inspection", "Walkaround" }, (await FormTemplates.GetAll(_host.TenantId)).Select(x => x.Name));
            Assert.Equal("Walkaround Copy", (await FormTemplates.Clone(_host.TenantId, untyped.Id, "Walkaround Copy")).Name);
        }

        [Fact]
        public async Task SiblingsUnderAGlobalCategoryAreOnlyTheTenantsOwn()
        {
            await Seed.Tenant(_host);
            await _host.SyncedBefore(OtherTenantId);
            var equipment = await AddCategory(null, "Equipment", null);
            var hoses = await AddCategory(_host.TenantId, "Hoses", equipment.Id);
            await AddCategory(OtherTenantId, "Pumps", equipment.Id);

            // Returns the categories that share `hoses`' parent. "Pumps" has the same global
            // parent but belongs to the other tenant, so it must not appear.
            var siblings = await Categories.GetParentCategoriesById(_host.TenantId, hoses.Id);

            Assert.Equal(new[] { "Hoses" }, siblings.Select(x => x.Name));
        }

        [Fact]
        public async Task TenantlessSiblingsAreThoseOfTheCategorysTenantAndAnotherTenantsCategoryIsRefused()
        {
            await Seed.Tenant(_host);
            await _host.SyncedBefore(OtherTenantId);
            var equipment = await AddCategory(null, "Equipment", null);
            var hoses = await AddCategory(_host.TenantId, "Hoses", equipment.Id);
            var pumps = await AddCategory(OtherTenantId, "Pumps", equipment.Id);

            // This overload takes no tenant id and finds the siblings of the category's own
            // tenant.
            Assert.Equal(new[] { "Hoses" }, (await Categories.GetParentCategoriesById(hoses.Id)).Select(x => x.Name));
            // `pumps` is held by the other tenant, so the tenantless lookup throws instead of
            // returning its siblings.
            await Assert.ThrowsAsync<TESSALinkException>(() => Categories.GetParentCategoriesById(pumps.Id));
        }

        [Fact]
        public async Task CategoryThatDoesNotExistIsNotFound()
        {
            await Seed.Tenant(_host);

            // A missing category comes back as null rather than as an exception.
            Assert.Null(await Categories.GetById(_host.TenantId, "category::missing"));
        }
    }
}
