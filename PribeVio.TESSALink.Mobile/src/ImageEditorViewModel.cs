/*
 * Backs the image editor page: closing raises OnSaveRequested, which the page answers by saving
 * the image to FileName and calling SetImageReady, then navigates back.
 */
using PribeVio.Ignite.ViewModels;
using PribeVio.TESSALink.ViewModels;
using System;

namespace PribeVio.TESSALink.Mobile
{
    public class ImageEditorViewModel : ViewModel
    {
        public ImageEditorViewModel() : base(new CurrentUser())
        {
            CloseCommand = new RelayCommand(OnClose);
        }

        /// <summary>
        /// Both events start with an empty handler, so Invoke never meets null.
        /// </summary>
        public event Action OnSaveRequested = () => { };
        public event Action OnImageReady = () => { };
        public RelayCommand CloseCommand { get; set; }
        public byte[] Image { get; set; }
        public string FileName { get; set; }

        private async void OnClose()
        {
            OnSaveRequested.Invoke();
            await App.NavigationService.GoBack();
        }

        public void SetImageReady()
        {
            OnImageReady.Invoke();
        }
    }
}
