// Writers for the Aspose.Words stand-in (see Document.cs). Docx goes through the Open XML SDK:
// paragraphs, external hyperlinks and floating images. No served package writes Word 97 files,
// so Doc is a plain stand-in: the same paragraphs, links and images written as RTF.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using System;
using System.Linq;
using System.Text;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    public partial class Document
    {
        /// <summary>
        /// Every picture goes into a PNG image part whatever format its bytes hold, and the RTF
        /// writer below likewise tags each one as \pngblip; Aspose.Words keeps an image's own type.
        /// </summary>
        private const int EmuPerPoint = 12700;

        private void WriteDocx(string path)
        {
            using WordprocessingDocument package = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
            MainDocumentPart main = package.AddMainDocumentPart();
            var body = new W.Body();
            uint drawingId = 1;

            foreach (Section section in Sections)
            {
                foreach (Paragraph paragraph in section.Body.Paragraphs)
                {
                    var p = new W.Paragraph();
                    foreach (object inline in paragraph.Inlines)
                    {
                        if (inline is string text)
                        {
                            p.Append(new W.Run(new W.Text(text) { Space = SpaceProcessingModeValues.Preserve }));
                        }
                        else if (inline is Link link)
                        {
                            HyperlinkRelationship relationship = main.AddHyperlinkRelationship(new Uri(link.Url, UriKind.RelativeOrAbsolute), true);
                            p.Append(new W.Hyperlink(new W.Run(
                                new W.RunProperties(new W.Color { Val = "0563C1" }, new W.Underline { Val = W.UnderlineValues.Single }),
                                new W.Text(link.Text) { Space = SpaceProcessingModeValues.Preserve })) { Id = relationship.Id });
                        }
                        else if (inline is Drawing.Shape shape && shape.ImageData.ImageBytes != null)
                        {
                            ImagePart image = main.AddImagePart(ImagePartType.Png);
                            image.FeedData(new System.IO.MemoryStream(shape.ImageData.ImageBytes));
                            p.Append(new W.Run(new W.Drawing(FloatingImageXml(shape, main.GetIdOfPart(image), drawingId++))));
                        }
                    }
                    body.Append(p);
                }
            }

            // Only the last section's page size and margins are written, as the body's single
            // section properties, where Aspose.Words gives every section its own. Points are
            // multiplied by 20 for twips, so a 612 by 792 point page is written as 12240 by 15840.
            PageSetup setup = Sections[^1].PageSetup;
            body.Append(new W.SectionProperties(
                new W.PageSize { Width = (UInt32Value)(uint)(setup.PageWidth * 20), Height = (UInt32Value)(uint)(setup.PageHeight * 20) },
                new W.PageMargin
                {
                    Top = (int)(setup.TopMargin * 20), Bottom = (int)(setup.BottomMargin * 20),
                    Left = (UInt32Value)(uint)(setup.LeftMargin * 20), Right = (UInt32Value)(uint)(setup.RightMargin * 20)
                }));
            main.Document = new W.Document(body);
        }

        /// <summary>A picture floating at its size, centred on the page, with no wrap.</summary>
        private static DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor FloatingImageXml(Drawing.Shape shape, string relationshipId, uint id)
        {
            long cx = (long)(shape.Width * EmuPerPoint), cy = (long)(shape.Height * EmuPerPoint);
            string name = System.Security.SecurityElement.Escape(shape.Name ?? "Picture " + id);
            return new DocumentFormat.OpenXml.Drawing.Wordprocessing.Anchor($@"<wp:anchor distT=""0"" distB=""0"" distL=""0"" distR=""0"" simplePos=""0"" relativeHeight=""{id}"" behindDoc=""{(shape.BehindText ? 1 : 0)}"" locked=""0"" layoutInCell=""1"" allowOverlap=""1"" xmlns:wp=""http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing"" xmlns:a=""http://schemas.openxmlformats.org/drawingml/2006/main"" xmlns:pic=""http://schemas.openxmlformats.org/drawingml/2006/picture"" xmlns:r=""http://schemas.openxmlformats.org/officeDocument/2006/relationships"">
<wp:simplePos x=""0"" y=""0""/>
<wp:positionH relativeFrom=""page""><wp:align>center</wp:align></wp:positionH>
<wp:positionV relativeFrom=""page""><wp:align>center</wp:align></wp:positionV>
<wp:extent cx=""{cx}"" cy=""{cy}""/>
<wp:effectExtent l=""0"" t=""0"" r=""0"" b=""0""/>
<wp:wrapNone/>
<wp:docPr id=""{id}"" name=""{name}""/>
<wp:cNvGraphicFramePr/>
<a:graphic><a:graphicData uri=""http://schemas.openxmlformats.org/drawingml/2006/picture""><pic:pic>
<pic:nvPicPr><pic:cNvPr id=""{id}"" name=""{name}""/><pic:cNvPicPr/></pic:nvPicPr>
<pic:blipFill><a:blip r:embed=""{relationshipId}""/><a:stretch><a:fillRect/></a:stretch></pic:blipFill>
<pic:spPr><a:xfrm rot=""{(long)(shape.Rotation * 60000)}""><a:off x=""0"" y=""0""/><a:ext cx=""{cx}"" cy=""{cy}""/></a:xfrm><a:prstGeom prst=""rect""><a:avLst/></a:prstGeom></pic:spPr>
</pic:pic></a:graphicData></a:graphic>
</wp:anchor>");
        }

        private string ToRtf()
        {
            // The RTF takes its page setup from the first section alone, so the two writers can
            // disagree when sections differ.
            PageSetup setup = FirstSection.PageSetup;
            var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Calibri;}}");
            rtf.Append($@"\paperw{(int)(setup.PageWidth * 20)}\paperh{(int)(setup.PageHeight * 20)}\margl{(int)(setup.LeftMargin * 20)}\margr{(int)(setup.RightMargin * 20)}\margt{(int)(setup.TopMargin * 20)}\margb{(int)(setup.BottomMargin * 20)}").AppendLine();

            foreach (Paragraph paragraph in Sections.SelectMany(s => s.Body.Paragraphs))
            {
                foreach (object inline in paragraph.Inlines)
                {
                    if (inline is string text)
                        rtf.Append(RtfEscape(text));
                    else if (inline is Link link)
                        rtf.Append($@"{{\field{{\*\fldinst HYPERLINK ""{RtfEscape(link.Url)}""}}{{\fldrslt\ul {RtfEscape(link.Text)}}}}}");
                    else if (inline is Drawing.Shape shape && shape.ImageData.ImageBytes != null)
                        rtf.Append($@"{{\pict\pngblip\picwgoal{(int)(shape.Width * 20)}\pichgoal{(int)(shape.Height * 20)} {Convert.ToHexString(shape.ImageData.ImageBytes)}}}");
                }
                rtf.AppendLine(@"\par");
            }

            return rtf.Append('}').ToString();
        }

        private static string RtfEscape(string text)
        {
            var escaped = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '\\' || c == '{' || c == '}')
                    escaped.Append('\\').Append(c);
                else if (c > 127)
                    escaped.Append(@"\u").Append((short)c).Append('?');
                else
                    escaped.Append(c);
            }
            return escaped.ToString();
        }
    }
}
