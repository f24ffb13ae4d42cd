/*
 * Fetches the most recent certificate for the asset in view, writes it to a uniquely named PDF in
 * the application's temp directory and opens it. A fetch error hides the popup and goes to the
 * exception handler; a null or empty document shows a "Certificate not found." alert.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace PribeVio.TESSALink.ViewModels.Assets.AssetDetails
{
    public partial class AssetDetailViewModel : PribeVio.Ignite.ViewModels.DetailsViewModel<PribeVio.TESSALink.Model.Assets.Asset>, IAssetDetailViewModel
    {
        private async Task OnGenerateLatestReport()
        {
            await this._loadingService.ShowLoadingPopup(null);

            this.CurrentAction = AssetDetailsActions.ViewingReport;

            // Only the current asset's id is sent in the array the lookup expects.
            var ids = new string[] { Data.Id };

            byte[] document = default; 
			Exception exception = default;
			try
			{
				document = await this._domainServiceProxy.GetServiceProxy<PribeVio.TESSALink.Domain.ICertificateDomainService>(true).GetLastCertByAssets(this.CurrentUser.TenantId, true, 0, ids);
			}
			catch (Exception e)
			{
				// Held rather than handled here, so the popup is hidden before HandleError runs
				// below.
				exception = e;
			}

			if ((exception != null))
            {
				await this._loadingService.HideLoadingPopup();
				await this._exceptionHandlerService.HandleError(exception);

			}
			else if ((document != null) && (document.Length > 0))
			{
				// A fresh GUID name per report keeps earlier files from being overwritten.
				var path = Path.Combine(this._applicationManager.ApplicationTempDirectory, $"{ Guid.NewGuid() }.pdf");

				if (!Directory.Exists(this._applicationManager.ApplicationTempDirectory))
				{
					// Created on demand, since WriteAllBytes fails when the directory does not
					// exist.
					Directory.CreateDirectory(this._applicationManager.ApplicationTempDirectory);
				}

				File.WriteAllBytes(path, document);

				this.CurrentAction = AssetDetailsActions.ViewingReport;

				await this._loadingService.HideLoadingPopup();


				// An absolute Uri is tried first; on Win32Exception the file is retried as a Uri
				// relative to the application base directory, which holds the temp folder.
				try
				{
					await this._applicationManager.OpenFile(new Uri(path));
				}
				catch (System.ComponentModel.Win32Exception)
				{
					await this._applicationManager.OpenFile(new Uri(Path.GetRelativePath(this._applicationManager.ApplicationBaseDirectory, path), UriKind.Relative));
				}


			}
			else
			{
				await this._alertService.ShowMessage("Generate Latest Cert", "Certificate not found.");

				await this._loadingService.HideLoadingPopup();
			}
        }
    }
}
