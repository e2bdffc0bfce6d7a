// Stand-in for Aspose.Pdf (a paid library that no registry here serves), written over PdfPig.
// It opens PDFs (with or without a password) and reads their pages, text, images, annotations
// and document information; writing is in PdfWriter.cs. Only the members this program calls exist.
using Aspose.Pdf.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UglyToad.PdfPig;
using PigPage = UglyToad.PdfPig.Content.Page;

namespace Aspose.Pdf
{
    public enum SaveFormat
    {
        Pdf
    }

    public sealed partial class Document : IDisposable
    {
        internal readonly PdfDocument Source;
        // The file and password an opened document came from, for the renderer (Devices.cs).
        internal readonly string Path, Password;

        public PageCollection Pages { get; }
        public DocumentInfo Info { get; }

        /// <summary>A new, empty document for writing.</summary>
        public Document()
        {
            Pages = new PageCollection(this);
            Info = new DocumentInfo(null);
        }

        public Document(string path) : this(path, null)
        {
        }

        /// <summary>Throws when the file is not a PDF or the password does not open it.</summary>
        public Document(string path, string password)
        {
            var options = new ParsingOptions();
            if (!string.IsNullOrEmpty(password))
                options.Password = password;

            Source = PdfDocument.Open(path, options);
            Path = path;
            Password = password;
            Pages = new PageCollection(this);
            Info = new DocumentInfo(Source.Information);
            for (int number = 1; number <= Source.NumberOfPages; number++)
                Pages.Items.Add(null);
        }

        public void Dispose()
        {
            Source?.Dispose();
        }
    }

    public sealed class PageCollection : IEnumerable<Page>
    {
        private readonly Document _document;
        // Pages of an opened document are read from the file on first use.
        internal readonly List<Page> Items = new List<Page>();

        internal PageCollection(Document document)
        {
            _document = document;
        }

        public int Count => Items.Count;

        /// <summary>1-based, as in the PDF.</summary>
        public Page this[int number]
        {
            get
            {
                if (number < 1 || number > Items.Count)
                    throw new IndexOutOfRangeException($"Page {number} is out of range 1..{Items.Count}.");

                return Items[number - 1] ??= new Page(number, _document.Source.GetPage(number)) { Document = _document };
            }
        }

        public Page Add()
        {
            var page = new Page(Items.Count + 1, null);
            Items.Add(page);
            return page;
        }

        public IEnumerator<Page> GetEnumerator()
        {
            for (int number = 1; number <= Count; number++)
                yield return this[number];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class Page
    {
        // A4 in points, the size of every written page.
        internal const double A4Width = 595, A4Height = 842;

        internal readonly PigPage Source;
        internal readonly List<TextStamp> Stamps = new List<TextStamp>();

        internal Page(int number, PigPage source)
        {
            Number = number;
            Source = source;
            if (source != null)
                Annotations.AddRange(source.GetAnnotations().Select(Annotation.FromPdf));
        }

        public int Number { get; }
        internal Document Document { get; init; }
        public List<Annotation> Annotations { get; } = new List<Annotation>();
        public List<Text.TextFragment> Paragraphs { get; } = new List<Text.TextFragment>();

        /// <summary>Words separated by spaces, lines by line breaks.</summary>
        public void Accept(Text.TextAbsorber absorber)
        {
            absorber.Text = Source == null
                ? string.Empty
                : UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor.ContentOrderTextExtractor.GetText(Source);
        }

        /// <summary>One placement per image drawn on the page.</summary>
        public void Accept(ImagePlacementAbsorber absorber)
        {
            absorber.ImagePlacements.Clear();
            if (Source != null)
                absorber.ImagePlacements.AddRange(Source.GetImages().Select(image => new ImagePlacement(image)));
        }

        public void AddStamp(TextStamp stamp)
        {
            Stamps.Add(stamp);
        }
    }

    public sealed class DocumentInfo
    {
        private readonly UglyToad.PdfPig.Content.DocumentInformation _info;

        internal DocumentInfo(UglyToad.PdfPig.Content.DocumentInformation info)
        {
            _info = info;
        }

        public string Title => _info?.Title;
        public string Author => _info?.Author;
        public string Subject => _info?.Subject;
        public string Keywords => _info?.Keywords;
        public string Creator => _info?.Creator;
        public string Producer => _info?.Producer;

        public DateTime CreationDate => Required(_info?.GetCreatedDateTimeOffset(), "CreationDate").DateTime;
        public DateTime ModDate => Required(_info?.GetModifiedDateTimeOffset(), "ModDate").DateTime;
        /// <summary>The modification date's offset from UTC.</summary>
        public TimeSpan ModTimeZone => Required(_info?.GetModifiedDateTimeOffset(), "ModDate").Offset;

        private static DateTimeOffset Required(DateTimeOffset? value, string name) =>
            value ?? throw new EmptyValueException(name + " is not set in the document information.");
    }

    public class EmptyValueException : Exception
    {
        public EmptyValueException(string message) : base(message)
        {
        }
    }

    public sealed class Rectangle
    {
        public Rectangle(double llx, double lly, double urx, double ury)
        {
            LLX = llx;
            LLY = lly;
            URX = urx;
            URY = ury;
        }

        public double LLX { get; }
        public double LLY { get; }
        public double URX { get; }
        public double URY { get; }
    }

    public sealed class Color
    {
        private Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        internal byte R { get; }
        internal byte G { get; }
        internal byte B { get; }

        public static Color Red { get; } = new Color(255, 0, 0);
    }

    public enum HorizontalAlignment
    {
        Center
    }

    public enum VerticalAlignment
    {
        Center
    }

    /// <summary>Text drawn centred on a page, rotated by RotateAngle, over the page content.</summary>
    public sealed class TextStamp
    {
        public TextStamp(string value)
        {
            Value = value;
        }

        public string Value { get; }
        public Text.TextState TextState { get; } = new Text.TextState();
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public double RotateAngle { get; set; }
        public double Opacity { get; set; } = 1;
    }
}
