/*
 * Runs the folder-backed repository and FileDomainService against a fresh temporary directory. The
 * constructor points the static BaseWorkDirectory at that directory and hands the repository to a
 * TestUnitOfWork that the service reads from. Dispose puts the old setting back and deletes the
 * directory. The tests follow a file from the _new subfolder to the main folder and then to the
 * deleted list, check the on-disk path for each tenant, and check that a name climbing out of the
 * tenant folder is refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Instrumentation.AzureApplicationInsights;
using PribeVio.Ignite.Repositories.FileSystemStorage;
using Xunit;
using File = PribeVio.Ignite.Domain.Files.File;

namespace PribeVio.Ignite.Framework.Tests
{
    /// <summary>
    /// The folder store under a temporary BaseWorkDirectory; the tests share that static setting,
    /// so they run one at a time.
    /// </summary>
    [Collection("BaseWorkDirectory")]
    public class FileSystemStorageTests : IDisposable
    {
        /// <summary>
        /// The GUID gives each test instance its own folder, so files left by another test or run
        /// cannot show up in GetNewFiles.
        /// </summary>
        private readonly string _baseDirectory = Path.Combine(Path.GetTempPath(), "ignite-fs-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Read while the fields initialise, before the constructor overwrites the static value, so
        /// Dispose can restore what was there before.
        /// </summary>
        private readonly string _previousBaseDirectory = ApplicationOptions.BaseWorkDirectory;
        private readonly FileSystemStorageRepository<File> _repository;
        private readonly FileDomainService _fileDomainService;

        public FileSystemStorageTests()
        {
            // The store is rooted at this static setting, and the expected paths in the assertions
            // are built from _baseDirectory.
            ApplicationOptions.BaseWorkDirectory = _baseDirectory;
            IOptions<ApplicationOptions> options = Options.Create(new ApplicationOptions());
            _repository = new FileSystemStorageRepository<File>(options, new MemoryCache(new Microsoft.Extensions.Caching.Memory.MemoryCacheOptions()), new TestCurrentUser());
            var unitOfWork = new TestUnitOfWork(options).With<File>(_repository);
            _fileDomainService = new FileDomainService(options, new MemoryCache(new Microsoft.Extensions.Caching.Memory.MemoryCacheOptions()), unitOfWork, NoTelemetry());
        }

        public void Dispose()
        {
            ApplicationOptions.BaseWorkDirectory = _previousBaseDirectory;
            if (Directory.Exists(_baseDirectory)) Directory.Delete(_baseDirectory, true);
        }

        private static IInstrumentation NoTelemetry()
        {
            // Telemetry is switched off through IsEnabled = false, so the service can be built
            // without sending anything.
            return new ApplicationInsightsInstrumentation(new Microsoft.ApplicationInsights.TelemetryClient(new Microsoft.ApplicationInsights.Extensibility.TelemetryConfiguration()),
                new TestCurrentUser(), Options.Create(new ApplicationOptions()), Options.Create(new ApplicationInsightsOptions { InstrumentationKey = string.Empty, IsEnabled = false }));
        }

        [Fact]
        public async Task A_published_photo_waits_in_new_until_pushed_and_a_removed_one_waits_in_deleted()
        {
            // The stored id is expected to be the upper-cased file name: "photo.jpg" becomes
            // "PHOTO.JPG".
            string name = await _fileDomainService.PublishFile("tenant::abc", "photo.jpg", Encoding.UTF8.GetBytes("jpeg"));

            File[] pending = await _fileDomainService.GetNewFiles("tenant::abc");
            Assert.Equal(new[] { "PHOTO.JPG" }, pending.Select(x => x.Id));
            // The expected path puts tenant "tenant::abc" under folder "abc", in its _new
            // subfolder.
            Assert.True(System.IO.File.Exists(Path.Combine(_baseDirectory, "abc", "_new", "PHOTO.JPG")));

            // After the move the file no longer counts as new but can still be read by its name.
            await _fileDomainService.MoveFileToMainFolder("tenant::abc", pending[0].Id);
            Assert.Empty(await _fileDomainService.GetNewFiles("tenant::abc"));
            Assert.Equal("jpeg", Encoding.UTF8.GetString((await _fileDomainService.GetFileByName("tenant::abc", name)).Contents));

            await _fileDomainService.Remove("tenant::abc", name);
            // A removed file no longer resolves by name, but one entry for it stays in the deleted
            // list.
            Assert.Null(await _fileDomainService.GetFileByName("tenant::abc", name));
            File[] deleted = await _fileDomainService.GetDeletedFiles("tenant::abc");
            Assert.Single(deleted);

            // The push removes the local copy once the blob is gone: a second Remove purges it.
            await _fileDomainService.Remove("tenant::abc", deleted[0].Id);
            Assert.Empty(await _fileDomainService.GetDeletedFiles("tenant::abc"));
        }

        [Fact]
        public async Task Adding_a_file_stores_it_under_its_id_in_the_tenant_folder()
        {
            File file = File.CreateNew("tenant::7", "report.pdf", new byte[] { 1, 2, 3 });
            // The id is set by hand in upper case, and the FindById call below uses lower case
            // "report.pdf", so the assertion expects lookups to ignore case.
            file.Id = "REPORT.PDF";
            await _repository.Add("tenant::7", file);

            // Tenant "tenant::7" is expected under folder "007".
            Assert.True(System.IO.File.Exists(Path.Combine(_baseDirectory, "007", "_new", "REPORT.PDF")));
            Assert.Equal(new byte[] { 1, 2, 3 }, (await _repository.FindById("tenant::7", "report.pdf")).Contents);
        }

        [Fact]
        public async Task A_name_leading_out_of_the_tenant_folder_is_refused()
        {
            // "../../outside.txt" would resolve above the tenant folder, and the repository is
            // expected to throw ArgumentException rather than read it.
            await Assert.ThrowsAsync<ArgumentException>(() => _repository.FindById("tenant::abc", "../../outside.txt"));
        }
    }
}
