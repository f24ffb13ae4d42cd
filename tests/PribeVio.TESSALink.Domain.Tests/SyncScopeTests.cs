using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Synchronization;
using Xunit;

namespace PribeVio.TESSALink.Domain.Tests
{
    public class SyncScopeTests : IDisposable
    {
        private readonly DomainHost _host = new DomainHost();

        public void Dispose() => _host.Dispose();

        private static IgniteDocument Document(string id, string type, string ownerId = null)
        {
            return new IgniteDocument { Id = id, Type = type, OwnerId = ownerId, MajorVersion = 1, MinorVersion = 0 };
        }

        /// <summary>
        /// The versions the domain gives documents decide what a device's pull keeps: users, tags
        /// and themes are metadata, which every device gets whatever owners it chose; an asset
        /// travels with its owner and only to devices that chose that owner.
        /// </summary>
        [Fact]
        public async Task UsersTagsAndThemesReachEveryOwnersDeviceAndAssetsOnlyTheirOwners()
        {
            var versions = await _host.Get<ISynchronizationDomainService>().GetCustomDocumentVersion(_host.TenantId,
                Document("user::u1", "user"), Document("tag::hose", "tag"), Document("theme::t1", "theme"), Document("asset::a1", "asset", "tenant::t1"));
            var change = Change.CreateNew(_host.TenantId, versions.ToList());
            var options = new SelectiveSynchronizationOptions { IncludeMetadataDocuments = true };
            options.TextFieldFilters.Add(new SelectiveSynchronizationParameter("ownerId", new System.Collections.Generic.List<object> { "tenant::customer" }));

            change.Filter(options);

            Assert.Equal(new[] { "tag::hose", "theme::t1", "user::u1" }, change.DocumentRevisions.Select(x => x.DocumentId).OrderBy(x => x));
        }
    }
}
