using System.Drawing;
using SolriLia.CommonLibrary;

namespace SolriLia.PocketPicture
{
    public partial class MotionBlurBrushTool
    {
        /// <summary>
        /// Smears the span: each pixel becomes the average of the source pixels at the offsets of
        /// pointArray, those inside the picture. A pixel with no such sample is left as it is.
        /// </summary>
        protected override unsafe void DrawLine(byte* pSourceRow, byte* pTargetRow, int xs, int xe, int yn, bool circle)
        {
            // pSourceRow gives only this row; the samples lie on other rows too, so they are read
            // through Scan0 as the blur brush does.
            byte* pSource = (byte*)sourceBmpData.Scan0.ToPointer();
            int stride = sourceBmpData.Stride;
            ColorBgra* pTarget = (ColorBgra*)pTargetRow;
            pTarget += xs;
            for (int i = xs; i <= xe; ++i)
            {
                int count = 0;
                int b = 0, g = 0, r = 0, a = 0;
                foreach (Point p in pointArray)
                {
                    int x = i + p.X;
                    int y = yn + p.Y;
                    if (x >= 0 && x < bitmapWidth && y >= 0 && y < bitmapHeight)
                    {
                        ColorBgra c = *((ColorBgra*)(pSource + y * stride) + x);
                        b += c.B;
                        g += c.G;
                        r += c.R;
                        a += c.A;
                        ++count;
                    }
                }
                if (count > 0)
                {
                    *pTarget = ColorBgra.FromRgba((byte)(r / count), (byte)(g / count), (byte)(b / count), (byte)(a / count));
                }
                ++pTarget;
            }
        }
    }
}
