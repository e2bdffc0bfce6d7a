/*
 * Writes a PDF's document-information fields, together with its path and file name, to a TXT, DOC,
 * DOCX or PDF file. ExtractMetadata checks the inputs, normalizes the requested extension, opens
 * the PDF (with a password when one is given), and asks GetMetadataText for a block of "Name:
 * value" lines. It then passes that text to the writer for the chosen format. The Word and PDF
 * writers add a heading only when there is text, and always apply a watermark based on the tool
 * version. Every failure is logged when a logger exists and then rethrown, and the source PDF is
 * disposed in every case.
 */
using Aspose.Pdf;
using ApplicationConfig;
using Document_Viewer.Common;
using LicenseApi;
using System;
using System.IO;
using System.Text;

namespace Document_Viewer.ViewModels.Converters
{
    public class Metadata
    {
        /// <summary>
        /// Returns outputPath once the file exists on disk. Any extension other than txt, doc, docx
        /// or pdf throws NotSupportedException before the PDF is opened.
        /// </summary>
        public static string ExtractMetadata(string filePath, string outputPath, string ext, LogGenerator logger, string password, ToolVersion m_ToolVersion)
        {
            Document pdfDoc = null;

            try
            {
                if (string.IsNullOrWhiteSpace(filePath))
                    throw new ArgumentException("PDF file path is required.", nameof(filePath));

                if (!File.Exists(filePath))
                    throw new FileNotFoundException("PDF file not found.", filePath);

                if (string.IsNullOrWhiteSpace(outputPath))
                    throw new ArgumentException("Output path is required.", nameof(outputPath));

                // Null becomes empty, and " .DOCX " becomes "docx", so callers may pass the
                // extension with or without a dot and in any case.
                ext = (ext ?? string.Empty)
                    .Trim()
                    .TrimStart('.')
                    .ToLowerInvariant();

                if (ext != "txt" &&
                    ext != "doc" &&
                    ext != "docx" &&
                    ext != "pdf")
                {
                    throw new NotSupportedException(
                        "Unsupported metadata output format: " + ext);
                }

                // GetDirectoryName gives an empty or null value for a bare file name; in that case
                // nothing is created and the file goes to the current directory.
                string parentFolder =
                    Path.GetDirectoryName(outputPath);

                if (!string.IsNullOrWhiteSpace(parentFolder))
                {
                    Directory.CreateDirectory(parentFolder);
                }

                // A blank password uses the one-argument constructor. If the constructor throws,
                // for example on a wrong password, the catch below logs the error.
                if (string.IsNullOrWhiteSpace(password))
                {
                    pdfDoc = new Document(filePath);
                }
                else
                {
                    pdfDoc = new Document(filePath, password);
                }

                string metadata =
                    GetMetadataText(pdfDoc, logger, filePath);

                // filePath has already passed validation, so GetMetadataText adds a File Path line
                // whenever Info is available. This flag is therefore false only when pdfDoc.Info
                // is null.
                bool metadataFound =
                    !string.IsNullOrWhiteSpace(metadata);

                if (logger != null)
                {
                    logger.WriteLog(metadataFound ?
                            "PDF metadata found."
                            : "No PDF metadata found. Creating normal empty file.",
                            103,
                            "ExtractMetadata");
                }

                // Only the Word and PDF writers receive the tool version, which they need for the
                // watermark; the TXT writer writes plain text without one.
                switch (ext)
                {
                    case "txt":
                        SaveAsTxt(metadata, outputPath, logger);
                        break;

                    case "doc":
                        SaveAsDoc(metadata, outputPath, logger, m_ToolVersion);
                        break;

                    case "docx":
                        SaveAsDocx(metadata, outputPath, logger, m_ToolVersion);
                        break;

                    case "pdf":
                        SaveAsPdf(metadata, outputPath, logger, m_ToolVersion);
                        break;

                    default:
                        throw new NotSupportedException(
                            "Unsupported metadata output format: " + ext);
                }

                // This final check turns a writer that returned without producing a file into an
                // IOException; a zero-byte file still passes.
                if (!File.Exists(outputPath))
                {
                    throw new IOException(
                        "Output file was not created: " + outputPath);
                }

                if (logger != null)
                {
                    logger.WriteLog(
                        metadataFound ? "Metadata file created successfully: " + outputPath
                        : "Empty output file created successfully: " + outputPath,
                        168,
                        "ExtractMetadata");
                }

                return outputPath;
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    // Concatenating ex writes its ToString, which includes the type and stack
                    // trace, not just the message.
                    logger.WriteLog(
                        "Error extracting metadata: " + ex,
                        177,
                        "ExtractMetadata");
                }

                throw;
            }
            finally
            {
                // Runs on both success and failure, so the opened PDF is released even when a
                // writer throws.
                pdfDoc?.Dispose();
                pdfDoc = null;
            }
        }

