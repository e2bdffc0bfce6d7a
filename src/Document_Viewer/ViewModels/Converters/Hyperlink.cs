/*
 * Pulls the URIs from link annotations in a PDF and writes them as plain lines, clickable Word
 * hyperlinks or clickable PDF text. ExtractHyperlinks checks its inputs and opens the PDF. It
 * first calls CountHyperlinks to choose between the placeholder writers, which write a fixed
 * message, and the link writers. Each link writer walks the pages and annotations again and
 * filters them through GetUrl, which yields a URI only for GoToURIAction links. The Pro version
 * reads every page and other versions only the first. Failures are logged and audited in the
 * helper and again in ExtractHyperlinks before being rethrown. The finally block disposes the
 * source PDF.
 */
using System;
using System.Text;
using System.IO;
using Aspose.Words;
using Aspose.Pdf;
using Document_Viewer.Common;
using Aspose.Pdf.Annotations;
using Aspose.Pdf.Text;
using Document = Aspose.Pdf.Document;
using SaveFormat = Aspose.Pdf.SaveFormat;
namespace Document_Viewer.ViewModels.Converters;

/// <summary>
/// Extracts URI link targets from a PDF's link annotations and saves them as txt, doc, docx or pdf.
/// Like the comment extractor, the save helpers log and audit a failure and rethrow it to the
/// caller.
/// </summary>
public class Hyperlink
{
	public static string ExtractHyperlinks(string filePath, string outputPath, string ext, LogGenerator logger, string password,LicenseApi.ToolVersion m_ToolVersion)
	{
		// Declared outside the try so the finally block can dispose the source PDF whatever
		// happens.
		Document pdfDoc = null;
		try
		{
			if (string.IsNullOrWhiteSpace(filePath))
				throw new ArgumentException("PDF file path is required.", nameof(filePath));

			if (!File.Exists(filePath))
				throw new FileNotFoundException("PDF file not found.", filePath);

			if (string.IsNullOrWhiteSpace(outputPath))
				throw new ArgumentException("Output path is required.", nameof(outputPath));

			ext = (ext ?? string.Empty).Trim().TrimStart('.').ToLowerInvariant();

			if (ext != "txt" && ext != "doc" && ext != "docx" && ext != "pdf")
			{
				// This message is logged here, then logged and audited again by the catch at the
				// end of the method.
				logger.WriteLog("Unsupported hyperlink output format: " + ext, 69, "ExtractHyperlinks");
				throw new NotSupportedException("Unsupported hyperlink output format: " + ext);
			}
			// An empty directory, as for a bare file name, skips folder creation and writes to the
			// current directory.
			string directory = Path.GetDirectoryName(outputPath);

			if (!string.IsNullOrWhiteSpace(directory))
				Directory.CreateDirectory(directory);

			// A blank or null password opens the file without one.
			if (string.IsNullOrWhiteSpace(password))
				pdfDoc = new Document(filePath);
			else
				pdfDoc = new Document(filePath, password);

			// A count of zero selects the placeholder writers below. A counting failure is rethrown.
			int linkCount = CountHyperlinks(pdfDoc, logger, m_ToolVersion,filePath, ext, outputPath);

			// There is no default case because ext has already been limited to the four formats.
			if (linkCount == 0)
			{
				switch (ext)
				{
					case "txt":
						SaveNoLinksAsTxt("No hyperlinks found in the PDF.", outputPath,logger, filePath, ext);
						break;
					case "doc":
						SaveNoLinksAsDoc("No hyperlinks found in the PDF.", outputPath,logger,m_ToolVersion ,filePath, ext);
						break;
					case "docx":
						SaveNoLinksAsDocx("No hyperlinks found in the PDF.", outputPath,logger, m_ToolVersion, filePath, ext);
						break;
					case "pdf":
						SaveNoLinksAsPdf("No hyperlinks found in the PDF.", outputPath,logger, m_ToolVersion, filePath, ext);
						break;
				}
			}
			else
			{
				// The link writers get the open document and re-read its annotations themselves;
				// they do not use the count.
				switch (ext)
				{
					case "txt":
						SaveAsTxt(pdfDoc, outputPath,logger, m_ToolVersion, filePath, ext);
						break;
					case "doc":
						SaveAsDoc(pdfDoc, outputPath,logger,m_ToolVersion, filePath, ext);
						break;
					case "docx":
						SaveAsDocx(pdfDoc, outputPath,logger,m_ToolVersion, filePath, ext);
						break;
					case "pdf":
						SaveAsPdf(pdfDoc, outputPath,logger, m_ToolVersion, filePath, ext);
						break;
				}
			}      

			// The existence check confirms that the chosen writer actually produced the file.
			if (!File.Exists(outputPath))
			{
				logger.WriteLog("Hyperlink extraction completed but  output file was not created: ", 222, "ExtractHyperlinks");
				throw new IOException("Hyperlink extraction completed but output file was not created: " + outputPath);
			}
			return outputPath;
		}
		catch (Exception ex)
		{
			// The log records only the message, while the audit entry stores the full exception
			// text with its stack trace.
			logger.WriteLog("Error extracting hyperlinks: " + ex.Message, 237, "ExtractHyperlinks");
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filePath), filePath, outputPath, "Hyperlinks -> " + ext, false, ex.ToString());
			throw;
		}
		finally
		{
			pdfDoc?.Dispose();
			pdfDoc = null;
			// Optimized mode, non-blocking and non-compacting, lets the runtime decide whether to
			// collect at all. It is a lighter request than the forced collection in the comment
			// extractor.
			GC.Collect(GC.MaxGeneration, GCCollectionMode.Optimized, false, false);
			GC.WaitForPendingFinalizers();
		}
	}

	/// <summary>
	/// Counts links with a non-blank URI. Returns 0 when pdfDoc is null; any exception is logged,
	/// audited and rethrown.
	/// </summary>
	private static int CountHyperlinks(Document pdfDoc,LogGenerator logger,LicenseApi.ToolVersion toolversion,string filePath,string ext,string outputPath)
	{
		try
		{
			if (pdfDoc == null)
				return 0;

			int linkCount = 0;
			int pageCount;
			if (toolversion == LicenseApi.ToolVersion.Pro)
				pageCount = pdfDoc.Pages.Count;
			else
				pageCount = 1;

			// Only the pages the writers output are counted, so a non-Pro count ignores links
			// beyond page 1.
			for (int pageIndex = 1; pageIndex <= Math.Min(pageCount, pdfDoc.Pages.Count); pageIndex++)
			{
				// Because of Math.Min in the loop bound, an empty document gives a count of 0 even
				// for non-Pro, where pageCount is 1.
				Page page = pdfDoc.Pages[pageIndex];
				foreach (Annotation annotation in page.Annotations)
				{
					// Only LinkAnnotation instances are considered; every other annotation type is
					// ignored.
					if (annotation is LinkAnnotation link)
					{
						string url = GetUrl(link);

						// Links whose action is not a URI come back from GetUrl as empty and are
						// not counted. This matches the writers' filter, so a count above zero
						// means at least one link is written.
						if (!string.IsNullOrWhiteSpace(url))
							linkCount++;
					}
				}
			}

			return linkCount;
		}
		catch (Exception ex)
		{
			logger.WriteLog("Error counting hyperlinks: " + ex.Message, 311,"CountHyperlinks");
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filePath), filePath, outputPath, "Hyperlinks -> " + ext, false, ex.ToString());
			throw;
		}
	}

	private static void SaveAsTxt(Document pdfDoc, string outputPath,LogGenerator logger,LicenseApi.ToolVersion toolversion, string filePath, string ext)
	{
		try
		{
			// For non-Pro, Math.Min(1, Count) gives 1 for a 5-page file and 0 for an empty one, so
			// the loop never indexes a missing page.
			int pageCount ;
			if(toolversion == LicenseApi.ToolVersion.Pro)
				pageCount = pdfDoc.Pages.Count;
			else
				pageCount = Math.Min(1, pdfDoc.Pages.Count);
			// Passing false overwrites any existing file, and UTF8Encoding(false) leaves out the
			// byte-order mark. URLs are written one per line in page order, then annotation order,
			// and duplicates are kept.
			using (StreamWriter writer = new StreamWriter(outputPath, false, new UTF8Encoding(false)))
			{
				for (int pageIndex = 1; pageIndex <= pageCount; pageIndex++)
				{
					Page page = pdfDoc.Pages[pageIndex];

					foreach (Annotation annotation in page.Annotations)
					{
						if (annotation is LinkAnnotation link)
						{
							string url = GetUrl(link);

							if (!string.IsNullOrWhiteSpace(url))
							{
								writer.WriteLine(url);
							}
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			logger.WriteLog(ex.ToString(),362, "SaveAsTxt");
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filePath), filePath, outputPath, "Hyperlinks -> " + ext, false, ex.ToString());
			throw;
		}
	}

	private static void SaveAsDocx(Document pdfDoc, string outputPath,LogGenerator logger,LicenseApi.ToolVersion toolversion, string filePath, string ext)
	{
		// The document and pageCount are set up outside the try, so an exception there skips this
		// method's log and audit and is handled only by ExtractHyperlinks.
		Aspose.Words.Document document = new Aspose.Words.Document();
		int pageCount ;
		if (toolversion == LicenseApi.ToolVersion.Pro)
			pageCount = pdfDoc.Pages.Count;
		else
			pageCount = Math.Min(1, pdfDoc.Pages.Count);
		try
		{
			DocumentBuilder builder = new DocumentBuilder(document);
			for (int pageIndex = 1; pageIndex <= pageCount; pageIndex++)
			{
				Page page = pdfDoc.Pages[pageIndex];

				foreach (Annotation annotation in page.Annotations)
				{

					if (annotation is LinkAnnotation link)
					{
						string url = GetUrl(link);

						if (!string.IsNullOrWhiteSpace(url))
						{
							// The URL is both the visible text and the target, and the Writeln
							// that follows puts each link in its own paragraph.
							builder.InsertHyperlink(url, url, true);
							builder.Writeln();
						}
					}
				}
			}
			// The watermark is added after all the links and before Save, so it is in the saved
			// file.
			WaterMarks.AddWordWatermark(document, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger, toolversion);
			document.Save(outputPath, Aspose.Words.SaveFormat.Docx);
		}
		catch (Exception ex)
		{
			logger.WriteLog(ex.ToString(), 437,"SaveAsDocx");
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filePath), filePath, outputPath, "Hyperlinks -> " + ext, false, ex.ToString());
			throw;
		}
		finally
		{
			document = null;
		}
	}

	private static void SaveAsDoc(Document pdfDoc, string outputPath,LogGenerator logger,LicenseApi.ToolVersion toolversion, string filePath, string ext)
	{
		// This is the same as SaveAsDocx except that the result is saved in the legacy Doc format.
		Aspose.Words.Document document = new Aspose.Words.Document();
		int pageCount ;
		if (toolversion == LicenseApi.ToolVersion.Pro)
			pageCount = pdfDoc.Pages.Count;
		else
			pageCount = Math.Min(1, pdfDoc.Pages.Count);
		try
		{
			DocumentBuilder builder = new DocumentBuilder(document);

			for (int pageIndex = 1; pageIndex <= pageCount; pageIndex++)
			{
				Page page = pdfDoc.Pages[pageIndex];


				foreach (Annotation annotation in page.Annotations)
				{
		
					if (annotation is LinkAnnotation link)
					{
						string url = GetUrl(link);

						if (!string.IsNullOrWhiteSpace(url))
						{
							builder.InsertHyperlink(url, url, true);
							builder.Writeln();
						}


					}
				}
			}
			WaterMarks.AddWordWatermark(document, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger, toolversion);
			document.Save(outputPath, Aspose.Words.SaveFormat.Doc);
		}
		catch (Exception ex)
		{
			logger.WriteLog(ex.ToString(), 508, "SaveAsDoc");
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filePath), filePath, outputPath, "Hyperlinks -> " + ext, false, ex.ToString());
			throw;
		}
		finally
		{
			document = null;
		}
	}

	private static void SaveAsPdf(Document pdfDoc, string outputPath,LogGenerator logger,LicenseApi.ToolVersion toolversion, string filePath, string ext)
	{
		Document outputDoc = null;
		try
		{
			outputDoc = new Document();

			Page outputPage = outputDoc.Pages.Add();

			// Each URL is drawn at x=50, starting at y=800 and moving down 30 units per link. That
			// gives 26 links per page, at y=800 down to y=50, before a new page is started.
			float y = 800;

			int pageCount ;
			if (toolversion == LicenseApi.ToolVersion.Pro)
				pageCount = pdfDoc.Pages.Count;
			else
				pageCount = Math.Min(1, pdfDoc.Pages.Count);
			for (int pageIndex = 1; pageIndex <= pageCount; pageIndex++)
			{
				Page page = pdfDoc.Pages[pageIndex];

			
				foreach (Annotation annotation in page.Annotations)
				{
					if (annotation is LinkAnnotation link)
					{
						string url = GetUrl(link);
						if (string.IsNullOrWhiteSpace(url))
							continue;

						TextFragment textFragment = new TextFragment(url);
						textFragment.Position = new Aspose.Pdf.Text.Position(50, y);

						outputPage.Paragraphs.Add(textFragment);

						// The link rectangle spans from 5 below to 15 above the text baseline and
						// from x=50 to x=550, so clicking the printed URL opens it.
						LinkAnnotation outputLink = new LinkAnnotation(
							outputPage,
							new Aspose.Pdf.Rectangle(50, y - 5, 550, y + 15));

						outputLink.Action = new GoToURIAction(url);

						outputPage.Annotations.Add(outputLink);

						y -= 30;

						if (y < 50)
						{
							// A new page restarts at the top, and later fragments and link
							// rectangles are placed on it.
							outputPage = outputDoc.Pages.Add();
							y = 800f;
						}
					}
				}
			}
			WaterMarks.AddPdfWatermark(outputDoc, toolversion, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger);
			outputDoc.Save(outputPath, SaveFormat.Pdf);
		}
		catch (Exception ex)
		{
			logger.WriteLog(ex.ToString(), 630, "SaveAsPdf");
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filePath), filePath, outputPath, "Hyperlinks -> " + ext, false, ex.ToString());
			throw;
		}
		finally
		{
			// Only the output document is disposed here; the source pdfDoc belongs to
			// ExtractHyperlinks, which disposes it.
			outputDoc?.Dispose();
			outputDoc = null;
		}
	}

	/// <summary>
	/// Unlike the other placeholder writers, a failure here is logged and rethrown but left to the
	/// caller to audit.
	/// </summary>
	private static void SaveNoLinksAsTxt(string text, string outputPath, LogGenerator logger,string filepath,string ext)
	{
		try
		{
			// The message is written with UTF8Encoding(false), so there is no byte-order mark, as
			// in the link text writer.
			File.WriteAllText(outputPath, text, new UTF8Encoding(false));
		}
		catch(Exception ex)
		{
			logger.WriteLog(ex.ToString(), 668, "SaveNoLinksAsTxt");
			throw;
		}	
	}

	private static void SaveNoLinksAsDocx(string text, string outputPath, LogGenerator logger,LicenseApi.ToolVersion toolversion, string filepath, string ext)
	{
		// The placeholder Word writers put the message in a single paragraph and add the
		// watermark, in the same way as the link writers.
		Aspose.Words.Document document = new Aspose.Words.Document();
		try
		{
			DocumentBuilder builder = new DocumentBuilder(document);
			builder.Writeln(text);
			WaterMarks.AddWordWatermark(document, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger, toolversion);
			document.Save(outputPath, Aspose.Words.SaveFormat.Docx);
		}
		catch (Exception ex)
		{
			logger.WriteLog(ex.ToString(), 702, "SaveNoLinksAsDocx");
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filepath), filepath, outputPath, "Hyperlinks -> " + ext, false, ex.ToString());
			throw;
		}
		finally
		{
			document = null;
		}
	}

	private static void SaveNoLinksAsDoc(string text, string outputPath, LogGenerator logger,LicenseApi.ToolVersion toolversion, string filepath, string ext)
	{
		Aspose.Words.Document document = new Aspose.Words.Document();
		try
		{
			DocumentBuilder builder = new DocumentBuilder(document);
			builder.Writeln(text);
			WaterMarks.AddWordWatermark(document, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger, toolversion);
			document.Save(outputPath, Aspose.Words.SaveFormat.Doc);
		}
		catch (Exception ex)
		{
			logger.WriteLog(ex.ToString(), 747, "SaveNoLinksAsDoc");
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filepath), filepath, outputPath, "Hyperlinks -> " + ext, false, ex.ToString());
			throw;
		}
		finally
		{
			document = null;
		}
	}

	private static void SaveNoLinksAsPdf(string text, string outputPath, LogGenerator logger, LicenseApi.ToolVersion m_ToolVersion, string filepath, string ext)
	{
		Document document = null;
		try
		{
			document = new Document();
			Page page = document.Pages.Add();
			TextFragment textFragment = new TextFragment(text);
			// The message is placed at a fixed position near the top-left of the single page.
			textFragment.Position = new Aspose.Pdf.Text.Position(50, 750);
			page.Paragraphs.Add(textFragment);
			WaterMarks.AddPdfWatermark(document, m_ToolVersion, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger);
			document.Save(outputPath, SaveFormat.Pdf);
		}
		catch (Exception ex)
		{
			logger.WriteLog(ex.ToString(), 801, "SaveNoLinksAsPdf");
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filepath), filepath, outputPath, "Hyperlinks -> " + ext, false, ex.ToString());
			throw;
		}
		finally
		{
			document?.Dispose();
			document = null;
		}
	}

	/// <summary>
	/// Returns the URI only when the link's action is a GoToURIAction, and an empty string
	/// otherwise, including for a null link. Callers test the result with IsNullOrWhiteSpace, which
	/// also covers a null URI.
	/// </summary>
	private static string GetUrl(LinkAnnotation link)
	{
		if (link == null)
			return string.Empty;
		if (link.Action is Aspose.Pdf.Annotations.GoToURIAction goToUri)
		{
			return goToUri.URI;
		}
		return string.Empty;
	}

}
