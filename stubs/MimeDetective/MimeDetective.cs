// Stand-in for the MimeDetective library: the served versions lack the DefinitionsBuilder and
// ContentInspectorBuilder types that MimeDetectionService looks up by name. Real signatures for
// pdf, png, jpg, gif, bmp, tiff, rar and zip; docx, xlsx and pptx are told from a zip by their
// entries, and doc, xls and ppt from an OLE compound file by their stream names.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace MimeDetective
{
    public sealed class Definition
    {
        internal Definition(string mimeType, string extension, Func<byte[], bool> matches)
        {
            MimeType = mimeType;
            Extensions = new[] { extension };
            Matches = matches;
        }

        /// <summary>
        /// The MIME type and extensions sit directly on the definition here, whereas in
        /// MimeDetective they hang off the definition's File property.
        /// </summary>
        public string MimeType { get; }
        public string[] Extensions { get; }
        internal Func<byte[], bool> Matches { get; }
    }

    public sealed class DefinitionMatch
    {
        internal DefinitionMatch(Definition definition)
        {
            Definition = definition;
        }

        public Definition Definition { get; }
    }

    public sealed class DefinitionsBuilder
    {
        private static readonly byte[] Ole = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
        private readonly List<Definition> _definitions = new List<Definition>();

        /// <summary>Adds the default definitions, the more specific before the ones they refine.</summary>
        public DefinitionsBuilder Defaults()
        {
            _definitions.AddRange(new[]
            {
                new Definition("application/pdf", "pdf", b => StartsWith(b, Encoding.ASCII.GetBytes("%PDF-"))),
                new Definition("image/png", "png", b => StartsWith(b, new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A })),
                new Definition("image/jpeg", "jpg", b => StartsWith(b, new byte[] { 0xFF, 0xD8, 0xFF })),
                new Definition("image/gif", "gif", b => StartsWith(b, Encoding.ASCII.GetBytes("GIF87a")) || StartsWith(b, Encoding.ASCII.GetBytes("GIF89a"))),
                new Definition("image/bmp", "bmp", b => StartsWith(b, Encoding.ASCII.GetBytes("BM")) && b.Length >= 14),
                new Definition("image/tiff", "tif", b => StartsWith(b, new byte[] { 0x49, 0x49, 0x2A, 0x00 }) || StartsWith(b, new byte[] { 0x4D, 0x4D, 0x00, 0x2A })),
                new Definition("application/x-rar-compressed", "rar", b => StartsWith(b, Encoding.ASCII.GetBytes("Rar!\u001A\u0007"))),
                new Definition("application/vnd.openxmlformats-officedocument.wordprocessingml.document", "docx", b => HasZipEntry(b, "word/")),
                new Definition("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "xlsx", b => HasZipEntry(b, "xl/")),
                new Definition("application/vnd.openxmlformats-officedocument.presentationml.presentation", "pptx", b => HasZipEntry(b, "ppt/")),
                new Definition("application/zip", "zip", b => StartsWith(b, new byte[] { 0x50, 0x4B, 0x03, 0x04 }) || StartsWith(b, new byte[] { 0x50, 0x4B, 0x05, 0x06 })),
                new Definition("application/msword", "doc", b => HasOleStream(b, "WordDocument")),
                new Definition("application/vnd.ms-excel", "xls", b => HasOleStream(b, "Workbook") || HasOleStream(b, "Book")),
                new Definition("application/vnd.ms-powerpoint", "ppt", b => HasOleStream(b, "PowerPoint Document")),
            });
            return this;
        }

        public IReadOnlyList<Definition> Build() => _definitions.ToArray();

        private static bool StartsWith(byte[] content, byte[] signature) =>
            content.Length >= signature.Length && content.AsSpan(0, signature.Length).SequenceEqual(signature);

        private static bool HasZipEntry(byte[] content, string folder)
        {
            if (!StartsWith(content, new byte[] { 0x50, 0x4B, 0x03, 0x04 }))
                return false;
            try
            {
                using var zip = new ZipArchive(new MemoryStream(content), ZipArchiveMode.Read);
                return zip.Entries.Any(e => e.FullName.StartsWith(folder, StringComparison.OrdinalIgnoreCase));
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }

        /// <summary>An OLE compound file's directory holds each stream's name in UTF-16.</summary>
        private static bool HasOleStream(byte[] content, string streamName) =>
            StartsWith(content, Ole) && content.AsSpan().IndexOf(Encoding.Unicode.GetBytes(streamName + "\0")) >= 0;
    }

    public sealed class ContentInspectorBuilder
    {
        public IReadOnlyList<Definition> Definitions { get; set; }

        public ContentInspector Build() => new ContentInspector(Definitions ?? Array.Empty<Definition>());
    }

    public sealed class ContentInspector
    {
        private readonly IReadOnlyList<Definition> _definitions;

        internal ContentInspector(IReadOnlyList<Definition> definitions)
        {
            _definitions = definitions;
        }

        /// <summary>The definitions the content matches, the most specific first.</summary>
        public DefinitionMatch[] Inspect(Stream stream)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            byte[] content = buffer.ToArray();
            // Every matching definition comes back in list order with no score, so a .docx package
            // gives its docx match followed by the zip match; MimeDetective's matches carry points
            // for ranking instead.
            return _definitions.Where(d => d.Matches(content)).Select(d => new DefinitionMatch(d)).ToArray();
        }
    }
}
