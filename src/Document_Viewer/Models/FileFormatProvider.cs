/*
 * Holds a fixed in-memory table that maps each file category to its accepted extensions and, per
 * source extension, to the target formats it may be converted to. Every lookup strips leading
 * dots, matches case-insensitively and reads that one static table; no member of this class writes
 * to it after type initialization. CanConvert builds on GetSupportedConversions, and
 * GetCategoriesForUI copies the table into bindable FormatCategory objects. CategoryFormat is the
 * per-category record the table is made of.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Document_Viewer.Models
{
    public static class FileFormatProvider
    {
        /// <summary>
        /// Extensions and the SupportedConversions keys use OrdinalIgnoreCase, so "pdf", "PDF" and
        /// "Pdf" are one entry; the target sets use the default case-sensitive comparer and are
        /// written in upper case. Entries repeated inside one set, such as "DOT" or "PDF", collapse
        /// because HashSet.Add ignores duplicates. Conversion keys are looked up separately from
        /// Extensions: "webp" and "oxps" have targets but sit in no Extensions set, so
        /// GetCategoryByExtension gives null for them while GetSupportedConversions returns
        /// targets.
        /// </summary>
        private static readonly Dictionary<FileCategory, CategoryFormat> _categories = new Dictionary<FileCategory, CategoryFormat>
        {
            {
                FileCategory.Document,  new CategoryFormat
                {
                    Name = "Document",
                    DisplayName = "Word Processing Documents",
                    Extensions = new HashSet<string> ( StringComparer.OrdinalIgnoreCase)
                    {
                        "PDF", "DOC", "DOCX", "DOT", "DOTX", "DOCM", "DOTM", "DOT", "RTF", "ODT", "TXT", "PDF", "EPUB", "XPS"
                    },

                    SupportedConversions = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase)
                    {
                        ["pdf"] = new HashSet<string> { "DOCX", "DOC", "DOTM", "DOTX", "DOT", "DOCM", "TXT", "HTML", "XLSX", "XLS", "PPTX", "XML", "EPUB", "SVG", "CSV", "PNG", "JPG", "JPEG", "BMP", "ODS", "TIFF","TIF","GIF","XPS","PDF"  /* and any additional Image documents */ },
                        ["doc"] = new HashSet<string> { "DOCX", "DOT", "DOTX", "DOCM", "DOTM", "DOT", "DOC","RTF", "ODT", "TXT", "EPUB", "PDF" , "JPEG", "PNG", "BMP", "TIFF", "GIF", "XPS", "CSV" , "SVG" , "JPG"  /* and any additional Image documents */ },
                        ["docx"] = new HashSet<string> { "DOC", "DOT", "DOTX", "DOCM", "DOTM","DOT", "DOCX", "RTF", "ODT", "TXT", "EPUB", "PDF" , "JPEG", "PNG", "BMP", "TIFF", "GIF", "XPS", "CSV" , "SVG" , "JPG" /* and any additional Image documents */ },
                        ["dot"] = new HashSet<string> { "DOC", "DOCX", "DOT", "DOTX", "DOCM", "DOTM","DOT", "DOT", "RTF", "ODT", "TXT", "EPUB", "PDF" , "JPEG", "PNG", "BMP", "TIFF", "GIF", "XPS", "CSV", "SVG", "JPG"  /* and any additional Image documents */ },
                        ["dotx"] = new HashSet<string> { "DOC", "DOCX", "DOT", "DOCM", "DOTM","DOT", "DOTX", "RTF", "ODT", "TXT", "EPUB", "PDF" , "JPEG", "PNG", "BMP", "TIFF", "GIF", "XPS", "CSV", "SVG", "JPG"/* and any additional Image documents */   },
                        ["docm"] = new HashSet<string> { "DOC", "DOCX", "DOT", "DOTX", "DOTM","DOT", "DOCM", "RTF", "ODT", "TXT", "EPUB", "PDF" , "JPEG", "PNG", "BMP", "TIFF", "GIF", "XPS", "CSV" , "SVG", "JPG" /* and any additional Image documents */   },
                        ["dotm"] = new HashSet<string> { "DOC", "DOCX", "DOT", "DOTX", "DOCM","DOT", "DOTM", "RTF", "ODT", "TXT", "EPUB", "PDF" , "JPEG", "PNG", "BMP", "TIFF", "GIF", "XPS", "CSV" , "SVG", "JPG" /* and any additional Image documents */   },
                        ["epub"] = new HashSet<string> { "PDF" /* and any additional Image documents */ },
                        ["xps"] = new HashSet<string> { "PDF", "DOCX", "DOC", "HTML", "EPUB", "DOCM", "DOTM", "DOT", "DOTX", "PPTX", "PPT", "PNG", "JPEG","JPG","TIFF", "TIF", "BMP", "XLSX", "GIF", "TXT", "RTF", "SVG" /* and any additional Image documents */   },
                        ["oxps"] = new HashSet<string> { "PDF", "DOCX", "DOC", "HTML", "EPUB", "DOCM", "DOTM", "DOT", "DOTX", "PPTX", "PPT", "PNG", "JPEG","JPG","TIFF", "TIF", "BMP", "XLSX", "GIF", "TXT", "RTF", "SVG" /* and any additional Image documents */   },
                        ["rtf"] = new HashSet<string> { "DOC", "DOCX", "DOT", "DOTX", "DOCM", "DOTM", "DOT", "RTF", "ODT", "TXT", "EPUB", "PDF" , "JPEG", "PNG", "BMP", "TIFF", "GIF", "XPS", "CSV" , "SVG" , "JPG" /* and any additional Image documents */   },
                        ["odt"] = new HashSet<string> { "PDF", "DOCX", "DOC", "DOCM", "ODT", "DOT", "JPG", "DOTX", "DOTM",  "RTF", "TXT", "HTML", "EPUB"  /* and any additional Image documents */   , "PNG", "JPG", "JPEG", "TIFF", "TIF" },
                        ["txt"] = new HashSet<string> { "PDF", "DOCX", "DOC", "DOT", "RTF", "HTML", "ODT", "TXT", "EPUB", "DOCM", "DOTM", "DOTX", "PNG", "JPEG", "GIF", "SVG", "XPS" /* and any additional Image documents */  }
                    }
                }
            },

            {
                FileCategory.Spreadsheet, new CategoryFormat
                {
                    Name = "Spreadsheet",
                    DisplayName = "Spreadsheet Documents",
                    Extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "xls", "xlsx", "xlsb", "xltm", "xlam", "xlsm", "xltx", "xlt", "ods",  "tsv", "csv"
                    },
                    SupportedConversions = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase)
                    {
                        ["xls"] = new HashSet<string> { "XLS", "XLSB", "XLSM", "XLTX", "XLTM", "XLAM", "XLSX", "CSV", "TXT", "HTML", "ODS", "TSV" , "DOCX" , "PDF" , "JSON",  "XPS"},
                        ["xlsx"] = new HashSet<string> { "XLS", "XLSB", "XLSM", "XLTX", "XLTM", "XLAM", "CSV", "TXT", "HTML", "ODS", "TSV", "DOCX", "PDF", "XLSX", "XPS" , "JSON"},
                        ["xlsm"] = new HashSet<string> { "XLS", "XLSB", "XLSM", "XLTX", "XLTM", "XLAM", "CSV", "TXT", "HTML", "ODS", "TSV", "DOCX", "PDF", "XLSX","XPS" , "JSON"},
                        ["xlsb"] = new HashSet<string> { "XLS", "XLSB", "XLSM", "XLTX", "XLTM", "XLAM", "CSV", "TXT", "HTML", "ODS", "TSV", "DOCX", "PDF", "XLSX", "XPS" , "JSON"},
                        ["xlt"] = new HashSet<string> { "XLS", "XLSB", "XLSM", "XLTX", "XLTM", "XLAM", "CSV", "TXT", "HTML", "ODS", "TSV", "DOCX", "PDF", "XLSX", "XPS" , "JSON"},
                        ["xltx"] = new HashSet<string> { "XLS", "XLSB", "XLSM", "XLTX", "XLTM", "XLAM", "CSV", "TXT", "HTML", "ODS", "TSV", "DOCX", "PDF", "XLSX", "XPS" , "JSON"},
                        ["xltm"] = new HashSet<string> { "XLS", "XLSB", "XLSM", "XLTX", "XLTM", "XLAM", "CSV", "TXT", "HTML", "ODS", "TSV", "DOCX", "PDF", "XLSX", "XPS" , "JSON"},
                        ["xlam"] = new HashSet<string> { "XLS", "XLSB", "XLSM", "XLTX", "XLTM", "XLAM", "CSV", "TXT", "HTML", "ODS", "TSV", "DOCX", "PDF", "XLSX", "XPS" , "JSON"},
                        ["csv"] = new HashSet<string> { "XLS", "XLSB", "XLSM", "XLTX", "XLTM", "XLAM", "CSV", "TXT", "HTML", "ODS", "TSV", "DOCX", "PDF", "XLSX", "XPS" , "JSON"},
                        ["ods"] = new HashSet<string> { "XLS", "XLSB", "XLSM", "XLTX", "XLTM", "XLAM", "CSV", "TXT", "HTML", "ODS", "TSV", "DOCX", "PDF", "XLSX", "XPS" , "JSON"},
                        ["tsv"] = new HashSet<string> { "XLS", "XLSB", "XLSM", "XLTX", "XLTM", "XLAM", "CSV", "TXT", "HTML", "ODS", "TSV", "DOCX", "PDF", "XLSX", "XPS" , "JSON"}
                    }
                }
            },

            {
                FileCategory.Presentation, new CategoryFormat
                {
                    Name = "Presentation",
                    DisplayName = "Presentation Documents",
                    Extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "PPT", "PPTX"
                    },
                    SupportedConversions = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase)
                    {
                        ["ppt"] = new HashSet<string> { "PPTX", "PDF", "PPT", "HTML", "XPS", "ODP", "SVG", "TIFF", "TXT"  /* and any additional Image documents */   },
                        ["pptx"] = new HashSet<string> { "PDF","PPT", "HTML", "XPS", "ODP", "SVG", "TIFF", "TXT", "PPTX"  /* and any additional Image documents */   }
                    }
                }
            },

            {
                FileCategory.Image, new CategoryFormat
                {
                    Name = "Image",
                    DisplayName = "Image Files",
                    Extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                    {
                        "JPG", "JPEG", "PNG", "BMP", "GIF", "TIFF", "TIF", "ICO", "SVG"
                    },
                    SupportedConversions = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase)
                    {
                        ["png"] = new HashSet<string> { "BMP", "PNG", "GIF","JPEG","SVG","JPG", "TIFF", "TIF", "PDF","DOC" },
                        ["webp"] = new HashSet<string> { "BMP", "PNG", "GIF","JPEG","SVG","JPG", "TIFF", "TIF", "PDF","DOC" },
                        ["svg"] = new HashSet<string> { "PNG","JPG","JPEG","BMP", "TIFF", "TIF", "GIF", "PDF" },
                        ["ico"] = new HashSet<string> { "BMP", "PNG", "GIF","JPEG","SVG","JPG", "TIFF", "TIF", "PDF","DOC" },
                        ["jpg"] = new HashSet<string> { "BMP", "PNG", "GIF","JPEG","SVG","JPG", "TIFF", "TIF", "PDF","DOC" },
                        ["jpeg"] = new HashSet<string> { "BMP", "PNG", "GIF","JPEG","SVG","JPG", "TIFF", "TIF", "PDF","DOC" },
                        ["gif"] = new HashSet<string> { "BMP", "PNG", "GIF","JPEG","SVG","JPG", "TIFF", "TIF", "PDF","DOC" },
                        ["tiff"] = new HashSet<string> { "BMP", "PNG", "GIF","JPEG","SVG","JPG", "TIFF", "TIF", "PDF","DOC" },
                        ["bmp"] = new HashSet<string> { "BMP", "PNG", "GIF","JPEG","SVG","JPG", "TIFF", "TIF", "PDF","DOC" },
                        ["tif"] = new HashSet<string> { "BMP", "PNG", "GIF","JPEG","SVG","JPG", "TIFF", "TIF", "PDF","DOC" }
                    }
                }
            }
        };

        /// <summary>
        /// Returns the dictionary's live key view of the four configured categories, not a copy.
        /// </summary>
        public static IEnumerable<FileCategory> GetAllCategories() => _categories.Keys;

        /// <summary>
        /// Returns the table's own CategoryFormat, not a copy, so changes made through its public
        /// setters or sets affect every later lookup.
        /// </summary>
        public static CategoryFormat GetCategory(FileCategory category)
        {
            // A category value with no table entry throws ArgumentException rather than returning
            // null.
            if (!_categories.TryGetValue(category, out var format))
                throw new ArgumentException($"Category '{category}' not found.", nameof(category));

            return format;
        }

        /// <summary>
        /// Yields the stored case-insensitive HashSet itself rather than a copy; an unknown
        /// category throws through GetCategory.
        /// </summary>
        public static IEnumerable<string> GetExtensionsByCategory(FileCategory category) =>
            GetCategory(category).Extensions;

        public static FileCategory? GetCategoryByExtension(string extension)
        {
            // Null throws ArgumentNullException. TrimStart removes every leading dot, so ".DOCX"
            // and "..docx" both become "DOCX" and resolve to Document, while an empty string
            // matches nothing and gives null.
            ArgumentNullException.ThrowIfNull(extension);

            // Categories are searched in table order, so an extension listed in two categories
            // resolves to the first; an unknown extension gives null.
            return _categories
                .Where(kvp => kvp.Value.Extensions.Contains(extension.TrimStart('.'), StringComparer.OrdinalIgnoreCase))
                .Select(kvp => (FileCategory?)kvp.Key)
                .FirstOrDefault();
        }

        /// <summary>
        /// Returns the target formats for one source extension in ascending default string order,
        /// or an empty sequence when no category lists the source.
        /// </summary>
        public static IEnumerable<string> GetSupportedConversions(string sourceExtension)
        {
            ArgumentNullException.ThrowIfNull(sourceExtension);

            // For example ".Pdf" becomes "PDF", which still finds the "pdf" key because the
            // conversion dictionaries ignore case.
            var normalized = sourceExtension.TrimStart('.').ToUpperInvariant();

            // The first category holding the key wins; no source key appears in two categories of
            // this table, so the search order does not change the result.
            foreach (var category in _categories.Values)
            {
                // OrderBy is deferred and reads the stored set when enumerated; "EPUB" yields just
                // PDF, and "PPT" yields HTML, ODP, PDF, PPT, PPTX, SVG, TIFF, TXT, XPS.
                if (category.SupportedConversions.TryGetValue(normalized, out var targets))
                    return targets.OrderBy(x => x);
            }

            // Unknown sources such as "zip", or an empty string, end here, which CanConvert turns
            // into false.
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// True only when the normalized target is in the source's conversion set, so an unknown
        /// source is never convertible. Example: (".docx", "pdf") gives true, while ("ppt", "docx")
        /// gives false because the ppt set has no DOCX.
        /// </summary>
        public static bool CanConvert(string sourceExtension, string targetExtension)
        {
            ArgumentNullException.ThrowIfNull(sourceExtension);
            // Either argument being null throws before any lookup.
            ArgumentNullException.ThrowIfNull(targetExtension);

            // Same stripping and upper-casing as GetSupportedConversions, which normalizes the
            // source again with no further effect.
            var sourceNormalized = sourceExtension.TrimStart('.').ToUpperInvariant();
            var targetNormalized = targetExtension.TrimStart('.').ToUpperInvariant();

            var conversions = GetSupportedConversions(sourceNormalized);
            // Contains with a comparer walks the sorted sequence, so each call sorts the target
            // set before testing it.
            return conversions.Contains(targetNormalized, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns categories for UI dropdown
        /// </summary>
        public static ObservableCollection<FormatCategory> GetCategoriesForUI()
        {
            // A new collection is built on every call, so edits to the bound items never reach the
            // static table.
            var result = new ObservableCollection<FormatCategory>();

            foreach (var kvp in _categories)
            {
                // An Archive entry would be left out of the UI list; the four categories in the
                // table all pass this check.
                if (kvp.Key == FileCategory.Archive) continue;
                var category = kvp.Value;
                // Name takes DisplayName, such as "Spreadsheet Documents"; extensions are sorted
                // and keep the case written in the table, so spreadsheet ones stay lower case and
                // the rest upper case. IsSelected and SelectedExtension keep their defaults of
                // false and null.
                var item = new FormatCategory
                {
                    Name = category.DisplayName,
                    Extensions = new ObservableCollection<string>(category.Extensions.OrderBy(x => x))
                };

                result.Add(item);
            }

            return result;
        }
    }


    /// <summary>
    /// Per-category record held by the provider's table; its DisplayName is what GetCategoriesForUI
    /// copies into FormatCategory.Name.
    /// </summary>
    public class CategoryFormat
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }

        /// <summary>
        /// Supported extensions.
        /// </summary>
        public HashSet<string> Extensions { get; set; }

        /// <summary>
        /// Dictionary of source extension → supported target extensions.
        /// </summary>
        public Dictionary<string, HashSet<string>> SupportedConversions { get; set; }
    }
}
