/*
 * Runs a background export job: it checks that no other long-running job is active for the tenant,
 * has the concrete subclass build and upload a zip archive, then records the result. After the
 * upload it builds a read-only download URL, stores an exported-file record, marks the job
 * completed, emails the current user if they have an address, and clears expired exported files.
 * Subclasses implement Generate and usually call PublishFile, which writes the CSV and optional
 * attachments into a temporary folder, zips it and uploads the archive under the internal file
 * name that Run later links to. Any exception along the way is recorded on the job instead of
 * propagating, and the job is always saved at the end of Run.
 */
using CsvHelper;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Extensions;
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.Search;
using PribeVio.TESSALink.Model.Exports;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using File = PribeVio.Ignite.Domain.Files.File;

namespace PribeVio.TESSALink.Domain.Export
{
    /// <summary>
    /// server domain class Export
    /// Implements the <see cref="PribeVio.Ignite.Jobs.JobDomainService" />
    /// Implements the <see cref="IExportDomainService{T}" />
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <seealso cref="PribeVio.Ignite.Jobs.JobDomainService" />
    /// <seealso cref="IExportDomainService{T}" />
    public abstract class ExportDomainService<T> : Ignite.Jobs.JobDomainService, IExportDomainService<T>
        where T : IExportInputParameters
    {
        /// <summary>
        /// Used to build download URLs and to read the current user's name and email for the
        /// completion message.
        /// </summary>
        private readonly IApplicationContext _applicationContext;
        private readonly IEmailDomainService _emailDomainService;
        private readonly IExportedFileDomainService _exportedFileDomainService;
        private readonly IFileDomainService _fileDomainService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportDomainService{T}" /> class.
        /// </summary>
        /// <param name="applicationContext">The application context.</param>
        /// <param name="fileDomainService">The file domain service.</param>
        /// <param name="currentUser">The current user.</param>
        /// <param name="domainServiceProxy">The domain service proxy.</param>
        /// <param name="applicationMode">The application mode.</param>
        /// <exception cref="TESSALinkException">applicationContext</exception>
        public ExportDomainService(IApplicationContext applicationContext, IFileDomainService fileDomainService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode) : base(applicationContext, currentUser, fileDomainService)
        {
            // The file, email and exported-file services come from the proxy for the current
            // application mode, not from the fileDomainService parameter, which goes only to the
            // base class.
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode);
            _emailDomainService = domainServiceProxy.GetServiceProxy<IEmailDomainService>(applicationMode.Mode);
            _exportedFileDomainService = domainServiceProxy.GetServiceProxy<IExportedFileDomainService>(applicationMode.Mode);
            // applicationContext has already been passed to the base constructor before this null
            // check runs.
            _applicationContext = applicationContext ?? throw new TESSALinkException(nameof(applicationContext));
        }

        /// <summary>
        /// Generates the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="entityIds">The entity ids.</param>
        /// <param name="timeZoneOffset"></param>
        /// <returns>Task&lt;System.Byte[]&gt;.</returns>
        public abstract Task<byte[]> Generate(string tenantId, string[] entityIds, int timeZoneOffset);

        /// <summary>
        /// Generates the specified tenant identifier.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="inputParameters">The export input parameters.</param>
        /// <param name="internalFileName">Name of the internal file.</param>
        /// <returns>Task.</returns>
        public abstract Task Generate(string tenantId, T inputParameters, string internalFileName);

        /// <summary>
        ///  Get the file url to download the file from storage after the export process has been finished
        /// </summary>
        /// <param name="tenantId"></param>
        /// <param name="internalName"></param>
        /// <returns></returns>
        public async Task<string> GetExportedFileURL(string tenantId, string internalName)
        {
            // The same token is appended to every URL built by this call, so the link carries
            // read-only access rights.
            string sasToken = UnitOfWork.GetFileRepository<File>().GenerateReadOnlySasToken(24);

            // tenantId must contain "::"; the part after the first "::" names the storage
            // container, and a tenantId without "::" makes this index throw
            // IndexOutOfRangeException.
            var containerName = tenantId.Split("::")[1];
            if (containerName.Length < 3)
            {
                // Short container names are zero-padded to three characters, e.g. tenant "acme::7"
                // gives container "007".
                containerName = containerName.PadLeft(3, '0');
            }

            // The blob name is upper-cased, so the URL for "t__42.zip" points at "T__42.ZIP".
            return _applicationContext.ApplicationOptions.Value.FileRepositoryBaseUrl + containerName + "/" + internalName.ToUpperInvariant() + sasToken;
        }



