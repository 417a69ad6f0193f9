/*
 * Merges PDF files into a copy of one input PDF, converts the result to PDF/A-3b and saves it to
 * OutputPath. Callers set InputPath, Files and OutputPath, then call Convert, which returns false
 * on any failed precondition or failed conversion. The static flag set by Unlock is shared by
 * every instance; while it is 0, Convert draws a rotated "DEMO VERSION" stamp on page 1 through
 * Stamp.StampDocument before converting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using System.IO;

using Vintasoft.Imaging;
using Vintasoft.Imaging.Pdf;
using Vintasoft.Imaging.Pdf.Tree;
using Vintasoft.Imaging.Pdf.Drawing;
using Vintasoft.Imaging.Pdf.Tree.Fonts;
using Vintasoft.Imaging.Pdf.Tree.MarkupAnnotations;
using Vintasoft.Imaging.Pdf.Tree.InteractiveForms;
using Vintasoft.Imaging.Pdf.Tree.Actions;
using Vintasoft.Imaging.Pdf.Processing.PdfA;
using Microsoft.Win32;
using System.Reflection;

namespace ZFMergeConverter
{
    public class Merge
    {
        /// <summary>
        /// Read by Convert: 0 means the demo stamp is drawn, 1 means it is skipped. Only Unlock
        /// changes it.
        /// </summary>
        private static int flag = 0;
        private static string[] debugStrings = new string[] { "9d8f520819dbb9ce" };

        public Merge()
        {
            Log2.Common.LogFileEx.Init("debug_log2");
        }

        /// <summary>
        /// Resets flag to 0 first, so a call with false turns the stamp back on for later
        /// conversions. With true, it takes the text after the last '=' in the calling assembly's
        /// display name (the PublicKeyToken part of that format) and sets flag to 1 only on a
        /// case-insensitive match with a debugStrings entry; any exception leaves flag at 0.
        /// </summary>
        public static void Unlock(bool param)
        {
            flag = 0;
            if (param == true)
            {
                try
                {
                    string ss1 = System.Reflection.Assembly.GetCallingAssembly().GetName().ToString();
                    string ss2 = ss1.Substring(ss1.LastIndexOf('=') + 1).ToLower();
                    foreach (string s in debugStrings)
                    {
                        if (s.ToLower() == ss2)
                        {
                            flag = 1;
                            break;
                        }
                    }
                }
                catch
                {
                    flag = 0;
                }
            }
        }

        public string InputPath { get; set; } = "";
        public string OutputPath { get; set; } = "";
        public string[] Files { get; set; } = null;

        /// <summary>
        /// Every input path is checked before any file work, and any empty, null or missing one
        /// returns false. Pages of each file are appended in array order after the input's pages.
        /// </summary>
        public bool Convert()
        {
            if (InputPath.Length == 0) { return false; }
            if (!File.Exists(InputPath)) { return false; }
            if (Files == null) { return false; }
            if (Files.Length == 0) { return false; }
            foreach (string file in Files)
            {
                if (!File.Exists(file))
                {
                    return false;
                }
            }
            bool result = false;

            // The main file is opened from a temp copy, so the input file itself is never
            // modified. Each call gets a new temp file, so it is never the input itself.
            string tempCopy = Path.GetTempFileName();

            try
            {
                File.Copy(InputPath, tempCopy, true);
                using (PdfDocument file = new PdfDocument(tempCopy))
                {
                    foreach (string fname in Files)
                    {
                        using (PdfDocument doc = new PdfDocument(fname))
                        {
                            file.Pages.AddRange(doc.Pages.ToArray());
                        }
                    }

                    if (Merge.flag == 0)
                    {
                        // Page size comes in points and is turned into millimetres because
                        // StampDocument divides the rectangle by 25.4 to get inches; a 612 x 792
                        // point page gives 215.9 x 279.4 mm. Font size 0 lets StampDocument pick
                        // one from the page size.
                        SizeF pageSize = file.Pages[0].Size;
                        pageSize.Width = pageSize.Width / 72 * 25.4f;
                        pageSize.Height = pageSize.Height / 72 * 25.4f;
                        Stamp.StampDocument(file, 1, "DEMO VERSION", "Arial", 0, new RectangleF(0, 0, pageSize.Width, pageSize.Height), 1, 1, 45, Color.Red, true, true, false, false, false);
                    }

                    PdfA3bConverter converter = new PdfA3bConverter();
                    converter.DocumentCleanup.RemoveDuplicateResources = true;
                    converter.DocumentCleanup.RemoveInvalidBookmarks = true;
                    converter.DocumentCleanup.RemoveInvalidLinks = true;
                    converter.DocumentCleanup.RemoveUnusedNamedResources = true;
                    converter.DocumentCleanup.RemoveUnusedNames = true;
                    converter.DocumentCleanup.RemoveUnusedPages = true;
                    // When the conversion fails nothing is saved and result stays false.
                    if (converter.Convert(file))
                    {
                        file.FontManager.PackAllFonts();
                        file.Save(OutputPath);
                        result = true;
                    }
                }
            }
            finally
            {
                // Deleting the temp copy runs even when the work above throws. It is best effort: a
                // failure here never changes the result.
                try
                {
                    if (File.Exists(tempCopy))
                    {
                        File.Delete(tempCopy);
                    }
                }
                catch
                { }
            }

            return result;
        }
    }
}
