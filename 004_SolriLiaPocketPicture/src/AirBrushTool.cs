using System;
using System.Drawing;
using SolriLia.CommonLibrary;

namespace SolriLia.PocketPicture
{
    /// <summary>
    /// Defines cloud brush
    /// </summary>
    public class AirBrushTool : BaseBrushTool
    {
        /// <summary>
        /// Creates new cloud brush tool
        /// </summary>
        public AirBrushTool()
            : base("Select cloud brush")
        {
            Name = "Cloud brush";
            ParentName = "BrushType";
        }

        /// <summary>
        /// This method is called when user selects this tool. Tool
        /// can display tools options and does some another settings.
        /// </summary>
        public override void SelectTool()
        {
            Form.HintLabel.Text = "Painting with cloud brush";
        }

        /// <summary>
        /// Draws one segment of the brush
        /// </summary>
        /// <param name="yn">Y-ccordinate of the segment</param>
        /// <param name="xs">X-coordinate of the first pixel of the seegment</param>
        /// <param name="xe">X-coordinate of the last pixel of the seegment</param>
        /// <param name="pSourceRow">Pointer to the first pixel of the source row</param>
        /// <param name="pTargetRow">Pointer to the first pixel of the target row</param>
        protected override unsafe void DrawLine(byte* pSourceRow, byte* pTargetRow, int xs, int xe, int yn, bool circle)
        {
            // Cloud brush: opacity falls off with distance from the stroke centre line, from 100
            // at the centre to 0 at PenWidth/2.
            ColorBgra* pSource = (ColorBgra*)pSourceRow;
            ColorBgra* pTarget = (ColorBgra*)pTargetRow;

            pSource += xs;
            pTarget += xs;

            int temp, temp2;
            temp = 0;
            temp2 = 0;

            if (circle)
            {
                // For cap rows, the distance is measured from the cap centre lastMouseXY.
                temp = (yn - lastMouseXY.Y) * (yn - lastMouseXY.Y);
            }
            else
            {
                // For band rows, the signed distance to the segment line times 1000*l is split
                // into temp - i*temp2. Dividing by intL100 (l*100) then gives the distance ×10.
                temp = (currX * lastMouseXY.Y -
                                lastMouseXY.X * currY + yn * intDX) * 1000;
                temp2 = intDY * 1000;
            }

            for (int i = xs; i <= xe; ++i)
            {
                int value;
                if (circle)
                {
                    value = i - lastMouseXY.X;
                    // Squared distance ×100, so both branches share the same scale as the squared
                    // band distance, where (d*10)² = d²*100.
                    value = (value * value + temp) * 100;
                }
                else
                {
                    value = (temp - i * temp2) / intL100;
                    value *= value;
                }
                // value = 100 - 400*d²/PenWidth². For PenWidth 10 and d = 2.5, this is 100 - 25 =
                // 75 percent; it reaches 0 at d = 5.
                value = 100 - ((value<<2) / Form.PenWidth / Form.PenWidth);
                byte coef = (byte)Math.Max(0, value);

                // Keeps the highest coverage seen so far in the stroke, so overlapping segments
                // and caps never darken a pixel beyond its peak opacity. The blend always starts
                // from the pre-stroke source pixel.
                if (coef > coefs[i, yn])
                {
                    coefs[i, yn] = coef;

                    *pTarget = ColorBgra.LerpIntPercent(*pSource, selectedColor, coef);
                }

                ++pSource;
                ++pTarget;
            }

        }


    }


    /// <summary>
    /// Defines air brush
    /// </summary>
    public class RealAirBrushTool : BaseBrushTool
    {
        Random random = new Random();

        /// <summary>
        /// Creates new air brush tool
        /// </summary>
        public RealAirBrushTool()
            : base("Select air brush")
        {
            Name = "Air brush";
            ParentName = "BrushType";
        }

        /// <summary>
        /// This method is called when user selects this tool. Tool
        /// can display tools options and does some another settings.
        /// </summary>
        public override void SelectTool()
        {
            Form.HintLabel.Text = "Painting with air brush";
        }

