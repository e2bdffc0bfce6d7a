/*
 * Pulls the text from a PDF's pages and saves it as TXT, DOC, DOCX or PDF, with each page's text
 * under a "--- Page N ---" header. ExtractText checks the inputs, normalizes the extension,
 * creates the output folder, opens the PDF and dispatches to one writer. VerifyOutput then checks
 * that a non-empty file exists. Each writer runs a TextAbsorber over the pages and skips pages
 * whose text is blank, and any version other than IndividualTool reads only page 1. A failure on
 * any page aborts that whole output, and every error is printed to the console and rethrown.
 */
using Aspose.Pdf;
using Aspose.Pdf.Text;
using ApplicationConfig;
using Document_Viewer.Common;
using LicenseApi;
using System;
using System.IO;
using System.Text;

namespace Document_Viewer.ViewModels.Converters
{
    public class TextExtract
    {
        /// <summary>
        /// Nothing is written to the logger in this method; it only passes the logger on to the
        /// Word and PDF writers for watermarking. Success and errors are reported on the console.
        /// </summary>
        public static void ExtractText(string filePath, string outputPath, string ext, LogGenerator logger, string password, ToolVersion m_ToolVersion)
        {
            Document pdfDoc = null;

            try
            {
                ValidateInput(filePath, outputPath, ext);

                // ValidateInput checks a normalized copy but does not return it, so the extension
                // is normalized again here; the switch below depends on the normalized form.
                ext = NormalizeExtension(ext);

                CreateParentDirectory(outputPath);

                pdfDoc = LoadPdf(filePath, password);

                switch (ext)
                {
                    case "txt":
                        SaveAsTxt(pdfDoc, outputPath, m_ToolVersion);
                        break;

                    case "doc":
                        SaveAsDoc(pdfDoc, outputPath, logger, m_ToolVersion);
                        break;

                    case "docx":
                        SaveAsDocx(pdfDoc, outputPath, logger,m_ToolVersion);
                        break;

                    case "pdf":
                        SaveAsPdf(pdfDoc, outputPath, logger, m_ToolVersion);
                        break;

                    default:
                        throw new NotSupportedException("Unsupported text output format: " + ext);
                }

                // Runs after the writer returns, so a missing or zero-byte file becomes an
                // IOException even though no writer threw.
                VerifyOutput(outputPath);

                Console.WriteLine("Text extraction completed successfully: " + outputPath);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error extracting text: " + ex.Message);
                throw;
            }
            finally
            {
                pdfDoc?.Dispose();
                pdfDoc = null;

                // Runs on success and failure alike. After disposing the PDF it performs a full
                // collection, waits for finalizers, then collects again to reclaim what the
                // finalizers released.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }

        private static void ValidateInput(string filePath, string outputPath, string ext)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(filePath))
                    throw new ArgumentException("PDF file path is required.", nameof(filePath));

                if (!File.Exists(filePath))
                    throw new FileNotFoundException("PDF file not found.", filePath);

                if (string.IsNullOrWhiteSpace(outputPath))
                    throw new ArgumentException("Output path is required.", nameof(outputPath));

                // Validation uses the same normalization as the dispatch, so " .TXT " passes here
                // and is later treated as txt.
                string normalizedExt = NormalizeExtension(ext);

                if (normalizedExt != "txt" &&
                    normalizedExt != "doc" &&
                    normalizedExt != "docx" &&
                    normalizedExt != "pdf")
                {
                    throw new NotSupportedException("Unsupported text output format: " + normalizedExt);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Input validation failed: " + ex.Message);
                throw;
            }
        }

        private static string NormalizeExtension(string ext)
        {
            try
            {
                // Null becomes empty, which then fails the supported-format check; all leading
                // dots are removed, so "..pdf" becomes "pdf".
                return (ext ?? string.Empty)
                    .Trim()
                    .TrimStart('.')
                    .ToLowerInvariant();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error normalizing extension: " + ex.Message);
                throw;
            }
        }

