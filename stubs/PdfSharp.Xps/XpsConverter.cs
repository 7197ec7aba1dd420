// Stands in for PdfSharp.Xps (not served): converts one document of an XPS file to PDF, each fixed page
// rendered to an image at 150 dpi and placed on a PDF page of the same size (PDFsharp, the served package).
using System;
using System.IO;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Xps.Packaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace PdfSharp.Xps
{
    public static class XpsConverter
    {
        private const double Dpi = 150.0;

        /// <summary>
        /// Writes the document at docIndex of the XPS file as the PDF file.
        /// </summary>
        public static void Convert(string xpsFilename, string pdfFilename, int docIndex)
        {
            using (var xps = new XpsDocument(xpsFilename, FileAccess.Read))
            using (var pdf = new PdfDocument())
            {
                var document = xps.GetFixedDocumentSequence().References[docIndex].GetDocument(false);
                foreach (PageContent content in document.Pages)
                {
                    var page = content.GetPageRoot(false);
                    double width = page.Width;
                    double height = page.Height;
                    page.Measure(new System.Windows.Size(width, height));
                    page.Arrange(new System.Windows.Rect(0, 0, width, height));
                    page.UpdateLayout();

                    var render = new RenderTargetBitmap((int)Math.Ceiling(width * Dpi / 96.0), (int)Math.Ceiling(height * Dpi / 96.0), Dpi, Dpi, PixelFormats.Pbgra32);
                    render.Render(page);
                    var encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(render));

                    using (var stream = new MemoryStream())
                    {
                        encoder.Save(stream);
                        stream.Position = 0;
                        var pdfPage = pdf.AddPage();
                        pdfPage.Width = XUnit.FromPoint(width * 72.0 / 96.0);
                        pdfPage.Height = XUnit.FromPoint(height * 72.0 / 96.0);
                        using (var graphics = XGraphics.FromPdfPage(pdfPage))
                        using (var image = XImage.FromStream(stream))
                        {
                            graphics.DrawImage(image, 0, 0, pdfPage.Width.Point, pdfPage.Height.Point);
                        }
                    }
                }
                pdf.Save(pdfFilename);
            }
        }
    }
}