        /// <summary>
        /// Draws one segment of the brush
        /// </summary>
        /// <param name="yn">Y-ccordinate of the segment</param>
        /// <param name="xs">X-coordinate of the first pixel of the seegment</param>
        /// <param name="xe">X-coordinate of the last pixel of the seegment</param>
        /// <param name="pSourceRow">Pointer to the first pixel of the source row</param>
        /// <param name="pTargetRow">Pointer to the first pixel of the target row</param>
        protected override unsafe void DrawLine(byte* pSourceRow, byte* pTargetRow, int xs, int xe, int yn, bool circle)
        {
            ColorBgra* pSource = (ColorBgra*)pSourceRow;
            ColorBgra* pTarget = (ColorBgra*)pTargetRow;

            pSource += xs;
            pTarget += xs;

            for (int i = xs; i <= xe; ++i)
            {
                // Each pixel is painted with a probability of AirBrushDensity percent, so segments
                // drawn over the same area keep adding dots.
                if (random.Next() % 100 < Form.AirBrushDensity)
                {
                    *pTarget = selectedColor;
                }

                ++pSource;
                ++pTarget;
            }
        }


    }

    /// <summary>
    /// Defines semitransparent brush
    /// </summary>
    public class SemiTransparentBrushTool : BaseBrushTool
    {
        /// <summary>
        /// Creates new semitransparent brush tool
        /// </summary>
        public SemiTransparentBrushTool()
            : base("Select semitransparent brush")
        {
            Name = "Semitransparent brush";
            ParentName = "BrushType";
        }

        /// <summary>
        /// This method is called when user selects this tool. Tool
        /// can display tools options and does some another settings.
        /// </summary>
        public override void SelectTool()
        {
            Form.HintLabel.Text = "Painting with semitransparent brush";
        }

        /// <summary>
        /// Draws one segment of the brush
        /// </summary>
        /// <param name="yn">Y-ccordinate of the segment</param>
        /// <param name="xs">X-coordinate of the first pixel of the seegment</param>
        /// <param name="xe">X-coordinate of the last pixel of the seegment</param>
        /// <param name="pSourceRow">Pointer to the first pixel of the source row</param>
        /// <param name="pTargetRow">Pointer to the first pixel of the target row</param>
        protected override unsafe void DrawLine(byte* pSourceRow, byte* pTargetRow, int xs, int xe, int yn, bool circle)
        {
            ColorBgra* pSource = (ColorBgra*)pSourceRow;
            ColorBgra* pTarget = (ColorBgra*)pTargetRow;

            pSource += xs;
            pTarget += xs;

            for (int i = xs; i <= xe; ++i)
            {
                // A coverage mark of 1 lets each pixel be blended only once per stroke, so
                // overlapping segments keep a uniform transparency.
                if (coefs[i, yn] == 0)
                {
                    coefs[i, yn] = 1;
                    *pTarget = ColorBgra.LerpIntPercent(*pSource, selectedColor, 100 - Form.SemitransparentBrushTransparency);
                }
                ++pSource;
                ++pTarget;
            }
        }


    }

    /// <summary>
    /// Defines smearing brush
    /// </summary>
    public partial class MotionBlurBrushTool : BaseBrushTool
    {
        Point[] pointArray;

        /// <summary>
        /// Creates new smearing brush tool
        /// </summary>
        public MotionBlurBrushTool()
            : base("Select motion blur brush")
        {
            Name = "Smearing brush";
            ParentName = "BrushType";
        }

        /// <summary>
        /// Initializes var defining shape of the pen's brush
        /// </summary>
        protected override void ComputeAdditionalData()
        {
            // Smear sample points are spaced along the segment direction; there are at most
            // PenWidth of them, and no more than half the segment length. A zero-length segment
            // yields none.
            int ptsCount = Form.PenWidth;
            if (ptsCount > l / 2.0)
            {
                ptsCount = (int)(l / 2.0);
            }
            // Each sample adds a plus-shaped cluster of five offsets: the centre and its four
            // neighbours.
            pointArray = new Point[ptsCount * 5];

            for (int i = 0; i < ptsCount; ++i)
            {
                // Here i/l steps along (dx, dy), which points from the new point back toward the
                // previous one.
                int nx = (int)(dx * i / l);
                int ny = (int)(dy * i / l);

                pointArray[i * 5] = new Point(nx, ny);
                pointArray[i * 5 + 1] = new Point(-1 + nx, ny);
                pointArray[i * 5 + 2] = new Point(1 + nx, ny);
                pointArray[i * 5 + 3] = new Point(nx, -1 + ny);
                pointArray[i * 5 + 4] = new Point(nx, 1 + ny);
            }
            
            base.ComputeAdditionalData();
        }
    }


