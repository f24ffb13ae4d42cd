/*
 * Covers saving the asset and loading the records that depend on it. InternalOnSave checks
 * required fields, creates or updates the asset through the asset domain service, and then
 * refreshes the location history, the list and the asset itself by calling InternalLoad again. The
 * loaders move stored dates to midnight of the local day and fill lookup collections: attachment
 * labels, eco circles, owners and templates. They also fetch image and diagram bytes by internal
 * file name. The remaining private handlers serve the file picker, the camera, form creation and
 * back navigation, sharing CurrentAction, FromModal and NeedsRefresh with the properties of the
 * class.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.FormTemplates;
using PribeVio.TESSALink.Model.WorkflowTemplates;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.TESSALink.Model.Tags;

namespace PribeVio.TESSALink.ViewModels.Assets.AssetDetails
{
    public partial class AssetDetailViewModel : DetailsViewModel<Asset>, IAssetDetailViewModel
    {
        private async Task InternalOnSave(bool isChangedOwner = false)
        {

            // The loading popup is shown first, and every exit path below hides it again,
            // including the validation failure and the owner-change shortcut.
            await _loadingService.ShowLoadingPopup(_translationService.Translate("Asset"));

            FromModal = false;

            this.CheckRequiredFields();

            if (!AllRequired)
            {
                await _loadingService.HideLoadingPopup();
                await _alertService.ShowError(_translationService.Translate("AllrequiredfieldsneedtofilledoutbeforetheAssetcanbesaved"));
                return;
            }

            // TagIds is rebuilt from Tags on every save; a null Tags list leaves TagIds null.
            this.Data.TagIds = this.Data.Tags?.Select(x => new TagAssociation
            {
                TagId = x.Id,
                TenantId = x.TenantId,
            }).ToArray();

            if (IsNew)
            {

                // The creator is stamped with the current user's TenantId. Creation and modified
                // dates use UTC, and a new asset starts with an empty status log.
                Data.CreatorId = CurrentUser.TenantId;
                Data.CreationDate = DateTime.UtcNow;
                Data.SetModifiedDate(DateTime.UtcNow);

                Data.StatusLog = new AssetStatus[0];

                // The create call goes through Context.Id, so Context must be set for new assets.
                var result = (Asset)await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).CreateNew(Context.Id, Data);

                Id = result.Id;
                // Storing the returned Id and clearing IsNew makes any later save take the update
                // branch.
                IsNew = false;
            }


            else
            {
                bool updateRelationship = false;
                // The relationship check runs only when the owner or location differs from the
                // values captured as the originals.
                if (_originalOwnerId != Data.OwnerId || _originalLocationId != Data.LocationId)
                {
                    var children = await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).GetChildrenById(Context.Id, Data.Id);
                    if (!string.IsNullOrEmpty(Data.ParentId) || (children != null && children.Any()))
                    {
                        // The loading popup is hidden while the yes/no question is open and shown
                        // again afterwards; the answer decides whether related assets move with
                        // this one.
                        await _loadingService.HideLoadingPopup();
                        if (await _alertService.ShowYesNoQuestion(_translationService.Translate("TheAssetYouSelectedHasChildrenOrIsAChildOfAnotherAssetWouldYouLikeToMoveAllAssetsInThisRelationship")))
                        {
                            updateRelationship = true;
                        }
                        await _loadingService.ShowLoadingPopup(_translationService.Translate("Asset"));
                    }
                }

                var result = (Asset)await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).Update(Data.TenantId, Data.Id, Data, updateRelationship);

                Id = result.Id;

                // When the owner changed, the method confirms the save, marks the asset clean and
                // navigates back. It returns before the reload, so InternalLoad is not called on
                // this path.
                if (isChangedOwner)
                {
                    await _loadingService.HideLoadingPopup();
                    await _alertService.ShowSuccess(_translationService.Translate("Entrysavedsuccessfully"));
                    this.UpdateList();
                    this.Data.SetIsDirty(false);
                    await _navigationService.GoBack();
                    return;
                }
            }

            // The normal path refreshes history and list, raises AssetSaved, switches to view mode
            // and reloads the asset. Only then is the popup hidden and the success message shown.
            OnLoadLocationHistory();
            this.UpdateList();
            this.AssetSaved();

            this.CurrentAction = AssetDetailsActions.ViewExisting;

            //Reload Asset
            await this.InternalLoad();
            await _loadingService.HideLoadingPopup();
            await _alertService.ShowSuccess(_translationService.Translate("Entrysavedsuccessfully"));
        }

        private async Task<ObservableCollection<Asset>> LoadAssetImages(IAsset[] assets)
        {
            // Assets are ordered newest first, and every element must really be an Asset or the
            // cast throws when the sequence is enumerated.
            var assetList = assets
                .OrderByDescending(x => x.CreationDate)
                .ToArray()
                .Cast<Asset>();

            foreach (var asset in assetList)
            {
                // One file request is awaited per asset that has an image, one after another. A
                // missing file leaves that asset's ImageBytes unchanged.
                if (asset.Image != null && !string.IsNullOrEmpty(asset.Image.InternalName))
                {
                    var file = await _domainServiceProxy.GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices()).GetFileByName(asset.TenantId, asset.Image.InternalName);
                    if (file != null)
                    {
                        asset.ImageBytes = file.Contents;
                    }

                }
            }

            return new ObservableCollection<Asset>(assetList);


        }

        private async Task LoadContext()
        {
            if (Data != null)
            {
                var tenant = await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(Data.TenantId);
                // Context is replaced only when the tenant and its corporate contact are found;
                // otherwise the previous Context stays.
                if (tenant != null && tenant.CorporateContact != null)
                {
                    this.Context = IdNameValueObject.CreateNew(Data.TenantId, tenant.CorporateContact?.Name);
                }
            }
        }

        private async Task LoadDependentRecords()
        {
            if (Data == null)
            {
                return;
            }

            // Each date is moved to midnight of its local day, stored back as UTC. For example,
            // 23:30 UTC on a device at UTC+2 becomes 01:30 local on the next day, truncates to
            // local midnight, and is stored as 22:00 UTC.
            Data.DateOfManufacture = Data.DateOfManufacture.HasValue ? Data.DateOfManufacture.Value.ToLocalTime().Date.ToUniversalTime() : Data.DateOfManufacture;
            Data.InServiceDate = Data.InServiceDate.HasValue ? Data.InServiceDate.Value.ToLocalTime().Date.ToUniversalTime() : Data.InServiceDate;
            Data.ExpiryDate = Data.ExpiryDate.HasValue ? Data.ExpiryDate.Value.ToLocalTime().Date.ToUniversalTime() : Data.ExpiryDate;

            var attachmentLabels = await _domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>(_currentSessionService.GetUseConnectedServices()).GetByForAsset(Data.TenantId);
            if (attachmentLabels != null && attachmentLabels.Any())
            {
                // Labels are rebuilt only when the service returns some, and each attachment then
                // gets its matching label, or null when none has its AttachmentLabelId.
                AttachmentLabels = new ObservableCollection<IdNameValueObject>(attachmentLabels.Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.Name)).OrderBy(x => x.Name).ToArray());
                if (Data.Attachments != null)
                {
                    foreach (var attachment in Data.Attachments)
                    {
                        attachment.AttachmentLabel = AttachmentLabels.FirstOrDefault(n => n.Id == attachment.AttachmentLabelId);
                        // Unlike the asset dates, the effective date is left as the local midnight
                        // value and is not converted back to UTC.
                        attachment.EffectiveDate = attachment.EffectiveDate.HasValue ? attachment.EffectiveDate.Value.ToLocalTime().Date : attachment.EffectiveDate;
                    }
                }
            }

            // Eco circles are loaded for the selected Context when it has an Id, otherwise for the
            // current user's tenant.
            var ecoCircleContext = Context != null && !string.IsNullOrEmpty(Context.Id) ? Context.Id : CurrentUser.TenantId;
            var ecoCircles = await _domainServiceProxy.GetServiceProxy<IEcoCircleDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(ecoCircleContext);
            // An empty or null result keeps whatever EcoCircles already held.
            if (ecoCircles != null && ecoCircles.Any())
            {
                EcoCircles = new ObservableCollection<IdNameValueObject>(ecoCircles.Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.Name)).OrderBy(x => x.Name).ToArray());
            }

            await LoadScheduleDependencies();

            if (Context != null)
            {
                // Owners are the customers and branches of the current user's tenant, named after
                // each corporate contact.
                var owners = (await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices())
                                                       .GetCustomersAndBranches(CurrentUser.TenantId))
                                                       .Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.CorporateContact.Name))
                                                       .ToList();
                // For an existing asset whose owner is not in that list, the owner is appended so
                // that the picker can still show it. This branch reads Data.Owner, so existing
                // assets need a loaded Owner.
                if (!IsNew && !owners.Any(x => x.Id == Data.Owner.Id))
                {
                    var owner = IdNameValueObject.CreateNew(Data.Owner.Id, Data.Owner.Name);
                    owners.Add(owner);
                    Data.OwnerId = Data.Owner.Id;
                }

                Owners = new ObservableCollection<IdNameValueObject>(owners);
            }

            this.Data = Data; //to fire property changed.
        }

        private async Task LoadImages()
        {
            // Image and diagram are handled the same way: with no file reference the bytes are
            // cleared, and a reference whose file is not found keeps the previous bytes.
            if (Data != null && Data.Image != null && !string.IsNullOrEmpty(Data.Image.InternalName))
            {
                var file = await _domainServiceProxy.GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices()).GetFileByName(Data.TenantId, Data.Image.InternalName);
                if (file != null)
                {
                    AssetImage = file.Contents;
                }

            }
            else
            {
                AssetImage = null;
            }

            if (Data != null && Data.Diagram != null && !string.IsNullOrEmpty(Data.Diagram.InternalName))
            {
                var file = await _domainServiceProxy.GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices()).GetFileByName(Data.TenantId, Data.Diagram.InternalName);
                if (file != null)
                {
                    AssetDiagram = file.Contents;
                }
            }
            else
            {
                AssetDiagram = null;
            }
        }

        private async Task LoadScheduleDependencies()
        {
            var templates = new List<Template>();
            // Both template lists are read for the current user's tenant, and their Length is read
            // directly.
            var workFlowTemplates = await _domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(CurrentUser.TenantId);
            var formTemplates = await _domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(_currentSessionService.GetUseConnectedServices()).GetAll(CurrentUser.TenantId);
            if (workFlowTemplates.Length > 0)
            {
                foreach (var template in workFlowTemplates)
                {
                    templates.Add(new Template { Id = template.Id, Name = template.Name, Type = TemplateType.Workflow });
                }
            }
            if (formTemplates.Length > 0)
            {
                foreach (var template in formTemplates)
                {
                    // Form templates flagged as test bench become Testbench entries and the others
                    // become Form entries; workflow templates are always Workflow.
                    templates.Add(new Template { Id = template.Id, Name = template.Name, Type = template.IsTestBenchForm ? TemplateType.Testbench : TemplateType.Form });
                }
            }

            // The collection is replaced only when it is null or its count differs, so an existing
            // list of the same size is kept, together with any templates added to it below.
            if (Templates == null || Templates.Count != templates.Count)
            {
                Templates = new ObservableCollection<Template>(templates.OrderBy(x => x.Name).ToArray());
            }

            // This reads Data.Schedules, so an asset must be loaded before this method is called.
            if (Data.Schedules != null)
            {
                foreach (var schedule in Data.Schedules)
                {
                    // A date with a UTC or local Kind is moved to the start of its local day. An
                    // unspecified Kind is taken as a local date: ToUniversalTime treats
                    // unspecified values as local.
                    schedule.StartDate = schedule.StartDate.Kind != DateTimeKind.Unspecified ? schedule.StartDate.ToLocalTime().Date.ToUniversalTime() : schedule.StartDate.Date.ToUniversalTime();
                    schedule.DueDate = schedule.DueDate.Kind != DateTimeKind.Unspecified ? schedule.DueDate.ToLocalTime().Date.ToUniversalTime() : schedule.DueDate.Date.ToUniversalTime(); ;

                    // Templates fetched below are added to Templates, so a later schedule with the
                    // same TemplateId is resolved from the list without another call.
                    var template = Templates.FirstOrDefault(n => n.Id == schedule.TemplateId);
                    if (template != null)
                    {
                        schedule.Template = IdNameValueObject.CreateNew(template.Id, template.Name);
                    }
                    else if (schedule.TemplateId.StartsWith("formTemplate::"))
                    {
                        var formTemplate = (FormTemplate)await _domainServiceProxy.GetServiceProxy<IFormTemplateDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(Context != null ? Context.Id : CurrentUser.TenantId, schedule.TemplateId);
                        if (formTemplate != null)
                        {
                            schedule.Template = IdNameValueObject.CreateNew(formTemplate.Id, formTemplate.Name);
                            Templates.Add(new Template
                            {
                                Id = formTemplate.Id,
                                Name = formTemplate.Name,
                                Type = TemplateType.Form
                            });
                        }
                    }
                    else
                    {
                        var workflowTemplate = (WorkflowTemplate)await _domainServiceProxy.GetServiceProxy<IWorkflowTemplateDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(Context != null ? Context.Id : CurrentUser.TenantId, schedule.TemplateId);
                        if (workflowTemplate != null)
                        {
                            schedule.Template = IdNameValueObject.CreateNew(workflowTemplate.Id, workflowTemplate.Name);
                            Templates.Add(new Template
                            {
                                Id = workflowTemplate.Id,
                                Name = workflowTemplate.Name,
                                Type = TemplateType.Workflow
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Command entry point: async void, so any failure in InternalNewForm is passed to the
        /// exception handler.
        /// </summary>
        private async void NewForm(AssetSchedule assetSchedule)
        {
            try
            {
                await InternalNewForm(assetSchedule);
            }
            catch (Exception x)
            {
                await _exceptionHandlerService.HandleError(x);
            }
        }

        private async void NewFormWithTemplate(Template template)
        {
            try
            {
                // A null template means nothing was chosen from the ad hoc list, so a message is
                // shown and no form is created.
                if (template == null)
                {
                    await _alertService.ShowError(_translationService.Translate("PleaseSelectAnAdHocForm"));
                    return;
                }

                await InternalNewFormWithTemplate(template);
            }
            catch (Exception x)
            {
                await _exceptionHandlerService.HandleError(x);
            }
        }

        private void OnAddDiagram()
        {

            var attachment = _applicationManager.OpenFileDialog(_translationService.Translate("AllFiles"));
            if (attachment != null)
            {
                SaveDiagram(attachment.FileName, attachment.FileArray);
            }
        }

        private void OnAddImage()
        {

            // The filter follows the "description|patterns" dialog format and limits the picker to
            // jpeg, jpg, png and bmp files.
            var attachment = _applicationManager.OpenFileDialog(_translationService.Translate("Images") + " (*.jpeg;*.jpg;*.png;*.bmp)|*.jpeg;*.jpg;*.png;*.bmp");
            if (attachment != null)
            {
                SaveImage(attachment.FileName, attachment.FileArray);
            }
        }

        private async void OnBack()
        {
            // A stored clone origin Id marks this screen as a clone. If the clone has no unsaved
            // changes, the Id goes back to the origin and the clone markers are cleared; otherwise
            // only the dirty flag is recorded.
            if (!string.IsNullOrEmpty(_cloneOriginAssetId))
            {
                if (!this.Data.GetIsDirty())
                {
                    this.Id = _cloneOriginAssetId;
                    _cloneOriginAssetId = null;
                    _cloneDestinationIsDirty = false;
                }
                else
                {
                    _cloneDestinationIsDirty = true;
                }
            }

            // The session owner cache is updated only when the last owner chosen differs from the
            // asset's owner.
            if (_lastSelectedOwner != null && Data.Owner != null && _lastSelectedOwner.Id != Data.Owner.Id)
            {
                _currentSessionService.SetOwnerCache(_lastSelectedOwner);
            }
            await _navigationService.GoBack();
        }

        private async void OnCaptureAttachmentImage()
        {
            this.CurrentAction = AssetDetailsActions.TakingPicture;
            FromModal = true;
            NeedsRefresh = false;
            // A new GUID-based png name is used, and because useFileNameAsInternalName is true it
            // also becomes the stored file name.
            var imageName = Guid.NewGuid().ToString() + ".png";

            var imageBytes = await _photoCaptureService.CaptureAndAnnotate(imageName, this.CurrentUser, _imageEditorService, _currentSessionService);
            // Null or empty bytes, for example when capture is cancelled, add no attachment.
            if (imageBytes != null && imageBytes.Length > 0)
            {
                await AddAttachment(imageName, imageBytes, useFileNameAsInternalName: true);
            }
        }

        private async void OnCaptureImage()
        {
            this.CurrentAction = AssetDetailsActions.TakingPicture;
            var response = true;

            // Confirmation is asked only when the asset already has an image; answering no leaves
            // CurrentAction as TakingPicture without capturing.
            if (Data.Image != null && !string.IsNullOrEmpty(Data.Image.InternalName))
            {
                response = await _alertService.ShowYesNoQuestion(_translationService.Translate("AreYouSureYouWantToReplaceThisImage"));
            }

            if (response)
            {
                FromModal = true;
                NeedsRefresh = false;

                var imageName = Guid.NewGuid().ToString() + ".png";

                var imageBytes = await _photoCaptureService.CaptureAndAnnotate(imageName, this.CurrentUser, _imageEditorService, _currentSessionService);
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    this.CurrentAction = AssetDetailsActions.TakingPicture;
                    SaveImage(imageName, imageBytes);
                }
            }
        }

        private void OnClearAttributeValue(AssetAttribute assetAttribute)
        {
            // The attribute must not be null; only its Value is cleared and the attribute itself
            // stays on the asset.
            assetAttribute.Value = null;
        }
    }
}
