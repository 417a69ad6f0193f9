// Stands in for the Vintasoft Imaging .NET SDK's PdfDocument, its font manager, PdfFont and
// TextRenderingMode: only what Merge.cs and Stamp.cs call, handing the work on to PdfPig.
// PackAllFonts does nothing: PdfPig embeds each font once and whole, and has no subsetting.
using System;
using System.IO;
using UglyToad.PdfPig.Fonts.TrueType;
using UglyToad.PdfPig.Fonts.TrueType.Parser;
using UglyToad.PdfPig.Writer;
using Vintasoft.Imaging.Pdf.Tree;
using Vintasoft.Imaging.Pdf.Tree.Fonts;

namespace Vintasoft.Imaging.Pdf
{
    /// <summary>
    /// A PDF file read into memory, so the file is not held open. Its pages are copied into a
    /// PdfPig document builder, where they are drawn on, and which Save writes out.
    /// </summary>
    public class PdfDocument : IDisposable
    {
        internal readonly UglyToad.PdfPig.PdfDocument Source;
        internal readonly PdfDocumentBuilder Builder = new PdfDocumentBuilder();

        public PdfDocument(string path)
        {
            Source = UglyToad.PdfPig.PdfDocument.Open(File.ReadAllBytes(path));
            Pages = new PdfPageCollection(Builder);
            FontManager = new PdfFontManager(Builder);
            for (int i = 1; i <= Source.NumberOfPages; i++)
            {
                Pages.Add(Source, i);
            }
        }

        public PdfPageCollection Pages { get; }

        public PdfFontManager FontManager { get; }

        public void Save(string path)
        {
            File.WriteAllBytes(path, Builder.Build());
        }

        public void Dispose()
        {
            Builder.Dispose();
            Source.Dispose();
        }
    }

    public class PdfFontManager
    {
        private readonly PdfDocumentBuilder builder;

        internal PdfFontManager(PdfDocumentBuilder builder)
        {
            this.builder = builder;
        }

        /// <summary>
        /// Embeds the TrueType file and keeps its ascent and descent, in ems, for measuring.
        /// </summary>
        public PdfFont CreateSimpleFontFromTrueTypeFont(string path)
        {
            byte[] bytes = File.ReadAllBytes(path);
            TableRegister tables = TrueTypeFontParser.Parse(new TrueTypeDataBytes(bytes)).TableRegister;
            double em = tables.HeaderTable.UnitsPerEm;
            return new PdfFont(builder.AddTrueTypeFont(bytes), tables.HorizontalHeaderTable.Ascent / em, tables.HorizontalHeaderTable.Descent / em);
        }

        public void PackAllFonts()
        {
        }
    }
}

namespace Vintasoft.Imaging.Pdf.Tree.Fonts
{
    public class PdfFont
    {
        internal readonly PdfDocumentBuilder.AddedFont Font;
        // Descent is negative: below the baseline.
        internal readonly double Ascent, Descent;

        internal PdfFont(PdfDocumentBuilder.AddedFont font, double ascent, double descent)
        {
            Font = font;
            Ascent = ascent;
            Descent = descent;
        }
    }
}

namespace Vintasoft.Imaging.Pdf.Content
{
    /// <summary>
    /// The value is PDF's text rendering mode (the Tr operand).
    /// </summary>
    public enum TextRenderingMode
    {
        OutlineText = 1
    }
}
