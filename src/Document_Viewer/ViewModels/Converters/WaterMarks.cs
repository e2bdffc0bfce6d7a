/*
 * Stamps a visible watermark on output documents for unregistered tool versions. The PDF path adds
 * one shared rotated text stamp to every page. The Word path renders the text once into a
 * transparent PNG through a throwaway Word document, then places that image, centred on the page,
 * by anchoring it to each page's first body paragraph. Failures are logged or swallowed so the
 * conversion itself carries on.
 */
using Document_Viewer.Common;
using Document_Viewer.Models;
using Document_Viewer.Services;
using LicenseApi;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Word = Aspose.Words;
namespace Document_Viewer.ViewModels.Converters
{
public class WaterMarks
{
/// <summary>
/// Only Registered counts as not demo; every other ToolVersion value is treated as demo.
/// </summary>
public static bool isDemo(ToolVersion m_ToolVersion)
{
if (m_ToolVersion == ToolVersion.Registered)
return false;
return true;
}
public static void AddPdfWatermark(Aspose.Pdf.Document pdf, ToolVersion toolVersion, string text, LogGenerator logger)
{
    // Checks Trialware and Demo explicitly, unlike AddWordWatermark, which watermarks every
    // version but Registered through isDemo.
    if (toolVersion != ToolVersion.Trialware && toolVersion != ToolVersion.Demo) return;
    try
    {
        if (pdf == null || string.IsNullOrEmpty(text)) return;

        // Diagonal red watermark, semi-transparent.
        Aspose.Pdf.TextStamp stamp = new Aspose.Pdf.TextStamp(text);
        stamp.TextState.FontSize = 56f;
        stamp.TextState.ForegroundColor = Aspose.Pdf.Color.Red;
        stamp.TextState.FontStyle = Aspose.Pdf.Text.FontStyles.Bold;
        stamp.HorizontalAlignment = Aspose.Pdf.HorizontalAlignment.Center;
        stamp.VerticalAlignment = Aspose.Pdf.VerticalAlignment.Center;
        stamp.RotateAngle = 45;
        stamp.Opacity = 0.3d;

        // One stamp object is reused for every page; its centre alignment places it mid-page on
        // each.
        foreach (Aspose.Pdf.Page page in pdf.Pages)
        {
            page.AddStamp(stamp);
        }
    }
    catch (Exception ex)
    {
        // Errors are logged and not rethrown, so the caller continues with whatever pages were
        // already stamped.
        logger.WriteLog("PDF watermark failed: " + ex.Message, 60, "AddPdfWatermark");
    }
}

public static void AddWordWatermark(Word.Document doc, string text, LogGenerator logger, ToolVersion m_ToolVersion)
{
    try
    {
        if (!isDemo(m_ToolVersion))
            return;
        // Layout must be current before LayoutCollector can report page indexes for nodes.
        doc.UpdatePageLayout();
        Word.Layout.LayoutCollector collector = new Word.Layout.LayoutCollector(doc);

        // Find first paragraph per page.
        var pageToParagraph = new Dictionary<int, Word.Paragraph>();

        foreach (Word.Section sec in doc.Sections)
        {
            foreach (Word.Paragraph para in sec.Body.Paragraphs)
            {
                int page = collector.GetStartPageIndex(para);
                if (page <= 0) continue;
                // Only the first paragraph starting on a page is kept, so each page gets at most
                // one image; a page where no paragraph starts, such as one holding only the tail
                // of a long paragraph, gets none.
                if (!pageToParagraph.ContainsKey(page))
                    pageToParagraph.Add(page, para);
            }
        }

        double rotation = -45;

        {
            // Rendered once for all pages. If rendering fails the bytes are null, each
            // InsertWatermarkImage call then throws inside its own catch, and no page is marked.
            byte[] wmPng = RenderWatermarkToPng(text, rotation, out double shapeW, out double shapeH, logger);

            foreach (var kv in pageToParagraph)
            {
                InsertWatermarkImage(kv.Value, wmPng, shapeW, shapeH);
            }

            doc.UpdatePageLayout();
        }
    }
    catch
    {
        // swallow; watermark must never break the main conversion.
    }
}



