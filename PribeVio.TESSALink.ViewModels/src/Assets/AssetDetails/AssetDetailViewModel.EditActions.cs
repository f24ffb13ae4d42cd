/*
 * Runs the edit-side commands of the asset detail screen: recording check-ins and check-outs,
 * uploading the image and diagram, cancel, delete and save, and in-memory edits to the asset's
 * attributes, chips and schedules. Collection edits copy the array on Data into a list, change the
 * list and assign a new array back, so the change becomes visible only when the property is set
 * again. Server calls get a domain service through the proxy, using the session's
 * connected-services setting, and the longer calls run between ShowLoadingPopup and
 * HideLoadingPopup with errors passed to the exception handler. Form and workflow creation rejects
 * unsaved assets first, then picks the form or workflow service by the template id prefix.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.Intervals;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Model.AssetCheckInOuts;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Attributes;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Model.Workflows;
using PribeVio.TESSALink.ViewModels.Assets.Modals;
using PribeVio.TESSALink.ViewModels.Shared;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Assets.AssetDetails
{
    public partial class AssetDetailViewModel : DetailsViewModel<Asset>, IAssetDetailViewModel
    {
        /// <summary>
        /// Records a check-out to the selected user. The signed-in user is looked up by
        /// authentication provider id so that their entity id and a "First Last" name are stored as
        /// the person performing the operation.
        /// </summary>
        public async void OnUserSelected(IdNameValueObject checkedBy)
        {
            try
            {
                if (checkedBy == null)
                {
                    // This return sits inside the try, so the finally block still calls
                    // HideLoadingPopup even though no popup was shown.
                    return;
                }

                await _loadingService.ShowLoadingPopup(_translationService.Translate("CheckOut"));

                var checkedByUser = await _domainServiceProxy.GetServiceProxy<IUserDomainService>(_currentSessionService.GetUseConnectedServices()).GetByAuthenticationProviderUserId(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
                var checkInOut = AssetCheckInOut.CreateNew(Data.TenantId, Data.Id, IdNameValueObject.CreateNew(((DomainEntity)checkedByUser).Id, $"{checkedByUser.FirstName} {checkedByUser.LastName}"), DateTime.UtcNow, AssetCheckOperationType.CheckOut, checkedBy);
                var assetCheckInOut = await _assetCheckInOutDomainService.CreateNew(Data.TenantId, checkInOut);
                // Inserting at index 0 puts the new record at the top of the history. The flags
                // then switch so that only check-in is offered.
                CheckInOutList.Insert(0, assetCheckInOut);
                CanCheckIn = true;
                CanCheckOut = false;
                IsCheckedOut = true;
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                await _loadingService.HideLoadingPopup();
            }
        }
        public void OnViewDetails(Asset asset)
        {
            // CurrentAction is reset before navigating so the screen leaves any form-filling
            // state.
            CurrentAction = AssetDetailsActions.None;
            ViewDetails(asset);
        }
        public void OnViewFormDetails(Form form)
        {
            CurrentAction = AssetDetailsActions.FillingForm;
            ViewFormDetails(form);
        }
        public override void Refresh()
        {
            OnRefresh();
        }
        public void RequestRefresh()
        {
            RefreshRequested();
        }
        /// <summary>
        /// The attachment gets a GUID-based internal name, so two uploads of "plan.png" are
        /// published under different names. The preview changes before the upload, Data.Diagram is
        /// set only after PublishFile succeeds, and on failure the previous preview is restored.
        /// </summary>
        public async void SaveDiagram(string fileName, byte[] file)
        {
            var diagramAttachment = GenerateAttachment(fileName);
            var previousDiagram = AssetDiagram;
            AssetDiagram = file;
            try
            {
                await _domainServiceProxy.GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices()).PublishFile(Data.TenantId, diagramAttachment.InternalName, file);
                Data.Diagram = diagramAttachment;
            }
            catch (Exception ex)
            {
                AssetDiagram = previousDiagram;
                await _exceptionHandlerService.HandleError(ex);
            }
        }
        public async void SaveImage(string fileName, byte[] file)
        {
            // The preview image is set before the upload and put back if publishing fails, so it
            // never shows an image that Data.Image does not hold.
            var previousImage = AssetImage;
            AssetImage = file;
            try
            {
                var imageAttachment = GenerateAttachment(fileName);
                await _domainServiceProxy.GetServiceProxy<IFileDomainService>(_currentSessionService.GetUseConnectedServices()).PublishFile(Data.TenantId, imageAttachment.InternalName, file);
                Data.Image = imageAttachment;
            }
            catch (Exception ex)
            {
                AssetImage = previousImage;
                // Unlike SaveDiagram, a failure here goes to the console and not to the exception
                // handler, so the user sees only the preview revert.
                Console.WriteLine(ex.Message);
            }
        }
        public void Unload()
        {
            // After Unload, Data is null, and any method here that reads Data needs the asset
            // loaded again first.
            SelectedLocation = null;
            Data = null;
        }
        /// <summary>
        /// Cancel drops unsaved edits by reloading the asset through GetById rather than undoing
        /// each field.
        /// </summary>
        protected override async void OnCancel()
        {
            await _loadingService.ShowLoadingPopup(_translationService.Translate("Asset"));
            FromModal = false;
            IsEditing = false;
            await GetById();
            // After the reload, if the owner differs from _lastSelectedOwner, the session's owner
            // cache is set back to _lastSelectedOwner. Both owners must be non-null for this to
            // happen.
            if (_lastSelectedOwner != null && Data.Owner != null && _lastSelectedOwner.Id != Data.Owner.Id)
            {
                _currentSessionService.SetOwnerCache(_lastSelectedOwner);
            }
            await _loadingService.HideLoadingPopup();
        }
        protected override async void OnDelete()
        {
            // A "no" answer leaves the asset and the screen unchanged.
            if (await _alertService.ShowYesNoQuestion(_translationService.Translate("Areyousureyouwanttodeletethisentry")))
            {
                try
                {
                    await _loadingService.ShowLoadingPopup(_translationService.Translate("Asset"));
                    await _domainServiceProxy.GetServiceProxy<IAssetDomainService>(_currentSessionService.GetUseConnectedServices()).RemoveById(Data.TenantId, Id);
                    // There is no finally block, so the popup is hidden on each path before the
                    // success alert or the error handler runs. OnBackToList runs only after the
                    // removal succeeds.
                    await _loadingService.HideLoadingPopup();
                    await _alertService.ShowSuccess(_translationService.Translate("Entrydeletedsuccessfully"));
                    OnBackToList();
                }
                catch (Exception ex)
                {
                    await _loadingService.HideLoadingPopup();
                    await _exceptionHandlerService.HandleError(ex);
                }
            }
        }
        protected override async void OnSave()
        {
            try
            {
                // The tenant is loaded to get its branch ids, which count as owners that need no
                // warning.
                var tenant = await _domainServiceProxy.GetServiceProxy<ITenantDomainService>(_currentSessionService.GetUseConnectedServices()).GetById(CurrentUser.TenantId);
                var ownerIsBranch = tenant.Branches.Any(x => x == Data.OwnerId);
                // The ownership warning appears only when all three hold: the owner is not the
                // current tenant, the asset was created by another tenant, and the owner is not
                // one of the current tenant's branches. Example: current tenant "t1" with branches
                // ["b1"], asset TenantId "t2", OwnerId "t3". The question is shown, and answering
                // no leaves the asset unsaved.
                if (Data.OwnerId != CurrentUser.TenantId && CurrentUser.TenantId != Data.TenantId && !ownerIsBranch)
                {
                    var oldOwnerName = Owners.FirstOrDefault(x => x.Id == Data.OwnerId).Name;
                    // Format arguments in order: the creating tenant's name, the owner name from
                    // the original value, and the display name that Owners holds for the current
                    // OwnerId.
                    if (await _alertService.ShowYesNoQuestion(string.Format(_translationService.Translate("YouAreChangingTheOwnershipForThisAssetButTheAssetWasCreatedByAnotherCertNetTenantNamedIfYouChangeOwnershipWillLoseVisibilityOfThisAssetAndItWillBecomeVisibleTo"), Data.TenantName, ((Asset)Data.OriginalValue).Owner.Name, oldOwnerName)))
                    {
                        await InternalOnSave(true);
                    }
                }
                else
                {
                    await InternalOnSave();
                }
            }
            catch (Exception ex)
            {
                await _loadingService.HideLoadingPopup();
                await _exceptionHandlerService.HandleError(ex);
            }
        }
        private void AddAttribute()
        {
            // A null list is replaced with an empty array so that ToList works.
            if (Data.Attributes == null)
            {
                Data.Attributes = new AssetAttribute[] { };
            }
            var attributes = Data.Attributes.ToList();
            attributes.Add(new AssetAttribute());
            Data.Attributes = attributes.ToArray();
            // The new attribute's Id is set to empty, so CheckRequiredFields marks the asset
            // incomplete until an attribute is picked for it.
            Data.Attributes[Data.Attributes.Length - 1].Id = string.Empty;
        }
        private void AddChip(string chipId)
        {
            // Blank or whitespace-only input is ignored. Stored chip ids are upper-cased with the
            // invariant culture.
            if (string.IsNullOrEmpty(chipId.Trim()))
            {
                return;
            }
            if (Data.ChipId == null)
            {
                Data.ChipId = new string[] { chipId.ToUpperInvariant() };
                return;
            }
            var chipIdList = Data.ChipId.ToList();
            if (!chipIdList.Contains(chipId))
            {
                chipIdList.Add(chipId.ToUpperInvariant());
            }
            Data.ChipId = chipIdList.ToArray();
            // Clearing CurrentChipId resets the entry field after a chip is added to an existing
            // list.
            CurrentChipId = string.Empty ;
        }
        private void AddSchedule()
        {
            if (Data.Schedules == null)
            {
                Data.Schedules = new AssetSchedule[] { };
            }
            var schedules = Data.Schedules.ToList();
            // Defaults: a new GUID id, a frequency of 1 Day, a warning of 30 with no type, a start
            // date of now, and a due date one year later. TemplateId is left unset, so
            // CheckRequiredFields blocks saving until a template is chosen.
            var schedule = new AssetSchedule { Id = Guid.NewGuid().ToString(), DueStatus = DueStatus.Current, Frequency = new Interval { Type = Ignite.Intervals.IntervalType.Day, Unit = 1 }, Warning = new Interval { Type = null, Unit = 30 }, StartDate = DateTime.UtcNow, DueDate = DateTime.UtcNow.AddYears(1) };
            schedules.Add(schedule);
            Data.Schedules = schedules.ToArray();
        }
        private async void AddUnscheduledForm()
        {
            CurrentAction = AssetDetailsActions.None;
            _unscheduledFormsViewModel.Templates = Templates;
            // Removing the handler before adding it keeps exactly one subscription of
            // NewFormWithTemplate, however many times the modal is opened.
            _unscheduledFormsViewModel.TemplateSelected -= NewFormWithTemplate;
            _unscheduledFormsViewModel.TemplateSelected += NewFormWithTemplate;
            await _navigationService.NavigateModalAsync("UnscheduledFormsView", _unscheduledFormsViewModel as UnscheduledFormsViewModel);
        }
        /// <summary>
        /// Records a check-in in which the signed-in user is both the performer and the target. The
        /// flags then switch back so that only check-out is offered.
        /// </summary>
        private async void CheckIn()
        {
            try
            {
                await _loadingService.ShowLoadingPopup(_translationService.Translate("CheckIn"));
                var checkedByUser = await _domainServiceProxy.GetServiceProxy<IUserDomainService>(_currentSessionService.GetUseConnectedServices()).GetByAuthenticationProviderUserId(CurrentUser.TenantId, CurrentUser.AuthenticationProviderId);
                var checkInOut = AssetCheckInOut.CreateNew(Data.TenantId, Data.Id, IdNameValueObject.CreateNew(((DomainEntity)checkedByUser).Id, $"{checkedByUser.FirstName} {checkedByUser.LastName}"), DateTime.UtcNow, AssetCheckOperationType.CheckIn, IdNameValueObject.CreateNew(((DomainEntity)checkedByUser).Id, $"{checkedByUser.FirstName} {checkedByUser.LastName}"));
                var assetCheckInOut = await _assetCheckInOutDomainService.CreateNew(Data.TenantId, checkInOut);
                CheckInOutList.Insert(0, assetCheckInOut);
                CanCheckIn = false;
                CanCheckOut = true;
                IsCheckedOut = false;
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
            finally
            {
                await _loadingService.HideLoadingPopup();
            }
        }
        /// <summary>
        /// Sets AllRequired instead of returning a value. The scalar fields are checked in order
        /// and the method stops at the first missing one without an alert. Number and LocationId
        /// are trimmed, so whitespace-only fails; OwnerId and Description are not trimmed.
        /// </summary>
        private void CheckRequiredFields()
        {
            AllRequired = true;
            if (string.IsNullOrEmpty(Data.Number?.Trim()))
            {
                AllRequired = false;
                return;
            }
            if (Data.Tags == null || Data.Tags.Length < 1)
            {
                AllRequired = false;
                return;
            }
            if (string.IsNullOrEmpty(Data.OwnerId))
            {
                AllRequired = false;
                return;
            }
            if (string.IsNullOrEmpty(Data.LocationId?.Trim()))
            {
                AllRequired = false;
                return;
            }
            if (string.IsNullOrEmpty(Data.Description))
            {
                AllRequired = false;
                return;
            }
            // Every schedule is checked before the single alert, so one message covers any number
            // of schedules without a template.
            if (Data.Schedules != null && Data.Schedules.Any())
            {
                var formError = false;
                foreach (var schedule in Data.Schedules)
                {
                    if (string.IsNullOrEmpty(schedule.TemplateId))
                    {
                        AllRequired = false;
                        formError = true;
                    }
                }
                if (formError)
                {
                    _loadingService.HideLoadingPopup();
                    _alertService.ShowError(_translationService.Translate("AFormWorkflowTemplateIsRequiredForEachSchedule"));
                    return;
                }
            }
            if (Data.Attributes != null && Data.Attributes.Any())
            {
                foreach (var attribute in Data.Attributes)
                {
                    // A failing attribute sets AllRequired to false without an alert, and the loop
                    // goes on to the next attribute.
                    if (string.IsNullOrEmpty(attribute.Id) || attribute.Attribute == null)
                    {
                        AllRequired = false;
                        continue;
                    }
                    // Number attributes need a unit of measurement. Other data types need only an
                    // Id and an Attribute.
                    if (attribute.Attribute.DataType == AttributeDataType.Number && !attribute.UnitOfMeasurement.HasValue)
                    {
                        AllRequired = false;
                        continue;
                    }
                }
            }
            if (Data.Attachments != null && Data.Attachments.Any())
            {
                var attachmentError = false;
                foreach (var attachment in Data.Attachments)
                {
                    if (attachment.AttachmentLabel == null)
                    {
                        continue;
                    }
                    // The label match ignores case and surrounding spaces, so " Certificate "
                    // counts. Attachments without a label are skipped. Only certificate
                    // attachments need an effective date.
                    if (attachment.AttachmentLabel.Name.ToLowerInvariant().Trim() == "certificate")
                    {
                        if (!attachment.EffectiveDate.HasValue)
                        {
                            AllRequired = false;
                            attachmentError = true;
                        }
                    }
                }
                if (attachmentError)
                {
                    _loadingService.HideLoadingPopup();
                    _alertService.ShowError(_translationService.Translate("EffectiveDateIsRequiredForCertificateAttachments"));
                    return;
                }
            }
        }
        private async void DeleteAttachment(Ignite.Attachment attachment)
        {
            // The attachment service returns the updated array, which replaces Data.Attachments.
            Data.Attachments = await _attachmentService.DeleteAttachment(Data.Attachments, attachment);
        }
        private void DeleteAttribute(AssetAttribute attribute)
        {
            var attributes = Data.Attributes.ToList();
            // Matching uses Id, Value and UnitOfMeasurement, not object identity. Every attribute
            // equal to the given one in all three is removed together.
            attributes.RemoveAll(x => x.Id == attribute.Id && x.Value == attribute.Value && x.UnitOfMeasurement == attribute.UnitOfMeasurement);
            Data.Attributes = attributes.ToArray();
        }
        private void DeleteChip(string chipId)
        {
            var chips = Data.ChipId.ToList();
            if (chips == null || !chips.Contains(chipId))
            {
                return;
            }
            chips.Remove(chipId);
            Data.ChipId = chips.ToArray();
        }
        private void DeleteSchedule(AssetSchedule schedule)
        {
            var schedules = Data.Schedules.ToList();
            // Matching uses TemplateId, Frequency.Unit and Warning. The schedule's Id is not used,
            // and every schedule matching on these three is removed.
            schedules.RemoveAll(x => x.TemplateId == schedule.TemplateId && x.Frequency.Unit == schedule.Frequency.Unit && x.Warning == schedule.Warning);
            Data.Schedules = schedules.ToArray();
        }
        private async void DownloadAttachment(Ignite.Attachment attachment)
        {
            try
            {
                await _attachmentService.DownloadAttachment(attachment);
            }
            catch (Exception ex)
            {
                await _exceptionHandlerService.HandleError(ex);
            }
        }
        /// <summary>
        /// By default the internal name is a new GUID plus the original extension. For
        /// "C:\docs\plan.pdf" this gives Name "plan.pdf", InternalName "&lt;guid&gt;.pdf" and a
        /// MIME type looked up from ".pdf". With the flag set, the bare file name is used as the
        /// internal name.
        /// </summary>
        private Ignite.Attachment GenerateAttachment(string fileName, bool useFileNameAsInternalName = false)
        {
            return new Ignite.Attachment()
            {
                EffectiveDate = DateTime.UtcNow,
                InternalName = useFileNameAsInternalName ? Path.GetFileName(fileName) : Guid.NewGuid().ToString() + Path.GetExtension(fileName),
                Name = Path.GetFileName(fileName),
                ContentType = MimeType.GetMimeType(Path.GetExtension(fileName))
            };
        }
        private string GetFolderName(string tenantId)
        {
            // Takes the text after the last ':' and left-pads it with zeros to three characters,
            // so "tenant::7" becomes "007". With no ':' present, LastIndexOf returns -1 and the
            // whole id is used.
            var folder = tenantId.Substring(tenantId.LastIndexOf(':') + 1);
            if (folder.Length < 3)
            {
                folder = folder.PadLeft(3, '0');
            }
            return folder;
        }
        private string GetFolderName()
        {
            // Works the same way as the overload above, but on Data.TenantId.
            var folder = Data.TenantId.Substring(Data.TenantId.LastIndexOf(':') + 1);
            if (folder.Length < 3)
            {
                folder = folder.PadLeft(3, '0');
            }
            return folder;
        }
        private void InitializeData()
        {
            // Replaces any existing status log with one Active entry stamped with the current time
            // and the current user.
            Data.StatusLog = new AssetStatus[] { new AssetStatus { Date = DateTime.UtcNow, Status = Model.Assets.AssetStatusType.Active, UpdatedBy = CurrentUser.Name } };
        }
        private async Task InternalNewForm(AssetSchedule assetSchedule)
        {
            // Forms and workflows belong to a saved asset, so a new asset is rejected with an
            // error alert.
            if (IsNew)
            {
                await _alertService.ShowError(_translationService.Translate("Youmustsavetheassetbeforefillingoutaform"));
                return;
            }
            CurrentAction = AssetDetailsActions.FillingForm;
            var assetId = Id;
            // Id can be empty when the asset was loaded without it, so Data.Id is used as a
            // fallback.
            if (string.IsNullOrEmpty(assetId))
            {
                assetId = Data.Id;
            }
            // A TemplateId starting with "formTemplate::" goes to the form service, and any other
            // non-empty id goes to the workflow service. A null or empty id starts nothing,
            // although CurrentAction has already been set to FillingForm.
            if (assetSchedule.TemplateId != null && assetSchedule.TemplateId.StartsWith("formTemplate::"))
            {
                var newForm = await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).GetOrCreateInProgress(Data.TenantId, assetId, assetSchedule.TemplateId, assetSchedule.Id);
                FillNewForm(assetSchedule.TemplateId, assetId, ((Form)newForm).Id);
            }
            else if (!string.IsNullOrEmpty(assetSchedule.TemplateId))
            {
                var newWorkflow = await _domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(_currentSessionService.GetUseConnectedServices()).GetOrCreateInProgress(Data.TenantId, assetId, assetSchedule.TemplateId, assetSchedule.Id);
                CreateNewWorkflow(assetSchedule.TemplateId, assetId, assetSchedule.Id, ((Workflow)newWorkflow).Id);
            }
        }
        /// <summary>
        /// Same routing as InternalNewForm, used for templates picked in the unscheduled forms
        /// modal. No schedule is linked, so null is passed where InternalNewForm passes the
        /// schedule id.
        /// </summary>
        private async Task InternalNewFormWithTemplate(Template template)
        {
            if (IsNew)
            {
                await _alertService.ShowError(_translationService.Translate("Youmustsavetheassetbeforefillingoutaform"));
                return;
            }
            CurrentAction = AssetDetailsActions.FillingForm;
            var assetId = Id;
            if (string.IsNullOrEmpty(assetId))
            {
                assetId = Data.Id;
            }
            if (template.Id != null && template.Id.StartsWith("formTemplate::"))
            {
                var newForm = await _domainServiceProxy.GetServiceProxy<IFormDomainService>(_currentSessionService.GetUseConnectedServices()).GetOrCreateInProgress(Data.TenantId, assetId, template.Id, null);
                FillNewForm(template.Id, assetId, ((Form)newForm).Id);
            }
            else if (!string.IsNullOrEmpty(template.Id))
            {
                var newWorkflow = await _domainServiceProxy.GetServiceProxy<IWorkflowDomainService>(_currentSessionService.GetUseConnectedServices()).GetOrCreateInProgress(Data.TenantId, assetId, template.Id, null);
                CreateNewWorkflow(template.Id, assetId, null, ((Workflow)newWorkflow).Id);
            }
        }
    }
}
