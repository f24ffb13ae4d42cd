/*
 * Extends the shared lookup with a remembered owner, which the session service both supplies and
 * stores. Load runs the base load first, then matches the cached owner by Id against ListData. Any
 * confirmation, whether a normal pick or LastSelectedCommand, goes through OnConfirmSelection and
 * writes the choice back to the cache only while ShowLastSelected is true.
 */
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.Linq;

namespace PribeVio.TESSALink.Mobile.Popups
{
    /// <summary>
    /// Owner lookup of the classic pages. With ShowLastSelected (the "remember last owner and
    /// location" setting) it offers the owner chosen last time and remembers each new choice.
    /// </summary>
    public class OwnerPopupViewModel : LookupViewModel
    {
        private readonly ICurrentSessionService _currentSessionService;
        private IdNameValueObject _lastSelected;
        private bool _showLastSelected;

        public OwnerPopupViewModel(ICurrentSessionService currentSessionService)
        {
            _currentSessionService = currentSessionService ?? throw new ArgumentNullException(nameof(currentSessionService));
            LastSelectedCommand = new RelayCommand(OnLastSelected);
        }

        public bool HasLastSelected => ShowLastSelected && LastSelected != null;

        public IdNameValueObject LastSelected
        {
            get => _lastSelected;
            set
            {
                SetProperty(ref _lastSelected, value);
                // HasLastSelected is computed from this value and ShowLastSelected, so bindings to
                // it are refreshed here by hand.
                OnPropertyChanged(nameof(HasLastSelected));
            }
        }

        public RelayCommand LastSelectedCommand { get; set; }

        public bool ShowLastSelected
        {
            get => _showLastSelected;
            set
            {
                SetProperty(ref _showLastSelected, value);
                OnPropertyChanged(nameof(HasLastSelected));
            }
        }

        public override void Load()
        {
            // Runs before the match below, which reads ListData.
            base.Load();

            // The remembered owner is offered only while it is still one of the owners listed.
            var cachedOwner = ShowLastSelected ? _currentSessionService.GetCachedOwner() : null;
            LastSelected = cachedOwner == null ? null : ListData?.FirstOrDefault(x => x.Id == cachedOwner.Id);
        }

        protected override void OnConfirmSelection(IdNameValueObject selectedItem)
        {
            base.OnConfirmSelection(selectedItem);

            if (ShowLastSelected)
            {
                // Runs after the base confirmation, so the owner is remembered only once the
                // choice has been handed on.
                _currentSessionService.SetOwnerCache(selectedItem);
            }
        }

        private void OnLastSelected()
        {
            // Does nothing when the cached owner was not among the listed rows.
            if (LastSelected != null)
            {
                OnConfirmSelection(LastSelected);
            }
        }
    }
}
