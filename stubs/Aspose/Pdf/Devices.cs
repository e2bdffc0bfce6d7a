// Stand-in for Aspose.Pdf.Devices, handing on to PDFtoImage (PDFium): a page renders as a PNG of
// that page of the file its document was opened from, with its password, at the given resolution.
using PDFtoImage;
using System.IO;

namespace Aspose.Pdf.Devices
{
    public sealed class Resolution
    {
        public Resolution(int value)
        {
            Value = value;
        }

        public int Value { get; }
    }

    public sealed class PngDevice
    {
        private readonly Resolution _resolution;

        public PngDevice(Resolution resolution)
        {
            _resolution = resolution;
        }

        public void Process(Page page, Stream output)
        {
            Document document = page.Document;
            Conversion.SavePng(output, File.OpenRead(document.Path), page.Number - 1, false, document.Password,
                new RenderOptions(Dpi: _resolution.Value));
        }
    }
}
