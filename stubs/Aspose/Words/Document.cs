// Stand-in for Aspose.Words (a paid library that no registry here serves): a document model of
// sections, paragraphs, text, external links and floating images, saved as Docx with the Open XML
// SDK (WordWriter.cs) or as RTF for Doc. Page layout and rendering are stand-ins: the layout
// collector puts every paragraph on page 1 and a Png save is a blank page filled with PaperColor.
// Only the members this program calls exist.
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System;
using System.Collections.Generic;
using System.IO;

namespace Aspose.Words
{
    public enum SaveFormat
    {
        Docx,
        Doc,
        Png
    }

    public partial class Document
    {
        /// <summary>One section whose body holds one empty paragraph.</summary>
        public Document()
        {
            Sections = new List<Section> { new Section(this) };
        }

        public List<Section> Sections { get; }
        public Section FirstSection => Sections[0];

        /// <summary>Nothing to do: the stand-in keeps no page layout.</summary>
        public void UpdatePageLayout()
        {
        }

        public void Save(string path, SaveFormat format)
        {
            switch (format)
            {
                case SaveFormat.Docx:
                    WriteDocx(path);
                    break;
                case SaveFormat.Doc:
                    File.WriteAllText(path, ToRtf());
                    break;
                default:
                    throw new NotSupportedException("Saving to a file as " + format + " is not supported.");
            }
        }

        /// <summary>Renderer stand-in: a PNG of the first section's page size at the resolution,
        /// filled with the paper colour, with nothing drawn on it.</summary>
        public void Save(Stream stream, Saving.ImageSaveOptions options)
        {
            PageSetup setup = FirstSection.PageSetup;
            int width = Math.Max(1, (int)Math.Round(setup.PageWidth * options.Resolution / 72));
            int height = Math.Max(1, (int)Math.Round(setup.PageHeight * options.Resolution / 72));
            System.Drawing.Color paper = options.PaperColor;
            using var image = new Image<Rgba32>(width, height, new Rgba32(paper.R, paper.G, paper.B, paper.A));
            image.SaveAsPng(stream);
        }
    }

    public class Section
    {
        internal Section(Document document)
        {
            Body = new Body(document);
        }

        public Body Body { get; }
        public PageSetup PageSetup { get; } = new PageSetup();
    }

    public class Body
    {
        internal Body(Document document)
        {
            Paragraphs = new List<Paragraph> { new Paragraph(document) };
        }

        public List<Paragraph> Paragraphs { get; }
        public Paragraph FirstParagraph => Paragraphs[0];
    }

    /// <summary>Sizes in points; Letter with 72 pt margins by default.</summary>
    public class PageSetup
    {
        public double PageWidth { get; set; } = 612;
        public double PageHeight { get; set; } = 792;
        public double TopMargin { get; set; } = 72;
        public double BottomMargin { get; set; } = 72;
        public double LeftMargin { get; set; } = 72;
        public double RightMargin { get; set; } = 72;
    }

    public class Paragraph
    {
        internal Paragraph(Document document)
        {
            Document = document;
        }

        public Document Document { get; }

        /// <summary>Text (string), links (Link) and shapes, in order.</summary>
        internal List<object> Inlines { get; } = new List<object>();

        public void AppendChild(Drawing.Shape shape)
        {
            Inlines.Add(shape);
        }
    }

    internal sealed record Link(string Text, string Url);

    /// <summary>Writes at the end of the document's last section.</summary>
    public class DocumentBuilder
    {
        private readonly Document _document;

        public DocumentBuilder(Document document)
        {
            _document = document;
        }

        private List<Paragraph> Paragraphs => _document.Sections[^1].Body.Paragraphs;

        /// <summary>Writes the text, then ends the paragraph; line breaks in the text end paragraphs too.</summary>
        public void Writeln(string text)
        {
            foreach (string line in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                if (line.Length > 0)
                    Paragraphs[^1].Inlines.Add(line);
                Writeln();
            }
        }

        public void Writeln()
        {
            Paragraphs.Add(new Paragraph(_document));
        }

        /// <summary>An external link whose text is displayText. The flag is kept as the caller
        /// passes it; the stand-in formats every link the same way.</summary>
        public void InsertHyperlink(string displayText, string urlOrBookmark, bool isBookmark)
        {
            Paragraphs[^1].Inlines.Add(new Link(displayText, urlOrBookmark));
        }
    }
}
