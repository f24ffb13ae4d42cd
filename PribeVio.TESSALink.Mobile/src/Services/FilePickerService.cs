/*
 * Lets the user pick one file through the cross-platform file picker and returns its contents and
 * name as a FilePickerResult. The media plugin is initialized first, then the picker runs with or
 * without an image filter. The chosen file's stream is copied fully into a byte array before
 * returning.
 */
using PribeVio.TESSALink.ViewModels.Services;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile.Services
{
    public class FilePickerService : IFilePickerService
    {
        public async Task<FilePickerResult> PickFile(FilePickerType filePickerType = FilePickerType.Any)
        {
            await CrossMedia.Current.Initialize();

            FileData fileData;

            switch (filePickerType)
            {
                case FilePickerType.ImageOnly:
                    string[] fileTypes;

                    // Android filters by MIME type while other platforms filter by uniform type
                    // identifier, so the image filter string must match the running platform.
                    if (Device.RuntimePlatform == "Android")
                        fileTypes = new string[] { "image/*" };
                    else
                        fileTypes = new string[] { "public.image" };

                    fileData = await CrossFilePicker.Current.PickFile(fileTypes);
                    break;

                case FilePickerType.Any:
                default:
                    fileData = await CrossFilePicker.Current.PickFile();
                    break;
            }

            // When no file comes back, the caller gets null rather than an empty result.
            if (fileData == null)
                return null;

            return new FilePickerResult(StreamToByteArray(fileData.GetStream()), fileData.FileName);
        }

        private byte[] StreamToByteArray(Stream sourceStream)
        {
            using (MemoryStream tempStream = new MemoryStream())
            {
                sourceStream.CopyTo(tempStream);
                return tempStream.ToArray();
            }
        }
    }
}