    /// <summary>
    /// Defines blur brush
    /// </summary>
    public class BlurBrushTool : BaseBrushTool
    {
        int r;

        int[] w;
        int wlen;

        Bitmap bmp;

        /// <summary>
        /// Creates new blur brush tool
        /// </summary>
        public BlurBrushTool()
            : base("Select blur brush")
        {
            Name = "Blur brush";
            ParentName = "BrushType";
        }

        /// <summary>
        /// This method is called when user selects this tool. Tool
        /// can display tools options and does some another settings.
        /// </summary>
        public override void SelectTool()
        {
            Form.HintLabel.Text = "Blurring with brush";
        }

        /// <summary>
        /// Computes row of coefficients for blur
        /// </summary>
        /// <param name="amount">blur distance (0 - no blur)</param>
        /// <returns>Array of coefficients for given distance of blur</returns>
        public static int[] CreateGaussianBlurRow(int amount)
        {
            // The kernel is a triangle: 16, 32, ... up to 16*(amount+1) in the middle. For amount
            // 2 this gives 16,32,48,32,16.
            int width = 1 + amount * 2;
            int[] intArray = new int[width];
            for (int i = 0; i <= amount; ++i)
            {
                intArray[i] = 16 * (i + 1);
                intArray[intArray.Length - i - 1] = intArray[i];
            }

            return intArray;
        }

        /// <summary>
        /// computes parameters for blur
        /// </summary>
        protected override void ComputeAdditionalData()
        {
            bmp = Form.BitmapZoomer.Bitmap;
            // The blur radius is a third of the pen width, with a minimum of 1.
            r = Form.PenWidth / 3;
            if (r < 1)
            {
                r = 1;
            }

            w = CreateGaussianBlurRow(r);

            wlen = w.Length;

            base.ComputeAdditionalData();
        }

