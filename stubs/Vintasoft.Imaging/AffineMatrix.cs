// Stands in for the Vintasoft Imaging .NET SDK's AffineMatrix: only what Stamp.cs calls.
using System;

namespace Vintasoft.Imaging
{
    /// <summary>
    /// A 2D affine matrix [M11 M12 0; M21 M22 0; OffsetX OffsetY 1] for row vectors, the form of
    /// PDF's "cm" operator. Identity when made.
    /// </summary>
    public class AffineMatrix
    {
        internal double M11 = 1, M12, M21, M22 = 1, OffsetX, OffsetY;

        /// <summary>
        /// Prepends a rotation by angle degrees, counterclockwise with y up, about (x, y).
        /// </summary>
        public void RotateAtPrepend(double angle, double x, double y)
        {
            double r = angle * Math.PI / 180, cos = Math.Cos(r), sin = Math.Sin(r);
            // The rotation about (x, y) is translate(-x, -y), rotate, translate(x, y).
            double e = x - x * cos + y * sin, f = y - x * sin - y * cos;
            double m11 = cos * M11 + sin * M21, m12 = cos * M12 + sin * M22;
            double m21 = -sin * M11 + cos * M21, m22 = -sin * M12 + cos * M22;
            OffsetX += e * M11 + f * M21;
            OffsetY += e * M12 + f * M22;
            M11 = m11; M12 = m12; M21 = m21; M22 = m22;
        }
    }
}
