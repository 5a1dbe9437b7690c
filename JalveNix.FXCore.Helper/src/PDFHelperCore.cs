/*
 * Writes a base64-encoded file to disk, and extracts the words of a PDF with PdfPig as one flat
 * list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig;

namespace JalveNix.FXCore.Helper
{
    public static class PDFHelperCore
    {
        public static void SavePDFBase64(string fileBase64, string fileName, string fullPathfolder)
        {
            // Invalid base64 throws FormatException before anything is written.
            byte[] bytes = Convert.FromBase64String(fileBase64);
            // Folder and name are joined directly, so fullPathfolder must end with a directory
            // separator.
            File.WriteAllBytes($"{fullPathfolder}{fileName}", bytes);
        }

        public static List<string> ExtractTextFromPDF(string path)
        {
            List<string> words = new List<string>();

            using (FileStream f = File.OpenRead(path))
            {
                using (PdfDocument document = PdfDocument.Open(f))
                {
                    // Every page is read, in page order.
                    foreach (Word word in document.GetPages().SelectMany(page => page.GetWords()))
                    {
                        words.Add(word.Text);
                    }
                }
            }
            return words;
        }
    }
}
