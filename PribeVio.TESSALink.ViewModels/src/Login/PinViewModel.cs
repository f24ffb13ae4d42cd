/*
 * Handles PIN entry and optional confirmation against OriginalPin. Each Pin assignment recomputes
 * CanConfirm, which refreshes ConfirmPinCommand's enabled state. A mismatch shows a translated
 * error and clears the entry. A match, or no OriginalPin, navigates back and reports the PIN
 * through PinEntered. Cancelling reports an empty string.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Services.Translations;
using System;

namespace PribeVio.TESSALink.ViewModels.Login {
    public class PinViewModel : ViewModel, IPinViewModel {
        private readonly IAlertService _alertService;
        private readonly INavigationService _navigationService;
        private readonly ITranslationService _translationService;
        private bool _canConfirm;
        private string _pin;
        private string _title;

        public PinViewModel(ICurrentUser currentUser, IAlertService alertService, INavigationService navigationService, ITranslationService translationService) : base(currentUser) {
            _alertService = alertService ?? throw new TESSALinkException(nameof(alertService));
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            _translationService = translationService ?? throw new TESSALinkException(nameof(translationService));

            CancelCommand = new RelayCommand(OnCancel);
            ConfirmPinCommand = new RelayCommand(OnConfirmPin, () => CanConfirm);
        }

        public RelayCommand CancelCommand { get; set; }

        public bool CanConfirm {
            get => _canConfirm;
            set {
                SetProperty(ref _canConfirm, value, nameof(CanConfirm));
                // Bound controls re-query the command's predicate only when this is raised, so
                // without it the confirm control would keep its old enabled state.
                ConfirmPinCommand.RaiseCanExecuteChanged();
            }
        }

        public RelayCommand ConfirmPinCommand { get; set; }

        public event Action ClearPin = () => { };
        public event Action<string> PinEntered = e => { };

        /// <summary>
        /// When this is null or empty, any non-empty Pin is accepted. Otherwise Pin must equal it
        /// exactly, because != on strings is an ordinal comparison.
        /// </summary>
        public string OriginalPin { get; set; }

        public string Pin {
            get => _pin;
            set {
                SetProperty(ref _pin, value, nameof(Pin));
                // Null or "" gives false, so a blank PIN can never be confirmed.
                CanConfirm = !string.IsNullOrEmpty(value);
            }
        }

        public string Title {
            get => _title;
            set => SetProperty(ref _title, value, nameof(Title));
        }

        /// <summary>
        /// Setting Pin to empty also disables confirmation through the setter, and ClearPin tells
        /// subscribers to reset their own input.
        /// </summary>
        private void Clear() {
            Pin = string.Empty;
            ClearPin?.Invoke();
        }

        private async void OnCancel() {
            Clear();
            // Cancelling reports an empty string, a value a successful confirm cannot send because
            // confirmation needs a non-empty Pin.
            PinEntered(string.Empty);
            await _navigationService.GoBack();
        }

        private async void OnConfirmPin() {
            if (!string.IsNullOrEmpty(OriginalPin) && OriginalPin != Pin) {
                await _alertService.ShowError(_translationService.Translate("InvalidPinPleaseTryAgain"));
                Clear();
                return;
            }

            await _navigationService.GoBack();
            // Pin is read here, before Clear empties it; swapping these two lines would report an
            // empty string instead of the entered PIN.
            PinEntered(Pin);
            Clear();
        }
    }
}
