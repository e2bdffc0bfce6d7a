/*
 * Checks that ExtractMetadata writes a PDF's document properties as "Name: value" lines and
 * returns the output path, and that an unsupported output format throws before anything is
 * written.
 */
using Document_Viewer.Common;
using Document_Viewer.ViewModels.Converters;
using LicenseApi;
using System;
using System.IO;
using Xunit;

namespace Document_Viewer.Tests
{
    public class MetadataTests
    {
        private static readonly LogGenerator Logger = new LogGenerator("tests");

        [Fact]
        public void WritesALineForEachPropertyThePdfHolds()
        {
            string folder = TestPdfs.NewFolder();
            string pdf = TestPdfs.Build(Path.Combine(folder, "info.pdf"), 1, (page, font, n) => { }, info =>
            {
                info.Title = "Quarterly Report";
                info.Author = "Ada Writer";
                // A PDF date string for 2 January 2024, 03:04:05 at UTC+2. The expected line shows
                // the clock time 03:04:05 without the offset applied.
                info.CreationDate = "D:20240102030405+02'00'";
            });
            string txt = Path.Combine(folder, "info.txt");

            Assert.Equal(txt, Metadata.ExtractMetadata(pdf, txt, "txt", Logger, null, LicenseHelper.GetCurrentToolVersion(15)));

            string[] lines = File.ReadAllLines(txt);
            // Lines come in a fixed order that interleaves the PDF's own properties with the
            // file's path and name.
            Assert.Equal("Title: Quarterly Report", lines[0]);
            Assert.Equal("File Path: " + pdf, lines[1]);
            Assert.Equal("Author: Ada Writer", lines[2]);
            Assert.Equal("File Name: info.pdf", lines[3]);
            Assert.Contains(lines, l => l == "Creation Date: " + new DateTime(2024, 1, 2, 3, 4, 5));
            // No modification date: neither it nor its time zone has a line.
            Assert.DoesNotContain(lines, l => l.StartsWith("Modification Date") || l.StartsWith("Timezone"));
        }

        [Fact]
        public void UnsupportedOutputFormatThrowsAndWritesNothing()
        {
            string folder = TestPdfs.NewFolder();
            string pdf = TestPdfs.WithText(Path.Combine(folder, "a.pdf"), "Text");
            string rtf = Path.Combine(folder, "a.rtf");

            Assert.Throws<NotSupportedException>(() => Metadata.ExtractMetadata(pdf, rtf, "rtf", Logger, null, ToolVersion.Demo));
            Assert.False(File.Exists(rtf));
        }
    }
}
