using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using PribeVio.Ignite;
using PribeVio.TESSALink.Mobile.Services;
using PribeVio.TESSALink.Mobile.ViewModels;

namespace PribeVio.TESSALink.Mobile.Views.Shared
{
    /// <summary>
    /// What the caller hands to the number generation screen: the model it will read the prefix,
    /// start number and suffix from, and the commands to run on confirm and cancel.
    /// </summary>
    public class AssetNumberGenerationViewModelMessage
    {
        public AssetNumberGenerationModel AssetNumberGenerationModel { get; set; }

        public ICommand CancelCommand { get; set; }

        public ICommand ConfirmCommand { get; set; }
    }

    /// <summary>
    /// Edits an AssetNumberGenerationModel (prefix + start number + suffix, the start number's
    /// width kept with leading zeros) and previews the first numbers it gives.
    /// </summary>
    public class AssetNumberGenerationViewModel : DomainObject, IViewModel
    {
        private readonly IBackgroundProcessingService _backgroundProcessingService;
        private ICommand _callerCancelCommand;
        private ICommand _callerConfirmCommand;
        private AssetNumberGenerationModel _model;

        public AssetNumberGenerationViewModel(IBackgroundProcessingService backgroundProcessingService)
        {
            _backgroundProcessingService = backgroundProcessingService;

            CancelCommand = new AsyncCommand(OnCancel);
            ConfirmCommand = new AsyncCommand(OnConfirm);
            GoBackCommand = CancelCommand;
        }

        public IAsyncCommand CancelCommand { get; set; }

        public IAsyncCommand ConfirmCommand { get; set; }

        public ICommand GoBackCommand { get; set; }

        public bool IsValid => Model != null && Model.Validate();

        public AssetNumberGenerationModel Model
        {
            get => _model;
            set
            {
                if (_model != null)
                {
                    _model.PropertyChanged -= Model_PropertyChanged;
                }

                SetProperty(ref _model, value);

                if (_model != null)
                {
                    _model.PropertyChanged += Model_PropertyChanged;
                }

                OnPropertyChanged(nameof(Preview));
            }
        }

        /// <summary>
        /// The first three numbers the model generates, e.g. "A-0009, A-0010, A-0011".
        /// </summary>
        public string Preview => IsValid ? string.Join(", ", Enumerable.Range(0, 3).Select(n => Model.Generate(n))) : string.Empty;

        public async Task Load(params object[] values)
        {
            var message = values?.OfType<AssetNumberGenerationViewModelMessage>().FirstOrDefault();
            if (message == null)
            {
                return;
            }

            Model = message.AssetNumberGenerationModel ?? new AssetNumberGenerationModel();
            _callerCancelCommand = message.CancelCommand;
            _callerConfirmCommand = message.ConfirmCommand;
        }

        private void Model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(Preview));
        }

        /// <summary>
        /// The caller's cancel command leaves the screen itself; without one this screen goes back.
        /// </summary>
        private async Task OnCancel()
        {
            if (_callerCancelCommand != null)
            {
                _callerCancelCommand.Execute(null);
            }
            else
            {
                await _backgroundProcessingService.GoBack();
            }
        }

        private async Task OnConfirm()
        {
            if (!IsValid)
            {
                await App.AlertService.ShowMessage("Warning", "The start number must be a whole number greater than zero.");
                return;
            }

            await _backgroundProcessingService.GoBack();
            _callerConfirmCommand?.Execute(null);
        }
    }
}
