/*
 * Backs a popup with two commands, each asking the application manager to open a diagram file for
 * the tenant. The caller must set TenantId and the file names before a command runs. GetFolderName
 * turns TenantId into a folder name of at least three characters.
 */
using System;
using PribeVio.Ignite;
using PribeVio.Ignite.ViewModels;

namespace PribeVio.TESSALink.ViewModels.Forms
{
    public class FormDiagramPopupViewModel : ViewModel
    {
        private readonly IApplicationManager _applicationManager;

        public string AssetDiagramFileName { get; set; }
        public string FormDiagramFileName { get; set; }

        public string TenantId { get; set; }

        public RelayCommand ViewAssetDiagramCommand { get; set; }
        public RelayCommand ViewFormDiagramCommand { get; set; }

        public FormDiagramPopupViewModel(ICurrentUser currentUser, IApplicationManager applicationManager) : base(currentUser)
        {
            // Unlike the other view models here, a missing manager throws an
            // ArgumentNullException.
            _applicationManager = applicationManager ?? throw new ArgumentNullException(nameof(applicationManager));

            ViewAssetDiagramCommand = new RelayCommand(OnViewAssetDiagram);
            ViewFormDiagramCommand = new RelayCommand(OnViewFormDiagram);
        }

        private string GetFolderName()
        {
            // Takes the text after the last colon, or the whole id when there is none. Shorter
            // results are left-padded with zeros; for example, "tenant:7" gives "007".
            var folderName = TenantId.Substring(TenantId.LastIndexOf(':') + 1);
            if (folderName.Length < 3)
                folderName = folderName.PadLeft(3, '0');

            return folderName;
        }

        private async void OnViewAssetDiagram()
        {
            await _applicationManager.OpenFile(TenantId, AssetDiagramFileName);
        }

        private async void OnViewFormDiagram()
        {
            await _applicationManager.OpenFile(TenantId, FormDiagramFileName);
        }
    }
}
