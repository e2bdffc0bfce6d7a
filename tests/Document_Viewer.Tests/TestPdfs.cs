/*
 * Builds the input PDFs for the converter tests. Build and WithText go through PdfPig's document
 * builder. WithComments, WithAnnotations and Encrypted write the object dictionaries by hand and
 * pass them to Write, which numbers the objects from 1 in list order and appends the xref table
 * and trailer. Hand-built objects therefore refer to each other by list index plus one. Encrypted
 * derives the keys itself with MD5 and the local RC4 routine, and Image returns small encoded
 * pictures.
 */
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

// The converters share the Logs folder and its audit file, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Document_Viewer.Tests
{
    /// <summary>Small PDFs made for the tests.</summary>
    internal static class TestPdfs
    {
        public static string NewFolder()
        {
            // A new GUID per call keeps tests apart even though the folders are never deleted.
            string folder = Path.Combine(Path.GetTempPath(), "DocumentViewerTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string Build(string path, int pages, Action<PdfPageBuilder, PdfDocumentBuilder.AddedFont, int> draw,
            Action<PdfDocumentBuilder.DocumentInformationBuilder> info = null)
        {
            using var builder = new PdfDocumentBuilder();
            // The font is added before any page so every draw callback can use it; info runs
            // before the pages as well.
            PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
            info?.Invoke(builder.DocumentInformation);
            // Pages are numbered from 1, and draw receives that number, which WithText turns back
            // into an array index.
            for (int number = 1; number <= pages; number++)
                draw(builder.AddPage(PageSize.A4), font, number);
            File.WriteAllBytes(path, builder.Build());
            return path;
        }

        /// <summary>One page per text, drawn near the top.</summary>
        public static string WithText(string path, params string[] pageTexts) =>
            Build(path, pageTexts.Length, (page, font, number) => page.AddText(pageTexts[number - 1], 12, new PdfPoint(72, 720), font));

        public static byte[] Image(bool jpeg)
        {
            // A 6×4 solid-color image, encoded as JPEG or PNG bytes.
            using var image = new Image<Rgb24>(6, 4, new Rgb24(200, 30, 30));
            using var stream = new MemoryStream();
            if (jpeg) image.SaveAsJpeg(stream); else image.SaveAsPng(stream);
            return stream.ToArray();
        }

        /// <summary>Hand-written: one page per comment, each with a text annotation holding it.</summary>
        public static string WithComments(string path, params string[] comments)
        {
            // Object 1 is the catalog. Object 2, the page tree, is left null until all the page
            // numbers are known.
            var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null };
            var kids = new List<string>();
            foreach (string comment in comments)
            {
                // Write numbers objects from 1, so with objects.Count at 2 the first page becomes
                // object 3. Its annotation, referenced as Count+2 before either add, becomes
                // object 4.
                kids.Add($"{objects.Count + 1} 0 R");
                objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Annots [{objects.Count + 2} 0 R] >>");
                // The comment is placed inside a PDF literal string with no escaping, so its text
                // goes into the file byte for byte.
                objects.Add($"<< /Type /Annot /Subtype /Text /Rect [72 700 92 720] /Contents ({comment}) >>");
            }
            objects[1] = $"<< /Type /Pages /Kids [{string.Join(" ", kids)}] /Count {kids.Count} >>";
            return Write(path, objects, "");
        }

        /// <summary>Hand-written: one page holding the given annotation dictionaries.</summary>
        public static string WithAnnotations(string path, params string[] annotations)
        {
            // Objects 1–3 are fixed, so annotation i becomes object i+4; with no annotations the
            // page gets an empty /Annots array.
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                $"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Annots [{string.Join(" ", annotations.Select((a, i) => $"{i + 4} 0 R"))}] >>"
            };
            objects.AddRange(annotations);
            return Write(path, objects, "");
        }

        /// <summary>Hand-written, encrypted with the standard security handler (revision 2, RC4
        /// 40-bit): one page showing the text, opened by the password.</summary>
        public static string Encrypted(string path, string password, string text)
        {
            byte[] pad = Convert.FromHexString("28BF4E5E4E758A4164004E56FFFA01082E2E00B6D0683E802F0CA9FE6453697A");
            // The password's Latin-1 bytes are followed by pad and cut to 32 bytes; a password of
            // 32 bytes or more uses no pad at all.
            byte[] padded = Encoding.Latin1.GetBytes(password).Concat(pad).Take(32).ToArray();
            byte[] id = Enumerable.Repeat((byte)7, 16).ToArray();
            // The owner value is built from the padded user password itself, since no separate
            // owner password is taken.
            byte[] owner = Rc4(MD5.HashData(padded).Take(5).ToArray(), padded);
            // The file key hashes padded, the owner value, /P (-4) as four bytes, and the first
            // ID. The byte order of -4 follows the platform, which is little-endian on common
            // hardware. Only 5 bytes are kept, giving a 40-bit key.
            byte[] key = MD5.HashData(padded.Concat(owner).Concat(BitConverter.GetBytes(-4)).Concat(id).ToArray()).Take(5).ToArray();
            // The per-object key appends object 4, generation 0, as three plus two low-order-first
            // bytes. It keeps 5+5 = 10 bytes of the hash.
            byte[] objectKey = MD5.HashData(key.Concat(new byte[] { 4, 0, 0, 0, 0 }).ToArray()).Take(10).ToArray();
            // Only the content stream (object 4) is encrypted, and with the key derived for that
            // object number.
            byte[] content = Rc4(objectKey, Encoding.Latin1.GetBytes($"BT /F1 12 Tf 72 720 Td ({text}) Tj ET"));

            // The sixth object is the /Encrypt dictionary named in the trailer. /U is pad
            // encrypted with the file key, which a reader compares against to accept the password.
            return Write(path, new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                $"<< /Length {content.Length} >>\nstream\n{Encoding.Latin1.GetString(content)}\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                $"<< /Filter /Standard /V 1 /R 2 /O <{Convert.ToHexString(owner)}> /U <{Convert.ToHexString(Rc4(key, pad))}> /P -4 >>"
            }, $"/Encrypt 6 0 R /ID [<{Convert.ToHexString(id)}> <{Convert.ToHexString(id)}>] ");
        }

        private static byte[] Rc4(byte[] key, byte[] data)
        {
            // Key scheduling: start from the identity permutation and swap in key bytes, cycling
            // through the key.
            byte[] s = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
            }
            var output = new byte[data.Length];
            // RC4 XORs a keystream with the data, so the same routine both encrypts and decrypts.
            for (int k = 0, i = 0, j = 0; k < data.Length; k++)
            {
                i = (i + 1) & 255;
                j = (j + s[i]) & 255;
                (s[i], s[j]) = (s[j], s[i]);
                output[k] = (byte)(data[k] ^ s[(s[i] + s[j]) & 255]);
            }
            return output;
        }

        private static string Write(string path, IReadOnlyList<string> objects, string trailer)
        {
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                // The offset is taken before the object is appended, so it points at the "n 0 obj"
                // line. Counting chars works because the file is written as Latin-1, one byte per
                // char.
                offsets.Add(pdf.Length);
                pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
            }
            int xref = pdf.Length;
            // Entry 0 is the free-list head. Each entry is exactly 20 bytes, a 10-digit offset
            // plus " 00000 n \n".
            pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append($"{offset:D10} 00000 n \n");
            // /Size counts entry 0 too. The caller's trailer text is inserted after /Root and
            // carries its own trailing space.
            pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R {trailer}>>\nstartxref\n{xref}\n%%EOF\n");
            File.WriteAllBytes(path, Encoding.Latin1.GetBytes(pdf.ToString()));
            return path;
        }
    }
}
