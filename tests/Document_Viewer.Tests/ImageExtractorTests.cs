/*
 * Checks ImageExtractor.Convert, which saves a PDF's embedded pictures as files of each requested
 * format. The edition sets how many pages are read, and each format gets its own new folder named
 * Images, Images(1), Images(2) and so on. An unsupported format is skipped without making a
 * folder, and a wrong password throws after writing a Failed audit line.
 */
using Document_Viewer.Common;
using Document_Viewer.ViewModels.Converters;
using LicenseApi;
using SixLabors.ImageSharp;
using System;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Core;
using Xunit;

namespace Document_Viewer.Tests
{
    public class ImageExtractorTests
    {
        private static readonly LogGenerator Logger = new LogGenerator("tests");

        /// <summary>Page 1 holds a PNG and a JPEG, page 2 a PNG.</summary>
        private static string Pictures(string folder) =>
            TestPdfs.Build(Path.Combine(folder, "pictures.pdf"), 2, (page, font, number) =>
            {
                // Every page gets a PNG and page 1 also gets a JPEG, so there are two pictures on
                // page 1 and three in all.
                page.AddPng(TestPdfs.Image(jpeg: false), new PdfRectangle(72, 600, 132, 640));
                if (number == 1)
                    page.AddJpeg(TestPdfs.Image(jpeg: true), new PdfRectangle(172, 600, 232, 640));
            });

        [Fact]
        public void UnlicensedEditionSavesTheImagesOfPageOne()
        {
            string folder = TestPdfs.NewFolder();

            // Demo reads page 1 only, giving two files, each numbered after the PDF's name and
            // written as PNG even where the source was a JPEG.
            ImageExtractor.Convert(Pictures(folder), new[] { "png" }, folder, LicenseHelper.GetCurrentToolVersion(15), Logger, null);

            string[] files = Directory.GetFiles(Path.Combine(folder, "Images")).Select(Path.GetFileName).OrderBy(f => f).ToArray();
            Assert.Equal(new[] { "pictures_1.png", "pictures_2.png" }, files);
            foreach (string file in files)
            {
                using Image image = Image.Load(Path.Combine(folder, "Images", file), out var format);
                Assert.Equal("PNG", format.Name);
                // The picture's 6-pixel width is kept although it is drawn 60 points wide (72 to
                // 132), so the embedded pixels are saved, not the page area.
                Assert.Equal(6, image.Width);
            }
        }

        [Fact]
        public void EachFormatAndRunGetsItsOwnFolder()
        {
            string folder = TestPdfs.NewFolder();
            string pdf = Pictures(folder);

            // IndividualTool reads both pages, giving three pictures per format; "JPG" and ".bmp"
            // show that case and a leading dot are ignored. Folders are handed out in request
            // order across runs: jpg goes to Images, tif to Images(1), then bmp to Images(2).
            ImageExtractor.Convert(pdf, new[] { "JPG", "tif" }, folder, ToolVersion.IndividualTool, Logger, null);
            ImageExtractor.Convert(pdf, new[] { ".bmp" }, folder, ToolVersion.IndividualTool, Logger, null);

            Assert.Equal(3, Directory.GetFiles(Path.Combine(folder, "Images"), "pictures_*.jpg").Length);
            Assert.Equal(3, Directory.GetFiles(Path.Combine(folder, "Images(1)"), "pictures_*.tif").Length);
            Assert.Equal(3, Directory.GetFiles(Path.Combine(folder, "Images(2)"), "pictures_*.bmp").Length);
        }

        [Fact]
        public void UnsupportedFormatMakesNoFolder()
        {
            string folder = TestPdfs.NewFolder();

            ImageExtractor.Convert(Pictures(folder), new[] { "webp" }, folder, ToolVersion.Demo, Logger, null);

            Assert.Empty(Directory.GetDirectories(folder));
        }

        [Fact]
        public void WrongPasswordThrowsAndIsAuditedAsImages()
        {
            string folder = TestPdfs.NewFolder();
            string name = "locked-" + Guid.NewGuid().ToString("N") + ".pdf";
            string pdf = TestPdfs.Encrypted(Path.Combine(folder, name), "s3cret", "Hidden");

            // The audit line lists the requested formats joined by a comma and a space.
            Assert.ThrowsAny<Exception>(() => ImageExtractor.Convert(pdf, new[] { "png", "gif" }, folder, ToolVersion.Demo, Logger, "wrong"));

            Assert.Contains(AuditLog.LinesFor(name), l => l.Contains("Images -> png, gif") && l.Contains("Failed"));
        }
    }
}
