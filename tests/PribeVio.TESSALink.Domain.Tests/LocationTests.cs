/*
 * Walks a child location through create, rename, search by name, lookups under its parent and
 * removal. The parent is the "location::yard" record seeded with the basics. Between steps, the
 * lists are read back from the service to check what was stored.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Locations;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    public class LocationTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        private ILocationDomainService Locations => _host.Service<ILocationDomainService>();

        /// <summary>
        /// The location list and detail screens: add a bay under the yard, rename it, look it up by
        /// name and under its parent, then delete it.
        /// </summary>
        [Fact]
        public async Task ChildLocationIsCreatedRenamedListedUnderItsParentAndRemoved()
        {
            await Seed.Basics(_host);

            // The parent is given by id only; the returned location comes back with its parent's
            // name and the tenant name filled in.
            var bay = (Location)await Locations.CreateNew(_host.TenantId, Location.CreateNew(_host.TenantId, "Bay 1", "location::yard"));
            Assert.Equal("Yard", bay.ParentLocation.Name);
            Assert.Equal("Acme Rigs", bay.TenantName);

            bay.Name = "Bay 2";
            await Locations.Update(_host.TenantId, bay.Id, bay);

            // The search uses the new name, so a match proves the rename was stored.
            var criteria = SearchCriteria<Location>.CreateNew();
            criteria.AddItem("name", SearchCriteriaOperation.Equal, "Bay 2");
            var found = (Location)Assert.Single(await Locations.Search(_host.TenantId, criteria, false));
            Assert.Equal(bay.Id, found.Id);
            Assert.Equal("location::yard", found.ParentLocationId);
            // GetChildLocationsById returns direct children only.
            var children = await Locations.GetChildLocationsById(_host.TenantId, "location::yard");
            Assert.Equal(new[] { "Bay 2" }, children.Select(x => x.Name));
            // GetAllChildren lists the parent itself first and then its descendants, so the
            // expected sequence is Yard then Bay 2.
            Assert.Equal(new[] { "Yard", "Bay 2" }, (await Locations.GetAllChildren(_host.TenantId, "location::yard")).Select(x => x.Name));

            await Locations.RemoveById(_host.TenantId, bay.Id);

            Assert.Empty(await Locations.GetChildLocationsById(_host.TenantId, "location::yard"));
            // After the removal only the seeded yard is left in the whole list.
            Assert.Equal(new[] { "Yard" }, (await Locations.GetAll(_host.TenantId)).Select(x => x.Name));
        }
    }
}
