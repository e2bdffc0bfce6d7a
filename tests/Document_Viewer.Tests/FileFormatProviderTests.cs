/*
 * Checks the format table the interface reads: categories and their extensions, lookups by
 * extension that ignore case and a leading dot, and the conversions offered. Unknown extensions
 * give null, empty or false rather than throwing, while null arguments and a category absent from
 * the table throw.
 */
using Document_Viewer.Models;
using System;
using System.Linq;
using Xunit;

namespace Document_Viewer.Tests
{
    public class FileFormatProviderTests
    {
        [Fact]
        public void FormatTableAnswersAsTheUiAsksIt()
        {
            Assert.Equal(new[] { FileCategory.Document, FileCategory.Spreadsheet, FileCategory.Presentation, FileCategory.Image },
                FileFormatProvider.GetAllCategories());
            Assert.Contains("PPTX", FileFormatProvider.GetExtensionsByCategory(FileCategory.Presentation));
            Assert.Equal(FileCategory.Document, FileFormatProvider.GetCategoryByExtension(".Docx"));

            var targets = FileFormatProvider.GetSupportedConversions(".PDF").ToList();
            // Ordering a copy with the ordinal comparer and comparing it to the list as returned
            // proves that the targets already came back in ordinal order.
            Assert.Equal(targets.OrderBy(t => t, StringComparer.Ordinal), targets);
            Assert.Contains("DOCX", targets);
            Assert.True(FileFormatProvider.CanConvert(".Pdf", ".docx"));
            Assert.False(FileFormatProvider.CanConvert("pptx", "docx"));

            var ui = FileFormatProvider.GetCategoriesForUI();
            Assert.Equal(new[] { "Word Processing Documents", "Spreadsheet Documents", "Presentation Documents", "Image Files" },
                ui.Select(c => c.Name));
            // The third UI entry is presentations, and its extensions come back as PPT then PPTX.
            Assert.Equal(new[] { "PPT", "PPTX" }, ui[2].Extensions);
        }

        [Fact]
        public void UnknownExtensionHasNoCategoryAndNoConversions()
        {
            Assert.Null(FileFormatProvider.GetCategoryByExtension(".xyz"));
            Assert.Empty(FileFormatProvider.GetSupportedConversions("xyz"));
            Assert.False(FileFormatProvider.CanConvert("xyz", "pdf"));
        }

        [Fact]
        public void CategoryMissingFromTheTableThrows()
        {
            // Archive is a FileCategory member with no entry in the table.
            Assert.Throws<ArgumentException>(() => FileFormatProvider.GetCategory(FileCategory.Archive));
        }

        [Fact]
        public void NullArgumentsThrow()
        {
            Assert.Throws<ArgumentNullException>(() => FileFormatProvider.GetCategoryByExtension(null));
            Assert.Throws<ArgumentNullException>(() => FileFormatProvider.GetSupportedConversions(null));
            Assert.Throws<ArgumentNullException>(() => FileFormatProvider.CanConvert("pdf", null));
        }
    }
}
