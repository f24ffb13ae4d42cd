/*
 * Tests of the local database repository for Widget entities and of the synchronization repository
 * over the same files, with one database folder per TestUser under a GUID-named temp directory.
 * The static constructor sets ApplicationOptions.BaseWorkDirectory once, and the assembly
 * attribute runs tests one at a time, so that value and the folders are never shared by two
 * running tests. Seed fills tenant t1 with widgets A to D plus one t2 widget. Tests then query by
 * predicate, sorting, paging and union, remove and delete, and reopen from disk. Dispose deletes
 * each registered user's folder, then the work directory once empty.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using PribeVio.Ignite.Domain.Synchronization;
using PribeVio.Ignite.Search;
using PribeVio.Ignite.Security;
using PribeVio.Ignite.Sorting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PribeVio.Ignite.Repositories.CouchbaseLite.Tests
{
    /// <summary>
    /// A current user whose fields tests can set; tenant and provider id decide which database
    /// folder the repository opens.
    /// </summary>
    public class TestUser : ICurrentUser
    {
        /// <summary>
        /// A new GUID per instance gives each user, and so each test, a database folder of its own.
        /// </summary>
        public string AuthenticationProviderId { get; set; } = "auth0|" + Guid.NewGuid().ToString("N");

        public string AccessToken { get; set; }

        public string Email { get; set; } = "tester@example.com";

        public bool IsGovUser { get; set; }

        public bool IsAdmin { get; set; }

        public string Name { get; set; } = "Tester";

        public string[] Scopes { get; set; } = new string[0];

        public string TenantId { get; set; } = "tenant::t1";

        /// <summary>
        /// Exact, case-sensitive match against Scopes, which is empty by default, so false unless a
        /// test sets scopes.
        /// </summary>
        public bool HasScope(string scope) => Scopes.Contains(scope);
    }

    /// <summary>
    /// The local database repository over the Couchbase Lite stand-in, as the app builds it.
    /// </summary>
    public class CouchbaseLiteRepositoryTests : IDisposable
    {
        /// <summary>
        /// Static, so every test in the class shares one work directory, chosen once per run.
        /// </summary>
        private static readonly string WorkDirectory = Path.Combine(Path.GetTempPath(), "cbl-repository-tests-" + Guid.NewGuid().ToString("N"));

        private readonly TestUser _user = new TestUser();
        private readonly List<TestUser> _users = new List<TestUser>();

        static CouchbaseLiteRepositoryTests()
        {
            // The static BaseWorkDirectory is set before any instance exists.
            ApplicationOptions.BaseWorkDirectory = WorkDirectory;
        }

        public CouchbaseLiteRepositoryTests()
        {
            // The default user is registered so Dispose deletes its folder; tests that make more
            // users add them too.
            _users.Add(_user);
        }

        public void Dispose()
        {
            // Each registered user's database folder is deleted recursively if it was created.
            foreach (var user in _users)
            {
                var folder = DatabaseFolder(user);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }

            // The work directory is removed only once nothing is left in it, so other tests'
            // folders still there keep it.
            if (Directory.Exists(WorkDirectory) && !Directory.EnumerateFileSystemEntries(WorkDirectory).Any())
            {
                Directory.Delete(WorkDirectory);
            }
        }

        private static string DatabaseFolder(TestUser user)
        {
            // Strips the two prefixes and joins tenant and provider id: tenant "tenant::t1" with
            // provider id "auth0|abc" gives t1_abc.cblite2 under WorkDirectory.
            return Path.Combine(WorkDirectory, user.TenantId.Replace("tenant::", "") + "_" + user.AuthenticationProviderId.Replace("auth0|", "") + ".cblite2");
        }

        private static IOptions<CouchbaseLiteOptions> CouchbaseOptions()
        {
            // Each call builds options with the same encrypted key, so a repository reopening an
            // existing folder, as in the restart test, uses the key it was written with.
            return Options.Create(new CouchbaseLiteOptions { EncryptionKey = EncryptionHelper.EncryptString("local-database-key"), IsEncryptionEnabled = true });
        }

        private static CouchbaseLiteRepository<Widget> NewRepository(TestUser user, DatabaseService databaseService = null)
        {
            // Without a DatabaseService each repository gets its own; tests that pair a repository
            // with the synchronization repository pass one instance to both.
            return new CouchbaseLiteRepository<Widget>(Options.Create(new ApplicationOptions()), databaseService ?? new DatabaseService(),
                new MemoryCache(new Microsoft.Extensions.Caching.Memory.MemoryCacheOptions()), user, CouchbaseOptions(),
                NullLogger<CouchbaseLiteRepository<Widget, Widget>>.Instance);
        }

        private static Widget NewWidget(string name, int? order, WidgetStatus status, string[] tags, string parentId, DateTime? dueDate, WidgetOwner owner, params WidgetOwner[] holders)
        {
            // holders is the params array: no trailing owners gives an empty array, while a single
            // null argument, as Gamma's seed passes, makes Holders null.
            return new Widget { Name = name, Order = order, Status = status, Tags = tags, ParentId = parentId, DueDate = dueDate, Owner = owner, Holders = holders };
        }

        private static WidgetOwner Owner(string id, string name) => new WidgetOwner { Id = id, Name = name };

        /// <summary>
        /// A: Alpha, B: "beta " (retired), C: Gamma (no order, no dates), D: alphabet; and an
        /// "Alpha" of another tenant that tenant t1 never sees.
        /// </summary>
        private static async Task<Dictionary<string, Widget>> Seed(CouchbaseLiteRepository<Widget> repository)
        {
            // Values are picked so predicates tell rows apart: B's name is lowercase with a
            // trailing space, C lacks order, date, owner and holders, and D's lowercase name
            // shares A's prefix only when case is ignored.
            var widgets = new Dictionary<string, Widget>
            {
                ["A"] = NewWidget("Alpha", 3, WidgetStatus.InService, new[] { "red", "blue" }, null, new DateTime(2030, 1, 1, 0, 0, 0, DateTimeKind.Utc), Owner("o1", "Olga"), Owner("h1", "Hank")),
                ["B"] = NewWidget("beta ", 1, WidgetStatus.Retired, new[] { "blue" }, "p0", new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc), Owner("o2", "Otto")),
                ["C"] = NewWidget("Gamma", null, WidgetStatus.InService, new string[0], "p1", null, null, null),
                ["D"] = NewWidget("alphabet", 2, WidgetStatus.InService, new[] { "green" }, "p2", new DateTime(2025, 6, 1, 0, 0, 0, DateTimeKind.Utc), Owner("o1", "Olga"), Owner("h2", "Hilda"), Owner("h1", "Hank")),
            };

            foreach (var widget in widgets.Values)
            {
                // Added under "t1"; the read-back test shows the stored tenant becomes
                // "tenant::t1".
                await repository.Add("t1", widget);
            }

            // The t2 widget matches A on name, order, owner and holder, so a t1 query that crossed
            // tenants would return an extra row.
            await repository.Add("t2", NewWidget("Alpha", 3, WidgetStatus.InService, new[] { "red" }, null, null, Owner("o1", "Olga"), Owner("h1", "Hank")));

            return widgets;
        }

        [Fact]
        public async Task AddedEntityIsReadBackById()
        {
            var repository = NewRepository(_user);
            var widget = NewWidget("Alpha", 3, WidgetStatus.Retired, new[] { "red", "blue" }, null, new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc), Owner("o1", "Olga"), Owner("h1", "Hank"));

            await repository.Add("t1", widget);
            var found = await repository.FindById("t1", widget.Id);

            // Add assigns the id, with the widget:: prefix, on the entity passed in.
            Assert.StartsWith("widget::", widget.Id);
            Assert.Equal(widget.Id, found.Id);
            Assert.Equal("widget", found.Type);
            Assert.Equal("tenant::t1", found.TenantId);
            Assert.Equal("Alpha", found.Name);
            Assert.Equal(3, found.Order);
            Assert.Equal(WidgetStatus.Retired, found.Status);
            Assert.Equal(new[] { "red", "blue" }, found.Tags);
            Assert.Null(found.ParentId);
            // The read value is converted with ToUniversalTime before comparing, so a date read
            // back in local time still matches.
            Assert.Equal(new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc), found.DueDate.Value.ToUniversalTime());
            Assert.Equal("Olga", found.Owner.Name);
            Assert.Equal("h1", Assert.Single(found.Holders).Id);
            // The same id under another tenant is not found.
            Assert.Null(await repository.FindById("t2", widget.Id));
        }

        /// <summary>
        /// Each case carries a label for the failure message, a predicate and the seed keys it
        /// should match, listed in ascending order.
        /// </summary>
        public static IEnumerable<object[]> Predicates()
        {
            string name = "Gamma";
            string[] parentIds = { "p1", "p2", "zz" };
            var probe = new Widget { Name = "Alpha" };
            var status = WidgetStatus.InService;
            string tag = "green";
            string fragment = "amm";
            string prefix = "Al";
            string suffix = "bet";
            var cutoff = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            string holderId = "h1";
            var widget = Expression.Parameter(typeof(Widget), "widget");

            yield return Case("captured value", x => x.Name == name, "C");
            // Only A has no parent id.
            yield return Case("is null", x => x.ParentId == null, "A");
            yield return Case("is not null", x => x.ParentId != null, "B", "C", "D");
            // zz matches nothing, so C (p1) and D (p2) come back.
            yield return Case("captured array contains", x => parentIds.Contains(x.ParentId), "C", "D");
            yield return Case("member of a captured object", x => x.Name == probe.Name, "A");
            // Built by hand so the captured object appears as a Constant node rather than a
            // closure field, a second tree shape for the comparison above.
            yield return Case("property of a captured constant", Expression.Lambda<Func<Widget, bool>>(Expression.Equal(Expression.Property(widget, nameof(Widget.Name)), Expression.Property(Expression.Constant(probe), nameof(Widget.Name))), widget), "A");
            yield return Case("enum literal", x => x.Status == WidgetStatus.Retired, "B");
            // InService holds for A, C and D; only B is retired.
            yield return Case("captured enum", x => x.Status == status, "A", "C", "D");
            yield return Case("array property contains literal", x => x.Tags.Contains("blue"), "A", "B");
            yield return Case("array property contains captured value", x => x.Tags.Contains(tag), "D");
            // Case-sensitive: D's lowercase alphabet does not match.
            yield return Case("starts with (case-sensitive)", x => x.Name.StartsWith("Al"), "A");
            yield return Case("string contains captured value", x => x.Name.Contains(fragment), "C");
            yield return Case("starts with captured value", x => x.Name.StartsWith(prefix), "A");
            // alphabet ends with bet; B's "beta " does not.
            yield return Case("ends with captured value", x => x.Name.EndsWith(suffix), "D");
            // A (3) and D (2) fall in the range; B's 1 does not, and C's missing order matches
            // neither bound.
            yield return Case("numeric range", x => x.Order > 1 && x.Order <= 3, "A", "D");
            // B (2020) and D (2025) are before the 2026 cutoff; C, without a date, is not
            // returned.
            yield return Case("date before captured date", x => x.DueDate < cutoff, "B", "D");
            // C has no owner and is simply not returned.
            yield return Case("nested property", x => x.Owner.Name == "Olga", "A", "D");
            // Only A and D hold h1; B's holders are empty and C's are null.
            yield return Case("any element property", x => x.Holders.Any(y => y.Id == holderId), "A", "D");
            yield return Case("any element equals literal", x => x.Tags.Any(y => y == "red"), "A");
            // D is expected, so the comparison is by contents, where in-memory C# would compare
            // array references.
            yield return Case("array equals inline array", x => x.Tags == new[] { "green" }, "D");
            // B's "beta " lowercased and trimmed becomes "beta".
            yield return Case("lower and trim", x => x.Name.ToLower().Trim() == "beta", "B");
            // The or gives A and B; B is retired, so only A remains.
            yield return Case("or inside and", x => (x.ParentId == null || x.Order == 1) && x.Status == WidgetStatus.InService, "A");
            // Contains with "ALPHA" is expected to match Alpha and alphabet, so the match ignores
            // case.
            yield return Case("search criteria contains", new SearchCriteriaExpressionBuilder<Widget>().AddSearchCriteriaItem("name", SearchCriteriaOperation.Contains, "ALPHA").Build(), "A", "D");
            // The lowercase text "retired" is expected to match the Retired enum value.
            yield return Case("search criteria enum", new SearchCriteriaExpressionBuilder<Widget>().AddSearchCriteriaItem("status", SearchCriteriaOperation.Equal, "retired").Build(), "B");
        }

        private static object[] Case(string form, Expression<Func<Widget, bool>> predicate, params string[] expected)
        {
            // Packed as an object array, the row shape MemberData passes to the theory's three
            // parameters.
            return new object[] { form, predicate, expected };
        }

        [Theory]
        [MemberData(nameof(Predicates))]
        public async Task FindReturnsTheRowsThePredicateMeans(string form, Expression<Func<Widget, bool>> predicate, string[] expected)
        {
            var repository = NewRepository(_user);
            var widgets = await Seed(repository);

            // Find is scoped to t1, so the t2 widget must not appear.
            var found = await repository.Find("t1", predicate);

            // Found rows are mapped back to seed keys; a row without a key, such as the t2 widget,
            // drops out here and is caught only by the length check below.
            var names = widgets.Where(w => found.Any(f => f.Id == w.Value.Id)).Select(w => w.Key).OrderBy(k => k).ToArray();
            Assert.True(expected.SequenceEqual(names), $"{form}: expected {string.Join(",", expected)}, got {string.Join(",", names)}");
            Assert.Equal(expected.Length, found.Length);
        }

        [Fact]
        public async Task CountAndExistsFollowThePredicate()
        {
            var repository = NewRepository(_user);
            await Seed(repository);

            // x != null holds for every row, so these are plain counts per tenant: four in t1, one
            // in t2.
            Assert.Equal(4, await repository.Count("t1", x => x != null));
            Assert.Equal(1, await repository.Count("t2", x => x != null));
            Assert.True(await repository.Exists("t1", x => x.Name == "Gamma"));
            Assert.False(await repository.Exists("t2", x => x.Name == "Gamma"));
        }

        [Fact]
        public async Task FindOrdersBeforeItPages()
        {
            var repository = NewRepository(_user);
            var widgets = await Seed(repository);
            string Key(Widget w) => widgets.Single(p => p.Value.Id == w.Id).Key;

            var byOrder = SortingCriteria<Widget>.CreateNew();
            byOrder.AddSortingCriteriaItem(SortingType.OrderByAscending, x => x.Order);
            // (2, 2) returns the second page of two.
            var secondPage = await repository.Find("t1", null, byOrder, 2, 2);

            var byName = SortingCriteria<Widget>.CreateNew();
            byName.AddSortingCriteriaItem(SortingType.OrderByDescending, x => x.Name.ToLower().Trim());
            // Descending by lowercased, trimmed name ranks gamma, beta, alphabet, alpha; (3, 1)
            // returns the first three, which fits page size then 1-based page number.
            var firstPage = await repository.Find("t1", null, byName, 3, 1);

            // Ascending puts the widget without an order first: C, B, D, A.
            Assert.Equal(new[] { "D", "A" }, secondPage.Select(Key));
            Assert.Equal(new[] { "C", "B", "D" }, firstPage.Select(Key));
        }

        [Fact]
        public async Task FindByIdsOrdersBeforeItPages()
        {
            var repository = NewRepository(_user);
            var widgets = await Seed(repository);

            // Ids of all four are requested and ordered by Order, then the second page of two is
            // taken.
            var secondPage = await repository.FindByIds("t1", widgets.Values.Select(w => w.Id).ToArray(), x => x.Order, 2, 2);

            // All four in order: C, B, D, A.
            Assert.Equal(new[] { "D", "A" }, secondPage.Select(w => widgets.Single(p => p.Value.Id == w.Id).Key));
        }

        [Fact]
        public async Task UnionPagesTheCombinedRowsOnce()
        {
            var repository = NewRepository(_user);
            var widgets = await Seed(repository);
            var byOrder = SortingCriteria<Widget>.CreateNew();
            byOrder.AddSortingCriteriaItem(SortingType.OrderByAscending, x => x.Order);

            // InService gives A, C and D, blue gives A and B; A appears only once in the union
            // before paging.
            var secondPage = await repository.Union("t1", byOrder, 2, 2,
                DomainEntityQuery<Widget>.CreateNew(x => x.Status == WidgetStatus.InService, byOrder),
                DomainEntityQuery<Widget>.CreateNew(x => x.Tags.Contains("blue"), byOrder));

            // All four in order: C, B, D, A.
            Assert.Equal(new[] { "D", "A" }, secondPage.Select(w => widgets.Single(p => p.Value.Id == w.Id).Key));
        }

        [Fact]
        public async Task UnionCountCountsEachEntityOnce()
        {
            var repository = NewRepository(_user);
            await Seed(repository);

            // Order 1 is B, blue is A and B, Gamma is C; counted once each that makes three.
            int count = await repository.UnionCount("t1",
                DomainEntityQuery<Widget>.CreateNew(x => x.Order == 1),
                DomainEntityQuery<Widget>.CreateNew(x => x.Tags.Contains("blue")),
                DomainEntityQuery<Widget>.CreateNew(x => x.Name == "Gamma"));

            Assert.Equal(3, count);
        }

        [Fact]
        public async Task UnionQuerySkipsItsFirstRowsWithoutATake()
        {
            var repository = NewRepository(_user);
            await Seed(repository);
            // Skips t1 rows with no Take and keeps only id and name; with four rows Skip(3) leaves
            // one and Skip(4) none, whatever the order, so the union has one row.
            IQueryable<Widget> Skipped(int count) => repository.GetQueryableObject("t1").Skip(count).Select(x => new Widget { Id = x.Id, Name = x.Name });

            var found = await repository.Union("t1", null, null, null, DomainEntityQuery<Widget>.CreateNew(Skipped(3)), DomainEntityQuery<Widget>.CreateNew(Skipped(4)));

            Assert.Single(found);
        }

        [Fact]
        public async Task UnionQueryJoinsASourceWithoutConditionsOfItsOwn()
        {
            var repository = NewRepository(_user);
            var widgets = await Seed(repository);
            await repository.Add("t1", NewWidget("child", 4, WidgetStatus.InService, new string[0], widgets["A"].Id, null, null));
            // Joins t1 widgets on ParentId to widget ids from an empty queryable source; only the
            // child's parent id is a widget id, since p0 to p2 are not.
            var joined = repository.GetQueryableObject("t1").Join(repository.GetEmptyQueryableObject(null), x => x.ParentId, repository.GetQueryableId<Widget, string>(), repository.BuildJoinExpression<Widget, Widget>());

            // The same join is given twice and still yields the child once.
            var found = await repository.Union("t1", null, null, null, DomainEntityQuery<Widget>.CreateNew(joined), DomainEntityQuery<Widget>.CreateNew(joined));

            Assert.Equal("child", Assert.Single(found).Name);
        }

        [Fact]
        public async Task DataOnDiskIsReadBackByADatabaseOpenedAfresh()
        {
            var repository = NewRepository(_user);
            var widgets = await Seed(repository);
            // B is removed before copying, so the reopened database must reflect the removal too.
            await repository.Remove("t1", widgets["B"].Id, nameof(DataOnDiskIsReadBackByADatabaseOpenedAfresh));

            // Another process start: the files of the database, opened under a name this process
            // has not opened yet.
            var restarted = new TestUser { TenantId = _user.TenantId };
            // The new user keeps the tenant but has a new provider id, naming a folder this
            // process has not opened; it is registered for cleanup.
            _users.Add(restarted);
            // Only the top-level files of the database folder are copied.
            CopyDirectory(DatabaseFolder(_user), DatabaseFolder(restarted));
            var reopened = NewRepository(restarted);

            var found = await reopened.FindById("t1", widgets["D"].Id);
            Assert.Equal("alphabet", found.Name);
            // Holders keep their stored order: D was seeded with h2 then h1.
            Assert.Equal(new[] { "h2", "h1" }, found.Holders.Select(h => h.Id));
            Assert.Null(await reopened.FindById("t1", widgets["B"].Id));
            // A, C and D remain after B's removal.
            Assert.Equal(3, await reopened.Count("t1", x => x != null));
        }

        [Fact]
        public async Task RemoveHidesDeleteErasesAndDeleteDatabaseDropsAll()
        {
            var databaseService = new DatabaseService();
            // The repository and the synchronization repository share one DatabaseService, which
            // the cross-checks below depend on.
            var repository = NewRepository(_user, databaseService);
            var synchronization = new CouchbaseLiteSynchronizationRepository(CouchbaseOptions(), _user, databaseService);
            var widgets = await Seed(repository);

            await repository.Remove("t1", widgets["A"].Id, nameof(RemoveHidesDeleteErasesAndDeleteDatabaseDropsAll));
            // Remove only hides: FindById misses A while the synchronization repository still
            // holds it, flagged isDeleted.
            Assert.Null(await repository.FindById("t1", widgets["A"].Id));
            Assert.True(await synchronization.Exists("t1", widgets["A"].Id));
            Assert.True((bool)((IDictionary<string, object>)await synchronization.Get("t1", widgets["A"].Id))["isDeleted"]);

            // Delete erases the document outright, so it no longer exists for synchronization
            // either.
            await repository.Delete("t1", widgets["C"].Id);
            Assert.False(await synchronization.Exists("t1", widgets["C"].Id));
            // Only B and D remain visible; ids are sorted on both sides since Find's order is not
            // fixed.
            Assert.Equal(new[] { "B", "D" }.Select(k => widgets[k].Id).OrderBy(i => i), (await repository.Find("t1", null)).Select(w => w.Id).OrderBy(i => i));

            // DeleteDatabase takes tenant and provider id and removes the whole folder; a
            // repository built afterwards finds nothing.
            repository.DeleteDatabase(_user.TenantId, _user.AuthenticationProviderId);
            Assert.False(Directory.Exists(DatabaseFolder(_user)));
            Assert.Empty(await NewRepository(_user).Find("t1", null));
        }

        [Fact]
        public async Task PublishedServerDocumentsAreFoundByTheRepository()
        {
            var databaseService = new DatabaseService();
            var synchronization = new CouchbaseLiteSynchronizationRepository(CouchbaseOptions(), _user, databaseService);
            var repository = NewRepository(_user, databaseService);
            ExpandoObject Contents(string json) => JsonConvert.DeserializeObject<ExpandoObject>(json);

            // Raw documents with camelCase fields are written in one batch.
            await synchronization.Publish("t1", new[]
            {
                new IdContentsEntry("widget::s1", Contents("{\"type\":\"widget\",\"isDeleted\":false,\"tenantId\":\"tenant::t1\",\"name\":\"Synced\",\"order\":7,\"tags\":[\"x\"],\"owner\":{\"id\":\"o9\",\"name\":\"Nina\"}}")),
                new IdContentsEntry("widget::s2", Contents("{\"type\":\"widget\",\"isDeleted\":false,\"tenantId\":\"tenant::t1\",\"name\":\"Gone\"}"))
            });
            // Republishing s2 with only isDeleted true removes it: unlike Remove, Exists is false
            // afterwards.
            await synchronization.Publish("t1", new[] { new IdContentsEntry("widget::s2", Contents("{\"isDeleted\":true}")) });

            // Tags and order are queried on published fields; s2 has no tags, so only s1 matches.
            var found = Assert.Single(await repository.Find("t1", x => x.Tags.Contains("x") && x.Order >= 7));
            Assert.Equal("widget::s1", found.Id);
            Assert.Equal("Nina", found.Owner.Name);
            Assert.False(await synchronization.Exists("t1", "widget::s2"));
        }

        [Fact]
        public async Task PublishedExpandoWithValueObjectsIsFoundByTheRepository()
        {
            var databaseService = new DatabaseService();
            var synchronization = new CouchbaseLiteSynchronizationRepository(CouchbaseOptions(), _user, databaseService);
            dynamic contents = JsonConvert.DeserializeObject<ExpandoObject>("{\"type\":\"widget\",\"isDeleted\":false,\"tenantId\":\"tenant::t1\",\"name\":\"Synced\"}");
            // Owner and holders are set as WidgetOwner objects, not nested dictionaries, before
            // the expando is published.
            contents.owner = Owner("o9", "Nina");
            contents.holders = new[] { Owner("h9", "Hugo") };

            // The single-document Publish overload; the repository must read the value objects
            // back as nested entities.
            await synchronization.Publish("t1", "widget::s1", (ExpandoObject)contents);

            var found = await NewRepository(_user, databaseService).FindById("t1", "widget::s1");
            Assert.Equal("Nina", found.Owner.Name);
            Assert.Equal("Hugo", Assert.Single(found.Holders).Name);
        }

        [Fact]
        public async Task SynchronizationGetSkipsIdsWithoutAStoredDocument()
        {
            var synchronization = new CouchbaseLiteSynchronizationRepository(CouchbaseOptions(), _user, new DatabaseService());
            await synchronization.Publish("t1", new[]
            {
                new IdContentsEntry("widget::s1", JsonConvert.DeserializeObject<ExpandoObject>("{\"type\":\"widget\",\"isDeleted\":false,\"tenantId\":\"tenant::t1\",\"name\":\"Synced\"}"))
            });

            // Get of one missing id gives null; the params overload returns only ids that have a
            // stored document.
            Assert.Null(await synchronization.Get("t1", "widget::missing"));
            var found = Assert.Single(await synchronization.Get("t1", "widget::missing", "widget::s1"));
            Assert.Equal("widget::s1", found.Id);
        }

        /// <summary>
        /// Copies only the files directly in source; subfolders are not copied, and File.Copy
        /// throws if a target file already exists, so target should be a new folder.
        /// </summary>
        private static void CopyDirectory(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
        }
    }
}
