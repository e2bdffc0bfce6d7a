// Renderer stand-in for Aspose.Pdf.Devices: no PDF renderer is served here, so a page "renders"
// as a white PNG of the page's size at the given resolution, with nothing drawn on it.
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System;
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
            int width = (int)Math.Round(page.Width * _resolution.Value / 72.0);
            int height = (int)Math.Round(page.Height * _resolution.Value / 72.0);
            using var image = new Image<Rgb24>(width, height, new Rgb24(255, 255, 255));
            image.SaveAsPng(output);
        }
    }
}
