// Stand-in for Aspose.Pdf.Annotations (see Document.cs): annotations read from a PDF by PdfPig,
// and links to add to written pages.
using UglyToad.PdfPig.Actions;
using PigAnnotation = UglyToad.PdfPig.Annotations.Annotation;
using PigAnnotationType = UglyToad.PdfPig.Annotations.AnnotationType;

namespace Aspose.Pdf.Annotations
{
    public class Annotation
    {
        public string Contents { get; set; }

        /// <summary>Links read as LinkAnnotation; a URI action reads as GoToURIAction.</summary>
        internal static Annotation FromPdf(PigAnnotation source)
        {
            Annotation annotation = source.Type == PigAnnotationType.Link
                ? new LinkAnnotation
                {
                    Action = source.Action is UriAction uri ? new GoToURIAction(uri.Uri)
                        : source.Action == null ? null : new PdfAction()
                }
                : new Annotation();
            annotation.Contents = source.Content;
            return annotation;
        }
    }

    public class LinkAnnotation : Annotation
    {
        internal LinkAnnotation()
        {
        }

        public LinkAnnotation(Page page, Rectangle rect)
        {
            Rect = rect;
        }

        internal Rectangle Rect { get; }
        public PdfAction Action { get; set; }
    }

    /// <summary>An action other than a URI, such as a jump to a page.</summary>
    public class PdfAction
    {
    }

    public class GoToURIAction : PdfAction
    {
        public GoToURIAction(string uri)
        {
            URI = uri;
        }

        public string URI { get; }
    }
}
