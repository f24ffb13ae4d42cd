/*
 * Hosts an image editor whose built-in save button is hidden, so saving is driven by the view
 * model instead. A save request from the view model calls the editor's Save. The ImageSaving
 * handler then cancels the editor's own save, writes the image bytes under the work directory at
 * the view model's FileName, and tells the view model the image is ready.
 */
using PribeVio.Ignite;
using Syncfusion.SfImageEditor.XForms;
using System;
using System.IO;
using Xamarin.Forms;

namespace PribeVio.TESSALink.Mobile
{
    public partial class ImageEditorPage : ContentPage
    {
        public ImageEditorPage()
        {
            InitializeComponent();
            this.Appearing += ImageEditorPage_Appearing;
            imageEditor.SetToolbarItemVisibility("save", false);
            imageEditor.ImageSaving += ImageEditor_ImageSaving;
        }

        private void ImageEditorPage_Appearing(object sender, EventArgs e)
        {
            // The cast assumes BindingContext is an ImageEditorViewModel by the time the page
            // appears; any other type throws here.
            var viewModel = (ImageEditorViewModel)BindingContext;
            viewModel.OnSaveRequested += ViewModel_OnSaveRequested;
        }

        void ViewModel_OnSaveRequested()
        {
            imageEditor.Save();
        }

        void ImageEditor_ImageSaving(object sender, ImageSavingEventArgs args)
        {
            var viewModel = (ImageEditorViewModel)BindingContext;

            // Cancelling stops the editor's own save, so the only copy written is the file below.
            args.Cancel = true;
            var stream = new MemoryStream();
            args.Stream.CopyTo(stream);
            string directory = Path.GetDirectoryName(viewModel.FileName);
            // A leading directory segment shorter than three characters is left-padded with zeros,
            // e.g. "7/abc/img.jpg" becomes "007/abc/img.jpg"; only the first two segments are kept
            // in the rebuilt path.
            if (!string.IsNullOrEmpty(directory) && directory.Contains("/"))
            {
                string[] directories = directory.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                if (!string.IsNullOrEmpty(directories[0]) && directories[0].Length < 3)
                {
                    directories[0] = directories[0].PadLeft(3, '0');
                    viewModel.FileName = Path.Combine(directories[0], Path.Combine(directories[1], Path.GetFileName(viewModel.FileName)));
                }
            }
            else if (!string.IsNullOrEmpty(directory) && directory.Length < 3)
            {
                // With a single directory, e.g. "42/img.jpg", the same padding gives
                // "042/img.jpg".
                directory = directory.PadLeft(3, '0');
                viewModel.FileName = Path.Combine(directory, Path.GetFileName(viewModel.FileName));
            }
            string filePath = Path.Combine(ApplicationOptions.BaseWorkDirectory, viewModel.FileName);
            var path = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            File.WriteAllBytes(filePath, stream.ToArray());
            // Raised only after the bytes have been written to disk.
            viewModel.SetImageReady();
        }
    }
}
