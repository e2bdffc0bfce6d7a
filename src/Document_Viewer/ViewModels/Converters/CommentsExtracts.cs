/*
 * Extracts the text of PDF annotations (their Contents) and saves it as txt, docx, doc or pdf.
 * ExtractComments checks its inputs, opens the PDF (with the password when one is given) and
 * gathers one "Page N: text" line per non-blank annotation. It reads every page for the Pro tool
 * version and only page 1 otherwise. It then passes the text, or a fixed "no comments" message, to
 * SaveOutput, which picks a writer by extension. Every catch adds a ConversionAuditService entry
 * and rethrows, so a single failure inside a writer produces one entry at each level it passes
 * through.
 */
using Aspose.Pdf;
using Aspose.Pdf.Annotations;
using Aspose.Pdf.Text;
using Aspose.Words;
using Document_Viewer.Common;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Document = Aspose.Pdf.Document;
using SaveFormat = Aspose.Pdf.SaveFormat;

namespace Document_Viewer.ViewModels.Converters;

public class CommentsExtracts
{
	public static string ExtractComments(string filePath, string outputPath, string ext, LogGenerator logger, string password, LicenseApi.ToolVersion m_ToolVersion)
	{
		// Declared outside the try so the finally block can dispose it even when opening or
		// reading the PDF throws.
		Document document = null;
		try
		{
			ConversionAuditService auditService = new ConversionAuditService();

			if (string.IsNullOrWhiteSpace(filePath))
				throw new ArgumentException("PDF file path is required.", nameof(filePath));

			if (!File.Exists(filePath))
				throw new FileNotFoundException("PDF file not found.", filePath);

			if (string.IsNullOrWhiteSpace(outputPath))
				throw new ArgumentException("Output path is required.", nameof(outputPath));

			// Normalizes the extension so " .DOCX " becomes "docx", and a null becomes "" and is
			// rejected by the check below.
			ext = (ext ?? string.Empty).Trim().TrimStart('.').ToLowerInvariant();

			if (ext != "txt" && ext != "docx" && ext != "doc" && ext != "pdf")
				throw new NotSupportedException("Unsupported comments output format: " + ext);

			// For a bare file name such as "out.txt", GetDirectoryName returns an empty string, so
			// no folder is created and the file goes to the current directory.
			string directory = Path.GetDirectoryName(outputPath);
			if (!string.IsNullOrWhiteSpace(directory))
				Directory.CreateDirectory(directory);

			if (string.IsNullOrWhiteSpace(password))
				document = new Document(filePath);
			else
				document = new Document(filePath, password);

			// For a non-Pro version only page 1 is read, whatever the page count.
			int pageCount;
			if (m_ToolVersion == LicenseApi.ToolVersion.Pro)
				pageCount = document.Pages.Count;
			else
				pageCount = 1;

			StringBuilder commentsBuilder = new StringBuilder();
			int commentCount = 0;

			for (int pageIndex = 1; pageIndex <= pageCount; pageIndex++)
			{
				Page page = document.Pages[pageIndex];

				try
				{
					foreach (Annotation annotation in page.Annotations)
					{
						try
						{
							// Annotations with blank Contents are neither written nor counted, so
							// a PDF with only such annotations takes the "no comments" path.
							if (!string.IsNullOrWhiteSpace(annotation.Contents))
							{
								// Produces lines such as "Page 3: Check this figure", using the
								// page's own Number.
								commentsBuilder.Append("Page ");
								commentsBuilder.Append(page.Number);
								commentsBuilder.Append(": ");
								commentsBuilder.AppendLine(annotation.Contents);
								commentCount++;
							}
						}
						catch (Exception ex)
						{
							// A failure on one annotation is audited and swallowed, and the loop
							// moves on to the next annotation.
							auditService.AddEntry(Path.GetFileName(filePath), filePath, outputPath, "Comments -> " + ext, false, ex.ToString());
						}
					}
				}
				catch (Exception ex)
				{

					// A failure while enumerating a page's annotations stops the extraction; the
					// outer catch audits it a second time.
					auditService.AddEntry(Path.GetFileName(filePath), filePath, outputPath, "Comments -> " + ext, false, ex.ToString());
					throw;
				}
			
			}

			// When there are no comments, the placeholder message is still written in the
			// requested format, so the caller always gets a file at outputPath.
			if (commentCount == 0)
			{
				SaveOutput(filePath,"No comments found in the PDF.", outputPath, ext, m_ToolVersion , logger);

				// The writers can return without throwing, so this existence check is the final
				// proof that a file was written.
				if (!File.Exists(outputPath))
					throw new IOException("Comments extraction completed but output file was not created: " + outputPath);

				Console.WriteLine("No comments found. Output created: " + outputPath);

				return outputPath;
			}

			string finalText = commentsBuilder.ToString();

			SaveOutput(filePath,finalText, outputPath, ext, m_ToolVersion, logger);

			if (!File.Exists(outputPath))
				throw new IOException("Comments extraction completed but output file was not created: " + outputPath);

			Console.WriteLine(
				$"Extracted {commentCount} comment(s) " +
				$"and saved to: {outputPath}");



			return outputPath;
		}
		catch (Exception ex)
		{
			// A fresh audit service is created because the one declared in the try block is out of
			// scope here.
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filePath), filePath, outputPath, "Comments -> " + ext, false, ex.ToString());
			throw;
		}
		finally
		{
			document?.Dispose();
			document = null;

			// Collects, waits for finalizers, then collects again so that objects freed by those
			// finalizers are also reclaimed.
			GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true, true);
			GC.WaitForPendingFinalizers();
			GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true, true);
		}
	}

	/// <summary>
	/// Dispatches on the extension that ExtractComments has already normalized, so only lower-case
	/// values without a dot match.
	/// </summary>
	private static void SaveOutput(string filePath,string text, string outputPath, string ext, LicenseApi.ToolVersion m_ToolVersion, LogGenerator logger)
	{
		try
		{
			switch (ext)
			{
				case "txt":
					SaveAsTxt(filePath,ext, text, outputPath); 
					break;
				case "docx":
					SaveAsDocx(text, outputPath,logger,m_ToolVersion , filePath, ext);
					break;
				case "doc":
					SaveAsDoc(text, outputPath, logger, m_ToolVersion, filePath, ext);
					break;
				case "pdf":
					SaveAsPdf(text, outputPath, logger, m_ToolVersion, filePath, ext);
					break;
				default:
					throw new NotSupportedException("Unsupported output format: " + ext);
			}
		}
		catch (Exception ex)
		{
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filePath), filePath, outputPath, "Comments -> " + ext, false, ex.ToString());
			throw;
		}
	}

	private static void SaveAsTxt(string filePath,string ext, string text, string outputPath)
	{
		try
		{
			// Encoding.UTF8 writes a byte-order mark, unlike the hyperlink text writer, which uses
			// UTF8Encoding(false).
			File.WriteAllText(outputPath, text, Encoding.UTF8);
		}
		catch (Exception ex)
		{
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filePath), filePath, outputPath, "Comments -> " + ext, false, ex.ToString());
			throw;
		}
	}

	private static void SaveAsDocx(string text, string outputPath, LogGenerator logger, LicenseApi.ToolVersion m_ToolVersion, string filePath, string ext)
	{
		Aspose.Words.Document document = null;
		try
		{
			document = new Aspose.Words.Document();
			DocumentBuilder builder = new DocumentBuilder(document);
			// The whole comment text goes into the document through a single Writeln call.
			builder.Writeln(text);

			// The watermark is added before Save so it is part of the written file.
			WaterMarks.AddWordWatermark(document, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger, m_ToolVersion);
			document.Save(outputPath, Aspose.Words.SaveFormat.Docx);
		}
		catch (Exception ex)
		{
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filePath), filePath, outputPath, "Comments -> " + ext, false, ex.ToString());
			throw;
		}
		finally
		{
			document = null;
			GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true, true);
		}
	}

	private static void SaveAsDoc(string text, string outputPath, LogGenerator logger, LicenseApi.ToolVersion m_ToolVersion, string filePath, string ext)
	{
		Aspose.Words.Document document = null;
		try
		{
			document = new Aspose.Words.Document();
			DocumentBuilder builder = new DocumentBuilder(document);
			builder.Writeln(text);

			WaterMarks.AddWordWatermark(document, ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger, m_ToolVersion);
			document.Save(outputPath, Aspose.Words.SaveFormat.Doc);
		}
		catch (Exception ex)
		{
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filePath), filePath, outputPath, "Comments -> " + ext, false, ex.ToString());
			throw;
		}
		finally
		{
			document = null;
			GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true, true);
		}
	}

	private static void SaveAsPdf(string text, string outputPath, LogGenerator logger, LicenseApi.ToolVersion m_ToolVersion, string filePath, string ext)
	{
		Document document = null;
		try
		{
			document = new Document();
			Page page = document.Pages.Add();
			// The whole text is placed as one fragment on one newly added page.
			TextFragment textFragment = new TextFragment(text);
			page.Paragraphs.Add(textFragment);

			WaterMarks.AddPdfWatermark(document,m_ToolVersion,ApplicationConfig.GetObject.GetToolObject().GetToolName(), logger);
			document.Save(outputPath, SaveFormat.Pdf);
		}
		catch (Exception ex)
		{
			ConversionAuditService auditService = new ConversionAuditService();
			auditService.AddEntry(Path.GetFileName(filePath), filePath, outputPath, "Comments -> " + ext, false, ex.ToString());
			throw;
		}
		finally
		{
			document = null;
			GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced, true, true);
		}
	}
}
