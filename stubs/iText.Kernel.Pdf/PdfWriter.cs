// Stands in for iText's PDF kernel (iText.Kernel.Pdf.PdfWriter): the stream a new PDF document is written to.
using System;
using System.IO;

namespace iText.Kernel.Pdf
{
    public class PdfWriter : IDisposable
    {
        public PdfWriter(Stream stream)
        {
            Stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        internal Stream Stream { get; }

        internal bool SmartMode { get; private set; }

        /// <summary>
        /// iText shares repeated resources in smart mode; PdfSharpCore shares imported resources
        /// already, so the flag is only kept.
        /// </summary>
        public PdfWriter SetSmartMode(bool smartMode)
        {
            SmartMode = smartMode;
            return this;
        }

        public void Dispose()
        {
        }
    }
}
