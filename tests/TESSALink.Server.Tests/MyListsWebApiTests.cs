/*
 * Exercises job and task services against the running backend through connected services.
 * NewJobWithTask signs in as the tech, copies the session into the backend's user, looks that user
 * up, and creates a job for a fixed customer with one task assigned to the user. Each test then
 * adds seeded assets, saves the task and generates the xlsx job summary, which NPOI reads back so
 * fixed cells can be checked. The class belongs to the shared backend collection, so its tests use
 * one Backend instance.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NPOI.XSSF.UserModel;
using PribeVio.Ignite;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Domain.Reports.CertPlan.MyJobSymmary;
using PribeVio.TESSALink.Model.Jobs;
using PribeVio.TESSALink.Model.Reports.CertPlan.MyJobSummaryReport;
using Xunit;

namespace TESSALink.Server.Tests
{
    /// <summary>
    /// My lists online, through the app's HTTP domain services: jobs and tasks as the Web API answers
    /// them, and the job summary.
    /// </summary>
    [Collection(BackendCollection.Name)]
    public class MyListsWebApiTests
    {
        /// <summary>
        /// A customer tenant id the tests expect in the backend's seed data; the first test expects
        /// its name to be "Carl Customer".
        /// </summary>
        private const string Customer = "tenant::6b1f0c2a-1a11-4c5e-9a10-000000000003";

        private readonly Backend _backend;

        public MyListsWebApiTests(Backend backend)
        {
            _backend = backend;
        }

        /// <summary>
        /// Signs in as the tech and creates a job for the customer with one task, "Inspect hoses",
        /// assigned to the tech.
        /// </summary>
        private async Task<(IJobDomainService Jobs, IUser User, MyJob Job, MyJobTask Task)> NewJobWithTask(string name, string number, string color = null)
        {
            // Sign-in has to come first: Copy puts the session into _backend.User, whose
            // AuthenticationProviderId the user lookup below needs.
            SignInTests.Copy(await SignInTests.SignIn(_backend, "tech@tessalink.test", "Tech!2024"), _backend.User);
            var jobs = _backend.Connected<IJobDomainService>();
            var user = await _backend.Connected<IUserDomainService>().GetByAuthenticationProviderUserId(Backend.Tenant, _backend.User.AuthenticationProviderId);
            var job = MyJob.CreateNew(Backend.Tenant);
            job.Name = name;
            job.Number = number;
            job.Color = color;
            job.SetCustomer(Customer, null);
            // The returned job is kept because it carries the id the task and later calls need.
            job = (MyJob)await jobs.CreateNew(Backend.Tenant, job);
            var task = MyJobTask.CreateNew(Backend.Tenant, job.Id, user);
            task.Title = "Inspect hoses";
            // The saved task is kept for the same reason: UpdateTask needs its id.
            task = (MyJobTask)await jobs.CreateNewTask(Backend.Tenant, job.Id, task);
            return (jobs, user, job, task);
        }

        [Fact]
        public async Task A_job_reads_back_with_its_customer_and_counts_and_its_summary_is_the_workbook_of_its_tasks()
        {
            var (jobs, user, job, task) = await NewJobWithTask("Pump overhaul", "J-100", "#FF0000FF");
            // AddAssets changes only the local task; the change reaches the server through
            // UpdateTask below.
            task.AddAssets(await _backend.Connected<IAssetDomainService>().GetById(Backend.Tenant, "asset::hose-0001"));

            var saved = (MyJobTask)await jobs.UpdateTask(Backend.Tenant, job.Id, task.Id, task);
            // GetByUser can also return jobs from other tests on the shared backend, so Single
            // picks this job by id and fails unless exactly one matches.
            var listed = (MyJob)(await jobs.GetByUser(Backend.Tenant, user.Id)).Single(x => ((MyJob)x).Id == job.Id);
            var summary = await _backend.Connected<IMyJobSymmaryReportDomainService>().Generate(Backend.Tenant,
                new MyJobSummaryReportInputParameters { JobId = job.Id, OutputFormat = ReportOutputFormat.xlsx });

            Assert.Equal("Carl Customer", listed.Customer.Name);
            Assert.Equal(1, listed.TaskCount);
            Assert.Equal(1, saved.AssetCount);
            // The summary bytes are opened as a workbook. Sheet 0 holds the job name at row 6,
            // column 1, and the sheet titled "Tina Tech" holds H-1001 at row 1, column 0.
            var workbook = new XSSFWorkbook(new MemoryStream(summary));
            Assert.Equal("Pump overhaul", workbook.GetSheetAt(0).GetRow(6).GetCell(1).StringCellValue);
            Assert.Equal("H-1001", workbook.GetSheet("Tina Tech").GetRow(1).GetCell(0).StringCellValue);
        }

        [Fact]
        public async Task The_job_summary_counts_an_inspected_asset_only_as_inspected_and_a_pending_one_as_having_no_status()
        {
            var (jobs, _, job, task) = await NewJobWithTask("Hose recertification", "J-101");
            var assets = _backend.Connected<IAssetDomainService>();
            task.AddAssets(await assets.GetById(Backend.Tenant, "asset::hose-0001"), await assets.GetById(Backend.Tenant, "asset::hose-0002"));
            // Only hose-0001 is marked inspected and hose-0002 keeps no status, so each of the two
            // counts below is 1.
            task.SetTaskAssetStatus(_backend.User, job, MyJobTaskAssetStatus.Inspected, "asset::hose-0001");
            await jobs.UpdateTask(Backend.Tenant, job.Id, task.Id, task);

            var summary = await _backend.Connected<IMyJobSymmaryReportDomainService>().Generate(Backend.Tenant,
                new MyJobSummaryReportInputParameters { JobId = job.Id, OutputFormat = ReportOutputFormat.xlsx });

            var sheet = new XSSFWorkbook(new MemoryStream(summary)).GetSheetAt(0);
            // Rows 14 and 17 of the first sheet are fixed places in the summary layout; the counts
            // come back as numeric cells, hence 1.0.
            Assert.Equal(1.0, sheet.GetRow(14).GetCell(1).NumericCellValue); // Inspected
            Assert.Equal(1.0, sheet.GetRow(17).GetCell(1).NumericCellValue); // No status
        }
    }
}
