/*
 * Moves assets to another owner, another tenant, or both, by creating copies in the target tenant
 * and then optionally deleting the originals. MoveAssets validates the request first. It then
 * loads the target owner's locations, the target tenant's customers and the target form templates
 * once, and processes asset ids in pages of 500. For each asset it sets the new owner and
 * location, re-points tags, schedules and files when the tenant changes, creates the copy and
 * copies its forms. The source is deleted only when every form copy succeeded. Problems are
 * gathered as messages instead of being thrown. Success is written back to the AssetMoveData,
 * while ResultMessages is set only when validation fails.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.Ignite.Messaging;
using System;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Locations;
using PribeVio.TESSALink.Model.Tenants;

namespace PribeVio.TESSALink.Domain
{
	public class AssetMoveDomainService : IAssetMoveDomainService
	{
		private readonly IAssetDomainService _assetDomainService;
		private readonly IFileDomainService _fileDomainService;
		private readonly IFormDomainService _formDomainService;
		private readonly IFormTemplateDomainService _formTemplateDomainService;
		private readonly ILocationDomainService _locationDomainService;
		private readonly ITenantDomainService _tenantDomainService;

		/// <summary>
		/// Every dependency is required, and a null one throws TESSALinkException with the
		/// parameter's name.
		/// </summary>
		public AssetMoveDomainService(IAssetDomainService assetDomainService, IFileDomainService fileDomainService, ILocationDomainService locationDomainService, ITenantDomainService tenantDomainService, IFormTemplateDomainService formTemplateDomainService, IFormDomainService formDomainService)
		{
			_fileDomainService = fileDomainService ?? throw new TESSALinkException(nameof(fileDomainService));
			_formTemplateDomainService = formTemplateDomainService ?? throw new TESSALinkException(nameof(formTemplateDomainService));
			_locationDomainService = locationDomainService ?? throw new TESSALinkException(nameof(locationDomainService));
			_tenantDomainService = tenantDomainService ?? throw new TESSALinkException(nameof(tenantDomainService));
			_formDomainService = formDomainService ?? throw new TESSALinkException(nameof(formDomainService));
			_assetDomainService = assetDomainService ?? throw new TESSALinkException(nameof(assetDomainService));
		}

		public async Task MoveAssets(string tenantId, AssetMoveData assetMoveData)
		{
			List<string> validationMessages = await ValidateAssetsMove(tenantId, assetMoveData);

			// When validation fails, the method returns before any asset is read or changed. This
			// is the only path that fills ResultMessages.
			if (validationMessages.Any())
			{
				assetMoveData.Success = false;
				assetMoveData.ResultMessages = validationMessages.ToArray();
				return;
			}

			// Validation has already replaced an empty TargetTenantId with tenantId, so leaving
			// the target tenant out means the tenant does not change.
			bool changeTenant = assetMoveData.TargetTenantId != tenantId;
			bool changeOwner = !string.IsNullOrEmpty(assetMoveData.TargetOwnerId);

			// These lookups run once per move rather than once per asset. Owner locations are
			// loaded only when the owner changes, and form templates only when the tenant changes.
			ILocation[] targetOwnerLocations = changeOwner ? await _locationDomainService.GetAll(assetMoveData.TargetOwnerId): Array.Empty<ILocation>();
			ITenant[] targetTenantCustomers = await _tenantDomainService.GetCustomersAndBranches(assetMoveData.TargetTenantId);
			IFormTemplate[] targetTenantFormTemplates = changeTenant ? await _formTemplateDomainService.GetAll(assetMoveData.TargetTenantId) : Array.Empty<IFormTemplate>();


			// Integer division gives the last page index. With 1200 ids, totalPages is 2 and the
			// pages hold 500, 500 and 200 ids. With exactly 1000 ids, the third page passes an
			// empty array to GetByIds.
			int totalPages = assetMoveData.AssetIds.Count() / 500;
			for (int page = 0; page <= totalPages; page++)
			{
				var ids = assetMoveData.AssetIds.Skip(page * 500).Take(500);
				var assetsToMove = await _assetDomainService.GetByIds(tenantId, ids.ToArray(), changeOwner, false, changeTenant);

				for (global::System.Int32 i = 0; i < assetsToMove.Length; i++)
				{
					IAsset assetToMove = assetsToMove[i];

					if (!changeOwner)
					{
						// When the owner stays the same, the asset's current owner must be among
						// the target tenant's customers and branches. Otherwise the asset is
						// skipped with a message.
						if (!targetTenantCustomers.Any(x => ((Tenant)x).Id == assetToMove.OwnerId))
						{
							validationMessages.Add($"Asset {((Asset)assetToMove).Id} cannot be moved because it's owner ({assetToMove.OwnerId}) is not a customer of target tenant ({assetMoveData.TargetTenantId}).");
							continue;
						}

						if (!string.IsNullOrEmpty(assetMoveData.TargetLocationId))
						{
							try
							{
								// The lookup serves only as an existence check. Any exception
								// means the target location is not found under the asset's owner,
								// and the asset is skipped.
								await _locationDomainService.GetById(assetToMove.OwnerId, assetMoveData.TargetLocationId);
							}
							catch
							{
								validationMessages.Add($"Asset {((Asset)assetToMove).Id} cannot be moved because the target location ({assetMoveData.TargetLocationId}) doesn't belong to it's owner ({assetToMove.OwnerId}).");
								continue;
							}
							((Asset)assetToMove).SetLocationId(assetMoveData.TargetLocationId);

						}
					}
					else
					{
						((Asset)assetToMove).SetOwnerId(assetMoveData.TargetOwnerId);
						// Without a target location, the asset goes to the new owner's location
						// of its current location's name, which is created there if missing.
						if (string.IsNullOrEmpty(assetMoveData.TargetLocationId) && assetToMove.Location != null)
						{
							// Location names are compared case-insensitively. Two null names also
							// match, because null?.ToLower() is null on both sides.
							ILocation targetLocation = targetOwnerLocations.FirstOrDefault(x => x.Name?.ToLower() == assetToMove.Location.Name?.ToLower());
							if (targetLocation == null)
							{
								targetLocation = await _locationDomainService.CreateNew(assetMoveData.TargetOwnerId, Location.CreateNew(assetMoveData.TargetOwnerId, assetToMove.Location.Name));
								// The new location is appended to the cached array, so later
								// assets in this move that come from the same location name reuse
								// it instead of creating another.
								targetOwnerLocations = targetOwnerLocations.Append(targetLocation).ToArray();
							}
							((Asset)assetToMove).SetLocationId(((Location)targetLocation).Id);
						}
						else
						{
							((Asset)assetToMove).SetLocationId(assetMoveData.TargetLocationId);
						}
					}

					if (changeTenant)
					{
						foreach (var tag in assetToMove.Tags)
						{
							tag.TenantId = assetMoveData.TargetTenantId;
						}

						// CreateAssetSchedulesOnTarget must have a value, because calling .Value
						// on a null flag throws InvalidOperationException.
						if (assetMoveData.CreateAssetSchedulesOnTarget.Value)
						{
							foreach (var schedule in assetToMove.Schedules)
							{
								schedule.TenantId = assetMoveData.TargetTenantId;
								// A schedule keeps a target template with the same name, compared
								// case-insensitively. If there is none, the template is
								// distributed from the source when dependency creation is allowed.
								// Otherwise a message is recorded, but the asset is still moved.
								var targetFormTemplate = targetTenantFormTemplates.FirstOrDefault(x => x.Name?.ToLower() == schedule.Template?.Name?.ToLower());

								if (targetFormTemplate != null)
								{
									schedule.TemplateId = ((FormTemplate)targetFormTemplate).Id;
								}
								else if (assetMoveData.CreateDependenciesOnTarget.Value)
								{
									var distributedTemplate = await _formTemplateDomainService.GetOrDistributeFormTemplate(tenantId, assetMoveData.TargetTenantId, schedule.TemplateId);
									schedule.TemplateId = ((FormTemplate)distributedTemplate).Id;
								}
								else
								{
									validationMessages.Add($"Asset {((Asset)assetToMove).Id} cannot be moved because form template ({schedule.Template.Name}) of the schedule ({schedule.Id}) does not exist in the target tenant ({assetMoveData.TargetTenantId}) and the parameters is not configured to create dependencies on target.");
								}
							}
						}

						// Each file is copied from its own tenant, or from the source tenant when
						// its TenantId is null. The returned internal name then replaces the old
						// one. A failed copy skips the asset, and files already copied for it are
						// not removed.
						try
						{
							if (assetToMove.Image != null && !string.IsNullOrEmpty(assetToMove.Image.InternalName))
							{
								string newInternalName = await _fileDomainService.CopyFile(assetToMove.Image.TenantId ?? tenantId, assetMoveData.TargetTenantId, assetToMove.Image.InternalName, assetToMove.Image.InternalName);
								assetToMove.Image.InternalName = newInternalName;
								assetToMove.Image.TenantId = assetMoveData.TargetTenantId;
							}

							if (assetToMove.Diagram != null && !string.IsNullOrEmpty(assetToMove.Diagram.InternalName))
							{
								string newInternalName = await _fileDomainService.CopyFile(assetToMove.Diagram.TenantId ?? tenantId, assetMoveData.TargetTenantId, assetToMove.Diagram.InternalName, assetToMove.Diagram.InternalName);
								assetToMove.Diagram.InternalName = newInternalName;
								assetToMove.Diagram.TenantId = assetMoveData.TargetTenantId;
							}

							foreach (var attachment in assetToMove.Attachments)
							{
								if (attachment != null && !string.IsNullOrEmpty(attachment.InternalName))
								{
									string newInternalName = await _fileDomainService.CopyFile(attachment.TenantId ?? tenantId, assetMoveData.TargetTenantId, attachment.InternalName, attachment.InternalName);
									attachment.InternalName = newInternalName;
									attachment.TenantId = assetMoveData.TargetTenantId;
								}
							}
						}
						catch (Exception e)
						{
							validationMessages.Add($"An error ocurred copying the files of asset {((Asset)assetToMove).Id}. Error: {e.Message}");
							continue;
						}
					}

					IAsset newAsset;
					try
					{
						((Asset)assetToMove).SetCreatorId(assetMoveData.TargetTenantId);
						// The copy is built from the source asset after its owner, location, tags,
						// schedules and files were changed above.
						newAsset = await this._assetDomainService.CreateNew(assetMoveData.TargetTenantId, Asset.CreateNew(assetMoveData.TargetTenantId, assetToMove));

						if (assetToMove.Schedules != null)
						{
							// Creating the copy does not keep completion dates. When any source
							// schedule has one, each copied schedule takes the date of the source
							// schedule with the same TemplateId and StartDate, or null if none
							// matches. The copy is then saved again.
							if (assetToMove.Schedules.Count(c => c.LastCompletedDate != null) > 0)
							{
								foreach (var assetSchedules in newAsset.Schedules)
								{
									assetSchedules.LastCompletedDate = assetToMove.Schedules.FirstOrDefault(m => m.TemplateId.Equals(assetSchedules.TemplateId) && m.StartDate.Equals(assetSchedules.StartDate))?.LastCompletedDate;
								}
								await this._assetDomainService.Update(assetMoveData.TargetTenantId, ((Asset)newAsset).Id, newAsset, false, true, true);
							}
						}

					}
					catch (Exception e)
					{
						// If creating the copy fails, the asset's forms are not copied and the
						// source asset is left in place.
						validationMessages.Add($"An error ocurred creating the copy of asset {((Asset)assetToMove).Id}. Error: {e.Message}");
						continue;
					}


					bool canDeleteOriginAsset = true;
					List<Form> copiedForms = new List<Form>();
					// Forms are read from the source tenant by the original asset id. Each one is
					// pointed at the new asset before it is copied.
					foreach (var formToMove in await _formDomainService.GetByAssetId(tenantId, ((Asset)assetToMove).Id))
					{
						((Form)formToMove).Asset = new FormAsset(newAsset);
						Exception exToThrow = null;
						try
						{
							if (changeTenant)
							{
								// Only fields that have attachments, or a signature with an
								// internal name, need their files copied to the target tenant.
								var attachmentFields = formToMove.FormSections.SelectMany(x => x.FormFields).Where(x => x.Attachments != null && x.Attachments.Any() || (x.Signature != null && !string.IsNullOrEmpty(x.Signature.InternalName)));
								foreach (var field in attachmentFields)
								{
									if (field.Attachments != null && field.Attachments.Any())
									{
										foreach (var attachment in field.Attachments)
										{
											if (attachment != null && !string.IsNullOrEmpty(attachment.InternalName))
											{
												string newInternalName = await _fileDomainService.CopyFile(attachment.TenantId ?? tenantId, assetMoveData.TargetTenantId, attachment.InternalName, attachment.InternalName);
												attachment.InternalName = newInternalName;
												attachment.TenantId = assetMoveData.TargetTenantId;
											}
										}
									}
									if (field.Signature != null && !string.IsNullOrEmpty(field.Signature.InternalName))
									{
										string newInternalName = await _fileDomainService.CopyFile(field.Signature.TenantId ?? tenantId, assetMoveData.TargetTenantId, field.Signature.InternalName, field.Signature.InternalName);
										field.Signature.InternalName = newInternalName;
										field.Signature.TenantId = assetMoveData.TargetTenantId;
									}
								}

								foreach (var attachment in formToMove.Attachments)
								{
									if (attachment != null && !string.IsNullOrEmpty(attachment.InternalName))
									{
										string newInternalName = await _fileDomainService.CopyFile(attachment.TenantId ?? tenantId, assetMoveData.TargetTenantId, attachment.InternalName, attachment.InternalName);
										attachment.InternalName = newInternalName;
										attachment.TenantId = assetMoveData.TargetTenantId;
									}
								}
							}

							// Form.CreateNew builds the target form from the source form after its
							// asset reference and file names have been changed.
							await this._formDomainService.CreateNew(assetMoveData.TargetTenantId, Form.CreateNew(assetMoveData.TargetTenantId, formToMove));
						}
						catch (Exception ex)
						{
							exToThrow = ex;
						}

						// A failed form copy removes the new target asset, keeps the source asset,
						// and stops copying this asset's remaining forms. No source form is
						// removed.
						if (exToThrow != null)
						{
							validationMessages.Add($"An error ocurred creating the copy of form {((Form)formToMove).Id}. The related asset will be removed {((Asset)newAsset).Id}. Error: {exToThrow.Message}");
							canDeleteOriginAsset = false;
							try
							{
								await this._assetDomainService.RemoveById(assetMoveData.TargetTenantId, ((Asset)newAsset).Id);
							}
							catch (Exception e)
							{
								validationMessages.Add($"An error ocurred deleting the asset {((Asset)newAsset).Id} from target, during the forms copy. Error: {e.Message}");
							}
							break;
						}

						// Only forms whose copy succeeded are tracked, and only these are deleted
						// from the source later.
						copiedForms.Add((Form)formToMove);
					}

					// The source forms and the source asset are deleted only if all of its forms
					// were copied. A failed form delete is recorded and the move continues.
					if (canDeleteOriginAsset)
					{
						// RemoveFromSource must have a value. When it is false, a fully copied
						// asset and its forms stay in the source as well.
						if (assetMoveData.RemoveFromSource.Value)
						{
							foreach (var copiedForm in copiedForms)
							{
								try
								{
									await this._formDomainService.RemoveById(tenantId, copiedForm.Id);
								}
								catch (Exception e)
								{
									validationMessages.Add($"An error ocurred deleting the form {copiedForm.Id} from origin. The copy was successfully created on target ({copiedForm.Id}). Error: {e.Message}");
								}
							}

							try
							{
								await this._assetDomainService.RemoveById(tenantId, ((Asset)assetToMove).Id);
							}
							catch (Exception e)
							{
								validationMessages.Add($"An error ocurred deleting the asset {((Asset)assetToMove).Id} from origin. The copy was successfully created on target ({((Asset)assetToMove).Id}). Error: {e.Message}");
							}
						}
					}
				}

			}

			// Any message added during the loop makes the move unsuccessful. This includes
			// non-fatal ones, such as a missing schedule template or a failed delete from the
			// source.
			assetMoveData.Success = !validationMessages.Any();
		}


		/// <summary>
		/// Gathers every validation failure instead of stopping at the first one. As a side effect
		/// it fills an empty TargetTenantId with the source tenant, which MoveAssets depends on.
		/// </summary>
		private async Task<List<string>> ValidateAssetsMove(string tenantId, AssetMoveData assetMoveData)
		{
			List<string> validationMessages = new List<string>();

			try
			{
				// The tenant lookup is only an existence check, so any exception is reported as a
				// missing tenant.
				await _tenantDomainService.GetById(tenantId);
			}
			catch
			{
				validationMessages.Add($"Source tenant ({tenantId}) not found.");
			}

			if (string.IsNullOrEmpty(assetMoveData.TargetTenantId))
			{
				assetMoveData.TargetTenantId = tenantId;
			}
			else
			{
				try
				{
					await _tenantDomainService.GetById(assetMoveData.TargetTenantId);
				}
				catch
				{
					validationMessages.Add($"Target tenant ({assetMoveData.TargetTenantId}) not found .");
				}
			}

			if (!string.IsNullOrEmpty(assetMoveData.TargetOwnerId))
			{
				try
				{
					ITenant targetOwner = await _tenantDomainService.GetById(assetMoveData.TargetOwnerId);
					// An owner that is the target tenant itself needs no customer relation. Any
					// other owner must list the target tenant in CustomerOf.
					if (assetMoveData.TargetTenantId != assetMoveData.TargetOwnerId)
					{
						if (targetOwner.CustomerOf == null || !targetOwner.CustomerOf.Contains(assetMoveData.TargetTenantId))
						{
							validationMessages.Add($"Cannot move the assets because target owner ({assetMoveData.TargetOwnerId}) is not a customer of the target tenant ({assetMoveData.TargetTenantId}).");
						}
					}
				}
				catch
				{
					validationMessages.Add($"Target owner  ({assetMoveData.TargetOwnerId}) not found.");
				}

				// Without dependency creation, a target location is required and must exist under
				// the target owner. This is checked only when the owner changes, and
				// CreateDependenciesOnTarget must have a value.
				if (!assetMoveData.CreateDependenciesOnTarget.Value)
				{
					if (string.IsNullOrEmpty(assetMoveData.TargetLocationId))
					{
						validationMessages.Add($"If dependecy creation on target is disabled, the target location of the target owner must be informed.");
					}
					else
					{
						try
						{
							ILocation targetLocation = await _locationDomainService.GetById(assetMoveData.TargetOwnerId, assetMoveData.TargetLocationId);
						}
						catch
						{
							validationMessages.Add($"Target location ({assetMoveData.TargetLocationId}) not found or doesn't belong to the target owner ({assetMoveData.TargetOwnerId}).");
						}
					}
				}

			}

			// An empty or null id list is reported here, so MoveAssets never pages over a null
			// AssetIds.
			if (assetMoveData.AssetIds == null || !assetMoveData.AssetIds.Any())
			{
				validationMessages.Add($"AssetIds param cannot be null or empty.");
			}

			return validationMessages;
		}
	}
}
