using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;

namespace PribeVio.TESSALink.Mobile.Views
{
    /// <summary>
    /// Chooses how the asset search matches the typed text (starts with, include, exact match) and
    /// which time frame it covers. It edits the AssetSearchCriteria instance of the search screen,
    /// so the choice is kept when the user goes back.
    /// </summary>
    public class AssetSearchTypeViewModel : DomainObject, IViewModel
    {
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private AssetSearchCriteria _searchCriteria;

        public AssetSearchTypeViewModel(IBackgroundProcessingService backgroundProcessingService)
        {
            _backgroundProcessingService = backgroundProcessingService;

            ConfirmCommand = new AsyncCommand(OnConfirm);
            SelectSearchTypeCommand = new RelayCommand<string>(OnSelectSearchType);
            SelectTimeFrameCommand = new RelayCommand<string>(OnSelectTimeFrame);
        }

        public ICommand ConfirmCommand { get; set; }

        public bool IsValid => SearchCriteria != null;

        public AssetSearchCriteria SearchCriteria
        {
            get => _searchCriteria;
            set => SetProperty(ref _searchCriteria, value);
        }

        public ICommand SelectSearchTypeCommand { get; set; }

        public ICommand SelectTimeFrameCommand { get; set; }

        public async Task Load(params object[] values)
        {
            SearchCriteria = values?.OfType<AssetSearchCriteria>().FirstOrDefault() ?? new AssetSearchCriteria();
        }

        private async Task OnConfirm()
        {
            await _backgroundProcessingService.GoBack();
        }

        /// <summary>
        /// The three match types are exclusive: "StartsWith", "Include" or "ExactMatch".
        /// </summary>
        private void OnSelectSearchType(string searchType)
        {
            if (SearchCriteria == null)
            {
                return;
            }

            SearchCriteria.IsStartsWithSearchType = searchType == "StartsWith";
            SearchCriteria.IsIncludeSearchType = searchType == "Include";
            SearchCriteria.IsExactMatchSearchType = searchType == "ExactMatch";
        }

        /// <summary>
        /// The three time frames are exclusive: "30Days", "6Months" or "Everything".
        /// </summary>
        private void OnSelectTimeFrame(string timeFrame)
        {
            if (SearchCriteria == null)
            {
                return;
            }

            SearchCriteria.IsTimeFrame30Days = timeFrame == "30Days";
            SearchCriteria.IsTimeFrame6Months = timeFrame == "6Months";
            SearchCriteria.IsTimeFrameEverything = timeFrame == "Everything";
        }
    }
}
