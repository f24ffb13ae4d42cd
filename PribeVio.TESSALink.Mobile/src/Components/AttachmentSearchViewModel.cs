/*
 * Edits a copy of an attachment list's filter and applies it only on confirm. Load copies
 * SearchText, FromDate and ToDate from the AttachmentListViewModel found among its arguments.
 * Confirm checks the date order, writes the three values back, calls ApplyFilter and navigates
 * back, while Cancel and Clear never touch the list.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeVio.Ignite;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;

namespace PribeVio.TESSALink.Mobile.Components
{
    /// <summary>
    /// Filter page of an attachment list: text and an effective date range, applied to the list
    /// on confirm.
    /// </summary>
    public class AttachmentSearchViewModel : DomainObject, IViewModel
    {
        private readonly IBackgroundProcessingService _backgroundProcessingService;

        private DateTime? _fromDate;
        private AttachmentListViewModel _listViewModel;
        private string _searchText;
        private DateTime? _toDate;

        public AttachmentSearchViewModel(IBackgroundProcessingService backgroundProcessingService)
        {
            _backgroundProcessingService = backgroundProcessingService;

            CancelCommand = new AsyncCommand(() => _backgroundProcessingService.GoBack());
            ClearCommand = new AsyncCommand(OnClear);
            ConfirmCommand = new AsyncCommand(OnConfirm);
        }

        public IAsyncCommand CancelCommand { get; set; }

        public IAsyncCommand ClearCommand { get; set; }

        public IAsyncCommand ConfirmCommand { get; set; }

        public DateTime? FromDate
        {
            get => _fromDate;
            set => SetProperty(ref _fromDate, value);
        }

        /// <summary>
        /// Only days are compared, so a From and To on the same day are valid whatever their times,
        /// and a missing bound is always valid.
        /// </summary>
        public bool IsValid => !(FromDate.HasValue && ToDate.HasValue && FromDate.Value.Date > ToDate.Value.Date);

        public string SearchText
        {
            get => _searchText;
            set => SetProperty(ref _searchText, value);
        }

        public DateTime? ToDate
        {
            get => _toDate;
            set => SetProperty(ref _toDate, value);
        }

        public async Task Load(params object[] values)
        {
            // The list is found by its type rather than its position. When none is passed, the
            // page starts empty and Confirm only navigates back.
            _listViewModel = values?.OfType<AttachmentListViewModel>().FirstOrDefault();
            if (_listViewModel != null)
            {
                SearchText = _listViewModel.SearchText;
                FromDate = _listViewModel.FromDate;
                ToDate = _listViewModel.ToDate;
            }
        }

        private async Task OnClear()
        {
            // Only this page is cleared. The list keeps its filter until Confirm writes these
            // empty values back.
            SearchText = string.Empty;
            FromDate = null;
            ToDate = null;
        }

        private async Task OnConfirm()
        {
            // An invalid range keeps the user on the page with a warning and changes nothing on
            // the list.
            if (!IsValid)
            {
                await App.AlertService.ShowMessage("Warning", "The From date must not be after the To date.");
                return;
            }

            if (_listViewModel != null)
            {
                _listViewModel.SearchText = SearchText;
                _listViewModel.FromDate = FromDate;
                _listViewModel.ToDate = ToDate;
                _listViewModel.ApplyFilter();
            }

            await _backgroundProcessingService.GoBack();
        }
    }
}
