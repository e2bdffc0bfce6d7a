/*
 * Checks how ExtractComments writes a PDF's comments to a text file, one "Page n: text" line each.
 * Each test builds its PDF in a new folder through TestPdfs. The edition passed in sets how many
 * pages are read, a PDF without comments yields a fixed sentence, and a missing input throws after
 * leaving a Failed line in the audit log.
 */
using Document_Viewer.Common;
using Document_Viewer.ViewModels.Converters;
using LicenseApi;
using System.IO;
using Xunit;

namespace Document_Viewer.Tests
{
    public class CommentsExtractsTests
    {
        private static readonly LogGenerator Logger = new LogGenerator("tests");

        [Fact]
        public void UnlicensedEditionWritesTheCommentsOfPageOne()
        {
            string folder = TestPdfs.NewFolder();
            string pdf = TestPdfs.WithComments(Path.Combine(folder, "notes.pdf"), "Check the totals", "Second page note");
            string txt = Path.Combine(folder, "notes.txt");

            CommentsExtracts.ExtractComments(pdf, txt, "txt", Logger, null, LicenseHelper.GetCurrentToolVersion(15));

            Assert.Equal(new[] { "Page 1: Check the totals" }, File.ReadAllLines(txt));
        }

        [Fact]
        public void ProReadsEveryPage()
        {
            string folder = TestPdfs.NewFolder();
            string pdf = TestPdfs.WithComments(Path.Combine(folder, "notes.pdf"), "Check the totals", "Second page note");
            string txt = Path.Combine(folder, "notes.txt");

            CommentsExtracts.ExtractComments(pdf, txt, "txt", Logger, null, ToolVersion.Pro);

            Assert.Equal(new[] { "Page 1: Check the totals", "Page 2: Second page note" }, File.ReadAllLines(txt));
        }

        [Fact]
        public void NoCommentsGiveThePlaceholder()
        {
            string folder = TestPdfs.NewFolder();
            string pdf = TestPdfs.WithText(Path.Combine(folder, "plain.pdf"), "No notes here");
            string txt = Path.Combine(folder, "plain.txt");

            CommentsExtracts.ExtractComments(pdf, txt, "txt", Logger, null, ToolVersion.Demo);

            // A leading byte-order mark, if one was written, is trimmed so that only the sentence
            // is compared.
            Assert.Equal("No comments found in the PDF.", File.ReadAllText(txt).TrimStart('\uFEFF'));
        }

        [Fact]
        public void MissingFileThrowsAndIsAudited()
        {
            string folder = TestPdfs.NewFolder();
            // A GUID makes the name unique, so the audit lines found below belong to this run and
            // not to an earlier one sharing the same log.
            string missing = Path.Combine(folder, "missing-" + System.Guid.NewGuid().ToString("N") + ".pdf");

            Assert.Throws<FileNotFoundException>(() => CommentsExtracts.ExtractComments(missing, Path.Combine(folder, "out.txt"), "txt", Logger, null, ToolVersion.Demo));

            Assert.Contains(AuditLog.LinesFor(Path.GetFileName(missing)), l => l.Contains("Comments -> txt") && l.Contains("Failed"));
        }
    }
}
