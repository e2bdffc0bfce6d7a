// Stand-in for Aspose.Words.Drawing (see Document.cs): shapes anchored to a paragraph. Only image
// shapes are written out; text-path shapes have no renderer here.
using System.IO;

namespace Aspose.Words.Drawing
{
    public enum ShapeType
    {
        Image,
        TextPlainText
    }

    public enum RelativeHorizontalPosition
    {
        Page
    }

    public enum RelativeVerticalPosition
    {
        Page
    }

    public enum HorizontalAlignment
    {
        Center
    }

    public enum VerticalAlignment
    {
        Center
    }

    public enum WrapType
    {
        None
    }

    /// <summary>A floating shape, centred on the page, no wrap, in front of text unless BehindText.</summary>
    public class Shape
    {
        /// <summary>
        /// The stub's constructor ignores both arguments, so the shape keeps no type or owning
        /// document. Aspose.Words records them as ShapeType and Document.
        /// </summary>
        public Shape(Document document, ShapeType shapeType)
        {
        }

        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public double Rotation { get; set; }
        public RelativeHorizontalPosition RelativeHorizontalPosition { get; set; }
        public RelativeVerticalPosition RelativeVerticalPosition { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public WrapType WrapType { get; set; }
        public bool BehindText { get; set; }
        public System.Drawing.Color StrokeColor { get; set; }
        public System.Drawing.Color FillColor { get; set; }
        public TextPath TextPath { get; } = new TextPath();
        public ImageData ImageData { get; } = new ImageData();
    }

    public class TextPath
    {
        public string Text { get; set; }
        public string FontFamily { get; set; }
        public bool Bold { get; set; }
        public double Size { get; set; }
        public bool FitShape { get; set; }
    }

    public class ImageData
    {
        internal byte[] ImageBytes { get; private set; }

        public void SetImage(Stream stream)
        {
            using var copy = new MemoryStream();
            stream.CopyTo(copy);
            ImageBytes = copy.ToArray();
        }
    }
}
