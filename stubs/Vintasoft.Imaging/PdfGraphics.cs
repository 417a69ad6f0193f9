// Stands in for the Vintasoft Imaging .NET SDK's PdfGraphics, PdfPen and PdfBrush: only what
// Stamp.cs calls, handing the drawing on to PdfPig's page builder.
using System;
using System.Drawing;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Graphics.Operations;
using UglyToad.PdfPig.Graphics.Operations.General;
using UglyToad.PdfPig.Graphics.Operations.SpecialGraphicsState;
using UglyToad.PdfPig.Writer;
using Vintasoft.Imaging.Pdf.Tree.Fonts;

namespace Vintasoft.Imaging.Pdf.Drawing
{
    /// <summary>
    /// Draws on a page in PDF page coordinates: points, origin bottom-left, y up. The graphics
    /// state is saved when it is made and restored on Dispose.
    /// </summary>
    public class PdfGraphics : IDisposable
    {
        private readonly PdfPageBuilder page;

        internal PdfGraphics(PdfPageBuilder page)
        {
            this.page = page;
            page.NewContentStreamAfter();
            Add(Push.Value);
        }

        private void Add(IGraphicsStateOperation operation)
        {
            page.CurrentStream.Operations.Add(operation);
        }

        /// <summary>
        /// width is the text's advance width; height is the font's line height, ascent less
        /// descent, the same for any text.
        /// </summary>
        public void MeasureString(string text, PdfFont font, float size, out float width, out float height)
        {
            var letters = page.MeasureText(text, size, new PdfPoint(0, 0), font.Font);
            width = letters.Count == 0 ? 0 : (float)(letters[letters.Count - 1].EndBaseLine.X - letters[0].StartBaseLine.X);
            height = (float)((font.Ascent - font.Descent) * size);
        }

        public void MultiplyTransform(AffineMatrix m)
        {
            Add(new ModifyCurrentTransformationMatrix(new[] { m.M11, m.M12, m.M21, m.M22, m.OffsetX, m.OffsetY }));
        }

        public void SetTextRenderingMode(Vintasoft.Imaging.Pdf.Content.TextRenderingMode mode)
        {
            page.SetTextRenderingMode((UglyToad.PdfPig.Core.TextRenderingMode)mode);
        }

        /// <summary>
        /// Sets the stroke colour and width that outlined text is drawn with.
        /// </summary>
        public void SetPen(PdfPen pen)
        {
            page.SetStrokeColor(pen.Color.R, pen.Color.G, pen.Color.B);
            Add(new SetLineWidth(pen.Width));
        }

        /// <summary>
        /// location is the lower-left corner of the line's box: the baseline sits the font's
        /// descent above it. A null brush leaves the fill as it is.
        /// </summary>
        public void DrawString(string text, PdfFont font, float size, PdfBrush brush, PointF location)
        {
            if (brush != null)
            {
                page.SetTextAndFillColor(brush.Color.R, brush.Color.G, brush.Color.B);
            }
            page.AddText(text, size, new PdfPoint(location.X, location.Y - font.Descent * size), font.Font);
        }

        public void DrawRectangle(PdfPen pen, RectangleF rect)
        {
            page.SetStrokeColor(pen.Color.R, pen.Color.G, pen.Color.B);
            page.DrawRectangle(new PdfPoint(rect.X, rect.Y), rect.Width, rect.Height, pen.Width);
        }

        public void DrawLine(PdfPen pen, PointF from, PointF to)
        {
            page.SetStrokeColor(pen.Color.R, pen.Color.G, pen.Color.B);
            page.DrawLine(new PdfPoint(from.X, from.Y), new PdfPoint(to.X, to.Y), pen.Width);
        }

        public void Dispose()
        {
            Add(Pop.Value);
        }
    }

    public class PdfPen : IDisposable
    {
        internal readonly Color Color;
        internal readonly float Width;

        public PdfPen(Color color) : this(color, 1)
        {
        }

        public PdfPen(Color color, float width)
        {
            Color = color;
            Width = width;
        }

        public void Dispose()
        {
        }
    }

    public class PdfBrush
    {
        internal readonly Color Color;

        public PdfBrush(Color color)
        {
            Color = color;
        }
    }
}
