/*
 * Backs a screen where the user accepts or declines a license agreement: either command records
 * the choice in Result, raises OnEulaCompleted with it, then navigates back.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using System;

namespace PribeVio.TESSALink.ViewModels.Settings
{
    public class EulaViewModel : ViewModel, IEulaViewModel
    {
        /// <summary>
        /// Starts with an empty handler so raising it never needs a null check.
        /// </summary>
        public event Action<bool> OnEulaCompleted = e => { };

        private readonly INavigationService _navigationService;

        public EulaViewModel(INavigationService navigationService, ICurrentUser currentUser)
            : base(currentUser)
        {
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));
            AcceptCommand = new RelayCommand(OnAccept);
            DeclineCommand = new RelayCommand(OnDecline);
        }

        public RelayCommand AcceptCommand { get; set; }
        public RelayCommand DeclineCommand { get; set; }
        public bool Result { get; set; }

        private void OnAccept()
        {
            // Result is set before the event fires so a handler reading Result sees the same value
            // it receives.
            Result = true;
            OnEulaCompleted(Result);
            _navigationService.GoBack();
        }

        private void OnDecline()
        {
            Result = false;
            OnEulaCompleted(Result);
            _navigationService.GoBack();
        }
    }
}
