/*
 * Keeps an editable list of attachments for one owner object and a filtered, newest-first copy of
 * it for display. Load reads the owner's array into Items. Every add or remove changes Items and
 * then calls CommitChanges, which writes a fresh array back to the owner and rebuilds
 * FilteredItems through ApplyFilter. New files and photos are uploaded through the file service
 * before their row is added. The search page receives this instance, writes SearchText, FromDate
 * and ToDate back and calls ApplyFilter, so the filter state lives here.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using PribeVio.Ignite;
using PribeVio.Ignite.Domain.Files;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Model.Assets;
using PribeVio.TESSALink.Model.Forms;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;

namespace PribeVio.TESSALink.Mobile.Components
{
    /// <summary>
    /// The attachments of a form, a form field or an asset. New photos and files are published
    /// under a new internal name and added to the owner's Attachments; a row opens its details,
    /// and the search page narrows the rows by text and date.
    /// </summary>
    public class AttachmentListViewModel : DomainObject, IViewModel
    {
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private readonly ICurrentSessionService _currentSessionService;
        private readonly ICurrentUser _currentUser;
        private readonly IFileDomainService _fileDomainService;

        /// <summary>
        /// The list shows this collection. ApplyFilter replaces it with a new collection instead of
        /// editing it, so changes to Items appear here only after ApplyFilter runs.
        /// </summary>
        private ObservableCollection<Attachment> _filteredItems = new ObservableCollection<Attachment>();
        private DateTime? _fromDate;
        /// <summary>
        /// It starts true, so an owner loaded without a second argument stays editable.
        /// AddAttachment and OnRemove do nothing while it is false.
        /// </summary>
        private bool _isEnabled = true;
        private ObservableCollection<Attachment> _items = new ObservableCollection<Attachment>();
        private object _model;
        private string _searchText;
        private DateTime? _toDate;

        public AttachmentListViewModel(IBackgroundProcessingService backgroundProcessingService, ICurrentSessionService currentSessionService, ICurrentUser currentUser, IDomainServiceProxy domainServiceProxy)
        {
            _backgroundProcessingService = backgroundProcessingService;
            _currentSessionService = currentSessionService;
            _currentUser = currentUser;
            // The connected-services flag is read once, here, and the proxy chosen is used for
            // every upload made by this instance.
            _fileDomainService = domainServiceProxy.GetServiceProxy<IFileDomainService>(currentSessionService.GetUseConnectedServices());

            ClearFiltersCommand = new RelayCommand(OnClearFilters);
            GoBackCommand = new AsyncCommand(() => _backgroundProcessingService.GoBack());
            OpenCommand = new Xamarin.Forms.Command<Attachment>(async n => await OnOpen(n));
            PickFileCommand = new AsyncCommand(OnPickFile);
            PickPhotoCommand = new AsyncCommand(OnPickPhoto);
            RemoveCommand = new Xamarin.Forms.Command<Attachment>(async n => await OnRemove(n));
            // This instance is passed on so the search page can write its filter back and call
            // ApplyFilter.
            SearchCommand = new AsyncCommand(() => _backgroundProcessingService.Navigate<AttachmentSearch>(this));
            TakePhotoCommand = new AsyncCommand(OnTakePhoto);
            // IsEnabled is read when the command runs, so the details page gets the current
            // editability rather than the value at construction.
            ViewDetailsCommand = new Xamarin.Forms.Command<Attachment>(async n => await _backgroundProcessingService.Navigate<AttachmentDetails>(n, this, IsEnabled));
        }

        public ICommand ClearFiltersCommand { get; set; }

        public ObservableCollection<Attachment> FilteredItems
        {
            get => _filteredItems;
            set => SetProperty(ref _filteredItems, value);
        }

        public DateTime? FromDate
        {
            get => _fromDate;
            set => SetProperty(ref _fromDate, value);
        }

        public ICommand GoBackCommand { get; set; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetProperty(ref _isEnabled, value);
        }

        public bool IsValid => true;

        public ObservableCollection<Attachment> Items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// The form, form field or asset whose attachments are shown.
        /// </summary>
        public object Model
        {
            get => _model;
            set => SetProperty(ref _model, value);
        }

        public ICommand OpenCommand { get; set; }

        public IAsyncCommand PickFileCommand { get; set; }

        public IAsyncCommand PickPhotoCommand { get; set; }

        public ICommand RemoveCommand { get; set; }

        public ICommand SearchCommand { get; set; }

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public IAsyncCommand TakePhotoCommand { get; set; }

        public DateTime? ToDate
        {
            get => _toDate;
            set => SetProperty(ref _toDate, value);
        }

        public ICommand ViewDetailsCommand { get; set; }

        /// <summary>
        /// values[0] is the owner of the attachments; values[1], when given, says whether they may
        /// be changed.
        /// </summary>
        public async Task Load(params object[] values)
        {
            // Null or empty arguments leave the previous owner, rows and filter as they were.
            if (values == null || !values.Any())
            {
                return;
            }

            Model = values[0];
            // A second argument that is not a bool is ignored, and IsEnabled keeps its current
            // value.
            if (values.Length >= 2 && values[1] is bool isEnabled)
            {
                IsEnabled = isEnabled;
            }

            // Items is replaced with a new collection rather than refilled. An owner of an unknown
            // type, or one with no array, yields an empty list.
            Items = new ObservableCollection<Attachment>(GetAttachments() ?? new Attachment[0]);
            // The current filter is reapplied, so filter values left from before still narrow the
            // new rows.
            ApplyFilter();
        }

        /// <summary>
        /// Shows the rows whose name or description holds SearchText and whose effective date
        /// falls between FromDate and ToDate (each bound optional, days inclusive).
        /// </summary>
        public void ApplyFilter()
        {
            var query = Items.AsEnumerable();

            // Text that is only whitespace means no text filter. Otherwise the trimmed text is
            // matched case-insensitively as a substring, and a null name or description counts as
            // empty.
            if (!string.IsNullOrWhiteSpace(SearchText))
            {
                var text = SearchText.Trim();
                query = query.Where(n => (n.Name ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
                    || (n.Description ?? string.Empty).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
            }

            // The bounds compare calendar days only, so a FromDate at 14:00 still admits a row
            // from 09:00 the same day. Rows without an EffectiveDate are dropped as soon as either
            // bound is set.
            if (FromDate.HasValue)
            {
                query = query.Where(n => n.EffectiveDate.HasValue && n.EffectiveDate.Value.Date >= FromDate.Value.Date);
            }

            if (ToDate.HasValue)
            {
                query = query.Where(n => n.EffectiveDate.HasValue && n.EffectiveDate.Value.Date <= ToDate.Value.Date);
            }

            // Descending order puts rows without an EffectiveDate last, because a null compares
            // below every date.
            FilteredItems = new ObservableCollection<Attachment>(query.OrderByDescending(n => n.EffectiveDate));
        }

        /// <summary>
        /// Writes the rows back to the owner, so saving the owner stores them.
        /// </summary>
        public void CommitChanges()
        {
            // A fresh array is handed to the owner, so later edits to Items reach the owner only
            // through another CommitChanges.
            var attachments = Items.ToArray();

            // An owner of any other type receives nothing, but the displayed rows are still
            // rebuilt below.
            switch (Model)
            {
                case Form form:
                    form.SetAttachments(attachments);
                    break;
                case FormField formField:
                    formField.Attachments = attachments;
                    break;
                case Asset asset:
                    asset.SetAttachments(attachments);
                    break;
            }

            ApplyFilter();
        }

        private async Task AddAttachment(string fileName, byte[] fileBytes)
        {
            // A disabled list, null content and empty content are all ignored, so a pick or
            // capture step that returns nothing adds no row.
            if (!IsEnabled || fileBytes == null || fileBytes.Length == 0)
            {
                return;
            }

            // InternalName is an uppercase GUID plus the uppercased extension, so report.pdf gets
            // a name ending in .PDF while Name keeps report.pdf without any directory part. A file
            // name without an extension gives just the GUID.
            var attachment = new Attachment
            {
                EffectiveDate = DateTime.UtcNow,
                InternalName = Guid.NewGuid().ToString().ToUpperInvariant() + (Path.GetExtension(fileName) ?? string.Empty).ToUpperInvariant(),
                Name = Path.GetFileName(fileName),
                TenantId = _currentUser.TenantId
            };

            // The first delegate uploads the bytes under InternalName for the current tenant. The
            // row is added, and written back to the owner, only in the second delegate given to
            // Run.
            await _backgroundProcessingService.Run(async () =>
            {
                await _fileDomainService.PublishFile(_currentUser.TenantId, attachment.InternalName, fileBytes);
            }, async () =>
            {
                Items.Add(attachment);
                CommitChanges();
            });
        }

        private Attachment[] GetAttachments()
        {
            switch (Model)
            {
                case Form form:
                    return form.Attachments;
                case FormField formField:
                    return formField.Attachments;
                case Asset asset:
                    return asset.Attachments;
                default:
                    return null;
            }
        }

        private void OnClearFilters()
        {
            SearchText = string.Empty;
            FromDate = null;
            ToDate = null;
            ApplyFilter();
        }

        private async Task OnOpen(Attachment attachment)
        {
            // A row with no InternalName has nothing stored to open, so taps on it are ignored.
            if (attachment == null || string.IsNullOrEmpty(attachment.InternalName))
            {
                return;
            }

            try
            {
                // A row without its own TenantId falls back to the current user's tenant.
                await App.ApplicationManager.OpenFile(attachment.TenantId ?? _currentUser.TenantId, attachment.InternalName, attachment.Name);
            }
            catch (Exception ex)
            {
                // A failure is shown to the user as an error message instead of leaving the
                // command as an exception.
                await App.AlertService.ShowError(ex.Message);
            }
        }

        private async Task OnPickFile()
        {
            var file = await App.FilePickerService.PickFile(FilePickerType.Any);
            if (file != null)
            {
                await AddAttachment(file.FileName, file.FileBytes);
            }
        }

        private async Task OnPickPhoto()
        {
            // The generated name is 32 hex digits plus .jpg. It becomes the row's Name and gives
            // AddAttachment its .JPG extension, while the stored InternalName uses a second,
            // separate GUID.
            var fileName = $"{Guid.NewGuid():N}.jpg";
            var photo = await App.PhotoCaptureService.PickPhotoAndAnnotate(fileName, _currentUser, App.ServiceProvider.GetService<IImageEditorService>());
            await AddAttachment(fileName, photo);
        }

        private async Task OnRemove(Attachment attachment)
        {
            if (!IsEnabled || attachment == null)
            {
                return;
            }

            // Only a confirmed yes removes the row and writes the shortened array back to the
            // owner.
            if (await App.AlertService.ShowYesNoQuestion($"Remove {attachment.Name}?"))
            {
                Items.Remove(attachment);
                CommitChanges();
            }
        }

        private async Task OnTakePhoto()
        {
            // Naming works as in OnPickPhoto, and the session service is also passed to the
            // capture step.
            var fileName = $"{Guid.NewGuid():N}.jpg";
            var photo = await App.PhotoCaptureService.CaptureAndAnnotate(fileName, _currentUser, App.ServiceProvider.GetService<IImageEditorService>(), _currentSessionService);
            await AddAttachment(fileName, photo);
        }
    }
}
