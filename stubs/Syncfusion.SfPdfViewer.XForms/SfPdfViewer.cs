// Stands in for Syncfusion.SfPdfViewer.XForms.SfPdfViewer of the Syncfusion.Xamarin.SfPdfViewer package.
using System;
using System.IO;
using System.Linq;
using UglyToad.PdfPig;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    /// <summary>
    /// Shows the PDF document of <see cref="InputFileStream"/>: its pages one under another in a
    /// scroll view, each page as the lines of its text, under an optional toolbar with the page
    /// count. A stream that is not a readable PDF shows why it cannot be read.
    /// </summary>
    public class SfPdfViewer : ContentView
    {
        public static readonly BindableProperty InputFileStreamProperty =
            BindableProperty.Create(nameof(InputFileStream), typeof(Stream), typeof(SfPdfViewer), null,
                propertyChanged: (b, o, n) => ((SfPdfViewer)b).LoadDocument((Stream)n));

        public static readonly BindableProperty IsToolbarVisibleProperty =
            BindableProperty.Create(nameof(IsToolbarVisible), typeof(bool), typeof(SfPdfViewer), true,
                propertyChanged: (b, o, n) => ((SfPdfViewer)b)._toolbar.IsVisible = (bool)n);

        private readonly Label _toolbar = new Label();
        private readonly StackLayout _pages = new StackLayout();

        public SfPdfViewer()
        {
            Content = new StackLayout
            {
                Children = { _toolbar, new ScrollView { Content = _pages, VerticalOptions = LayoutOptions.FillAndExpand } }
            };
        }

        public Stream InputFileStream { get => (Stream)GetValue(InputFileStreamProperty); set => SetValue(InputFileStreamProperty, value); }

        public bool IsToolbarVisible { get => (bool)GetValue(IsToolbarVisibleProperty); set => SetValue(IsToolbarVisibleProperty, value); }

        /// <summary>
        /// This stub shows only each page's words, grouped into lines by rounded baseline and read
        /// top to bottom, left to right. Syncfusion's viewer renders each page as it looks, so
        /// images, layout and fonts do not show here.
        /// </summary>
        private void LoadDocument(Stream stream)
        {
            _pages.Children.Clear();
            _toolbar.Text = string.Empty;
            if (stream == null)
                return;

            try
            {
                using (var memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    using (var document = PdfDocument.Open(memory.ToArray()))
                    {
                        var pageCount = document.NumberOfPages;
                        foreach (var page in document.GetPages())
                        {
                            _pages.Children.Add(new Label { Text = $"Page {page.Number} of {pageCount}", FontAttributes = FontAttributes.Bold });
                            var lines = page.GetWords()
                                .GroupBy(w => Math.Round(w.BoundingBox.Bottom))
                                .OrderByDescending(g => g.Key)
                                .Select(g => string.Join(" ", g.OrderBy(w => w.BoundingBox.Left).Select(w => w.Text)));
                            foreach (var line in lines)
                                _pages.Children.Add(new Label { Text = line });
                        }
                        // This stub's toolbar is a label with the page count. Syncfusion's toolbar
                        // holds page navigation and other controls.
                        _toolbar.Text = $"{pageCount} page(s)";
                    }
                }
            }
            catch (Exception ex) when (!(ex is OutOfMemoryException))
            {
                _pages.Children.Add(new Label { Text = "The document cannot be opened: " + ex.Message });
            }
        }
    }
}