        /// <summary>
        /// Draws line segment
        /// </summary>
        /// <param name="xstart">left x coord of segment</param>
        /// <param name="xend">right x coord of segment</param>
        /// <param name="y">y coord of segment</param>
        /// <param name="circle">is it part of circle?</param>
        protected override unsafe void DrawLine(byte* pSourceRow1, byte* pTargetRow, int xstart, int xend, int y, bool circle)
        {
            byte* pSourceRow;
            int stride = sourceBmpData.Stride;
            // The source rows pointer parameter is ignored. Reading is based on Scan0 with
            // absolute y, because the kernel needs rows above and below.
            pSourceRow = (byte*)(sourceBmpData.Scan0.ToPointer());
            if (xstart > xend)
            {
                return;
            }

            // I need separate arrays for each component, as it is needed
            // for precise computing of result color
            long[] w1 = new long[wlen];  // sum of alpha-coefs for one pixel
            long[] w2 = new long[wlen];  // sum of rgb-coefs for one pixel
            long[] wA = new long[wlen];  // sum of alpha-comp of alpha-coefs for one pixel
            long[] wB = new long[wlen];  // sum of alpha-comp of blue-coefs for one pixel
            long[] wR = new long[wlen];  // sum of alpha-comp of read-coefs for one pixel
            long[] wG = new long[wlen];  // sum of alpha-comp of green-coefs for one pixel

            long S1 = 0;   // sum over all pixels
            long S2 = 0;   // sum over all pixels
            long SA = 0;   // sum over all pixels
            long SB = 0;   // sum over all pixels
            long SR = 0;   // sum over all pixels
            long SG = 0;   // sum over all pixels

            ColorBgra* pTarget = (ColorBgra*)pTargetRow;
            pTarget += xstart;

            int i;

            // computing first pixel
            for (i = 0; i < wlen; i++)
            {
                int xc = xstart + i - r;    // temp variable

                w1[i] = 0;
                w2[i] = 0;
                wA[i] = 0;
                wB[i] = 0;
                wR[i] = 0;
                wG[i] = 0;

                // Columns and rows outside the bitmap add no weight, so edge pixels are averaged
                // only over the part of the kernel that exists.
                if (xc >= 0 && xc < bmp.Width)
                {
                    byte* pX = pSourceRow;
                    pX += xc << 2;
                    for (int j = 0; j < wlen; j++)
                    {
                        int yc = y + j - r;
                        if (yc >= 0 && yc < bmp.Height)
                        {
                            ColorBgra c = *((ColorBgra*)(pX + stride * yc));

                            int temp;
                            temp = w[j];
                            w1[i] += temp;
                            // w2 holds the weights shifted by 8; after the total is shifted back,
                            // it equals S1. It is the divisor for the colour channels.
                            temp <<= 8;
                            w2[i] += temp;
                            temp >>= 8;
                            wA[i] += temp * c.A;
                            wB[i] += temp * c.B;
                            wG[i] += temp * c.G;
                            wR[i] += temp * c.R;
                        }
                    }

                    int columnWeight = w[i];
                    S1 += columnWeight * w1[i];
                    S2 += columnWeight * w2[i];
                    SA += columnWeight * wA[i];
                    SB += columnWeight * wB[i];
                    SG += columnWeight * wG[i];
                    SR += columnWeight * wR[i];
                }
            }

            S2 >>= 8;

            // When the whole kernel lies outside the bitmap there is no weight to divide by, so
            // black is written.
            if (S2 == 0)
            {
                *pTarget = ColorBgra.FromRgb(0, 0, 0);
            }
            else
            {
                int aa = (int)(SA / S1);
                int aR = (int)(SR / S2);
                int aG = (int)(SG / S2);
                int aB = (int)(SB / S2);

                *pTarget = ColorBgra.FromRgba(Utility.ClampToByte(aR), Utility.ClampToByte(aG),
                    Utility.ClampToByte(aB), Utility.ClampToByte(aa));
            }
            ++pTarget;

            // computing all pixels except the first one
            for (int x = xstart + 1; x <= xend; ++x)
            {
                // shift sum arrays
                for (i = 0; i < wlen - 1; i++)
                {
                    w1[i] = w1[i + 1];
                    w2[i] = w2[i + 1];
                    wA[i] = wA[i + 1];
                    wB[i] = wB[i + 1];
                    wG[i] = wG[i + 1];
                    wR[i] = wR[i + 1];
                }

                // recompute sums over shifted columns
                S1 = 0;
                S2 = 0;
                SA = 0;
                SB = 0;
                SR = 0;
                SG = 0;

                for (int j = 0; j < wlen - 1; j++)
                {
                    long temp = (long)w[j];
                    S1 += temp * w1[j];
                    S2 += temp * w2[j];
                    SA += temp * wA[j];
                    SB += temp * wB[j];
                    SG += temp * wG[j];
                    SR += temp * wR[j];
                }

                // compute new sums
                i = wlen - 1;
                w1[i] = 0;
                w2[i] = 0;
                wA[i] = 0;
                wB[i] = 0;
                wR[i] = 0;
                wG[i] = 0;

                int ax = x + i - r;
                if (ax >= 0 && ax < bmp.Width)
                {

                    byte* pX = pSourceRow;
                    pX += ax << 2;
                    for (int j = 0; j < wlen; j++)
                    {
                        int yc = y + j - r;
                        if (yc >= 0 && yc < bmp.Height)
                        {
                            ColorBgra c = *((ColorBgra*)(pX + stride * yc));


                            int temp;
                            temp = w[j];
                            w1[i] += temp;
                            temp <<= 8;
                            w2[i] += temp;
                            temp >>= 8;
                            wA[i] += temp * c.A;
                            wB[i] += temp * c.B;
                            wG[i] += temp * c.G;
                            wR[i] += temp * c.R;
                        }
                    }

                    int columnWeight = w[i];
                    S1 += columnWeight * w1[i];
                    S2 += columnWeight * w2[i];
                    SA += columnWeight * wA[i];
                    SB += columnWeight * wB[i];
                    SG += columnWeight * wG[i];
                    SR += columnWeight * wR[i];
                }

                S2 >>= 8;

                if (S2 == 0)
                {
                    *pTarget = ColorBgra.FromRgb(0, 0, 0);
                }
                else
                {
                    int aa = (int)(SA / S1);
                    int aR = (int)(SR / S2);
                    int aG = (int)(SG / S2);
                    int aB = (int)(SB / S2);


                    *pTarget = ColorBgra.FromRgba(Utility.ClampToByte(aR), Utility.ClampToByte(aG),
                        Utility.ClampToByte(aB), Utility.ClampToByte(aa));
                }
                ++pTarget;
            }
        }
    }
}
