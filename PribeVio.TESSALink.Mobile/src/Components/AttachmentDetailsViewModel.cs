/*
 * Edits one attachment through copies of its fields. Load copies name, description and effective
 * date from the Attachment, then fetches the tenant's labels. The page binds to these copies, and
 * only OnSave writes them back to the model and asks the owning list to commit. Cancelling
 * navigates back without writing, so the model stays as it was. Open and Remove are carried out on
 * the owning AttachmentListViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.TESSALink.Domain;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.Model.AttachmentLabels;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Components
{
    /// <summary>
    /// One attachment of an attachment list: its name, description, label and effective date can
    /// be edited (when the list is editable), the file opened, or the attachment removed.
    /// </summary>
    public class AttachmentDetailsViewModel : DomainObject, IViewModel
    {
        private readonly IAttachmentLabelDomainService _attachmentLabelDomainService;
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentUser _currentUser;

        private ObservableCollection<IdNameValueObject> _attachmentLabels = new ObservableCollection<IdNameValueObject>();
        private string _description;
        private DateTime? _effectiveDate;
        private bool _isEnabled;
        /// <summary>
        /// The owning list; it is null when Load got none, and then Open does nothing and Remove
        /// returns early.
        /// </summary>
        private AttachmentListViewModel _listViewModel;
        private Attachment _model;
        private string _name;
        private IdNameValueObject _selectedLabel;

        public AttachmentDetailsViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _backgroundProcessingService = backgroundProcessingService;
            _currentUser = currentUser;
            // The proxy is chosen once, from the session's GetUseConnectedServices value at
            // construction; later changes to that value don't reach this instance.
            _attachmentLabelDomainService = domainServiceProxy.GetServiceProxy<IAttachmentLabelDomainService>(currentSessionService.GetUseConnectedServices());

            CancelCommand = new AsyncCommand(() => _backgroundProcessingService.GoBack());
            // Execute is called without waiting on the list's command, and the task completes at
            // once.
            OpenCommand = new AsyncCommand(() => { _listViewModel?.OpenCommand.Execute(Model); return Task.CompletedTask; });
            RemoveCommand = new AsyncCommand(OnRemove);
            SaveCommand = new AsyncCommand(OnSave);
        }

        public ObservableCollection<IdNameValueObject> AttachmentLabels
        {
            get => _attachmentLabels;
            set => SetProperty(ref _attachmentLabels, value);
        }

        public IAsyncCommand CancelCommand { get; set; }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public DateTime? EffectiveDate
        {
            get => _effectiveDate;
            set => SetProperty(ref _effectiveDate, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        public bool IsValid => !string.IsNullOrWhiteSpace(Name);

        public Attachment Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public IAsyncCommand OpenCommand { get; set; }

        public IAsyncCommand RemoveCommand { get; set; }

        public IAsyncCommand SaveCommand { get; set; }

        public IdNameValueObject SelectedLabel
        {
            get => _selectedLabel;
            set => SetProperty(ref _selectedLabel, value);
        }

        /// <summary>
        /// values: the attachment, the list it belongs to, and whether it may be changed.
        /// </summary>
        public async Task Load(params object[] values)
        {
            // Without an Attachment as the first value, Load changes nothing, and any earlier
            // Model and fields stay.
            if (values == null || !values.Any() || !(values[0] is Attachment attachment))
            {
                return;
            }

            Model = attachment;
            // The list view model may sit at any position; the first one found is used.
            _listViewModel = values.OfType<AttachmentListViewModel>().FirstOrDefault();
            // Only a boxed true in third place enables editing. Load(att, list) has two values and
            // is read-only, and Load(att, list, "true") is read-only too, because a string is not
            // a bool.
            IsEnabled = values.Length >= 3 && values[2] is bool isEnabled && isEnabled;

            Name = attachment.Name;
            Description = attachment.Description;
            EffectiveDate = attachment.EffectiveDate;

            // Form attachments use the form labels, the others the asset labels.
            var labels = _listViewModel?.Model is Form || _listViewModel?.Model is FormField
                ? await _attachmentLabelDomainService.GetByForForm(_currentUser.TenantId, true)
                : await _attachmentLabelDomainService.GetByForAsset(_currentUser.TenantId, true);
            // A null result from the service becomes an empty list. Each label is cast to
            // DomainEntity for its Id, so a label of another type throws InvalidCastException.
            AttachmentLabels = new ObservableCollection<IdNameValueObject>((labels ?? new IAttachmentLabel[0])
                .Select(x => IdNameValueObject.CreateNew(((DomainEntity)x).Id, x.Name)));
            // If no label's Id equals AttachmentLabelId, SelectedLabel is null and no label shows
            // as chosen.
            SelectedLabel = AttachmentLabels.FirstOrDefault(n => n.Id == attachment.AttachmentLabelId);
        }

        private async Task OnRemove()
        {
            // When the attachment is read-only or has no owning list, Remove does nothing and the
            // page stays open.
            if (!IsEnabled || _listViewModel == null)
            {
                return;
            }

            // Only a yes removes and commits; a no leaves the list unchanged and the page open.
            if (await App.AlertService.ShowYesNoQuestion($"Remove {Model.Name}?"))
            {
                _listViewModel.Items.Remove(Model);
                _listViewModel.CommitChanges();
                await _backgroundProcessingService.GoBack();
            }
        }

        private async Task OnSave()
        {
            // Saving a read-only attachment just closes the page, with no validation and no write.
            if (!IsEnabled)
            {
                await _backgroundProcessingService.GoBack();
                return;
            }

            if (!IsValid)
            {
                await App.AlertService.ShowMessage("Warning", "The Name field is required.");
                return;
            }

            // Only Name is checked and trimmed, so "  Manual.pdf " is stored as "Manual.pdf".
            // Description is stored exactly as typed.
            Model.Name = Name.Trim();
            Model.Description = Description;
            Model.EffectiveDate = EffectiveDate;
            // The label object and its id are set together so they stay consistent; a null
            // SelectedLabel clears both.
            Model.AttachmentLabel = SelectedLabel;
            Model.AttachmentLabelId = SelectedLabel?.Id;
            // Without an owning list the model still receives the edits, but nothing is committed.
            _listViewModel?.CommitChanges();
            await _backgroundProcessingService.GoBack();
        }
    }
}
