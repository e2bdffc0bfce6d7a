// Stand-in for Aspose.Pdf.Text (see Document.cs): text extraction results and the text written
// by PdfWriter.cs.
namespace Aspose.Pdf.Text
{
    public sealed class TextAbsorber
    {
        public string Text { get; internal set; }
    }

    public sealed class TextFragment
    {
        public TextFragment(string text)
        {
            Text = text;
        }

        public string Text { get; }

        /// <summary>Where the first line's baseline starts, in points from the bottom-left corner;
        /// null lets the text flow from the top margin.</summary>
        public Position Position { get; set; }
    }

    public sealed class Position
    {
        public Position(double xIndent, double yIndent)
        {
            XIndent = xIndent;
            YIndent = yIndent;
        }

        public double XIndent { get; }
        public double YIndent { get; }
    }

    public sealed class TextState
    {
        public float FontSize { get; set; } = 12;
        public Color ForegroundColor { get; set; }
        public FontStyles FontStyle { get; set; }
    }

    public enum FontStyles
    {
        Regular = 0,
        Bold = 1
    }
}
