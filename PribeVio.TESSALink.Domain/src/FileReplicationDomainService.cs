namespace PribeVio.TESSALink.Domain
{
	using PribeVio.Ignite;
	using PribeVio.Ignite.DataReplication;
	using PribeVio.Ignite.Domain.Files;
	using PribeVio.TESSALink.Domain.Themes;
	using PribeVio.TESSALink.Model.AssetTemplates;
	using PribeVio.TESSALink.Model.Assets;
	using PribeVio.TESSALink.Model.FormTemplates;
	using Microsoft.Extensions.Logging;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using TESSALink.Model.AttachmentLabels;
	using TESSALink.Model.Forms;
	using TESSALink.Model.Themes;

	/// <summary>
	/// File replication domain service
	/// </summary>
	public class FileReplicationDomainService : IFileReplicationDomainService
	{
		#region Readonly Fields
		private readonly IAssetDomainService _assetDomainService;

		private readonly IAssetTemplateDomainService _assetTemplateDomainService;

		private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;

		private readonly ICurrentUser _currentUser;

		private readonly IFileDomainService _fileDomainService;

		private readonly IFileReplicationRepository<File> _fileReplicationRepository;

		private readonly IFormDomainService _formDomainService;

		private readonly IFormTemplateDomainService _formTemplateDomainService;

		private readonly ILogger<FileReplicationDomainService> _logger;

		private readonly IThemeDomainService _themeDomainService;

		private readonly IUserDomainService _userDomainService;
		#endregion Readonly Fields

		#region Events

		/// <summary>
		/// On file replication status reported event handler
		/// </summary>
		public event DataReplicationStatusReportedEventHandler OnFileReplicationStatusReported = (sender, tenant) => { };
		#endregion Events

		#region Fields
		/// <summary>
		/// Progress counters are shared by push and pull and by every tenant in a run. They keep
		/// growing through StartReplication, so reported numbers cover all tenants handled so far,
		/// not just the current one.
		/// </summary>
		private ulong completedDocuments;

		private ulong totalDocuments;

		/// <summary>
		/// Set by StopReplication; a running StartReplication stops before the next tenant.
		/// </summary>
		private volatile bool stopRequested;
		#endregion Fields

		#region Constructor
		/// <summary>
		/// Constructor of File Replication domain service
		/// </summary>
		/// <param name="logger">Logger instance</param>
		/// <param name="currentUser">Details of the current user</param>
		/// <param name="fileReplicationRepository">File replication repository instance</param>
		/// <param name="fileDomainService">File domain service instance</param>
		/// <param name="attachmentLabelDomainService">Attachment label domain service instance</param>
		/// <param name="assetDomainService">Asset domain service instance</param>
		/// <param name="assetTemplateDomainService">Asset template domain service instance</param>
		/// <param name="formDomainService">Form domain service instance</param>
		/// <param name="formTemplateDomainService">Form template domain service instance</param>
		/// <param name="themeDomainService">Theme domain service instance</param>
		/// <param name="userDomainService">User domain service instance</param>
		public FileReplicationDomainService(
			ILogger<FileReplicationDomainService> logger,
			ICurrentUser currentUser,
			IFileReplicationRepository<File> fileReplicationRepository,
			IFileDomainService fileDomainService,
			IAttachmentLabelDomainService attachmentLabelDomainService,
			IAssetDomainService assetDomainService,
			IAssetTemplateDomainService assetTemplateDomainService,
			IFormDomainService formDomainService,
			IFormTemplateDomainService formTemplateDomainService,
			IThemeDomainService themeDomainService,
			IUserDomainService userDomainService)
		{
			// Every dependency is required. A null argument throws TESSALinkException with the
			// parameter name, so the service never runs with part of its collaborators missing.
			_logger = logger ?? throw new TESSALinkException(nameof(logger));
			_currentUser = currentUser ?? throw new TESSALinkException(nameof(currentUser));
			_fileReplicationRepository = fileReplicationRepository ?? throw new TESSALinkException(nameof(fileReplicationRepository));
			_fileDomainService = fileDomainService ?? throw new TESSALinkException(nameof(fileDomainService));
			_assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
			_assetTemplateDomainService = assetTemplateDomainService ?? throw new TESSALinkException(nameof(assetTemplateDomainService));
			_formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
			_formTemplateDomainService = formTemplateDomainService ?? throw new TESSALinkException(nameof(formTemplateDomainService));
			_attachmentLabelDomainService = attachmentLabelDomainService ?? throw new TESSALinkException(nameof(attachmentLabelDomainService));
			_themeDomainService = themeDomainService ?? throw new TESSALinkException(nameof(themeDomainService));
			_userDomainService = userDomainService ?? throw new TESSALinkException(nameof(userDomainService));
		}
		#endregion Constructor

		#region Methods

		/// <summary>
		/// Get the list of files from the specified tenant and push those to the global tenant.
		/// </summary>
		/// <param name="tenantId">Tenant ID</param>
		/// <returns>A <see cref="Task{TResult}" /> representing the result of the asynchronous operation.</returns>
		public async Task<bool> PullReplication(string tenantId)
		{
			// Labels come back for the tenant being synced. They are narrowed below before being
			// used to pick which attachments get pulled.
			var attachmentLabels = await _attachmentLabelDomainService.GetBySync(tenantId);
			string[] attachmentLabelIds;

			// An empty tenant ID means the global tenant, which only takes labels with no
			// TenantId. A named tenant takes those shared labels plus its own.
			if (string.IsNullOrEmpty(tenantId))
			{
				attachmentLabelIds = attachmentLabels
					.Where(x => ((AttachmentLabel)x).TenantId == null)
					.Select(x => ((DomainEntity)x).Id)
					.ToArray();
			}
			else
			{
				attachmentLabelIds = attachmentLabels
					.Where(x => ((AttachmentLabel)x).TenantId == null || ((AttachmentLabel)x).TenantId == tenantId)
					.Select(x => ((DomainEntity)x).Id)
					.ToArray();
			}

			// File names from every source are gathered here, duplicates included. They are made
			// distinct only when processed.
			var files = new List<string>();

			// Find the theme related files referenced under a specific tenant
			var themeFiles = await FindThemeFiles(tenantId);
			// The theme, user, asset and form finders return null for the global tenant. The null
			// check lets those sources be skipped without failing.
			if (themeFiles != null && themeFiles.Any())
			{
				files.AddRange(themeFiles);

				totalDocuments += (ulong)files.Count;

				OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
				{
					Status = "In Progress",
					TotalDocuments = totalDocuments
				});
			}

			// Find the user related attached files referenced under a specific tenant
			var userFiles = await FindUserFiles(tenantId);
			if (userFiles != null && userFiles.Any())
			{
				files.AddRange(userFiles);

				totalDocuments += (ulong)files.Count;

				OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
				{
					Status = "In Progress",
					TotalDocuments = totalDocuments
				});
			}

			// Find the asset related attached files referenced under a specific tenant
			var assetFiles = await FindAssetFiles(tenantId, attachmentLabelIds);
			if (assetFiles != null && assetFiles.Any())
			{
				files.AddRange(assetFiles);

				totalDocuments += (ulong)files.Count;

				OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
				{
					Status = "In Progress",
					TotalDocuments = totalDocuments
				});
			}

			// Find the asset template related attached files referenced under a specific tenant
			var assetTemplateFiles = await FindAssetTemplateFiles(tenantId, attachmentLabelIds);
			if (assetTemplateFiles != null && assetTemplateFiles.Any())
			{
				files.AddRange(assetTemplateFiles);

				totalDocuments += (ulong)files.Count;

				OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
				{
					Status = "In Progress",
					TotalDocuments = totalDocuments
				});
			}

			// Find the form related attached files referenced under a specific tenant
			var formFiles = await FindFormFiles(tenantId, attachmentLabelIds);
			if (formFiles != null && formFiles.Any())
			{
				files.AddRange(formFiles);

				totalDocuments += (ulong)files.Count;

				OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
				{
					Status = "In Progress",
					TotalDocuments = totalDocuments
				});
			}

			// Find the form template related attached files referenced under a specific tenant
			var formTemplateFiles = await FindFormTemplateFiles(tenantId, attachmentLabelIds);
			if (formTemplateFiles != null && formTemplateFiles.Any())
			{
				files.AddRange(formTemplateFiles);

				totalDocuments += (ulong)files.Count;

				OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
				{
					Status = "In Progress",
					TotalDocuments = totalDocuments
				});
			}

			// Process all files atomically
			foreach (var file in files.Distinct())
			{
				// Files already present for the tenant are not fetched again. A file the shared
				// store does not return is skipped, but it still counts toward completed
				// documents.
				if (!await _fileDomainService.Exists(tenantId, file))
				{
					var retrievedFile = await _fileReplicationRepository.FindById(tenantId, file, nameof(PullReplication));

					if (retrievedFile != null)
					{
						await _fileDomainService.SyncFile(tenantId, file, retrievedFile.Contents);
					}
				}

				// Reported for every distinct file, whether it was downloaded, already present or
				// missing from the store.
				OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
				{
					Status = "In Progress",
					CompletedDocuments = ++completedDocuments,
					TotalDocuments = totalDocuments
				});
			}

			return true;
		}

		/// <summary>
		/// Push all the created or deleted files from the specified tenant to the global tenant.
		/// </summary>
		/// <param name="tenantId">Tenant ID</param>
		/// <returns>A <see cref="Task{TResult}" /> representing the result of the asynchronous operation.</returns>
		public async Task<bool> PushReplication(string tenantId)
		{
			// New and deleted files are read before anything is pushed. The total below therefore
			// reflects the state at the start of this push.
			var newFiles = await _fileDomainService.GetNewFiles(tenantId);
			var deletedFiles = await _fileDomainService.GetDeletedFiles(tenantId);

			// The total adds this push's work to what is already completed. For example, 10
			// completed, 3 new and 2 deleted gives 15. If either array is null, the lifted sum is
			// null and Convert.ToUInt64 turns it into 0.
			totalDocuments = completedDocuments + Convert.ToUInt64(newFiles?.Length + deletedFiles?.Length);

			foreach (var file in newFiles)
			{
				// The file is added to the shared store before it is moved to the main folder. A
				// file that is moved has therefore already been pushed.
				await _fileReplicationRepository.Add(tenantId, file, nameof(PushReplication));
				await _fileDomainService.MoveFileToMainFolder(tenantId, file.Id);

				OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
				{
					Status = "Pushing",
					CompletedDocuments = ++completedDocuments,
					TotalDocuments = totalDocuments
				});
			}

			foreach (var file in deletedFiles)
			{
				// A deleted file unknown to the shared store is added first. Remove then always
				// acts on an entry the store holds, and the deletion is recorded there before the
				// local copy is removed.
				if (!await _fileReplicationRepository.Exists(tenantId, file.Id))
				{
					await _fileReplicationRepository.Add(tenantId, file, nameof(PushReplication));
				}
				await _fileReplicationRepository.Remove(tenantId, file.Id, nameof(PushReplication));
				// The local file is removed only after the shared store has removed it.
				await _fileDomainService.Remove(tenantId, file.Id);

				OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
				{
					Status = "Pushing",
					CompletedDocuments = ++completedDocuments,
					TotalDocuments = totalDocuments
				});
			}

			return true;
		}

		/// <summary>
		/// Start file replication.
		/// </summary>
		/// <param name="tenantIds">Array of Tenant IDs</param>
		/// <returns>A <see cref="Task" /> representing the result of the asynchronous operation.</returns>
		public async Task StartReplication(string[] tenantIds)
		{
			stopRequested = false;

			// Sent before any work starts, with both counts at zero, so listeners can reset their
			// display.
			OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
			{
				Status = "Initializing",
				CompletedDocuments = 0,
				TotalDocuments = 0
			});

			// Pushing files under global tenant
			if (!await PushReplication(string.Empty))
			{
				// On error the total is reported as equal to completed, so progress shows as
				// finished at the point where it stopped. No later tenant is processed.
				OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
				{
					Status = "Error",
					CompletedDocuments = completedDocuments,
					TotalDocuments = completedDocuments
				});

				return;
			}

			// Pulling files under global tenant
			if (!await PullReplication(string.Empty))
			{
				OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
				{
					Status = "Error",
					CompletedDocuments = completedDocuments,
					TotalDocuments = completedDocuments
				});

				return;
			}

			// Processing files under all given tenant except global tenant
			foreach (var tenantId in tenantIds.Where(x => x != "global"))
			{
				if (stopRequested)
				{
					OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
					{
						Status = "Stopped",
						CompletedDocuments = completedDocuments,
						TotalDocuments = completedDocuments
					});

					return;
				}

				// Pushing files under a tenant
				if (!await PushReplication(tenantId))
				{
					OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
					{
						Status = "Error",
						CompletedDocuments = completedDocuments,
						TotalDocuments = completedDocuments
					});

					return;
				}

				// Pulling files under a tenant
				if (!await PullReplication(tenantId))
				{
					OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
					{
						Status = "Error",
						CompletedDocuments = completedDocuments,
						TotalDocuments = completedDocuments
					});

					return;
				}
			}

			// As with errors, the final report sets total to completed.
			OnFileReplicationStatusReported.Invoke(this, new DataReplicationStatusEventArgs
			{
				Status = "Completed",
				CompletedDocuments = completedDocuments,
				TotalDocuments = completedDocuments
			});
		}

		/// <summary>
		/// Stops the running replication: the tenant being replicated is finished, the rest are
		/// left out.
		/// </summary>
		public Task StopReplication()
		{
			stopRequested = true;
			return Task.CompletedTask;
		}
		#endregion Methods

		#region Private Methods

		/// <summary>
		/// Find all the asset related attached files referenced under a specific tenant
		/// </summary>
		/// <param name="tenantId">Tenant ID</param>
		/// <param name="attachmentLabelIds">Array of attachment label IDs</param>
		/// <returns>A <see cref="Task{TResult}" /> representing the result of the asynchronous operation.</returns>
		private async Task<string[]> FindAssetFiles(string tenantId, string[] attachmentLabelIds)
		{
			// Assets are only gathered for a named tenant. For the global tenant this returns
			// null, not an empty array.
			if (string.IsNullOrEmpty(tenantId))
			{
				return null;
			}

			var assets = await _assetDomainService.Search(tenantId, x => x.TenantId == tenantId, true, false, false);
			var files = new List<string>();

			// Only images with a non-empty internal name are kept. Entries with a null image or a
			// blank name are ignored.
			var imagesCollection = assets.Where(x => x.Image != null && !string.IsNullOrEmpty(x.Image.InternalName))
									   .Select(x => x.Image.InternalName)
									   .ToList();
			if (imagesCollection != null && imagesCollection.Any())
			{
				files.AddRange(imagesCollection);
			}

			var diagramsCollection = assets.Where(x => x.Diagram != null && !string.IsNullOrEmpty(x.Diagram.InternalName))
										   .Select(x => x.Diagram.InternalName);
			if (diagramsCollection != null && diagramsCollection.Any())
			{
				files.AddRange(diagramsCollection);
			}

			// Only attachments whose label is in the allowed list are pulled. Attachments with
			// other labels, or without a name, are left out.
			var attachmentsCollection = assets.Where(x => x.Attachments != null && x.Attachments.Any())
											  .SelectMany(x => x.Attachments
													.Where(y => attachmentLabelIds.Contains(y.AttachmentLabelId) && !string.IsNullOrEmpty(y.InternalName))
													.Select(z => z.InternalName));
			if (attachmentsCollection != null && attachmentsCollection.Any())
			{
				files.AddRange(attachmentsCollection);
			}

			return files.ToArray();
		}

		/// <summary>
		/// Find all the asset template related attach files referenced under a specific tenant
		/// </summary>
		/// <param name="tenantId">Tenant ID</param>
		/// <param name="attachmentLabelIds">Array of attachment label IDs</param>
		/// <returns>A <see cref="Task{TResult}" /> representing the result of the asynchronous operation.</returns>
		private async Task<string[]> FindAssetTemplateFiles(string tenantId, string[] attachmentLabelIds)
		{
			// Unlike assets, asset templates are also searched for the global tenant, where the
			// filter matches the empty tenant ID.
			var assetTemplates = await _assetTemplateDomainService.Search(tenantId, x => x.TenantId == tenantId, false, false);
			var files = new List<string>();

			var imagesCollection = assetTemplates.Where(x => x.Image != null && !string.IsNullOrEmpty(x.Image.InternalName))
												 .Select(x => x.Image.InternalName)
												 .ToList();
			if (imagesCollection != null)
			{
				files.AddRange(imagesCollection);
			}

			var diagramsCollection = assetTemplates.Where(x => x.Diagram != null && !string.IsNullOrEmpty(x.Diagram.InternalName))
												   .Select(x => x.Diagram.InternalName);
			if (diagramsCollection != null)
			{
				files.AddRange(diagramsCollection);
			}

			// Attachments are filtered by the same allowed label list as asset attachments.
			var attachmentsCollection = assetTemplates.Where(x => x.Attachments != null && x.Attachments.Any())
													  .SelectMany(x => x.Attachments
															.Where(y => attachmentLabelIds.Contains(y.AttachmentLabelId) && !string.IsNullOrEmpty(y.InternalName))
															.Select(z => z.InternalName));
			if (attachmentsCollection != null && attachmentsCollection.Any())
			{
				files.AddRange(attachmentsCollection);
			}

			return files.ToArray();
		}

		/// <summary>
		/// Find all the form related attach files referenced under a specific tenant
		/// </summary>
		/// <param name="tenantId">Tenant ID</param>
		/// <param name="attachmentLabelIds">Array of attachment label IDs</param>
		/// <returns>A <see cref="Task{TResult}" /> representing the result of the asynchronous operation.</returns>
		private async Task<string[]> FindFormFiles(string tenantId, string[] attachmentLabelIds)
		{
			// Forms are only gathered for a named tenant. The global tenant gets null.
			if (string.IsNullOrEmpty(tenantId))
			{
				return null;
			}

			var forms = await _formDomainService.Search(tenantId, x => x.TenantId == tenantId, false);
			var files = new List<string>();

			var diagramsCollection = forms.Where(x => x.Diagram != null && !string.IsNullOrEmpty(x.Diagram.InternalName))
										  .Select(x => x.Diagram.InternalName);
			if (diagramsCollection != null)
			{
				files.AddRange(diagramsCollection);
			}

			var attachmentsCollection = forms.Where(x => x.Attachments != null && x.Attachments.Any())
											 .SelectMany(x => x.Attachments
												.Where(y => attachmentLabelIds.Contains(y.AttachmentLabelId) && !string.IsNullOrEmpty(y.InternalName))
												.Select(z => z.InternalName));

			if (attachmentsCollection != null && attachmentsCollection.Any())
			{
				files.AddRange(attachmentsCollection);
			}

			// Attachments on form fields are taken whatever their label, unlike attachments on the
			// form itself, which must carry an allowed label.
			var formSectionsCollection = forms.Where(form => form.FormSections != null && form.FormSections.Any())
											  .SelectMany(form => form.FormSections
											  .Where(section => section.FormFields != null && section.FormFields.Any())
											  .SelectMany(section => section.FormFields)
											  .Where(formField => formField.Attachments != null && formField.Attachments.Any())
											  .SelectMany(x => x.Attachments)
											  .Where(x => !string.IsNullOrEmpty(x.InternalName))
											  .Select(x => x.InternalName));

			if (formSectionsCollection != null && formSectionsCollection.Any())
			{
				files.AddRange(formSectionsCollection);
			}

			// Only fields of type Signature with a named signature image contribute. A Signature
			// object on any other field type is ignored.
			var signatureCollection = forms.Where(form => form.FormSections != null && form.FormSections.Any())
											  .SelectMany(form => form.FormSections
											  .Where(section => section.FormFields != null && section.FormFields.Any())
											  .SelectMany(section => section.FormFields)
											  .Where(formField => formField.Type == FormFieldType.Signature && formField.Signature != null && !string.IsNullOrEmpty(formField.Signature.InternalName))
											  .Select(x => x.Signature.InternalName));

			if (signatureCollection != null && signatureCollection.Any())
			{
				files.AddRange(signatureCollection);
			}

			return files.ToArray();
		}

		/// <summary>
		/// Find all the form template related attach files referenced under a specific tenant
		/// </summary>
		/// <param name="tenantId">Tenant ID</param>
		/// <param name="attachmentLabelIds">Array of attachment label IDs</param>
		/// <returns>A <see cref="Task{TResult}" /> representing the result of the asynchronous operation.</returns>
		private async Task<string[]> FindFormTemplateFiles(string tenantId, string[] attachmentLabelIds)
		{
			// Form templates are read for every tenant, including the global one, and are not
			// filtered by attachment label.
			var forms = await _formTemplateDomainService.GetAll(tenantId, false);
			var files = new List<string>();

			var diagramsCollection = forms.Where(x => x.FormDiagram != null && !string.IsNullOrEmpty(x.FormDiagram.InternalName))
											  .Select(x => x.FormDiagram.InternalName);

			if (diagramsCollection != null)
			{
				files.AddRange(diagramsCollection);
			}

			// Only field diagrams with a non-empty internal name are collected. Sections or fields
			// that are null or empty are skipped.
			var formSectionsCollection = forms.Where(form => form.FormTemplateSections != null && form.FormTemplateSections.Any())
											  .SelectMany(form => form.FormTemplateSections
											  .Where(section => section.FormTemplateFields != null && section.FormTemplateFields.Any())
											  .SelectMany(section => section.FormTemplateFields)
											  .Where(formField => formField.FieldDiagram != null && !string.IsNullOrEmpty(formField.FieldDiagram.InternalName))
											  .Select(x => x.FieldDiagram.InternalName));

			if (formSectionsCollection != null && formSectionsCollection.Any())
			{
				files.AddRange(formSectionsCollection);
			}

			return files.ToArray();
		}

		/// <summary>
		/// Find all the theme related files referenced under a specific tenant
		/// </summary>
		/// <param name="tenantId">Tenant ID</param>
		/// <returns>A <see cref="Task{TResult}" /> representing the result of the asynchronous operation.</returns>
		private async Task<string[]> FindThemeFiles(string tenantId)
		{
			// Themes are only gathered for a named tenant. The global tenant gets null.
			if (string.IsNullOrEmpty(tenantId))
			{
				return null;
			}

			var theme = await _themeDomainService.GetCurrent(tenantId);

			var files = new List<string>();

			// The banner logo is included only when it exists and has an internal name.
			if (theme.BannerLogo != null && !string.IsNullOrEmpty(theme.BannerLogo.InternalName))
			{
				files.Add(theme.BannerLogo.InternalName);
			}

			if (theme.ReportTemplate != null && theme.ReportTemplate.Any())
			{
				foreach (var reportTemplate in theme.ReportTemplate)
				{
					// Header and footer logos are added as a pair. If either name is empty,
					// neither logo of that report template is pulled.
					if (!string.IsNullOrEmpty(reportTemplate.ReportHeaderLogo.InternalName) && !string.IsNullOrEmpty(reportTemplate.ReportFooterLogo.InternalName))
					{
						files.Add(reportTemplate.ReportHeaderLogo.InternalName);
						files.Add(reportTemplate.ReportFooterLogo.InternalName);
					}
				}
			}

			return files.ToArray();
		}

		/// <summary>
		/// Find all the user profile related attached files referenced under a specific tenant
		/// </summary>
		/// <param name="tenantId">Tenant ID</param>
		/// <returns>A <see cref="Task{TResult}" /> representing the result of the asynchronous operation.</returns>
		private async Task<string[]> FindUserFiles(string tenantId)
		{
			// User signatures are only gathered for a named tenant. The global tenant gets null.
			if (string.IsNullOrEmpty(tenantId))
			{
				return null;
			}

			var users = await _userDomainService.GetAll(tenantId);
			var files = new List<string>();

			// Users without a signature image, or with a blank internal name, contribute nothing.
			var signatureCollection = users.Where(x => x.SignatureImage != null && !string.IsNullOrEmpty(x.SignatureImage.InternalName))
											.Select(x => x.SignatureImage.InternalName);
			if (signatureCollection != null && signatureCollection.Any())
			{
				files.AddRange(signatureCollection);
			}

			return files.ToArray();
		}

		#endregion Private Methods
	}
}
