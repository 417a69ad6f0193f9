/*
 * Draws multi-line text as a stamp on one page of a PDF, placed inside a rectangle given in
 * millimetres with left, centre or right and top, middle or bottom alignment, and rotated about
 * its own centre. StampDocument finds a TrueType file through GetFontFile, embeds it, splits the
 * text into StampLine records, measures and lays them out top-down in inches, and uses Rotate to
 * shift the anchor so a rotated stamp still meets its chosen edge. Drawing then converts to PDF
 * points, 72 per inch with y counted from the page bottom.
 */
using System;
using System.Collections.Generic;

using Vintasoft.Imaging;
using Vintasoft.Imaging.Pdf.Drawing;
using Vintasoft.Imaging.Pdf.Tree.Fonts;
using Vintasoft.Imaging.Pdf;
using Vintasoft.Imaging.Pdf.Tree;
using Vintasoft.Imaging.Pdf.Tree.MarkupAnnotations;

using Microsoft.Win32;

using System.Drawing;

namespace ZFMergeConverter
{
    /// <summary>
    /// Layout record for one line, in inches. w places the line and may be widened to the widest
    /// line for left alignment; w1 keeps the measured width for underline and strikeout. dy is the
    /// distance from the stamp's top to the line's baseline, set by the layout loop.
    /// </summary>
    class StampLine
    {
        internal string text;
        internal float w;
        internal float w1;
        internal float h;
        internal float dy;

        internal StampLine(string text, float w, float h, float dy)
        {
            this.text = text;

            w1 = this.w = w;
            this.h = h;
        }
    }

    class Stamp
    {
        /// <summary>
        /// Standard rotation of point about center by angle degrees; (1, 0) about (0, 0) by 90
        /// gives about (0, 1).
        /// </summary>
        static PointF Rotate(PointF point, PointF center, float angle)
        {
            angle = (float)(angle * Math.PI / 180.0); // radians.
            float cosTheta = (float)Math.Cos(angle);
            float sinTheta = (float)Math.Sin(angle);
            float dx = point.X - center.X;
            float dy = point.Y - center.Y;
            return new PointF((cosTheta * dx - sinTheta * dy + center.X), (sinTheta * dx + cosTheta * dy + center.Y));
        }

        /// <summary>
        /// Looks up a registry value such as "Arial Bold (TrueType)" for bold, non-italic Arial,
        /// falling back to the plain "Arial (TrueType)" entry. The file name found is prefixed with
        /// the system Fonts folder; an empty string means neither entry exists.
        /// </summary>
        static string GetFontFile(string familyName, bool bold, bool italic)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Fonts"))
            {
                string valueName = familyName;
                if (bold) { valueName += " Bold"; }
                if (italic) { valueName += " Italic"; }
                valueName += " (TrueType)";
                string s = key.GetValue(valueName, "").ToString();
                if (s.Length == 0)
                {
                    s = key.GetValue(familyName + " (TrueType)", "").ToString();
                }
                if (s.Length > 0)
                {
                    s = Environment.GetFolderPath(Environment.SpecialFolder.Fonts) + "\\" + s;
                }
                return s;
            }
        }

