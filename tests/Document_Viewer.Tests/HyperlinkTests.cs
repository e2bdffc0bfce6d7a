/*
 * Checks that ExtractHyperlinks writes a PDF's web links, one per line, to txt or pdf output. The
 * edition sets how many pages are read, and a PDF with no links on those pages yields a fixed
 * sentence. A damaged link, a save that cannot write and an unsupported format each throw, and the
 * unsupported format also leaves a Failed audit line.
 */
using Document_Viewer.Common;
using Document_Viewer.ViewModels.Converters;
using LicenseApi;
using System;
using System.IO;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Outline.Destinations;
using Xunit;

namespace Document_Viewer.Tests
{
    public class HyperlinkTests
    {
        private static readonly LogGenerator Logger = new LogGenerator("tests");

        /// <summary>Page 1: a web link and a jump to page 2; page 2: another web link.</summary>
        private static string LinkedPdf(string folder) =>
            TestPdfs.Build(Path.Combine(folder, "links.pdf"), 2, (page, font, number) =>
            {
                // Each page gets a web link ending in page{n}, and page 1 also gets a jump to page
                // 2. The expected output never lists that jump, so only web links are written.
                page.AddLink($"https://example.com/page{number}", new PdfRectangle(72, 700, 300, 720));
                if (number == 1)
                    page.AddLink(new ExplicitDestination(2, ExplicitDestinationType.FitPage, ExplicitDestinationCoordinates.Empty), new PdfRectangle(72, 600, 300, 620));
            });

        [Fact]
        public void UnlicensedEditionWritesTheWebLinksOfPageOne()
        {
            string folder = TestPdfs.NewFolder();
            string txt = Path.Combine(folder, "links.txt");

            Hyperlink.ExtractHyperlinks(LinkedPdf(folder), txt, "txt", Logger, null, LicenseHelper.GetCurrentToolVersion(15));

            Assert.Equal(new[] { "https://example.com/page1" }, File.ReadAllLines(txt));
        }

        [Fact]
        public void ProWritesTheLinksOfEveryPage()
        {
            string folder = TestPdfs.NewFolder();
            string txt = Path.Combine(folder, "links.txt");

            Hyperlink.ExtractHyperlinks(LinkedPdf(folder), txt, "txt", Logger, null, ToolVersion.Pro);

            Assert.Equal(new[] { "https://example.com/page1", "https://example.com/page2" }, File.ReadAllLines(txt));
        }

        [Fact]
        public void LinksOnlyPastTheReadPagesGiveThePlaceholder()
        {
            string folder = TestPdfs.NewFolder();
            string pdf = TestPdfs.Build(Path.Combine(folder, "late.pdf"), 2, (page, font, number) =>
            {
                if (number == 2)
                    page.AddLink("https://example.com/late", new PdfRectangle(72, 700, 300, 720));
            });
            string txt = Path.Combine(folder, "late.txt");

            // Demo reads only page 1, which has no link, so the page-2 link is never seen.
            Hyperlink.ExtractHyperlinks(pdf, txt, "txt", Logger, null, ToolVersion.Demo);

            Assert.Equal("No hyperlinks found in the PDF.", File.ReadAllText(txt));
        }

        [Fact]
        public void ADamagedLinkIsAnErrorNotThePlaceholder()
        {
            string folder = TestPdfs.NewFolder();
            // The second link annotation has no /Rect. The expected outcome is an exception with
            // no file, not a file holding only the first link.
            string pdf = TestPdfs.WithAnnotations(Path.Combine(folder, "damaged.pdf"),
                "<< /Type /Annot /Subtype /Link /Rect [72 700 300 720] /A << /S /URI /URI (https://example.com/a) >> >>",
                "<< /Type /Annot /Subtype /Link /A << /S /URI /URI (https://example.com/b) >> >>");
            string txt = Path.Combine(folder, "damaged.txt");

            Assert.ThrowsAny<Exception>(() => Hyperlink.ExtractHyperlinks(pdf, txt, "txt", Logger, null, ToolVersion.Demo));
            Assert.False(File.Exists(txt));
        }

        [Theory]
        [InlineData("txt")]
        [InlineData("pdf")]
        public void AFailedSaveThrowsInsteadOfReturningAnEarlierRunsFile(string ext)
        {
            string folder = TestPdfs.NewFolder();
            string pdf = LinkedPdf(folder);
            string output = Path.Combine(folder, "found." + ext);
            // The earlier run's file must not be passed off as this run's result when the new save
            // fails.
            File.WriteAllText(output, "from an earlier run");

            // Held open with no sharing, as another program would, so the save cannot write.
            using (new FileStream(output, FileMode.Open, FileAccess.Read, FileShare.None))
                Assert.ThrowsAny<IOException>(() => Hyperlink.ExtractHyperlinks(pdf, output, ext, Logger, null, ToolVersion.Demo));
        }

        [Fact]
        public void UnsupportedFormatThrowsAndIsAuditedAsHyperlinks()
        {
            string folder = TestPdfs.NewFolder();
            string pdf = LinkedPdf(folder);
            // A GUID-based name keeps this run's audit lines apart from those of earlier runs.
            string name = "links-" + Guid.NewGuid().ToString("N") + ".rtf";

            Assert.Throws<NotSupportedException>(() => Hyperlink.ExtractHyperlinks(pdf, Path.Combine(folder, name), "rtf", Logger, null, ToolVersion.Demo));

            Assert.Contains(AuditLog.LinesFor(name), l => l.Contains("Hyperlinks -> rtf") && l.Contains("Failed"));
        }
    }
}
