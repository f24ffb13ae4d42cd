/*
 * Domain service for stored File entities, scoped by tenant. Lookups, existence checks, writes and
 * removals go through the inherited Repository, with the file name as the entity id. Copying, new
 * and deleted file listings, moving to the main folder, and syncing go through a file repository
 * fetched from UnitOfWork on each call. Methods other than GetFileBase64, the PublishFile
 * overloads and SyncFile pass their arguments straight through.
 */
namespace PribeVio.Ignite.Domain.Files
{
	using Microsoft.Extensions.Caching.Memory;
	using Microsoft.Extensions.Options;
	using Newtonsoft.Json;
	using System.Collections.Generic;
	using System.Dynamic;
	using System.IO;
	using System.Net.Mime;
	using System.Threading.Tasks;
	using System.Web;

	public class FileDomainService : DomainService<File>, IFileDomainService
	{
		public FileDomainService(IOptions<ApplicationOptions> applicationOptions,
										   IMemoryCache memoryCache,
										   IUnitOfWork unitOfWork,
										   IInstrumentation instrumentation)
			: base(applicationOptions, memoryCache, unitOfWork, instrumentation)
		{ }

		public async Task<string> CopyFile(string sourceTenantId, string targetTenantId, string documentId, string fileName)
		{
			var repository = this.UnitOfWork.GetFileRepository<File>();
			return await repository.CopyFile(sourceTenantId, targetTenantId, documentId, fileName);
		}

		public async Task<bool> Exists(string tenantId, string fileName)
		{
			return await this.Repository.Exists(tenantId, fileName);
		}

		public async Task<File> GetDeletedFile(string tenantId, string entityId)
		{
			var repository = this.UnitOfWork.GetFileRepository<File>();
			return await repository.GetDeletedFile(tenantId, entityId);
		}

		public async Task<File[]> GetDeletedFiles(string tenantId)
		{
			var repository = this.UnitOfWork.GetFileRepository<File>();
			return await repository.GetDeletedFiles(tenantId);
		}

		/// <summary>
		/// Loads the file by name, returns an empty string when the file is missing or its Contents
		/// are null or zero-length, and otherwise returns Base64; for example, bytes 1,2,3 give
		/// "AQID".
		/// </summary>
		public async Task<string> GetFileBase64(string tenantId, string fileName)
		{
			var file = await GetFileByName(tenantId, fileName);

			if (file != null && file.Contents != null && file.Contents.Length > 0)
				return System.Convert.ToBase64String(file.Contents);

			return string.Empty;
		}

		public async Task<File> GetFileByName(string tenantId, string fileName)
		{
			return await this.Repository.FindById(tenantId, fileName);
		}

		public async Task<File> GetNewFile(string tenantId, string entityId)
		{
			var repository = this.UnitOfWork.GetFileRepository<File>();
			return await repository.GetNewFile(tenantId, entityId);
		}

		public async Task<File[]> GetNewFiles(string tenantId)
		{
			var repository = this.UnitOfWork.GetFileRepository<File>();
			return await repository.GetNewFiles(tenantId);
		}

		public async Task MoveFileToMainFolder(string tenantId, string entityId)
		{
			var repository = this.UnitOfWork.GetFileRepository<File>();
			await repository.MoveFileToMainFolder(tenantId, entityId);
		}

		/// <summary>
		/// Each PublishFile overload builds the File with File.CreateNew from tenant, name and
		/// contents, writes it with Update keyed by file.Name, and returns file.Name. The returned
		/// name, not the fileName argument, is the key the file was stored under.
		/// </summary>
		public async Task<string> PublishFile(string tenantId, string fileName, string fileBase64String)
		{
			var file = File.CreateNew(tenantId, fileName, fileBase64String);
			await this.Repository.Update(tenantId, file.Name, file);
			return file.Name;
		}

		public async Task<string> PublishFile(string tenantId, string fileName, byte[] fileContents)
		{
			var file = File.CreateNew(tenantId, fileName, fileContents);
			await this.Repository.Update(tenantId, file.Name, file);
			return file.Name;
		}

		public async Task<string> PublishFile(string tenantId, string fileName, Stream fileContents)
		{
			var file = File.CreateNew(tenantId, fileName, fileContents);
			await this.Repository.Update(tenantId, file.Name, file);
			return file.Name;
		}

		public async Task Remove(string tenantId, string filename)
		{
			await this.Repository.Remove(tenantId, filename);
		}

		/// <summary>
		/// Builds the File with entityId as its name, then calls the file repository's SyncFile
		/// keyed by the resulting file.Name and returns that call's bool unchanged.
		/// </summary>
		public async Task<bool> SyncFile(string tenantId, string entityId, byte[] fileContents)
		{
			var repository = this.UnitOfWork.GetFileRepository<File>();
			var file = File.CreateNew(tenantId, entityId, fileContents);
			return await repository.SyncFile(tenantId, file.Name, file);
		}
	}
}
