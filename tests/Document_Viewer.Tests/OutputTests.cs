/*
 * Runs the converters end to end on small PDFs built by TestPdfs and reopens what they write: PDFs
 * with PdfPig, docx with the Open XML SDK, and the doc output as plain RTF text. Each test makes a
 * fresh temp folder and calls one static converter with the input path, output path, format, the
 * shared logger, a null password and an edition. Then it checks the written content. The theory
 * cases tie the edition to two marks: whether the tool name shows up as page text in PDF output,
 * and whether the docx gains an image part.
 */
using ApplicationConfig;
using Document_Viewer.Common;
using Document_Viewer.ViewModels.Converters;
using DocumentFormat.OpenXml.Packaging;
using LicenseApi;
using System.IO;
using System.Linq;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Actions;
using UglyToad.PdfPig.Core;
using Xunit;

namespace Document_Viewer.Tests
{
    /// <summary>The pdf, docx and doc outputs, and the trial watermark on them.</summary>
    public class OutputTests
    {
        private static readonly LogGenerator Logger = new LogGenerator("tests");
        /// <summary>
        /// The stamp check searches each page's text for this name, so the stamp has to be written
        /// as extractable text, not as an image.
        /// </summary>
        private static readonly string ToolName = GetObject.GetToolObject().GetToolName();

        [Fact]
        public void PdfOutputHoldsClickableLinks()
        {
            string folder = TestPdfs.NewFolder();
            // Two pages, each with one link annotation over the same rectangle; page n links to
            // .../page{n}, so the expected URLs are page1 then page2.
            string pdf = TestPdfs.Build(Path.Combine(folder, "links.pdf"), 2, (page, font, number) =>
                page.AddLink($"https://example.com/page{number}", new PdfRectangle(72, 700, 300, 720)));
            string output = Path.Combine(folder, "links-out.pdf");

            Hyperlink.ExtractHyperlinks(pdf, output, "pdf", Logger, null, ToolVersion.Pro);

            using PdfDocument written = PdfDocument.Open(output);
            // Only page 1 is read, so the output must gather the links of both source pages onto
            // it, both as visible text and as link annotations.
            var page = written.GetPage(1);
            Assert.Contains("https://example.com/page2", page.Text);
            // A non-URI action maps to null, so any extra or differently typed annotation breaks
            // this ordered equality.
            Assert.Equal(new[] { "https://example.com/page1", "https://example.com/page2" },
                page.GetAnnotations().Select(a => (a.Action as UriAction)?.Uri));
        }

        [Fact]
        public void PdfPlaceholderWhenThereAreNoLinks()
        {
            string folder = TestPdfs.NewFolder();
            string pdf = TestPdfs.WithText(Path.Combine(folder, "plain.pdf"), "No links");
            string output = Path.Combine(folder, "plain-out.pdf");

            Hyperlink.ExtractHyperlinks(pdf, output, "pdf", Logger, null, ToolVersion.Registered);

            using PdfDocument written = PdfDocument.Open(output);
            // Exact equality means the Registered output page holds only the placeholder sentence,
            // with no stamp or other text beside it.
            Assert.Equal("No hyperlinks found in the PDF.", written.GetPage(1).Text);
        }

        [Fact]
        public void DocxOutputHoldsTheComments()
        {
            string folder = TestPdfs.NewFolder();
            string pdf = TestPdfs.WithComments(Path.Combine(folder, "notes.pdf"), "Check the totals");
            string output = Path.Combine(folder, "notes.docx");

            CommentsExtracts.ExtractComments(pdf, output, "docx", Logger, null, ToolVersion.Demo);

            using WordprocessingDocument docx = WordprocessingDocument.Open(output, false);
            // Contains over the Text runs needs one run equal to the whole "Page 1: Check the
            // totals" line, so the page label and the comment must not be split across runs.
            Assert.Contains("Page 1: Check the totals", docx.MainDocumentPart.Document.Body
                .Descendants<DocumentFormat.OpenXml.Wordprocessing.Text>().Select(t => t.Text));
        }

        [Fact]
        public void DocOutputHoldsTheMetadataAsRtf()
        {
            string folder = TestPdfs.NewFolder();
            string pdf = TestPdfs.Build(Path.Combine(folder, "info.pdf"), 1, (page, font, n) => { }, info => info.Title = "Quarterly {Report}");
            string output = Path.Combine(folder, "info.doc");

            // The doc format is checked by reading the file as text, so it must be written as RTF
            // rather than a binary Word file.
            Metadata.ExtractMetadata(pdf, output, "doc", Logger, null, ToolVersion.Demo);

            string rtf = File.ReadAllText(output);
            Assert.StartsWith(@"{\rtf1", rtf);
            Assert.Contains("PDF Metadata", rtf);
            // The title's braces must come out escaped, because bare braces open and close RTF
            // groups; each entry is expected to end with \par.
            Assert.Contains(@"Title: Quarterly \{Report\}\par", rtf);
        }

        [Theory]
        [InlineData(ToolVersion.Demo, true)]
        [InlineData(ToolVersion.IndividualTool, false)]
        public void PdfOutputsAreStampedOnEveryPageOnlyForDemoAndTrialware(ToolVersion edition, bool stamped)
        {
            string folder = TestPdfs.NewFolder();
            string pdf = TestPdfs.WithText(Path.Combine(folder, "two.pdf"), "Alpha", "Beta");
            string output = Path.Combine(folder, "two-out.pdf");

            TextExtract.ExtractText(pdf, output, "pdf", Logger, null, edition);

            using PdfDocument written = PdfDocument.Open(output);
            // Every page is checked, so Demo must stamp both pages and IndividualTool must leave
            // the name off all of them.
            Assert.All(written.GetPages(), page => Assert.Equal(stamped, page.Text.Contains(ToolName)));
        }

        [Theory]
        [InlineData(ToolVersion.Pro, true)]
        [InlineData(ToolVersion.Registered, false)]
        public void WordOutputsCarryTheWatermarkImageUnlessRegistered(ToolVersion edition, bool watermarked)
        {
            string folder = TestPdfs.NewFolder();
            string pdf = TestPdfs.WithText(Path.Combine(folder, "a.pdf"), "Alpha");
            string output = Path.Combine(folder, "a.docx");

            TextExtract.ExtractText(pdf, output, "docx", Logger, null, edition);

            using WordprocessingDocument docx = WordprocessingDocument.Open(output, false);
            // Any image part in the main document counts as the watermark; the source PDF holds no
            // images, so none can come from the input.
            Assert.Equal(watermarked, docx.MainDocumentPart.ImageParts.Any());
        }

        [Fact]
        public void PdfWithoutTextStillGivesAPdf()
        {
            string folder = TestPdfs.NewFolder();
            // A page with nothing drawn on it, so text extraction finds no text at all.
            string pdf = TestPdfs.Build(Path.Combine(folder, "blank.pdf"), 1, (page, font, n) => { });
            string output = Path.Combine(folder, "blank-out.pdf");

            TextExtract.ExtractText(pdf, output, "pdf", Logger, null, ToolVersion.Registered);

            using PdfDocument written = PdfDocument.Open(output);
            // The output must still be a readable one-page PDF, not an empty or missing file.
            Assert.Equal(1, written.NumberOfPages);
        }
    }
}