        private static void CreateParentDirectory(string outputPath)
        {
            try
            {
                // A bare file name has no parent folder, so nothing is created and the output
                // lands in the current directory.
                string parentFolder = Path.GetDirectoryName(outputPath);

                if (!string.IsNullOrWhiteSpace(parentFolder))
                {
                    Directory.CreateDirectory(parentFolder);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error creating output directory: " + ex.Message);
                throw;
            }
        }

        private static Document LoadPdf(string filePath, string password)
        {
            try
            {
                // The password is passed on as given, whether it is blank or not.
                return new Document(filePath, password);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error loading PDF: " + ex.Message);
                throw;
            }
        }

        private static void SaveAsTxt(Document pdfDoc, string outputPath, ToolVersion toolversion)
        {
            try
            {
                // Append is false, so an existing file is replaced. Encoding.UTF8 writes a byte
                // order mark at the start, and the 8 KB buffer batches the writes.
                using (StreamWriter writer = new StreamWriter(
                    outputPath,
                    false,
                    Encoding.UTF8,
                    8192))
                {
                    int pagesToProcess;
                    // Only IndividualTool reads every page. Other versions stop after page 1, and
                    // a PDF with no pages reads none, which leaves the file without text.
                    if (toolversion == ToolVersion.IndividualTool)
                    {
                        pagesToProcess = pdfDoc.Pages.Count;
                    }
                    else
                    {
                        // Evaluation: process only page 1
                        pagesToProcess = Math.Min(1, pdfDoc.Pages.Count);
                    }
                    for (int pageNumber = 1; pageNumber <= pagesToProcess; pageNumber++)
                    {
                        Page page = null;
                        TextAbsorber absorber = null;

                        try
                        {
                            page = pdfDoc.Pages[pageNumber];

                            absorber = new TextAbsorber();
                            page.Accept(absorber);

                            string text = absorber.Text;

                            // A page with blank text adds nothing, not even its header, so in a
                            // three-page file whose page 2 is empty only pages 1 and 3 appear.
                            if (!string.IsNullOrWhiteSpace(text))
                            {
                                writer.WriteLine(
                                    "--- Page " + page.Number + " ---");

                                writer.WriteLine(text);
                                writer.WriteLine();
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(
                                "Error extracting text from " +
                                "page " + pageNumber + ": " +
                                ex.Message);

                            // Rethrowing here stops the whole file at the first page that fails;
                            // the outer catch prints the error and rethrows it again.
                            throw;
                        }
                        finally
                        {
                            absorber = null;
                        }
                    }

                    // Pushes any buffered text to the file before the using block closes the
                    // writer.
                    writer.Flush();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error saving TXT: " + ex.Message);
                throw;
            }
        }

        private static void SaveAsDocx(Document pdfDoc, string outputPath, LogGenerator logger, ToolVersion toolversion)
        {
            Aspose.Words.Document wordDoc = null;

            try
            {
                wordDoc = new Aspose.Words.Document();
                // The builder's cursor starts in the new document's body, so each Writeln appends
                // a paragraph and the pages come out in order.
                Aspose.Words.DocumentBuilder builder =
                    new Aspose.Words.DocumentBuilder(wordDoc);
                int pagesToProcess;
                if (toolversion == ToolVersion.IndividualTool)
                {
                    pagesToProcess = pdfDoc.Pages.Count;
                }
                else
                {
                    // Evaluation: process only page 1
                    pagesToProcess = Math.Min(1, pdfDoc.Pages.Count);
                }
                for (int pageNumber = 1; pageNumber <= pagesToProcess; pageNumber++)
                {
                    Page page = null;
                    TextAbsorber absorber = null;

                    try
                    {
                        page = pdfDoc.Pages[pageNumber];

                        absorber = new TextAbsorber();
                        page.Accept(absorber);

                        string text = absorber.Text;

                        // Uses the same header and blank-page rule as SaveAsTxt, so all the text
                        // outputs share one layout.
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            builder.Writeln("--- Page " + page.Number + " ---");
                            builder.Writeln(text);
                            builder.Writeln();
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error extracting page " + pageNumber + ": " + ex.Message);
                        throw;
                    }
                    finally
                    {
                        absorber = null;
                        page = null;
                    }
                }

                // The watermark is applied after all pages are written and before Save, so it is
                // part of the file.
                WaterMarks.AddWordWatermark(wordDoc, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger, toolversion);
                wordDoc.Save(outputPath, Aspose.Words.SaveFormat.Docx);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error saving DOCX: " + ex.Message);
                throw;
            }
            finally
            {
                wordDoc = null;
            }
        }

        private static void SaveAsDoc(Document pdfDoc, string outputPath, LogGenerator logger, ToolVersion toolversion)
        {
            Aspose.Words.Document wordDoc = null;

            try
            {
                // Mirrors SaveAsDocx step for step, with only the save format different; keep the
                // two in step when changing the layout.
                wordDoc = new Aspose.Words.Document();
                Aspose.Words.DocumentBuilder builder =
                    new Aspose.Words.DocumentBuilder(wordDoc);
                int pagesToProcess;
                if (toolversion == ToolVersion.IndividualTool)
                {
                    pagesToProcess = pdfDoc.Pages.Count;
                }
                else
                {
                    // Evaluation: process only page 1
                    pagesToProcess = Math.Min(1, pdfDoc.Pages.Count);
                }
                for (int pageNumber = 1; pageNumber <= pagesToProcess; pageNumber++)
                {
                    Page page = null;
                    TextAbsorber absorber = null;

                    try
                    {
                        page = pdfDoc.Pages[pageNumber];

                        absorber = new TextAbsorber();
                        page.Accept(absorber);

                        string text = absorber.Text;

                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            builder.Writeln("--- Page " + page.Number + " ---");
                            builder.Writeln(text);
                            builder.Writeln();
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error extracting page " + pageNumber + ": " + ex.Message);
                        throw;
                    }
                    finally
                    {
                        absorber = null;
                    }
                }

                WaterMarks.AddWordWatermark(wordDoc, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger, toolversion);
                wordDoc.Save(outputPath, Aspose.Words.SaveFormat.Doc);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error saving DOC: " + ex.Message);
                throw;
            }
            finally
            {
                wordDoc = null;
            }
        }

        private static void SaveAsPdf(Document sourcePdf, string outputPath, LogGenerator logger, ToolVersion toolversion)
        {
            // These checks run before the try, so their exceptions skip the "Error saving PDF"
            // message but still reach ExtractText's catch.
            if (sourcePdf == null)
            {
                throw new ArgumentNullException(nameof(sourcePdf));
            }

            if (string.IsNullOrWhiteSpace(outputPath))
            {
                throw new ArgumentException(
                    "Output path is required.",
                    nameof(outputPath));
            }

            Document pdfOut = null;

            try
            {
                pdfOut = new Document();
                int pagesToProcess;
                if (toolversion == ToolVersion.IndividualTool)
                {
                    pagesToProcess = sourcePdf.Pages.Count;
                }
                else
                {
                    // Evaluation: process only page 1
                    pagesToProcess = Math.Min(1, sourcePdf.Pages.Count);
                }
                for (int pageNumber = 1; pageNumber <= pagesToProcess; pageNumber++)
                {
                    Page sourcePage = null;
                    TextAbsorber absorber = null;

                    try
                    {
                        sourcePage = sourcePdf.Pages[pageNumber];

                        absorber = new TextAbsorber();
                        sourcePage.Accept(absorber);

                        string text = absorber.Text;

                        // An output page is created only for a source page with text, so source
                        // pages 1 and 3 end up on output pages 1 and 2.
                        if (string.IsNullOrWhiteSpace(text))
                        {
                            continue;
                        }

                        Page outputPage = pdfOut.Pages.Add();

                        // The header uses the loop index, which is the source page number, not the
                        // position of the page in the output.
                        TextFragment heading = new TextFragment(
                            "--- Page " + pageNumber + " ---");

                        outputPage.Paragraphs.Add(heading);

                        TextFragment pageText = new TextFragment(text);

                        outputPage.Paragraphs.Add(pageText);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(
                            "Error converting page " + pageNumber + " to PDF: " + ex.Message);

                        throw;
                    }
                    finally
                    {
                        absorber = null;
                        sourcePage = null;
                    }
                }

                // The watermark is applied only after every text page has been added, and just
                // before Save.
                WaterMarks.AddPdfWatermark(pdfOut, toolversion, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger);
                pdfOut.Save(outputPath,SaveFormat.Pdf);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error saving PDF: " + ex.Message);
                throw;
            }
            finally
            {
                if (pdfOut != null)
                {
                    try
                    {
                        // Unlike the Word writers, this method disposes the output document. An
                        // error while disposing is printed and swallowed, so it cannot hide an
                        // exception from the try.
                        pdfOut.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error disposing output PDF: " + ex.Message);
                    }

                    pdfOut = null;
                }
            }
        }

        private static void VerifyOutput(string outputPath)
        {
            try
            {
                // Checks that the file exists and then that it has a length above zero, so a
                // writer that wrote no bytes is treated as a failure.
                if (!File.Exists(outputPath))
                {
                    throw new IOException("Conversion completed but output file was not created: " + outputPath);
                }

                FileInfo fileInfo = new FileInfo(outputPath);

                if (fileInfo.Length <= 0)
                {
                    throw new IOException("Output file was created but it is empty: " + outputPath);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Output verification failed: " + ex.Message);
                throw;
            }
        }
    }
}
