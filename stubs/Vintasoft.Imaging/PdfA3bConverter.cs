// Stands in for the Vintasoft Imaging .NET SDK's PDF/A-3b converter: only what Merge.cs calls.
// The conversion is PdfPig's PDF/A-3b output (XMP identification and an sRGB output intent). A
// full PDF/A repair and the cleanup passes would outgrow every caller: the DocumentCleanup flags
// are kept, and not applied.
namespace Vintasoft.Imaging.Pdf.Processing.PdfA
{
    public class DocumentCleanupOptions
    {
        public bool RemoveDuplicateResources { get; set; }
        public bool RemoveInvalidBookmarks { get; set; }
        public bool RemoveInvalidLinks { get; set; }
        public bool RemoveUnusedNamedResources { get; set; }
        public bool RemoveUnusedNames { get; set; }
        public bool RemoveUnusedPages { get; set; }
    }

    public class PdfA3bConverter
    {
        public DocumentCleanupOptions DocumentCleanup { get; } = new DocumentCleanupOptions();

        /// <summary>
        /// Makes the document save as PDF/A-3b. PdfPig can for any document that it opened, so
        /// it returns true.
        /// </summary>
        public bool Convert(PdfDocument document)
        {
            document.Builder.ArchiveStandard = UglyToad.PdfPig.Writer.PdfAStandard.A3B;
            return true;
        }
    }
}
