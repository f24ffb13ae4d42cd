/*
 * Checks that JobOutputMessage.Create copies a completed job's id, name, status, type and
 * attachment into the message. It also checks that SetCompleted leaves an end date on the copy.
 * ToContentTypeString maps pdf to "application/pdf" and throws IgniteException for a value with no
 * defined member.
 */
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.Ignite.Jobs.Reporting.Extensions;
using PribeVio.Ignite.Messages.Jobs;
using Xunit;

namespace PribeVio.Ignite.Tests
{
    /// <summary>
    /// A finished report job is returned to the client as a job message whose attachment carries
    /// the report's content type.
    /// </summary>
    public class JobMessageAndReportTests
    {
        [Fact]
        public void A_completed_job_is_copied_into_its_output_message()
        {
            var job = Job.CreateNew("tenant-1", null, JobType.Report, "Periodic assets", new { format = "pdf" }, "ann");
            job.Id = "job::1";
            // Per the assertions below, SetCompleted sets status Completed and fills EndDate.
            job.SetCompleted(new Attachment { Name = "report.pdf", ContentType = ReportOutputFormat.pdf.ToContentTypeString() });

            var message = JobOutputMessage.Create(job);

            Assert.Equal("job::1", message.Id);
            Assert.Equal("Periodic assets", message.Name);
            Assert.Equal(JobStatus.Completed, message.Status);
            Assert.Equal(JobType.Report, message.JobType);
            Assert.Equal("application/pdf", message.Attachment.ContentType);
            Assert.NotNull(message.EndDate);
        }

        [Fact]
        public void An_unknown_report_format_has_no_content_type()
        {
            // Casting 99 gives an enum value with no named member.
            Assert.Throws<IgniteException>(() => ((ReportOutputFormat)99).ToContentTypeString());
        }
    }
}
