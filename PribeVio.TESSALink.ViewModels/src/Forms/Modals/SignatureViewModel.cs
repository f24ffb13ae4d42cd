/*
 * Backs a signature modal. SignCommand raises OnSignatureReady and then navigates back, while
 * CloseCommand only navigates back. SignatureImage raises a property change when set; FileName and
 * Signature are plain properties set and read by other code.
 */
using System;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;

namespace PribeVio.TESSALink.ViewModels.Forms.Modals
{
    public class SignatureViewModel : ViewModel, ISignatureViewModel
    {
        #region Constructor

        public SignatureViewModel(INavigationService navigationService, ICurrentUser currentUser) : base(currentUser)
        {
            // A missing navigation service throws a TESSALinkException naming the parameter.
            _navigationService = navigationService ?? throw new TESSALinkException(nameof(navigationService));

            SignCommand = new RelayCommand(OnSign);
            CloseCommand = new RelayCommand(OnClose);
        }

        #endregion

        #region Properties

        public RelayCommand AddSignatureCommand { get; set; }
        public RelayCommand CloseCommand { get; set; }
        public string FileName { get; set; }
        public Attachment Signature { get; set; }

        /// <summary>
        /// Raises a change notification, so bound views update when the captured image bytes are
        /// replaced.
        /// </summary>
        public byte[] SignatureImage
        {
            get => _signatureImage;
            set => SetProperty(ref _signatureImage, value);
        }

        public RelayCommand SignCommand { get; set; }

        #endregion

        #region Events

        /// <summary>
        /// Starts with an empty handler, so OnSign can invoke it even when nobody has subscribed.
        /// </summary>
        public event Action OnSignatureReady = () => { };

        #endregion

        #region Public Methods

        public async void Load()
        {
        }

        #endregion

        #region Private Methods

        private async void OnClose()
        {
            await _navigationService.GoBack();
        }

        /// <summary>
        /// The event fires before navigating back, so subscribers run while the modal is still the
        /// current page.
        /// </summary>
        private async void OnSign()
        {
            OnSignatureReady.Invoke();
            await _navigationService.GoBack();
        }

        #endregion

        #region private Fields

        private readonly INavigationService _navigationService;

        private byte[] _signatureImage;

        #endregion
    }
}
