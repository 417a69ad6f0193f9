/*
 * Tests Merge and Stamp end to end on small PDFs that PdfPig writes into a fresh folder for each
 * test. Each Convert test builds a Merge, runs Convert, and reads the output back with PdfPig to
 * check the page order, the watermark and the PDF/A-3b XMP identification. StampedLetters calls
 * Stamp.StampDocument directly on a one-page document and returns only the stamped letters.
 * Helvetica page text and the Liberation watermark are told apart by font name.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

// Merge's flag is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZFMergeConverter.Tests
{
    /// <summary>
    /// Needs the fonts registered by stubs/fonts and MONO_IOMAP=all, as the README sets up.
    /// </summary>
    public class MergeTests
    {
        static string NewFolder()
        {
            // A new GUID folder for each call, so the fixed "out.pdf" of one test never collides
            // with another's.
            string folder = Path.Combine(Path.GetTempPath(), "ZFMergeConverter.Tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Writes an A4 PDF with one page for each text, in Helvetica.
        /// </summary>
        static string WritePdf(string folder, string name, params string[] pageTexts)
        {
            using (PdfDocumentBuilder builder = new PdfDocumentBuilder())
            {
                PdfDocumentBuilder.AddedFont font = builder.AddStandard14Font(Standard14Font.Helvetica);
                foreach (string text in pageTexts)
                {
                    // Each text sits 72 points in and 720 up on its A4 page, in 24-point type, so
                    // each page's Helvetica letters are exactly that text.
                    builder.AddPage(PageSize.A4).AddText(text, 24, new PdfPoint(72, 720), font);
                }
                string path = Path.Combine(folder, name);
                File.WriteAllBytes(path, builder.Build());
                return path;
            }
        }

        static string Text(Page page, string fontName)
        {
            // Matches a substring of the font name, so "Helvetica" also catches a subset-prefixed
            // name, and "Liberation" catches any Liberation face the stamp used.
            return string.Concat(page.Letters.Where(l => l.FontName.Contains(fontName)).Select(l => l.Value));
        }

        static Merge NewMerge(string folder, string input, params string[] files)
        {
            return new Merge { InputPath = input, Files = files, OutputPath = Path.Combine(folder, "out.pdf") };
        }

        [Fact]
        public void Convert_MergesInOrderStampsPageOneAndWritesPdfA3b()
        {
            string folder = NewFolder();
            string main = WritePdf(folder, "main.pdf", "M1", "M2");
            string file1 = WritePdf(folder, "file1.pdf", "F1");
            string file2 = WritePdf(folder, "file2.pdf", "F2");
            // Kept to compare at the end: Convert must leave every input byte for byte as it was.
            byte[][] before = new[] { main, file1, file2 }.Select(File.ReadAllBytes).ToArray();
            Merge merge = NewMerge(folder, main, file1, file2);
            // The log file has to exist once a Merge has been made, before Convert runs.
            Assert.True(File.Exists(Path.Combine(Path.GetTempPath(), "debug_log2.log")));

            Assert.True(merge.Convert());

            using (var output = UglyToad.PdfPig.PdfDocument.Open(merge.OutputPath))
            {
                // The main file's pages come first, then each extra file's pages, in argument
                // order.
                Assert.Equal(new[] { "M1", "M2", "F1", "F2" }, output.GetPages().Select(p => Text(p, "Helvetica")));
                Page page1 = output.GetPage(1);
                Assert.Equal("DEMO VERSION", Text(page1, "Liberation"));
                // Only page 1 gets the watermark.
                Assert.Equal("", Text(output.GetPage(2), "Liberation"));
                // The stamp is centred on the page.
                var stamp = page1.Letters.Where(l => l.FontName.Contains("Liberation")).Select(l => l.BoundingBox).ToList();
                // The box around all stamped letters must have its centre within 5 points of the
                // page centre, on both axes.
                Assert.InRange((stamp.Min(r => r.Left) + stamp.Max(r => r.Right)) / 2, page1.Width / 2 - 5, page1.Width / 2 + 5);
                Assert.InRange((stamp.Min(r => r.Bottom) + stamp.Max(r => r.Top)) / 2, page1.Height / 2 - 5, page1.Height / 2 + 5);
                Assert.True(output.TryGetXmpMetadata(out XmpMetadata xmp));
                string xml = xmp.GetXDocument().ToString();
                // PDF/A-3b shows up in XMP as part 3 with conformance B.
                Assert.Contains("<pdfaid:part>3</pdfaid:part>", xml);
                Assert.Contains("<pdfaid:conformance>B</pdfaid:conformance>", xml);
            }
            Assert.Equal(before, new[] { main, file1, file2 }.Select(File.ReadAllBytes).ToArray());
        }

        [Fact]
        public void Convert_RefusesMissingOrEmptyInputsAndWritesNothing()
        {
            string folder = NewFolder();
            string main = WritePdf(folder, "main.pdf", "M1");
            string file = WritePdf(folder, "file.pdf", "F1");
            string missing = Path.Combine(folder, "missing.pdf");
            // In order: empty main path, missing main file, null Files, no extra files, and one
            // missing file among the extras.
            Merge[] refused =
            {
                NewMerge(folder, "", file),
                NewMerge(folder, missing, file),
                NewMerge(folder, main, null),
                NewMerge(folder, main),
                NewMerge(folder, main, file, missing),
            };

            foreach (Merge merge in refused)
            {
                Assert.False(merge.Convert());
                // A refusal must not leave even a partial output file behind.
                Assert.False(File.Exists(merge.OutputPath));
            }
        }

        [Fact]
        public void Convert_KeepsAnInputThatIsInTheTempFolder()
        {
            string folder = NewFolder();
            // The main file is written straight into the temp folder, where the log file also
            // lives, and must come through Convert unchanged.
            string main = WritePdf(Path.GetTempPath(), "ZFMergeConverter.Tests.main.pdf", "M1");
            byte[] before = File.ReadAllBytes(main);

            Assert.True(NewMerge(folder, main, WritePdf(folder, "file.pdf", "F1")).Convert());

            Assert.Equal(before, File.ReadAllBytes(main));
        }

        [Fact]
        public void Unlock_FromAnUnsignedAssembly_LeavesTheWatermark()
        {
            string folder = NewFolder();
            Merge merge = NewMerge(folder, WritePdf(folder, "main.pdf", "M1"), WritePdf(folder, "file.pdf", "F1"));

            // Even after Unlock(true), the watermark must still appear on page 1.
            Merge.Unlock(true);

            Assert.True(merge.Convert());
            using (var output = UglyToad.PdfPig.PdfDocument.Open(merge.OutputPath))
            {
                Assert.Equal("DEMO VERSION", Text(output.GetPage(1), "Liberation"));
            }
        }

        /// <summary>
        /// Stamps a one-page PDF as Merge does, but with the given text and font, and returns the
        /// saved page's stamped letters.
        /// </summary>
        static Letter[] StampedLetters(string text, string fontName, int page)
        {
            string folder = NewFolder();
            string output = Path.Combine(folder, "out.pdf");
            using (var pdf = new Vintasoft.Imaging.Pdf.PdfDocument(WritePdf(folder, "main.pdf", "M1")))
            {
                // Page numbers are 1-based. Against this one-page document, page 0 and page 2 both
                // stamp nothing.
                Stamp.StampDocument(pdf, page, text, fontName, 0, new RectangleF(0, 0, 210, 297), 1, 1, 0, Color.Red, false, false, false, false, false);
                pdf.Save(output);
            }
            using (var saved = UglyToad.PdfPig.PdfDocument.Open(output))
            {
                // Leaves out the page's own Helvetica "M1".
                return saved.GetPage(1).Letters.Where(l => l.FontName.Contains("Liberation")).ToArray();
            }
        }

        [Fact]
        public void StampDocument_SplitsOnCrLfAndSkipsEmptyTextAndOtherPages()
        {
            // The text is split on CRLF. Empty lines add no letters, and each later line's
            // baseline sits lower on the page.
            Letter[] lines = StampedLetters("A\r\nB\r\n\r\n", "Arial", 1);
            Assert.Equal("AB", string.Concat(lines.Select(l => l.Value)));
            Assert.True(lines[0].StartBaseLine.Y > lines[1].StartBaseLine.Y);

            Assert.Empty(StampedLetters("\r\n\r\n", "Arial", 1));
            Assert.Empty(StampedLetters("A", "Arial", 0));
            Assert.Empty(StampedLetters("A", "Arial", 2));
        }

        [Fact]
        public void StampDocument_UsesTheRegisteredFamilyElseArial()
        {
            Assert.Contains("LiberationSerif", StampedLetters("A", "Liberation Serif", 1)[0].FontName);
            // An unregistered family falls back to Arial, which RegisterFonts maps to the
            // Liberation Sans file.
            Assert.Contains("LiberationSans", StampedLetters("A", "No Such Family", 1)[0].FontName);
        }
    }
}
