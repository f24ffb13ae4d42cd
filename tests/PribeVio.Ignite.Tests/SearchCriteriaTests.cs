/*
 * Runs search criteria over in-memory jobs: each criteria set is built into an expression,
 * compiled to a delegate and applied with LINQ. The tests cover text contains, enum fields matched
 * by client text, dropped empty filters, date ranges, In with a JSON array, and null-or-blank
 * checks. Invalid criteria are refused at AddItem, before any predicate exists.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.Search;
using Xunit;

namespace PribeVio.Ignite.Tests
{
    /// <summary>
    /// Search criteria as the job, asset and form lists send them, turned into the predicate the
    /// repositories run.
    /// </summary>
    public class SearchCriteriaTests
    {
        /// <summary>
        /// Builds a report job in tenant-1, then overwrites status, start date and error with the
        /// case's values.
        /// </summary>
        private static Job NewJob(string name, JobStatus status, DateTime? startDate, string error = null)
        {
            var job = Job.CreateNew("tenant-1", null, JobType.Report, name, null, "ann");
            job.Status = status;
            job.StartDate = startDate;
            job.Error = error;
            return job;
        }

        /// <summary>
        /// Where keeps input order, so the expected arrays list matches in the order the jobs were
        /// passed.
        /// </summary>
        private static Job[] Filter(SearchCriteria<Job> criteria, params Job[] jobs)
        {
            // Build yields an expression tree; Compile turns it into a Func<Job, bool> so the same
            // predicate can run over plain arrays.
            var predicate = new SearchCriteriaExpressionBuilder<Job>().AddSearchCriteria(criteria).Build().Compile();
            return jobs.Where(predicate).ToArray();
        }

        [Fact]
        public void Contains_on_a_text_field_ignores_case_and_surrounding_blanks_and_skips_missing_values()
        {
            // Leading and trailing blanks and mixed case still match "REPORT"; the null name is
            // left out rather than throwing.
            var weekly = NewJob("  Weekly Report ", JobStatus.Completed, DateTime.UtcNow);
            var export = NewJob("Export", JobStatus.Completed, DateTime.UtcNow);
            var unnamed = NewJob(null, JobStatus.Completed, DateTime.UtcNow);

            var criteria = new SearchCriteria<Job>();
            criteria.AddItem("name", SearchCriteriaOperation.Contains, "REPORT");

            Assert.Equal(new[] { weekly }, Filter(criteria, weekly, export, unnamed));
        }

        [Fact]
        public void An_enum_field_matches_the_text_a_client_sends()
        {
            var running = NewJob("a", JobStatus.Running, DateTime.UtcNow);
            var failed = NewJob("b", JobStatus.Failed, DateTime.UtcNow);

            var criteria = new SearchCriteria<Job>();
            // Lowercase "failed" matches JobStatus.Failed.
            criteria.AddItem("status", SearchCriteriaOperation.Equal, "failed");

            Assert.Equal(new[] { failed }, Filter(criteria, running, failed));
        }

        [Fact]
        public void An_empty_enum_filter_is_left_out_when_other_criteria_follow()
        {
            var weekly = NewJob("Weekly Report", JobStatus.Completed, DateTime.UtcNow);
            var export = NewJob("Export", JobStatus.Failed, DateTime.UtcNow);

            var criteria = new SearchCriteria<Job>();
            // The empty status value is dropped, so only the name filter applies: "Weekly Report"
            // is kept and "Export" is dropped.
            criteria.AddItem("status", SearchCriteriaOperation.Equal, "");
            criteria.AddItem("name", SearchCriteriaOperation.Contains, "report");

            Assert.Equal(new[] { weekly }, Filter(criteria, weekly, export));
        }

        [Fact]
        public void Between_dates_includes_the_whole_last_day_and_a_missing_bound_leaves_that_side_open()
        {
            var before = NewJob("before", JobStatus.Completed, new DateTime(2024, 2, 29, 23, 0, 0));
            var first = NewJob("first", JobStatus.Completed, new DateTime(2024, 3, 1, 0, 0, 0));
            var lastEvening = NewJob("last", JobStatus.Completed, new DateTime(2024, 3, 31, 22, 30, 0));
            var after = NewJob("after", JobStatus.Completed, new DateTime(2024, 4, 1, 0, 0, 1));

            var march = new SearchCriteria<Job>();
            // The upper bound is midnight on 31 March, yet 22:30 that day is included, so the end
            // covers the whole day. Feb 29 23:00 and Apr 1 00:00:01 fall outside.
            march.AddItem("startDate", SearchCriteriaOperation.Between, (DateTime?)new DateTime(2024, 3, 1), (DateTime?)new DateTime(2024, 3, 31));
            Assert.Equal(new[] { first, lastEvening }, Filter(march, before, first, lastEvening, after));

            var fromMarch = new SearchCriteria<Job>();
            // A null upper bound leaves the range open above, so "after" is kept too.
            fromMarch.AddItem("startDate", SearchCriteriaOperation.Between, (DateTime?)new DateTime(2024, 3, 1), null);
            Assert.Equal(new[] { first, lastEvening, after }, Filter(fromMarch, before, first, lastEvening, after));
        }

        [Fact]
        public void In_with_a_json_array_from_a_client_matches_any_listed_value()
        {
            var export = NewJob("Export", JobStatus.Completed, DateTime.UtcNow);
            var import = NewJob("Import", JobStatus.Completed, DateTime.UtcNow);
            var report = NewJob("Report", JobStatus.Completed, DateTime.UtcNow);

            // A JArray, as parsed from client JSON, matches Export and Import but not Report.
            var criteria = SearchCriteria<Job>.CreateNew(
                SearchCriteriaItem<Job>.CreateNew("name", SearchCriteriaOperation.In, JArray.Parse("[\"Export\",\"Import\"]")));

            Assert.Equal(new[] { export, import }, Filter(criteria, export, import, report));
        }

        [Fact]
        public void Is_null_or_white_space_finds_jobs_without_an_error()
        {
            var ok = NewJob("ok", JobStatus.Completed, DateTime.UtcNow, error: null);
            // A whitespace-only error counts as null-or-white-space, just like null.
            var blank = NewJob("blank", JobStatus.Completed, DateTime.UtcNow, error: "   ");
            var failed = NewJob("failed", JobStatus.Failed, DateTime.UtcNow, error: "System.Exception: disk full");

            var withoutError = new SearchCriteria<Job>();
            withoutError.AddItem("error", SearchCriteriaOperation.IsNullOrWhiteSpace, null);
            Assert.Equal(new[] { ok, blank }, Filter(withoutError, ok, blank, failed));

            var withError = new SearchCriteria<Job>();
            withError.AddItem("error", SearchCriteriaOperation.IsNotNullNorWhiteSpace, null);
            Assert.Equal(new[] { failed }, Filter(withError, ok, blank, failed));
        }

        [Fact]
        public void Criteria_on_an_unknown_field_or_without_a_required_value_are_refused()
        {
            var criteria = new SearchCriteria<Job>();

            // "owner" is not a field the criteria accept for Job, so AddItem throws at once.
            Assert.Throws<InvalidSearchCriteriaException>(() => criteria.AddItem("owner", SearchCriteriaOperation.Equal, "x"));
            // StartsWith needs a value, while IsNull refuses one; both are rejected when added.
            Assert.Throws<InvalidSearchCriteriaException>(() => criteria.AddItem("name", SearchCriteriaOperation.StartsWith, null));
            Assert.Throws<InvalidSearchCriteriaException>(() => criteria.AddItem("name", SearchCriteriaOperation.IsNull, "x"));
        }
    }
}
