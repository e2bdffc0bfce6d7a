// Stand-in for Aspose.Pdf's image placements (see Document.cs): images drawn on a PDF page, read
// by PdfPig and re-encoded with ImageSharp.
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Formats.Bmp;
using SixLabors.ImageSharp.Formats.Gif;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Formats.Png;
using SixLabors.ImageSharp.Formats.Tiff;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Content;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace Aspose.Pdf
{
    public sealed class ImagePlacementAbsorber
    {
        public List<ImagePlacement> ImagePlacements { get; } = new List<ImagePlacement>();
    }

    public sealed class ImagePlacement
    {
        private readonly IPdfImage _image;

        internal ImagePlacement(IPdfImage image)
        {
            _image = image;
        }

        /// <summary>Decodes the image (as PNG, or a JPEG as stored) and writes it in the format
        /// asked for: png, jpeg, bmp, gif or tiff. An image it can't decode throws.</summary>
        public void Save(Stream stream, ImageFormat format)
        {
            using Image image = Image.Load(Decode());
            image.Save(stream, GetEncoder(format));
        }

        private byte[] Decode()
        {
            if (_image.TryGetPng(out byte[] png))
                return png;

            byte[] raw = _image.RawMemory.ToArray();
            if (raw.Length > 2 && raw[0] == 0xFF && raw[1] == 0xD8)
                return raw;

            throw new NotSupportedException("The image's encoding can't be decoded.");
        }

        private static IImageEncoder GetEncoder(ImageFormat format)
        {
            if (format.Equals(ImageFormat.Png)) return new PngEncoder();
            if (format.Equals(ImageFormat.Jpeg)) return new JpegEncoder();
            if (format.Equals(ImageFormat.Bmp)) return new BmpEncoder();
            if (format.Equals(ImageFormat.Gif)) return new GifEncoder();
            if (format.Equals(ImageFormat.Tiff)) return new TiffEncoder();
            throw new NotSupportedException("Image format " + format + " is not supported.");
        }
    }
}