    /// <summary>
    /// Renders text watermark into PNG (transparent background) to be inserted by AddWordWatermark.
    /// </summary>
    public static byte[] RenderWatermarkToPng(string text, double rotationDegrees, out double outShapeWidth, out double outShapeHeight,LogGenerator logger)
    {
        try
        {
            // Sizes are estimated from a 45 pt font with an average glyph width of 26.1 pt.
            const float fontSizePt = 45f;
            const float estCharWidth = fontSizePt * 0.58f;

            // Width never drops below one font size, so an empty string still gives 45 pt; a null
            // text throws here and ends in the catch below.
            float textW = Math.Max(text.Length * estCharWidth, fontSizePt);
            float textH = fontSizePt + 27f;

            float padding = 40f;

            // Native (unrotated) shape size (must match what is rendered into the shape)
            float shapeW = textW + padding;
            float shapeH = textH + padding;

            // Bounding box of the shape after rotation.
            double theta = (rotationDegrees * Math.PI) / 180.0;
            double c = Math.Abs(Math.Cos(theta));
            double s = Math.Abs(Math.Sin(theta));

            // Rotated bounding box: for "DEMO" at -45 degrees the shape is 144.4 by 112, so both
            // sides become (144.4 + 112) × 0.707 ≈ 181.3, then 206.3 after the margin.
            double pageW = shapeW * c + shapeH * s;
            double pageH = shapeW * s + shapeH * c;

            // Extra margin so rotated edges are not clipped by page bounds.
            pageW += 25;
            pageH += 25;

            var doc = new Word.Document();
            var sec = doc.Sections[0];

            // The page is exactly the rotated box with no margins, so the rendered page image
            // holds just the shape.
            sec.PageSetup.PageWidth = pageW;
            sec.PageSetup.PageHeight = pageH;
            sec.PageSetup.TopMargin = 0;
            sec.PageSetup.BottomMargin = 0;
            sec.PageSetup.LeftMargin = 0;
            sec.PageSetup.RightMargin = 0;

            var wm = new Word.Drawing.Shape(doc, Word.Drawing.ShapeType.TextPlainText);
            wm.Width = shapeW;
            wm.Height = shapeH;
            wm.Rotation = rotationDegrees;

            // absolutely center so rotation is about page center
            wm.RelativeHorizontalPosition = Word.Drawing.RelativeHorizontalPosition.Page;
            wm.RelativeVerticalPosition = Word.Drawing.RelativeVerticalPosition.Page;
            wm.HorizontalAlignment = Word.Drawing.HorizontalAlignment.Center;
            wm.VerticalAlignment = Word.Drawing.VerticalAlignment.Center;
            wm.WrapType = Word.Drawing.WrapType.None;

            // red
            wm.StrokeColor = Color.FromArgb(100, 220, 20, 60);
            wm.FillColor = Color.FromArgb(100, 220, 20, 60);

            wm.TextPath.Text = text;
            wm.TextPath.FontFamily = "Arial";
            wm.TextPath.Bold = false;
            wm.TextPath.Size = fontSizePt;
            wm.TextPath.FitShape = true;

            doc.FirstSection.Body.FirstParagraph.AppendChild(wm);
           
             

            // Render shape-only image at high DPI
            var opt = new Word.Saving.ImageSaveOptions(Word.SaveFormat.Png);
            // Transparent paper keeps everything around the shape see-through in the PNG.
            opt.PaperColor = Color.Transparent;
            // At 200 dpi the 206.3 pt page from the example becomes about 573 pixels square.
            opt.Resolution = 200; 
            opt.UseAntiAliasing = true;
            opt.UseHighQualityRendering = true;

            using (var ms = new MemoryStream())
            {
                doc.Save(ms, opt);
                // The out sizes are the page size in points, so the inserted image keeps the scale
                // of the rendered page.
                outShapeWidth = pageW; // final (after Word rotation)
                outShapeHeight = pageH;
                return ms.ToArray();
            }
        }
        catch(Exception exp)
        {
            // On failure both sizes are zero and null is returned.
            logger.WriteLog("Error in RenderWatermarkToPng for text: " + exp.ToString(), 188, "RenderWatermarkToPng");
            outShapeWidth = 0;
            outShapeHeight = 0;
            return null;
        }
    }

    /// <summary>
    /// Inserts a rendered PNG watermark as a floating shape anchored to the given paragraph
    /// and sizes it to the provided width and height to match the Drawing watermark size.
    /// </summary>
    public static void InsertWatermarkImage(Word.Paragraph anchor, byte[] watermarkPngBytes, double width, double height)
    {
        try
        {
            var doc = anchor.Document as Word.Document;
            using (var ms = new MemoryStream(watermarkPngBytes))
            {
                var img = new Word.Drawing.Shape(doc, Word.Drawing.ShapeType.Image);
                img.ImageData.SetImage(ms);
                img.Name = Guid.NewGuid().ToString();
                img.Width = width;
                img.Height = height;

                // Anchor to page center so the watermark is consistently centered on all pages
                img.RelativeHorizontalPosition = Word.Drawing.RelativeHorizontalPosition.Page;
                img.RelativeVerticalPosition = Word.Drawing.RelativeVerticalPosition.Page;
                img.HorizontalAlignment = Word.Drawing.HorizontalAlignment.Center;
                img.VerticalAlignment = Word.Drawing.VerticalAlignment.Center;
                img.WrapType = Word.Drawing.WrapType.None;
                img.BehindText = false;

                // Any exception, including one from a null byte array after a failed render, is
                // swallowed and this page stays unmarked.
                anchor.AppendChild(img);
            }
        }
        catch
        {
            // swallow
        }
    }
}
}
