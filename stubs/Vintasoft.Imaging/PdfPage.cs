// Stands in for the Vintasoft Imaging .NET SDK's PdfPage and page collection: only what Merge.cs
// and Stamp.cs call, handing the work on to PdfPig. The three internal types below only give
// namespaces that Merge.cs and Stamp.cs import, and call nothing from, a type to resolve.
using System.Collections.Generic;
using System.Drawing;
using UglyToad.PdfPig.Writer;
using Vintasoft.Imaging.Pdf.Drawing;

namespace Vintasoft.Imaging.Pdf.Tree
{
    public class PdfPage
    {
        // The page it was copied from, so that another document can copy it too.
        internal readonly UglyToad.PdfPig.PdfDocument Source;
        internal readonly int Number;
        private readonly PdfPageBuilder builder;

        internal PdfPage(UglyToad.PdfPig.PdfDocument source, int number, PdfPageBuilder builder)
        {
            Source = source;
            Number = number;
            this.builder = builder;
        }

        /// <summary>
        /// Width and height in points.
        /// </summary>
        public SizeF Size
        {
            get
            {
                UglyToad.PdfPig.Content.Page page = Source.GetPage(Number);
                return new SizeF((float)page.Width, (float)page.Height);
            }
        }

        /// <summary>
        /// Draws over the page's existing content.
        /// </summary>
        public PdfGraphics GetGraphics()
        {
            return new PdfGraphics(builder);
        }
    }

    public class PdfPageCollection
    {
        private readonly List<PdfPage> pages = new List<PdfPage>();
        private readonly PdfDocumentBuilder builder;

        internal PdfPageCollection(PdfDocumentBuilder builder)
        {
            this.builder = builder;
        }

        public int Count
        {
            get { return pages.Count; }
        }

        public PdfPage this[int index]
        {
            get { return pages[index]; }
        }

        public PdfPage[] ToArray()
        {
            return pages.ToArray();
        }

        /// <summary>
        /// Appends copies of the pages, in order. PdfPig copies a page's content and resources
        /// when it is added, so its document may be disposed afterwards.
        /// </summary>
        public void AddRange(PdfPage[] items)
        {
            foreach (PdfPage page in items)
            {
                Add(page.Source, page.Number);
            }
        }

        internal void Add(UglyToad.PdfPig.PdfDocument source, int number)
        {
            pages.Add(new PdfPage(source, number, builder.AddPage(source, number)));
        }
    }
}

namespace Vintasoft.Imaging.Pdf.Tree.MarkupAnnotations
{
    internal class Namespace { }
}

namespace Vintasoft.Imaging.Pdf.Tree.InteractiveForms
{
    internal class Namespace { }
}

namespace Vintasoft.Imaging.Pdf.Tree.Actions
{
    internal class Namespace { }
}
