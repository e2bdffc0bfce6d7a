using ApplicationConfig;
using DocumentFormat.OpenXml.Packaging;
using DocumentOprations.Services;
using LicenseApi;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Document_Viewer.Tests
{
    public class MimeDetectionServiceTests
    {
        static MimeDetectionServiceTests()
        {
            // As the window does before its first detection: the licence check loads the assembly
            // that holds the detection definitions.
            new LicenseController(GetObject.GetToolObject().GetToolIndex(), GetObject.GetToolObject().GetToolName());
        }

        [Fact]
        public void ContentWinsOverTheName()
        {
            string folder = TestPdfs.NewFolder();
            // The .bin name is ignored, and the PDF header decides.
            string pdf = TestPdfs.WithText(Path.Combine(folder, "report.bin"), "Text");

            Assert.Equal("application/pdf", MimeDetectionService.DetectMimeType(pdf));
            Assert.Equal("pdf", MimeDetectionService.DetectFileExtension(pdf));
        }

        [Fact]
        public void OfficeFilesAreToldFromTheirContainers()
        {
            string folder = TestPdfs.NewFolder();
            // A Word package saved under a .zip name. Its word/ entries match docx, which the
            // definitions list before plain zip.
            string docx = Path.Combine(folder, "letter.zip");
            using (var document = WordprocessingDocument.Create(docx, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                document.AddMainDocumentPart().Document = new DocumentFormat.OpenXml.Wordprocessing.Document(new DocumentFormat.OpenXml.Wordprocessing.Body());

            // An OLE compound file: its header, then a directory sector naming its streams.
            var ole = new byte[1024];
            new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }.CopyTo(ole, 0);
            Encoding.Unicode.GetBytes("Root Entry\0").CopyTo(ole, 512);
            Encoding.Unicode.GetBytes("WordDocument\0").CopyTo(ole, 640);
            string doc = Path.Combine(folder, "old.bin");
            File.WriteAllBytes(doc, ole);

            Assert.Equal("docx", MimeDetectionService.DetectFileExtension(docx));
            Assert.Equal("application/msword", MimeDetectionService.DetectMimeType(doc));
            Assert.Equal("doc", MimeDetectionService.DetectFileExtension(doc));
            Assert.Equal("png", MimeDetectionService.DetectFileExtension(Write(folder, "picture.dat", TestPdfs.Image(jpeg: false))));
        }

        [Fact]
        public void UnknownContentFallsBackToTheExtension()
        {
            string text = Write(TestPdfs.NewFolder(), "notes.txt", Encoding.UTF8.GetBytes("plain words"));

            // Plain text matches no signature, so the type is unknown but the extension comes from
            // the name.
            Assert.Equal("application/octet-stream", MimeDetectionService.DetectMimeType(text));
            Assert.Equal("txt", MimeDetectionService.DetectFileExtension(text));
        }

        [Fact]
        public void MissingFileIsUnknown()
        {
            string missing = Path.Combine(TestPdfs.NewFolder(), "gone.pdf");

            Assert.Equal("application/octet-stream", MimeDetectionService.DetectMimeType(missing));
            // Unlike unknown content, a missing file gets no extension from its name.
            Assert.Equal("", MimeDetectionService.DetectFileExtension(missing));
        }

        private static string Write(string folder, string name, byte[] content)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, content);
            return path;
        }
    }
}