        /// <summary>
        /// page is 1-based; a null document or out-of-range page draws nothing. Alignments take 0,
        /// 1 or 2 for left/top, centre and right/bottom, and rotation is in degrees.
        /// </summary>
        internal static void StampDocument(
            PdfDocument pdf, int page, string text, string fontName, float fontSize, RectangleF rect,
            int horzAlignment, int vertAlignment, float rotation, Color foreColor, bool outline, bool bold, bool italic,
            bool underline, bool strikeout
        )
        {
            if (pdf == null || page < 1 || page > pdf.Pages.Count) { return; }
            rect.X /= 25.4f;
            rect.Y /= 25.4f;
            rect.Width /= 25.4f;
            rect.Height /= 25.4f;

            // Embed a font for a stamp text
            PdfFont pdfFont = null;
            // A missing font falls back to Arial with the same style; if that also fails the stamp
            // is skipped silently.
            string fontFile = GetFontFile(fontName, bold, italic);
            if (fontFile.Length == 0)
            {
                fontFile = GetFontFile("Arial", bold, italic);
            }
            if (fontFile.Length == 0)
            {
                return;
            }
            // Zero becomes a tenth of the shorter page side in points; a 612 x 792 page gives
            // 61.2.
            if (fontSize == 0.0)
            {
                fontSize = Math.Min(pdf.Pages[page - 1].Size.Width, pdf.Pages[page - 1].Size.Height) / 10;
            }
            pdfFont = pdf.FontManager.CreateSimpleFontFromTrueTypeFont(fontFile);

            // Draw a stamp text over the page
            using (PdfGraphics g = pdf.Pages[page - 1].GetGraphics())
            {
                List<StampLine> stampLines = new List<StampLine>();
                string s = text;
                // Splits only on "\r\n", so a lone "\n" stays inside a line.
                while (true)
                {
                    int n = s.IndexOf("\r\n");
                    if (n < 0)
                    {
                        stampLines.Add(new StampLine(s, 0, 0, 0));
                        break;
                    }
                    stampLines.Add(new StampLine(s.Substring(0, n), 0, 0, 0));
                    s = s.Substring(n + 2);
                }
                // Trailing empty lines add no height; text that is empty or only line breaks
                // leaves no lines, so nothing is drawn.
                while (stampLines.Count > 0 && stampLines[stampLines.Count - 1].text.Length == 0)
                {
                    stampLines.RemoveAt(stampLines.Count - 1);
                }
                if (stampLines.Count == 0)
                {
                    return;
                }

                float stampHeight = 0;
                float maxLineHeight = 0;

                for (int i = 0; i < stampLines.Count; i++)
                {
                    float w = 0;
                    float h = 0;
                    string stampText = stampLines[i].text;
                    // An empty inner line is measured as "a" so it still gets a height.
                    if (stampText.Length == 0) { stampText = "a"; }
                    g.MeasureString(stampText, pdfFont, fontSize, out w, out h);
                    stampLines[i].w1 = stampLines[i].w = w / 72;
                    stampLines[i].h = h / 72;
                    if (maxLineHeight < stampLines[i].h)
                    {
                        maxLineHeight = stampLines[i].h;
                    }
                }

                float maxLineWidth = 0;

                float stampY = 0.0f;

                // The first baseline sits maxLineHeight below the top and later ones 1.25
                // maxLineHeight apart; three lines with maxLineHeight 0.5 give dy 0.5, 1.125 and
                // 1.75, and stampHeight 1.75.
                for (int i = 0; i < stampLines.Count; i++)
                {
                    if (i == 0)
                    {
                        stampY += maxLineHeight;
                    }
                    else
                    {
                        stampY += maxLineHeight * 5 / 4;
                    }
                    stampLines[i].dy = stampY;
                    if (maxLineWidth < stampLines[i].w)
                    {
                        maxLineWidth = stampLines[i].w;
                    }

                    stampHeight = stampY;
                }

                // This is the page height in inches. It turns top-down y values into PDF's
                // bottom-up y via pageHeight - cy.
                float pageHeight = pdf.Pages[page - 1].Size.Height / 72;
                float cx = rect.X;
                float cy = rect.Y;

                // determine top-left corner.
                if (horzAlignment == 0)
                {
                    // Widening every w to the widest line makes the draw offset (w - maxLineWidth)
                    // / 2 zero, so left-aligned lines all start at cx.
                    foreach (StampLine stampLine in stampLines)
                    {
                        stampLine.w = maxLineWidth;
                    }
                }
                if (horzAlignment == 1)
                {
                    // cx and cy are the stamp's top-left corner, with y growing down the page.
                    cx = rect.X + rect.Width / 2 - maxLineWidth / 2;
                }
                if (horzAlignment == 2)
                {
                    cx = rect.Right - maxLineWidth;
                }
                if (vertAlignment == 1)
                {
                    cy = rect.Y + rect.Height / 2 - stampHeight / 2;
                }
                if (vertAlignment == 2)
                {
                    cy = rect.Bottom - stampHeight;
                }

                // Rotate the stamp.
                PointF center = new PointF(0, pageHeight);
                // Only the width and height of the rotated corners' bounding box are used. A 4 x 1
                // inch stamp at 45 degrees gives a box about 3.54 x 3.54, so extraHalfWidth is
                // about -0.23 and extraHalfHeight about 1.27.
                PointF point1 = Rotate(new PointF(cx, cy), center, -rotation);
                PointF point2 = Rotate(new PointF(cx + maxLineWidth, cy), center, -rotation);
                PointF point3 = Rotate(new PointF(cx + maxLineWidth, cy - stampHeight), center, -rotation);
                PointF point4 = Rotate(new PointF(cx, cy - stampHeight), center, -rotation);
                float minX = Math.Min(point1.X, point2.X);
                float maxX = Math.Max(point1.X, point2.X);
                float minY = Math.Min(point1.Y, point2.Y);
                float maxY = Math.Max(point1.Y, point2.Y);
                minX = Math.Min(minX, point3.X);
                maxX = Math.Max(maxX, point3.X);
                minY = Math.Min(minY, point3.Y);
                maxY = Math.Max(maxY, point3.Y);
                minX = Math.Min(minX, point4.X);
                maxX = Math.Max(maxX, point4.X);
                minY = Math.Min(minY, point4.Y);
                maxY = Math.Max(maxY, point4.Y);
                float extraHalfWidth = (maxX - minX - maxLineWidth) / 2;
                float extraHalfHeight = (maxY - minY - stampHeight) / 2;

                // Drawing turns about the stamp's centre, so an edge-aligned stamp is moved inward
                // by half its rotated box's growth to line that box up with the edge; centred
                // stamps need no shift.
                if (horzAlignment == 0)
                {
                    cx += extraHalfWidth;
                }
                if (horzAlignment == 2)
                {
                    cx -= extraHalfWidth;
                }
                if (vertAlignment == 0)
                {
                    cy += extraHalfHeight;
                }
                if (vertAlignment == 2)
                {
                    cy -= extraHalfHeight;
                }

                // The pivot is the stamp's centre in points, with y flipped to count from the page
                // bottom; all later drawing goes through this transform.
                AffineMatrix tm = new AffineMatrix();
                tm.RotateAtPrepend(rotation, (cx + maxLineWidth / 2) * 72, (pageHeight - cy - stampHeight / 2) * 72);
                g.MultiplyTransform(tm);

                // Draw stamp lines.
                if (outline)
                {
                    // Outline mode strokes glyph edges with the pen and passes no brush; the else
                    // branch fills glyphs instead.
                    using (PdfPen outlinePen = new PdfPen(foreColor))
                    {
                        g.SetTextRenderingMode(Vintasoft.Imaging.Pdf.Content.TextRenderingMode.OutlineText);
                        g.SetPen(outlinePen);
                        for (int i = 0; i < stampLines.Count; i++)
                        {
                            if (horzAlignment == 2)
                            {
                                // Right alignment moves each line by its full shortfall
                                // maxLineWidth - w; y is the baseline pageHeight - cy - dy in
                                // points.
                                g.DrawString(stampLines[i].text, pdfFont, fontSize, null, new PointF((cx - (stampLines[i].w - maxLineWidth)) * 72, (pageHeight - cy - stampLines[i].dy) * 72));
                            }
                            else
                            {
                                // Half the shortfall centres a line within the widest one: cx 1, w
                                // 2 and maxLineWidth 4 give x = 2 inches, 144 points.
                                g.DrawString(stampLines[i].text, pdfFont, fontSize, null, new PointF((cx - (stampLines[i].w - maxLineWidth) / 2) * 72, (pageHeight - cy - stampLines[i].dy) * 72));
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < stampLines.Count; i++)
                    {
                        if (horzAlignment == 2)
                        {
                            g.DrawString(stampLines[i].text, pdfFont, fontSize, new PdfBrush(foreColor), new PointF((cx - (stampLines[i].w - maxLineWidth)) * 72, (pageHeight - cy - stampLines[i].dy) * 72));
                        }
                        else
                        {
                            g.DrawString(stampLines[i].text, pdfFont, fontSize, new PdfBrush(foreColor), new PointF((cx - (stampLines[i].w - maxLineWidth) / 2) * 72, (pageHeight - cy - stampLines[i].dy) * 72));
                        }
                    }
                }

                // Draw underline and strikeout texts.
                if (underline || strikeout)
                {
                    // Outline mode draws the marks as stroked thin rectangles; otherwise they are
                    // lines with pen width fontSize / 24.
                    if (outline)
                    {
                        using (PdfPen outlinePen = new PdfPen(foreColor))
                        {
                            if (underline)
                            {
                                for (int i = 0; i < stampLines.Count; i++)
                                {
                                    if (horzAlignment == 2)
                                    {
                                        // The mark is inset fontSize / 12 at each end of the
                                        // measured width w1 and offset from the baseline by a
                                        // tenth of maxLineHeight; w1 keeps it to the line's own
                                        // text even when w was widened.
                                        g.DrawRectangle(outlinePen, new RectangleF((cx - (stampLines[i].w - maxLineWidth)) * 72 + fontSize / 12, (pageHeight - cy - stampLines[i].dy + maxLineHeight / 10) * 72, stampLines[i].w1 * 72 - fontSize / 6, fontSize / 24));
                                    }
                                    else
                                    {
                                        g.DrawRectangle(outlinePen, new RectangleF((cx - (stampLines[i].w - maxLineWidth) / 2) * 72 + fontSize / 12, (pageHeight - cy - stampLines[i].dy + maxLineHeight / 10) * 72, stampLines[i].w1 * 72 - fontSize / 6, fontSize / 24));
                                    }
                                }
                            }
                            if (strikeout)
                            {
                                for (int i = 0; i < stampLines.Count; i++)
                                {
                                    if (horzAlignment == 2)
                                    {
                                        // Strikeout is offset by 7/15 of the line's own height
                                        // instead.
                                        g.DrawRectangle(outlinePen, new RectangleF((cx - (stampLines[i].w - maxLineWidth)) * 72 + fontSize / 12, (pageHeight - cy - stampLines[i].dy + 7 * stampLines[i].h / 15) * 72, stampLines[i].w1 * 72 - fontSize / 6, fontSize / 24));
                                    }
                                    else
                                    {
                                        g.DrawRectangle(outlinePen, new RectangleF((cx - (stampLines[i].w - maxLineWidth) / 2) * 72 + fontSize / 12, (pageHeight - cy - stampLines[i].dy + 7 * stampLines[i].h / 15) * 72, stampLines[i].w1 * 72 - fontSize / 6, fontSize / 24));
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // With fontSize 24 the line is 1 point thick and inset 2 points at each
                        // end.
                        using (PdfPen pen = new PdfPen(foreColor, fontSize / 24))
                        {
                            if (underline)
                            {
                                for (int i = 0; i < stampLines.Count; i++)
                                {
                                    if (horzAlignment == 2)
                                    {
                                        g.DrawLine(pen, new PointF((cx - (stampLines[i].w - maxLineWidth)) * 72 + fontSize / 12, (pageHeight - cy - stampLines[i].dy + maxLineHeight / 10) * 72), new PointF((cx - (stampLines[i].w - maxLineWidth)) * 72 + stampLines[i].w1 * 72 - fontSize / 12, (pageHeight - cy - stampLines[i].dy + maxLineHeight / 10) * 72));
                                    }
                                    else
                                    {
                                        g.DrawLine(pen, new PointF((cx - (stampLines[i].w - maxLineWidth) / 2) * 72 + fontSize / 12, (pageHeight - cy - stampLines[i].dy + maxLineHeight / 10) * 72), new PointF((cx - (stampLines[i].w - maxLineWidth) / 2) * 72 + stampLines[i].w1 * 72 - fontSize / 12, (pageHeight - cy - stampLines[i].dy + maxLineHeight / 10) * 72));
                                    }
                                }
                            }
                            if (strikeout)
                            {
                                for (int i = 0; i < stampLines.Count; i++)
                                {
                                    if (horzAlignment == 2)
                                    {
                                        g.DrawLine(pen, new PointF((cx - (stampLines[i].w - maxLineWidth)) * 72 + fontSize / 12, (pageHeight - cy - stampLines[i].dy + 7 * stampLines[i].h / 15) * 72), new PointF((cx - (stampLines[i].w - maxLineWidth)) * 72 + stampLines[i].w1 * 72 - fontSize / 12, (pageHeight - cy - stampLines[i].dy + 7 * stampLines[i].h / 15) * 72));
                                    }
                                    else
                                    {
                                        g.DrawLine(pen, new PointF((cx - (stampLines[i].w - maxLineWidth) / 2) * 72 + fontSize / 12, (pageHeight - cy - stampLines[i].dy + 7 * stampLines[i].h / 15) * 72), new PointF((cx - (stampLines[i].w - maxLineWidth) / 2) * 72 + stampLines[i].w1 * 72 - fontSize / 12, (pageHeight - cy - stampLines[i].dy + 7 * stampLines[i].h / 15) * 72));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
