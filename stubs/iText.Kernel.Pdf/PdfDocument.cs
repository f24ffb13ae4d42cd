// Stands in for iText's PDF kernel (iText.Kernel.Pdf.PdfDocument): a PDF read from a PdfReader or written to a PdfWriter, over PdfSharpCore.
using System;

namespace iText.Kernel.Pdf
{
    public class PdfDocument : IDisposable
    {
        private readonly PdfSharpCore.Pdf.PdfDocument _document;
        private readonly PdfWriter _writer;
        private bool _closed;

        /// <summary>
        /// A new document; Close writes it to the writer's stream.
        /// </summary>
        public PdfDocument(PdfWriter writer)
        {
            _writer = writer ?? throw new ArgumentNullException(nameof(writer));
            _document = new PdfSharpCore.Pdf.PdfDocument();
        }

        /// <summary>
        /// An existing document whose pages can be copied to another.
        /// </summary>
        public PdfDocument(PdfReader reader)
        {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            _document = reader.Document ?? throw new InvalidOperationException("The reader is closed.");
        }

        public int GetNumberOfPages()
        {
            return _document.PageCount;
        }

        /// <summary>
        /// Appends pages pageFrom to pageTo (1-based, inclusive) to the end of the target document.
        /// </summary>
        public void CopyPagesTo(int pageFrom, int pageTo, PdfDocument toDocument)
        {
            if (toDocument == null) throw new ArgumentNullException(nameof(toDocument));
            if (pageFrom < 1 || pageTo > GetNumberOfPages() || pageFrom > pageTo + 1)
                throw new ArgumentOutOfRangeException(nameof(pageFrom));

            for (var i = pageFrom; i <= pageTo; i++)
            {
                toDocument._document.AddPage(_document.Pages[i - 1]);
            }
        }

        public void Close()
        {
            if (_closed) return;
            _closed = true;

            if (_writer != null)
            {
                if (_document.PageCount == 0)
                    throw new InvalidOperationException("Document has no pages.");

                _document.Save(_writer.Stream, false);
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
