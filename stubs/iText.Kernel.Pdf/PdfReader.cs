// Stands in for iText's PDF kernel (iText.Kernel.Pdf.PdfReader): reads an existing PDF for copying pages, over PdfSharpCore.
using System;
using System.IO;

namespace iText.Kernel.Pdf
{
    public class PdfReader : IDisposable
    {
        public PdfReader(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));

            // The whole file is read up front, so the caller's stream may be closed afterwards.
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            buffer.Position = 0;
            Document = PdfSharpCore.Pdf.IO.PdfReader.Open(buffer, PdfSharpCore.Pdf.IO.PdfDocumentOpenMode.Import);
        }

        internal PdfSharpCore.Pdf.PdfDocument Document { get; private set; }

        public void Close()
        {
            Document = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