        /// <summary>
        /// Runs the asynchronous.
        /// </summary>
        /// <param name="job">The job.</param>
        /// <returns>A <see cref="Task" /> representing the asynchronous operation.</returns>
        public override async Task Run(IJob job)
        {
            string tenantId = ((Job)job).TenantId;
            string jobId = ((Job)job).Id;

            // The job parameters must be of type T, or this cast throws before the try block, so
            // the job is neither marked failed nor updated.
            T parameters = (T)job.Parameters;
            // Derived from the job id so that Generate and GetExportedFileURL agree on the blob
            // name, e.g. job id "t::42" gives "t__42.zip".
            string internalFileName = jobId.Replace("::", "__") + ".zip";
            // The user-facing name adds UTC ticks so repeated exports of the same job name get
            // distinct names.
            string exportFileName = string.Format("{0}_{1}.zip", job.Name, DateTime.UtcNow.Ticks);
            try
            {
                // Runs before any generation, so a concurrent export fails fast and the failure is
                // recorded on this job.
                await AvoidMultipleExport((Job)job);

                // The subclass must upload the archive under internalFileName, typically through
                // PublishFile, before the URL below can point at it.
                await Generate(tenantId, parameters, internalFileName);

                var fileURL = await GetExportedFileURL(tenantId, internalFileName);

                var attachment = new Attachment() { InternalName = internalFileName, Name = exportFileName, TenantId = tenantId, ContentType = "zip", DownloadUrl = fileURL };

                // The record is created before the job is marked completed; the false argument is
                // passed through unchanged to ExportedFile.CreateNew.
                await _exportedFileDomainService.CreateNew(tenantId, PribeVio.TESSALink.Model.Export.ExportedFile.CreateNew(tenantId, attachment, false));

                ((Job)job).SetCompleted(attachment);

                // The email step is skipped silently when the current user has no email address.
                if (!string.IsNullOrEmpty(_applicationContext.CurrentUser.Email))
                {
                    // The resource template's [UserName], [FileURL] and [JobTitle] placeholders
                    // are filled by plain string replacement.
                    string message = Properties.Resources.ExportEmail.Replace("[UserName]", _applicationContext.CurrentUser.Name).Replace("[FileURL]", fileURL).Replace("[JobTitle]", job.Name);
                    await _emailDomainService.SendEmail(tenantId, "Export process successfully finished", new string[] { _applicationContext.CurrentUser.Email }, message, true, null, null);
                }

                // This runs only after a successful export, and an exception here also reaches the
                // catch after SetCompleted has already run.
                await _exportedFileDomainService.RemoveExpiredFiles(tenantId);
            }
            catch (Exception ex)
            {
                ((Job)job).SetFailure(ex);
            }

            // Reached on both success and failure, so the job's final state is persisted either
            // way.
            await base.Update(tenantId, jobId, job);
        }

        /// <summary>
        /// Publishes the file.
        /// </summary>
        /// <param name="tenantId">The tenant identifier.</param>
        /// <param name="inputParameters">The input parameters.</param>
        /// <param name="filesList">The files list.</param>
        /// <param name="exportDataFile">The export data file in bytes</param>
        /// <param name="internalFileName">Name of the internal file.</param>
        /// <returns>Task.</returns>
        protected async Task PublishFile(string tenantId, IExportInputParameters inputParameters, List<Attachment> filesList, byte[] exportDataFile, string internalFileName)
        {
            // Builds a relative path with backslash separators, and removes dashes and colons from
            // the whole string, e.g. tenant "acme::7" gives "export\acme7\" followed by 32 hex
            // digits.
            var tempFolder = ("export\\" + tenantId + "\\" + Guid.NewGuid().ToString()).Replace("-", "").Replace(":", "");
            // The archive is written to a sibling folder so that it is not inside the directory
            // being zipped.
            var tempFolder_zip = tempFolder + "_zip";

            Directory.CreateDirectory(tempFolder);
            Directory.CreateDirectory(tempFolder_zip);

            try
            {
                // The data file is named after the entity type, e.g. "Order.csv".
                await System.IO.File.WriteAllBytesAsync(tempFolder + "\\" + inputParameters.EntityType + ".csv", exportDataFile);

                // A null IncludeAttachments counts as false, and then only the CSV is archived.
                if (inputParameters.IncludeAttachments.GetValueOrDefault())
                {
                    await filesList.ForEachAsyncDeadLockProof(80, async file =>
                    {
                        // Attachments are skipped silently if the stored file is missing, has no
                        // contents, or has an empty display name.
                        var fileEntity = await _fileDomainService.GetFileByName(file.TenantId, file.InternalName);

                        if (fileEntity != null && fileEntity.Contents != null)
                        {

                            if (!string.IsNullOrEmpty(file.Name))
                            {
                                var extension = Path.GetExtension(file.Name);
                                // Inserts the internal name before the extension, e.g.
                                // "report.pdf" with internal name "ABC" becomes "report_ABC.pdf"
                                // and "notes" becomes "notes_ABC"; slashes are replaced so the
                                // name cannot add subfolders.
                                var fileName = (string.IsNullOrEmpty(extension) ? file.Name + "_" + file.InternalName : file.Name.Replace(extension, "_" + file.InternalName)).Replace("/", "_").Replace("\\", "_");
                                var filePath = tempFolder + "\\" + fileName;
                                // A name that would resolve outside the temporary folder is
                                // skipped rather than written.
                                if (IsInsideFolder(tempFolder, filePath))
                                {
                                    await System.IO.File.WriteAllBytesAsync(filePath, fileEntity.Contents);
                                }
                            }

                        }
                    });
                }

                // Both the CSV and the attachments end up at the root of files.zip.
                ZipFile.CreateFromDirectory(tempFolder, tempFolder_zip + "\\files.zip");
                await UnitOfWork.GetFileRepository<File>().UploadBlobFromFileSystem(tenantId, internalFileName, tempFolder_zip + "\\files.zip");
            }
            finally
            {
                // Both temporary folders are deleted even when writing, zipping or uploading
                // throws.
                Directory.Delete(tempFolder, true);
                Directory.Delete(tempFolder_zip, true);
            }
        }

        private static bool IsInsideFolder(string folder, string path)
        {
            // A trailing separator is forced so that a sibling such as "export\abcd" does not pass
            // as being inside "export\abc".
            var basePath = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison ignores case, matching case-insensitive file systems.
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private async Task AvoidMultipleExport(Job job)
        {
            // Counts running long-running-operation jobs for the tenant of any kind, so imports
            // also block an export.
            var jobs = (await this.Repository.Find(x => x.TenantId == job.TenantId && x.Status == JobStatus.Running && x.JobType == JobType.LongRunningOperation)).ToArray();

            // One running job is tolerated; two or more make the export throw, and Run records
            // that as this job's failure.
            if (jobs.Count() > 1)
            {
                throw new TESSALinkException("There is already an export/import process in progress. Wait for the end to start another one.");
            }
        }
    }
}
