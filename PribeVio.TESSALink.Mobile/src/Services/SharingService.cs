/*
 * Opens the system share sheet for a text or a file, and does nothing for empty text or an empty
 * or nonexistent path.
 */
using PribeVio.TESSALink.ViewModels.Services;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace PribeVio.TESSALink.Mobile.Services
{
    public class SharingService : ISharingService
    {
        public async Task ShareText(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                await Share.RequestAsync(new ShareTextRequest
                {
                    Text = text,
                    Title = "Share CertMap"
                });
            }
        }
        public async Task ShareFile(string fileFullName)
        {
            // A path that does not exist on disk is skipped without error, so the returned task
            // completes the same way whether or not anything was shared.
            if (!string.IsNullOrEmpty(fileFullName) && File.Exists(fileFullName))
            {
                await Share.RequestAsync(new ShareFileRequest
                {
                    File = new ShareFile(fileFullName),
                    Title = "Share CertMap"
                });
            }
        }
    }
}
