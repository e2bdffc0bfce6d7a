/*
 * Checks TextExtract.ExtractText with txt output: how many pages each edition writes, the "---
 * Page n ---" header before each page's text, and opening an encrypted input with its password.
 * Inputs come from TestPdfs, and each test uses its own temp folder.
 */
using Document_Viewer.Common;
using Document_Viewer.ViewModels.Converters;
using LicenseApi;
using System;
using System.IO;
using Xunit;

namespace Document_Viewer.Tests
{
    public class TextExtractTests
    {
        private static readonly LogGenerator Logger = new LogGenerator("tests");

        [Fact]
        public void UnlicensedEditionWritesThePageTextOfPageOne()
        {
            string folder = TestPdfs.NewFolder();
            string pdf = TestPdfs.WithText(Path.Combine(folder, "two.pdf"), "Alpha words here", "Beta words here");
            // The "out" subfolder is never created here, so the converter has to create the output
            // directory itself.
            string txt = Path.Combine(folder, "out", "two.txt");

            // Whatever edition GetCurrentToolVersion(15) returns is expected to write only page 1.
            TextExtract.ExtractText(pdf, txt, "txt", Logger, null, LicenseHelper.GetCurrentToolVersion(15));

            string text = File.ReadAllText(txt);
            // A leading U+FEFF is trimmed before the prefix check, so a byte-order mark at the
            // start of the file cannot fail it.
            Assert.StartsWith("--- Page 1 ---", text.TrimStart('\uFEFF'));
            Assert.Contains("Alpha words here", text);
            // Page 2's text must be absent, not just placed after page 1.
            Assert.DoesNotContain("Beta", text);
        }

        [Fact]
        public void IndividualToolWritesEveryPage()
        {
            string folder = TestPdfs.NewFolder();
            string pdf = TestPdfs.WithText(Path.Combine(folder, "two.pdf"), "Alpha words here", "Beta words here");
            string txt = Path.Combine(folder, "two.txt");

            // The format ".TXT" and the empty password must be accepted the same as "txt" and
            // null.
            TextExtract.ExtractText(pdf, txt, ".TXT", Logger, "", ToolVersion.IndividualTool);

            string text = File.ReadAllText(txt);
            // The header and the page text are separated by Environment.NewLine, so the expected
            // text depends on the platform.
            Assert.Contains("--- Page 2 ---" + Environment.NewLine + "Beta words here", text);
        }

        [Fact]
        public void PasswordOpensAProtectedPdfAndAWrongOneThrows()
        {
            string folder = TestPdfs.NewFolder();
            string pdf = TestPdfs.Encrypted(Path.Combine(folder, "locked.pdf"), "s3cret", "Hidden words");
            string txt = Path.Combine(folder, "locked.txt");

            // Any exception type passes. A failed open must not block the correct call that
            // follows, which writes to the same output path.
            Assert.ThrowsAny<Exception>(() => TextExtract.ExtractText(pdf, txt, "txt", Logger, "wrong", ToolVersion.Demo));
            TextExtract.ExtractText(pdf, txt, "txt", Logger, "s3cret", ToolVersion.Demo);

            Assert.Contains("Hidden words", File.ReadAllText(txt));
        }
    }
}
