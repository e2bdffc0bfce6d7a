// Stand-in for Aspose.Pdf's writing side (see Document.cs), over PdfPig's PdfDocumentBuilder:
// A4 pages, Helvetica 12 pt (characters the Standard 14 fonts can't encode become '?'), text
// fragments placed or flowing onto further pages, URI links, and rotated text stamps.
using Aspose.Pdf.Annotations;
using Aspose.Pdf.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Graphics.Operations.SpecialGraphicsState;
using UglyToad.PdfPig.Writer;
using AddedFont = UglyToad.PdfPig.Writer.PdfDocumentBuilder.AddedFont;
using LinkAnnotation = Aspose.Pdf.Annotations.LinkAnnotation;

namespace Aspose.Pdf
{
    public sealed partial class Document
    {
        private const double FontSize = 12, LineHeight = 14.4, Margin = 72;

        /// <summary>
        /// Every page is A4 with Helvetica 12 pt text and fixed 72 pt margins whatever the
        /// fragments ask for. In this stub, text and stamps keep no font or size of their own
        /// beyond bold and the stamp size, unlike Aspose.Pdf.
        /// </summary>
        public void Save(string path, SaveFormat format)
        {
            using var builder = new PdfDocumentBuilder();
            AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            AddedFont bold = builder.AddStandard14Font(Standard14Font.HelveticaBold);

            IEnumerable<Page> pages = Pages.Count == 0 ? new[] { new Page(1, null) } : Pages;
            foreach (Page page in pages)
            {
                var written = new List<PdfPageBuilder> { builder.AddPage(PageSize.A4) };
                double y = Page.A4Height - Margin;

                foreach (TextFragment fragment in page.Paragraphs)
                {
                    if (fragment.Position != null)
                    {
                        double lineY = fragment.Position.YIndent;
                        foreach (string line in Lines(fragment.Text))
                        {
                            AddText(written[0], line, FontSize, fragment.Position.XIndent, lineY, font);
                            lineY -= LineHeight;
                        }
                        continue;
                    }

                    // Flowing text wraps at the right margin and runs on to new pages.
                    foreach (string line in Lines(fragment.Text).SelectMany(l => Wrap(written[^1], l, font)))
                    {
                        if (y - LineHeight < Margin)
                        {
                            written.Add(builder.AddPage(PageSize.A4));
                            y = Page.A4Height - Margin;
                        }
                        y -= LineHeight;
                        AddText(written[^1], line, FontSize, Margin, y, font);
                    }
                }

                foreach (LinkAnnotation link in page.Annotations.OfType<LinkAnnotation>())
                {
                    if (link.Action is GoToURIAction uri && link.Rect != null)
                        written[0].AddLink(uri.URI, new PdfRectangle(link.Rect.LLX, link.Rect.LLY, link.Rect.URX, link.Rect.URY));
                }

                foreach (TextStamp stamp in page.Stamps)
                    foreach (PdfPageBuilder pageBuilder in written)
                        DrawStamp(pageBuilder, stamp, stamp.TextState.FontStyle == FontStyles.Bold ? bold : font);
            }

            File.WriteAllBytes(path, builder.Build());
        }

        private static IEnumerable<string> Lines(string text) =>
            (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');

        /// <summary>Greedy word wrap to the width between the margins; a word wider than that
        /// stands alone on its line.</summary>
        private static IEnumerable<string> Wrap(PdfPageBuilder page, string line, AddedFont font)
        {
            double width = Page.A4Width - 2 * Margin;
            string current = null;
            foreach (string word in line.Split(' '))
            {
                string candidate = current == null ? word : current + " " + word;
                if (current != null && Measure(page, candidate, FontSize, font) > width)
                {
                    yield return current;
                    candidate = word;
                }
                current = candidate;
            }
            yield return current ?? string.Empty;
        }

        private static double Measure(PdfPageBuilder page, string text, double size, AddedFont font)
        {
            var letters = page.MeasureText(Encodable(page, text, font), size, new PdfPoint(0, 0), font);
            return letters.Count == 0 ? 0 : letters[^1].EndBaseLine.X;
        }

        private static void AddText(PdfPageBuilder page, string text, double size, double x, double y, AddedFont font)
        {
            if (text.Length > 0)
                page.AddText(Encodable(page, text, font), size, new PdfPoint(x, y), font);
        }

        /// <summary>Replaces each character the font can't encode with '?'.</summary>
        private static string Encodable(PdfPageBuilder page, string text, AddedFont font)
        {
            // A character Helvetica can't encode makes MeasureText throw and is written as '?'.
            // Aspose.Pdf instead writes such text in a font that has the characters.
            return new string(text.Select(c =>
            {
                try
                {
                    page.MeasureText(c.ToString(), FontSize, new PdfPoint(0, 0), font);
                    return c;
                }
                catch (Exception)
                {
                    return '?';
                }
            }).ToArray());
        }

        /// <summary>Centred on the page and rotated about its centre; the colour is blended with
        /// white by the stamp's opacity.</summary>
        private static void DrawStamp(PdfPageBuilder page, TextStamp stamp, AddedFont font)
        {
            double size = stamp.TextState.FontSize;
            double width = Measure(page, stamp.Value, size, font);
            double angle = stamp.RotateAngle * Math.PI / 180;
            Color color = stamp.TextState.ForegroundColor;
            // Opacity is imitated by blending the colour toward white, e.g. red at 0.3 gives (255,
            // 179, 179), so the stamp still covers what lies under it. Aspose.Pdf draws it truly
            // translucent.
            byte Blend(byte channel) => (byte)Math.Round(255 - (255 - channel) * stamp.Opacity);

            if (color != null)
                page.SetTextAndFillColor(Blend(color.R), Blend(color.G), Blend(color.B));
            page.CurrentStream.Operations.Add(Push.Value);
            page.CurrentStream.Operations.Add(new ModifyCurrentTransformationMatrix(new[]
            {
                Math.Cos(angle), Math.Sin(angle), -Math.Sin(angle), Math.Cos(angle), Page.A4Width / 2, Page.A4Height / 2
            }));
            AddText(page, stamp.Value, size, -width / 2, -size / 3, font);
            page.CurrentStream.Operations.Add(Pop.Value);
            page.ResetColor();
        }
    }
}
