/*
 * Holds the display names under which synchronization metrics are reported. These cover timings in
 * seconds for data transfer, file transfer and a whole sync, counts of documents and files moved
 * in each direction, and total file sizes in megabytes.
 */
namespace PribeVio.Ignite.Domain.Instrumentation
{
    public static class InstrumentationMetricName
    {
        /// <summary>
        /// These are static fields, not constants, so any code can reassign them at runtime.
        /// </summary>
        public static string DataDownloadInSeconds = "Data Download in Seconds";
        public static string DataUploadInSeconds = "Data Upload in Seconds";
        public static string DownloadedDocumentCount = "Downloaded Document Count";
        public static string DownloadedFileCount = "Downloaded File Count";
        public static string DownloadedFilesTotalSizeInMB = "Downloaded Files Total Size in MB";
        public static string FileDownloadInSeconds = "File Download in Seconds";
        public static string FileUploadInSeconds = "File Upload in Seconds";
        public static string TotalSyncTimeInSeconds = "Total Sync time in Seconds";
        public static string UploadedDocumentCount = "Uploaded Document Count";
        public static string UploadedFileCount = "Uploaded File Count";
        public static string UploadedFilesTotalSizeInMB = "Uploaded Files Total Size in MB";
    }
}
