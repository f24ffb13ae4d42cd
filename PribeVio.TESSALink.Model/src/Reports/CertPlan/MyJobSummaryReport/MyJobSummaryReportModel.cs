/*
 * Shapes the data for a job summary report: one job, its tasks, start and completed dates, user
 * name and email, page flags, and detail rows per inspection. Two values are computed on read
 * rather than stored. Inspectors flattens the assignees of every task into one distinct list.
 * NoDataFound depends only on whether the job is missing, so a job with no tasks and no detail
 * rows still counts as having data.
 */
using PribeVio.Ignite;
using PribeVio.TESSALink.Model.Jobs;
using Newtonsoft.Json;
using System.Linq;

namespace PribeVio.TESSALink.Model.Reports.CertPlan.MyJobSummaryReport
{
    /// <summary>
    /// One row per inspection. None of its properties has a JsonProperty attribute, so under
    /// default Newtonsoft settings they serialize under their C# names.
    /// </summary>
    public class MyJobSummaryReportInspectDetailModel : ValueObject
    {
        public string AssetNumber { get; set; }
        public string AssetStatus { get; set; }
        public string Barcode { get; set; }
        public string ChipId { get; set; }
        public string InspectionDate { get; set; }
        public string InspectionStatus { get; set; }
        public IdNameValueObject Inspector { get; set; }
        public string Location { get; set; }
        public string PerformedBy { get; set; }
        public string PONumber { get; set; }
        public string RegistryStatus { get; set; }
        public string Reordered { get; set; }
        public string SerialNumber { get; set; }
        public string TaskName { get; set; }
        public string WorkOrder { get; set; }
    }
    public class MyJobSummaryReportModel : ValueObject
    {
        [JsonProperty("completedDate")]
        public string CompletedDate { get; set; }

        /// <summary>
        /// Unlike its neighbours this property has no JsonProperty name, so by default it is
        /// written as InspectorDetails rather than in camel case.
        /// </summary>
        public MyJobSummaryReportInspectDetailModel[] InspectorDetails { get; set; }

        /// <summary>
        /// Built from MyJobTasks on every read and never stored. A null MyJobTasks gives an empty
        /// array; this throws if any task's AssignedTo is null. Distinct relies on the equality of
        /// IdNameValueObject to drop an inspector assigned to several tasks.
        /// </summary>
        [JsonProperty("inspectors")]
        public IdNameValueObject[] Inspectors =>
            (MyJobTasks ?? new MyJobTask[0])
                    .SelectMany(n => n.AssignedTo)
                    .Distinct()
                    .ToArray();
        

        [JsonProperty("myJob")]
        public MyJob MyJob { get; set; }

        [JsonProperty("myJobTasks")]
        public MyJobTask[] MyJobTasks { get; set; }


        [JsonProperty("noDataFound")]
        public bool NoDataFound {
            get
            {
                // Only MyJob decides this; null or empty MyJobTasks and InspectorDetails do not
                // affect it.
                return MyJob == null;
            }
        }

        [JsonProperty("reportDate")]
        public string ReportDate { get; set; }

        [JsonProperty("showPageNumber")]
        public bool ShowPageNumber { get; set; }

        [JsonProperty("showTotalPages")]
        public bool ShowTotalPages { get; set; }

        [JsonProperty("startDate")]
        public string StartDate { get; set; }

        [JsonProperty("userEmail")]
        public string UserEmail { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }
    }
}
