/*
 * Saves each image placed on a PDF's pages as an image file, once for each requested format.
 * Convert checks its inputs and opens the PDF once through LoadDocument. For each format it
 * normalizes the name, maps it to an encoder and an extension, picks a fresh Images folder, and
 * passes all of these to ExtractImagesToFormat, which walks the pages with an
 * ImagePlacementAbsorber. A failure in one format, page or image is logged and skipped so the rest
 * still run, while a failure before the format loop is audited and rethrown. The tool version
 * decides whether all pages or only the first are read, and the finally block disposes the
 * document and forces a garbage collection.
 */
using Aspose.Pdf;
using ApplicationConfig;
using Document_Viewer.Common;
using LicenseApi;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Document_Viewer.ViewModels.Converters
{
    public class ImageExtractor
    {
        /// <summary>
        /// Throws before opening anything when pdfPath is blank, the file is missing, targetFormats
        /// is null or outputFolder is blank. Those errors and load failures reach the outer catch,
        /// where they are audited and rethrown. Errors inside the per-format loop are only logged,
        /// so the method returns normally even when every format fails.
        /// </summary>
        public static void Convert(string pdfPath, IEnumerable<string> targetFormats, string outputFolder, ToolVersion m_ToolVersion, LogGenerator logger, string password)
        {
            // Declared outside the try so the finally block can dispose whatever LoadDocument
            // returned, even when a later step throws.
            Document pdf = null;
            try
            {
                // ---------------- VALIDATION ----------------
                if (string.IsNullOrWhiteSpace(pdfPath))
                    throw new ArgumentException("PDF file path is required.", nameof(pdfPath));

                if (!File.Exists(pdfPath))
                    throw new FileNotFoundException("PDF not found: " + pdfPath, pdfPath);

                if (targetFormats == null)
                    throw new ArgumentNullException(nameof(targetFormats));

                if (string.IsNullOrWhiteSpace(outputFolder))
                    throw new ArgumentException("Output folder is required.", nameof(outputFolder));

                // Creates outputFolder and any missing parent folders; nothing changes if it
                // already exists.
                Directory.CreateDirectory(outputFolder);

                pdf = LoadDocument(pdfPath, password);

                // This base name prefixes every saved image, so report.pdf gives report_1,
                // report_2 and so on.
                string fileName = Path.GetFileNameWithoutExtension(pdfPath);

                foreach (string format in targetFormats)
                {
                    try
                    {
                        // A blank entry is skipped without creating a folder or logging anything.
                        if (string.IsNullOrWhiteSpace(format))
                            continue;

                        // Trims the name, removes all leading dots and lowercases it, so " .PNG "
                        // becomes "png". An unknown name then makes GetImageFormat throw
                        // NotSupportedException, which the catch below treats as a failure of this
                        // format only.
                        string normalizedFormat = NormalizeFormat(format);

                        ImageFormat imageFormat =
                            GetImageFormat(normalizedFormat);

                        // The extension keeps the spelling the caller asked for, so "jpeg" writes
                        // .jpeg files and "jpg" writes .jpg files, although both use the same
                        // encoder.
                        string extension =
                            GetImageExtension(normalizedFormat);

                        // Always create "Images" folder
                        string imageFolder =
                            GetUniqueOutputFolder(outputFolder);

                        // Each format gets its own folder. If none exists yet, asking for png then
                        // jpg gives Images and then Images(1), because the first folder already
                        // exists when the second name is chosen. Asking for the same format twice
                        // writes the images twice, into separate folders.
                        Directory.CreateDirectory(imageFolder);

                        ExtractImagesToFormat(
                            pdf,
                            imageFolder,
                            fileName,
                            extension,
                            imageFormat,
                            normalizedFormat,
                            logger,
                            m_ToolVersion);
                    }
                    catch (Exception ex)
                    {
                        // Uses the raw entry rather than the normalized one, so the message shows
                        // exactly what the caller passed.
                        string failedFormat =
                            string.IsNullOrWhiteSpace(format) ? "unknown" : format;

                        string message =
                            $"Failed to extract {Path.GetFileName(pdfPath)} " +
                            $"to {failedFormat}: {ex.Message}";

                        Console.WriteLine(message);
                        WriteLog(logger, message);
                    }
                }

                //Success case
                string successMessage =
                        "Image extraction completed for ";

                Console.WriteLine(successMessage);
                WriteLog(logger, successMessage);
            }
            catch (Exception ex)
            {
                // This catch is reached only by failures outside the per-format loop: validation,
                // creating outputFolder, loading the PDF, or the final logging. It records one
                // failed audit entry for the whole request and then rethrows.
                string auditMsg = "ImageExtractor error: " + ex.Message;
                ConversionAuditService auditService = new ConversionAuditService();
                // targetFormats can be null here, because its own null check throws into this
                // catch; that is why the code falls back to an empty list.
                auditService.AddEntry(Path.GetFileName(pdfPath), pdfPath, outputFolder, $"Images -> {string.Join(", ", targetFormats ?? Array.Empty<string>())}", false, auditMsg);
                WriteLog(logger, auditMsg);
                throw;
            }
            finally
            {
                if (pdf != null)
                {
                    // A dispose error is audited but swallowed, so it cannot replace an exception
                    // that is already propagating from the try or catch.
                    try
                    {
                        pdf.Dispose();
                    }
                    catch (Exception ex)
                    {
                        ConversionAuditService auditService = new ConversionAuditService();
                        auditService.AddEntry(Path.GetFileName(pdfPath), pdfPath, outputFolder, $"Images -> {string.Join(", ", targetFormats ?? Array.Empty<string>())}", false, ex.Message);
                    }

                    pdf = null;
                }

                try
                {
                    // Runs a forced, blocking, compacting collection, waits for pending
                    // finalizers, then collects again so objects released by those finalizers are
                    // reclaimed too. Any error here is only printed to the console.
                    GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true, true);
                    GC.WaitForPendingFinalizers();
                    GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true, true);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Memory cleanup warning: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Saves each image placement on the processed pages as fileName_N plus the extension. Any
        /// exception that escapes the body is rethrown, so the caller's loop logs this format as
        /// failed and carries on.
        /// </summary>
        private static void ExtractImagesToFormat(Document pdf, string imageFolder, string fileName, string extension, ImageFormat imageFormat, string format, LogGenerator logger, ToolVersion m_ToolVersion)
        {
            try
            {
                // The counter spans all pages, so numbering carries on across pages: two images on
                // page 1 and one on page 2 give _1, _2 and _3.
                int imageCounter = 1;

                // A null document throws ArgumentNullException, which leaves through the rethrow
                // at the end of this method and is logged by Convert as a failure of this format.
                if (pdf == null)
                    throw new ArgumentNullException(nameof(pdf));

                int pagesToProcess;
                // Only IndividualTool reads every page. Any other version reads at most page 1,
                // and a document with zero pages gives 0, so the loop does not run and the count
                // stays 0.
                if (m_ToolVersion == ToolVersion.IndividualTool)
                {
                    pagesToProcess = pdf.Pages.Count;
                }
                else
                {
                    // Evaluation: process only page 1
                    pagesToProcess = Math.Min(1, pdf.Pages.Count);
                }
                // Aspose.Pdf page indexes start at 1, so the loop runs from 1 to pagesToProcess
                // inclusive.
                for (int pageNumber = 1; pageNumber <= pagesToProcess; pageNumber++)
                {
                    ImagePlacementAbsorber absorber = null;

                    try
                    {
                        absorber = new ImagePlacementAbsorber();
                        // Accept walks the page and fills the absorber with one ImagePlacement for
                        // each place an image is drawn, so an image drawn twice is saved twice.
                        pdf.Pages[pageNumber].Accept(absorber);

                        foreach (ImagePlacement img in absorber.ImagePlacements)
                        {
                            // A null entry is skipped without using up a number.
                            if (img == null)
                                continue;

                            try
                            {
                                // The folder was just chosen as a new name, so this file name is
                                // normally free. If a file with that name does exist,
                                // GetUniqueOutputPath adds " (n)" instead of overwriting it.
                                string outputPath =
                                    GetUniqueOutputPath(
                                        imageFolder,
                                        fileName + "_" + imageCounter.ToString(),
                                        extension);

                                // FileShare.None keeps other writers out while the file is
                                // written, and the 64 KB buffer batches the encoder's writes. The
                                // using block closes the stream even when Save throws.
                                using (FileStream fs = new FileStream(
                                    outputPath,
                                    FileMode.Create,
                                    FileAccess.Write,
                                    FileShare.None,
                                    65536,
                                    FileOptions.SequentialScan))
                                {
                                    img.Save(fs,
                                        imageFormat);
                                }

                                imageCounter++;
                            }
                            catch (Exception ex)
                            {
                                string msg =
                                    $"Failed to save image {imageCounter} as {format}: {ex.Message}";
                                
                                ConversionAuditService auditService = new ConversionAuditService();
                                auditService.AddEntry(fileName, fileName, imageFolder, $"Images -> {extension}", false, msg);

                                WriteLog(
                                            logger,
                                            msg);

                                // The counter advances even when a save fails, so each placement
                                // keeps its own number and the next image never reuses the failed
                                // one's name. As a result, the completion count below includes
                                // failed saves.
                                imageCounter++;

                                continue;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while reading the page or running the absorber is audited and
                        // logged, and the loop goes on to the next page. Numbers already used on
                        // this page stay used.
                        string msg =
                            $"Failed to process page {pageNumber}: {ex.Message}";

                        ConversionAuditService auditService = new ConversionAuditService();
                        auditService.AddEntry(fileName, fileName, imageFolder, $"Images -> {extension}", false, msg);
                        WriteLog(
                                    logger,
                                    msg);

                        continue;
                    }
                    finally
                    {
                        absorber = null;
                    }
                }

                // The counter starts at 1 and rises once per placement handled, so after _1
                // through _3 it is 4 and this gives 3.
                int savedCount = imageCounter - 1;

                string completeMsg =
                    $"Format '{format}' completed. " +
                    $"Images: {savedCount}. " +
                    $"Output: {imageFolder}";

                Console.WriteLine(completeMsg);
                WriteLog(logger, completeMsg);
            }
            catch (Exception) { throw; }
        }

        private static Document LoadDocument(string pdfPath, string password)
        {
            try
            {
                // A blank or whitespace password opens the file with the one-argument constructor;
                // otherwise the password is passed to open an encrypted file.
                if (string.IsNullOrWhiteSpace(password))
                {
                    return new Document(pdfPath);
                }

                return new Document(pdfPath, password);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error loading PDF: " + ex.Message);
                throw;
            }
        }

        private static string NormalizeFormat(string format)
        {
            try
            {
                // Convert already skips blank formats before calling this, so this throw only
                // matters for other callers.
                if (string.IsNullOrWhiteSpace(format))
                    throw new ArgumentException("Image format is empty.");

                return format.Trim().TrimStart('.').ToLowerInvariant();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error normalizing image format: " + ex.Message);
                throw;
            }
        }

        private static ImageFormat GetImageFormat(string format)
        {
            try
            {
                // Only these names are accepted. "jpg" and "jpeg" share the Jpeg encoder, and "tif"
                // and "tiff" the Tiff encoder.
                switch (format)
                {
                    case "png":
                        return ImageFormat.Png;

                    case "jpg":
                    case "jpeg":
                        return ImageFormat.Jpeg;

                    case "bmp":
                        return ImageFormat.Bmp;

                    case "gif":
                        return ImageFormat.Gif;

                    case "tif":
                    case "tiff":
                        return ImageFormat.Tiff;

                    default:
                        throw new NotSupportedException(
                            "Image format '" + format + "' is not supported.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting image format: " + ex.Message);
                throw;
            }
        }

        private static string GetImageExtension(string format)
        {
            try
            {
                // This switch must accept the same names as GetImageFormat; a name added to only
                // one of the two switches fails for that format in Convert.
                switch (format)
                {
                    case "png":
                        return ".png";

                    case "jpg":
                        return ".jpg";

                    case "jpeg":
                        return ".jpeg";

                    case "bmp":
                        return ".bmp";

                    case "gif":
                        return ".gif";

                    case "tif":
                        return ".tif";

                    case "tiff":
                        return ".tiff";

                    default:
                        throw new NotSupportedException(
                            "Image format '" + format + "' is not supported.");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error getting image extension: " + ex.Message);
                throw;
            }
        }

        private static string GetUniqueOutputFolder(string outputFolder)
        {
            try
            {
                // Returns the first free name among Images, Images(1), Images(2) and so on,
                // without creating it; Convert creates it right after. Only directories are
                // checked, and unlike the file names from GetUniqueOutputPath there is no space
                // before the parenthesis.
                string candidate = Path.Combine(outputFolder, "Images");

                if (!Directory.Exists(candidate))
                {
                    return candidate;
                }

                int index = 1;

                while (true)
                {
                    candidate =
                        Path.Combine(outputFolder, "Images(" + index + ")");

                    if (!Directory.Exists(candidate))
                    {
                        return candidate;
                    }

                    index++;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error creating unique output folder: " + ex.Message);
                throw;
            }
        }

        private static string GetUniqueOutputPath(string outputFolder, string fileName, string extension)
        {
            try
            {
                // Tries report_1.png first, then report_1 (1).png, report_1 (2).png and so on
                // until File.Exists returns false.
                string candidatePath =
                    Path.Combine(outputFolder, fileName + extension);

                if (!File.Exists(candidatePath))
                {
                    return candidatePath;
                }

                int index = 1;

                while (true)
                {
                    candidatePath =
                        Path.Combine(
                            outputFolder,
                            fileName + " (" + index.ToString() + ")" + extension);

                    if (!File.Exists(candidatePath))
                    {
                        return candidatePath;
                    }

                    index++;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error creating unique output file: " + ex.Message);
                throw;
            }
        }

        private static void WriteLog(
        LogGenerator logger,
        string message)
        {
            // With a null logger, output goes to the console only. Any exception from logging is
            // printed and swallowed, so logging can never stop an extraction.
            try
            {
                if (logger != null)
                {
                    logger.WriteLog(
                        message,
                        586,
                        "WriteLog");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Logging error: " + ex.Message);
            }
        }
    }
}