        private static string GetMetadataText(Document pdfDoc, LogGenerator logger, String filepath)
        {
            try
            {
                // A null document or Info yields an empty string, which ExtractMetadata reports as
                // no metadata found.
                if (pdfDoc == null)
                {
                    return string.Empty;
                }

                DocumentInfo info = pdfDoc.Info;

                if (info == null)
                {
                    return string.Empty;
                }

                StringBuilder metadata = new StringBuilder();

                // Lines appear in this fixed order, mixing PDF fields with the path and name taken
                // from filepath. Fields whose value is blank or unreadable are left out, so a PDF
                // with only a Title gives a Title, a File Path and a File Name line.
                AddMetadata(metadata, "Title", SafeGetString(() => info.Title), logger);
                AddMetadata(metadata, "File Path", filepath, logger);
                AddMetadata(metadata, "Author", SafeGetString(() => info.Author), logger);
                AddMetadata(metadata, "File Name", Path.GetFileName(filepath), logger);
                AddMetadata(metadata, "Subject", SafeGetString(() => info.Subject), logger);
                AddMetadata(metadata, "Keywords", SafeGetString(() => info.Keywords), logger);
                AddMetadata(metadata, "Creator", SafeGetString(() => info.Creator), logger);
                AddMetadata(metadata, "Producer", SafeGetString(() => info.Producer), logger);
                AddMetadata(metadata, "Timezone", SafeGetString(() => info.ModTimeZone), logger);
                AddMetadata(metadata, "Creation Date", SafeGetString(() => info.CreationDate), logger);
                AddMetadata(metadata, "Modification Date", SafeGetString(() => info.ModDate), logger);

                // Trim removes the line break left by the last AppendLine.
                return metadata.ToString().Trim();
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.WriteLog(
                        "Error reading PDF metadata: " + ex,
                        291,
                        "GetMetadataText");
                }

                throw;
            }
        }

        private static void AddMetadata(StringBuilder builder, string name, object value, 
            LogGenerator logger)
        {
            try
            {

                if (builder == null)
                {
                    return;
                }

                // Null or blank values add nothing, so a missing field leaves no empty "Name:"
                // line behind.
                if (value == null)
                {
                    return;
                }

                string text = value.ToString()?.Trim();

                if (string.IsNullOrWhiteSpace(text))
                {
                    return;
                }

                // Produces one line per field, for example "Subject: Budget".
                builder.AppendLine($"{name}: {text}");
            }
            catch (Exception ex)
            {
                logger.WriteLog(
                       ex.ToString(),
                       328,
                       "AddMetadata"
                   );

            }
        }

        private static string SafeGetString(Func<object> getter)
        {
            try
            {
                if (getter == null)
                {
                    return string.Empty;
                }

                // The getter runs inside the try, so a property read that throws lands in the
                // catches below.
                object value = getter();

                if (value == null)
                {
                    return string.Empty;
                }

                return value.ToString()?.Trim() ?? string.Empty;
            }
            catch (Aspose.Pdf.EmptyValueException)
            {
                return string.Empty;
            }
            catch
            {
                return string.Empty;
            }
        }

        private static void SaveAsTxt(string metadata, string outputPath, LogGenerator logger)
        {
            try
            {
                // UTF8Encoding(false) writes no byte order mark. Null metadata gives an empty
                // file, which ExtractMetadata accepts because it only checks that the file exists.
                File.WriteAllText(outputPath, metadata ?? string.Empty,
                    new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.WriteLog(
                        "Error creating TXT file: " + ex,
                        383,
                        "SaveAsTxt");
                }

                throw;
            }
        }

        private static void SaveAsDocx(string metadata, string outputPath, LogGenerator logger, ToolVersion toolVersion)
        {
            Aspose.Words.Document wordDoc = null;

            try
            {
                // The new document holds no text. With empty metadata it is saved carrying only
                // the watermark.
                wordDoc = new Aspose.Words.Document();

                if (!string.IsNullOrWhiteSpace(metadata))
                {
                    Aspose.Words.DocumentBuilder builder =
                        new Aspose.Words.DocumentBuilder(wordDoc);

                    builder.Writeln("PDF Metadata");
                    builder.Writeln("========================");
                    builder.Writeln();
                    builder.Writeln(metadata);
                }

                // The watermark is added after the content and before Save, so it is part of the
                // written file; the tool name comes from the shared application configuration.
                WaterMarks.AddWordWatermark(wordDoc, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger, toolVersion);
                wordDoc.Save(outputPath,
                    Aspose.Words.SaveFormat.Docx);
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.WriteLog(
                        "Error creating DOCX file: " + ex,
                        435,
                        "SaveAsDocx");
                }

                throw;
            }
            finally
            {
                wordDoc = null;
            }
        }

        private static void SaveAsDoc(string metadata, string outputPath, LogGenerator logger, ToolVersion toolVersion)
        {
            Aspose.Words.Document wordDoc = null;

            try
            {
                // Same layout and watermark steps as SaveAsDocx, with only the save format
                // different, so a change to one usually belongs in both.
                wordDoc = new Aspose.Words.Document();

                if (!string.IsNullOrWhiteSpace(metadata))
                {
                    Aspose.Words.DocumentBuilder builder =
                        new Aspose.Words.DocumentBuilder(wordDoc);

                    builder.Writeln("PDF Metadata");
                    builder.Writeln("========================");
                    builder.Writeln();
                    builder.Writeln(metadata);
                }

                WaterMarks.AddWordWatermark(wordDoc, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger, toolVersion);
                wordDoc.Save(
                    outputPath,
                    Aspose.Words.SaveFormat.Doc);
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.WriteLog(
                        "Error creating DOC file: " + ex,
                        502,
                        "SaveAsDoc");
                }

                throw;
            }
            finally
            {
                wordDoc = null;
            }
        }

        private static void SaveAsPdf(string metadata, string outputPath, LogGenerator logger, ToolVersion toolVersion)
        {
            Document pdfOut = null;

            try
            {
                pdfOut = new Document();

                // A page is added even when metadata is empty, so the saved PDF always has one
                // page for the watermark.
                Page page = pdfOut.Pages.Add();

                if (!string.IsNullOrWhiteSpace(metadata))
                {
                    // The heading and body are separate TextFragments added in order, so the body
                    // follows the heading on the page.
                    Aspose.Pdf.Text.TextFragment heading = new Aspose.Pdf.Text.TextFragment("PDF Metadata");

                    page.Paragraphs.Add(heading);

                    Aspose.Pdf.Text.TextFragment metadataText = new Aspose.Pdf.Text.TextFragment(metadata);

                    page.Paragraphs.Add(metadataText);
                }

                // Note the argument order: the tool version comes before the tool name here,
                // unlike AddWordWatermark.
                WaterMarks.AddPdfWatermark(pdfOut, toolVersion, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger);
                pdfOut.Save(
                    outputPath,
                    SaveFormat.Pdf);
            }
            catch (Exception ex)
            {
                if (logger != null)
                {
                    logger.WriteLog(
                        "Error creating PDF file: " + ex,
                        575,
                        "SaveAsPdf");
                }

                throw;
            }
            finally
            {
                pdfOut = null;
            }
        }
    }
}
