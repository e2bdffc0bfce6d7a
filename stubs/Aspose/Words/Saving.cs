// Stand-ins for Aspose.Words.Saving and Aspose.Words.Layout (see Document.cs).
namespace Aspose.Words.Saving
{
    public class ImageSaveOptions
    {
        public ImageSaveOptions(SaveFormat saveFormat)
        {
        }

        public System.Drawing.Color PaperColor { get; set; } = System.Drawing.Color.White;
        public float Resolution { get; set; } = 96;
        public bool UseAntiAliasing { get; set; }
        public bool UseHighQualityRendering { get; set; }
    }
}

namespace Aspose.Words.Layout
{
    /// <summary>Layout stand-in: lays out no pages, so every paragraph starts on page 1.</summary>
    public class LayoutCollector
    {
        public LayoutCollector(Document document)
        {
        }

        public int GetStartPageIndex(Paragraph paragraph) => 1;
    }
}
