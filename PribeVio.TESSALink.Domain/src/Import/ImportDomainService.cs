/*
 * Runs a spreadsheet or zip file import as a background job. Import(tenantId, importFile,
 * processName, importFileName) stores the uploaded stream under a unique name and starts the job.
 * Run then reads the stored file back and passes it to the subclass's VerifyImport with
 * importAfterVerify set. The job is marked failed when VerifyImport returns error messages or
 * anything throws. Otherwise it is marked completed with a download link to the stored file.
 * Subclasses use LoadFiles to split a zip into one data sheet and its attachments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Jobs;
using PribeVio.Ignite.Jobs.Reporting;
using PribeVio.TESSALink.Domain.Properties;
using PribeVio.TESSALink.Model.Import;
namespace PribeVio.TESSALink.Domain.Import
{
    /// <summary>
    /// Base for one import per entity type; T's simple type name also selects the template returned
    /// by GetTemplate.
    /// </summary>
    public abstract class ImportDomainService<T> : Ignite.Jobs.JobDomainService, IImportDomainService<T> where T : DomainEntity, IAggregateRoot
    {
        private IApplicationContext _applicationContext;
        private IFileDomainService _fileDomainService;
        public abstract Task<T[]> GetAll(Stream stream);

        public abstract Task<ImportResult<T>> Import(string tenantId, ImportResult<T> imports);

        public abstract Task<ImportResult<T>> VerifyImport(string tenantId, object importFile, bool importAfterVerify = false, bool isZipFile = false);

        protected ImportDomainService(IApplicationContext applicationContext, IFileDomainService fileDomainService,
            ICurrentUser currentUser,
            IDomainServiceProxy domainServiceProxy, IApplicationMode applicationMode
        ) : base(applicationContext, currentUser, fileDomainService)
        {
            // The injected fileDomainService goes only to the base constructor; this class stores
            // the proxy resolved for the current application mode.
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(applicationMode.Mode);
            _applicationContext = applicationContext ?? throw new TESSALinkException("applicationContext");
        }

        /// <summary>
        /// GetImportedFileURL is a Common for Import Data As well as Import Zip File.
        /// Return Complete URL for Importfile(AssetImportData.xls) and ImportZipFile(ImportZipFileAssets.zip)
        /// </summary>
        public async Task<string> GetImportedFileURL(string tenantId,string internalName)
        {
            // The read-only token is appended directly to the end of the URL.
            var fileReadOnlySignature = UnitOfWork.GetFileRepository<Ignite.Domain.Files.File>().GenerateReadOnlySasToken(24);
                    // The container is the segment after the first "::", so tenantId must contain
                    // "::". For example, "x::7" gives "7", which the next line pads to "007".
                    var container = tenantId.Split(new string[] { "::" }, StringSplitOptions.None)[1];
                    if (container.Length < 3) container = container.PadLeft(3, '0');
                    // The internal name is upper-cased to form the blob path.
                    return _applicationContext.ApplicationOptions.Value.FileRepositoryBaseUrl + container + "/" + internalName.ToUpperInvariant() + fileReadOnlySignature;

        }

        public byte[] GetTemplate()
        {
            // Matching is on the simple type name of T. Any subclass whose T is not listed here
            // throws instead of returning a template.
            switch (typeof(T).Name)
            {
                case ("AssetImport"):
                    return Resources.Asset;
                case ("AssetTemplateImport"):
                    return Resources.AssetTemplate;
                case ("AttributeImport"):
                    return Resources.Attribute;
                case ("TenantImport"):
                    return Resources.Customer;
                case ("FormImport"):
                    return Resources.Form;
                case ("FormTemplateImport"):
                    return Resources.FormTemplate;
                case ("LocationImport"):
                    return Resources.Location;
                case ("UserImport"):
                    return Resources.User;
                case ("AssetAttachmentImport"):
                    return Resources.AssetAttachment;
                default:
                    throw new TESSALinkException("Template not found.");
            }

        }


        public async Task<IJob> Import(string tenantId, object importFile, string processName, string importFileName)
        {
            string fileName;
            // A unique name is built so repeated uploads never overwrite each other. For example,
            // "assets.xlsx" becomes "assets_<guid>.xlsx", and a missing name gives
            // "ImportFile_<guid>.data".
            if (string.IsNullOrEmpty(importFileName)) fileName = $"ImportFile_{Guid.NewGuid()}.data";
            else
            {
                var extension = Path.GetExtension(importFileName);
                fileName = importFileName.Substring(0, importFileName.Length - extension.Length) + $"_{Guid.NewGuid()}{extension}";
            }

            byte[] bytes = { };
            using (var ms = new MemoryStream())
            {
                (importFile as Stream).CopyTo(ms);
                bytes = ms.ToArray();

            }
            // The file must be stored before the job starts, because Run later loads it by this
            // same name.
            await _fileDomainService.SyncFile(tenantId, fileName, bytes);
            return await DoWorkSync(tenantId, processName, new TESSALink.Model.Import.ImportInputParameters
            {
                FileName = fileName
            });
        }

        public override async Task Run(IJob job)
        {
            var tenantId = ((Job)job).TenantId;
            var id = ((Job)job).Id;
            var parameters = ((ImportInputParameters)job.Parameters);
            try
            {
                // Throws, and so fails this job, if another long-running job is already running
                // for the tenant.
                await AvoidMultipleExport((Job)job);
               
                var file = await _fileDomainService.GetFileByName(tenantId, parameters.FileName);

                // Whether the file is a zip is decided only by the extension of the stored file's
                // Id, compared case-insensitively.
                var result = await VerifyImport(tenantId, new MemoryStream(file.Contents), true, Path.GetExtension(file.Id).ToLower() == ".zip");
                if (result.ErrorMessages != null && result.ErrorMessages.Count() > 0)
                {
                    // All verification messages are joined into one failure message, each later
                    // message starting on a new line with " - ".
                    var error = new Exception(string.Join(Environment.NewLine + " - ", result.ErrorMessages));
                    ((Job)job).SetFailure(error);
                }
                else
                {
                    var fileUrl = await GetImportedFileURL(tenantId,parameters.FileName);

                    var fileAttachment = new Ignite.Attachment
                    {
                        InternalName = parameters.FileName,
                        Name = parameters.FileName,
                        TenantId = tenantId,
                        ContentType = "zip",
                        DownloadUrl = fileUrl
                    };

                    ((Job)job).SetCompleted(fileAttachment);
                }


            }
            catch (Exception ex)
            {
                ((Job)job).SetFailure(ex);
            }
            // Runs on success and on failure alike, so the job's final state is always saved.
            await Update(tenantId, id, job);

        }




        /// <summary>
        /// processStart must be in UTC, since the duration is measured against DateTime.UtcNow and
        /// rounded to two decimals.
        /// </summary>
        public void TrackDataImportEvent(string tenantId, string eventName, string metricName, double metricValue, DateTime processStart)
        {
            var properties = new Dictionary<string, string>
            {
                {"Tenant Id", tenantId}
            };

            var metrics = new Dictionary<string, double>
            {
                {$"{eventName} - {metricName}", metricValue},
                {$"{eventName} - Duration In Seconds" , Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds,2)}
            };

            this.Instrumentation.TrackEvent(eventName, properties, metrics);
        }

        /// <summary>
        /// Reports error and record counts as metrics under fixed names. Only the duration metric
        /// is prefixed with the event name.
        /// </summary>
        public void TrackDataValidationEvent(string tenantId, string eventName, double errors, double failedRecords, double totalRecords, DateTime processStart)
        {
            var properties = new Dictionary<string, string>
            {
                {"Tenant Id", tenantId}
            };

            var metrics = new Dictionary<string, double>
            {
                {"Error Count", errors},
                {"Failed Records", failedRecords},
                {"Total Records", totalRecords},
                {$"{eventName} - Duration In Seconds" , Math.Round(DateTime.UtcNow.Subtract(processStart).TotalSeconds,2)}
            };

            this.Instrumentation.TrackEvent(eventName, properties, metrics);
        }

        /// <summary>
        /// For a zip, exactly one entry must be named dataFileName plus ".xls" or ".xlsx", ignoring
        /// case; for example, "Assets" matches "assets.XLSX". That entry becomes the stream, and
        /// every other entry is returned as an attachment. For a non-zip file the stream is the
        /// input itself, and attachments are left untouched.
        /// </summary>
        protected void LoadFiles(object importFile, ref Stream stream, ref List<ZipArchiveEntry> attachments, string dataFileName, bool isZipFile = false)
        {
            if (isZipFile)
            {
                if (string.IsNullOrEmpty(dataFileName))
                    throw new TESSALinkException("Data file name is required to import zip archive.");

                ZipArchive archive = new ZipArchive((Stream)importFile);
                // ZipArchiveEntry.Name excludes folders, so a sheet inside a subfolder of the zip
                // still matches.
                var files = archive.Entries.Where(x => x.Name.ToLower().Equals(dataFileName.ToLower() + ".xls") || x.Name.ToLower().Equals(dataFileName.ToLower() + ".xlsx"));
                if (files.Count() == 0)
                    throw new TESSALinkException("No data sheet found in zip file. Expected file name: " + dataFileName);

                if (files.Count() > 1)
                    throw new TESSALinkException("More than one data sheet were found in zip file. Only one are allowed.");

                stream = files.First().Open();
                attachments = archive.Entries.Where(x => !x.Name.ToLower().Equals(dataFileName.ToLower() + ".xls") && !x.Name.ToLower().Equals(dataFileName.ToLower() + ".xlsx")).ToList();
            }
            else
            {
                stream = importFile as Stream;
            }
        }

        protected ImportResult<T> SetLoadingErrorMessages(Exception ex)
        {
            var result = new ImportResult<T>
            {
                Added = new T[] { },
                Excluded = new T[] { },
                ErrorMessages = new string[] { }
            };
            var messages = new List<string>();
            // Walks the InnerException chain from the outer exception down, adding one line per
            // exception.
            Exception e = ex;
            while (e != null)
            {
                messages.Add("- " + e.Message);
                e = e.InnerException;
            }
            messages.Add("Error(s) occurred on loading excel file that prevent the validation:");
            // Reversing puts the heading first and lists the exceptions innermost first. For
            // example, outer "A" wrapping "B" gives the heading, then "- B", then "- A".
            messages.Reverse();
            result.ErrorMessages = messages.ToArray();

            return result;
        }

        #region Helpers

        private async Task AvoidMultipleExport(Job job)
        {
            var jobs = await Repository.Find(x => x.TenantId == job.TenantId && x.Status == JobStatus.Running && x.JobType == JobType.LongRunningOperation);
            // Up to one running job is tolerated; only a second one triggers the error.
            if (jobs.ToArray().Count() > 1)
            {
                throw new TESSALinkException("There is already an export/import process in progress. Wait for the end to start another one.");
            }
        }


        #endregion
    }
}
