/*
 * Paints brush strokes into the zoomer's bitmap, reading pixels from Form.LastModifications and
 * handing each horizontal run of pixels to a subclass's DrawLine. MouseDown records the start
 * point and allocates the per-pixel coefs grid. Each MouseMove calls DrawSegment, which locks both
 * bitmaps and fills the band of pen width between the previous and the new point row by row. It
 * then chooses which halves of a round cap at the previous point to paint so the joint between
 * segments is filled, draws that cap with a Bresenham circle, unlocks, and saves the new point and
 * orientation for the next call. MouseUp draws a zero-length segment at the last point to finish
 * the end cap and pushes an undo step.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using SolriLia.CommonLibrary;

namespace SolriLia.PocketPicture
{
    /// <summary>
    /// This is the base class for various types of brush. The only
    /// abstract method to be overrided is DrawLine - it draws
    /// segment of line with equal y and with x from xs to xe inclusively.
    /// </summary>
    public abstract class BaseBrushTool : PaintTool
    {
        /// <summary>
        /// Start of the segment being drawn and centre of the round cap; DrawSegment replaces it
        /// with the new point only after both are painted.
        /// </summary>
        protected Point lastMouseXY;

        // This values are used for determining which of two hemispheres
        // should be drawn to have round ends.

        double lastPerpFactor;
        /// <summary>
        /// True when the previous segment was vertical, so its end line is horizontal and cannot be
        /// written as an x change per row.
        /// </summary>
        bool isLastPerpFactorInfinite;
        /// <summary>
        /// For the shared point, which side of the previous segment's end line faces away from that
        /// segment; compared with the same flag of the next segment to choose the cap shape.
        /// </summary>
        bool outerForLastPerpIsOnTheLeft;
        /// <summary>
        /// Set by MouseDown and cleared by the first DrawSegment of the stroke, which seeds the
        /// previous-segment state from the current segment.
        /// </summary>
        bool isFirst;


        /// <summary>
        /// Creates new tool and sets tool hint, shown in the status bar.
        /// </summary>
        /// <param name="hint">Tool hint</param>
        public BaseBrushTool(string hint)
            : base(hint)
        {
        }

        /// <summary>
        /// Cap rows at negative y offsets from the centre go through lowHemisphere, rows at
        /// positive offsets through highHemisphere; row 0 goes through both.
        /// </summary>
        HemisphereInfo lowHemisphere = new HemisphereInfo();
        HemisphereInfo highHemisphere = new HemisphereInfo();


        /// <summary>
        /// This method is called when user selects this tool. Tool
        /// can display tools options and does some another settings.
        /// </summary>
        public override void SelectTool()
        {
            Form.HintLabel.Text = "Painting with brush";
        }

        /// <summary>
        /// This method is called when no tools selected and allows to
        /// tool to clear view from some garbage that could be drawn.
        /// </summary>
        public override void ClearStatus()
        {
            // Dropping the grid makes the next MouseDown allocate a new zeroed one sized to the
            // bitmap as it is then.
            coefs = null;

            base.ClearStatus();
        }

        /// <summary>
        /// This method is called when user taps on pocket pc screen.
        /// </summary>
        /// <param name="x">x screen coordinate of tap event</param>
        /// <param name="y">y screen coordinate of tap event</param>
        public override void MouseDown(int x, int y)
        {
            lastMouseXY.X = x;
            lastMouseXY.Y = y;

            // Tells DrawSegment that no segment of this stroke has been drawn yet, so there is no
            // previous orientation to join with.
            isFirst = true;

            // The grid is kept across strokes while it is non-null; it is indexed [x, y] and
            // starts all zero.
            if (coefs == null)
            {
                coefs = new byte[Form.BitmapZoomer.Bitmap.Width, Form.BitmapZoomer.Bitmap.Height];
            }

        }

        /// <summary>
        /// This method is called once on each drawing segment before
        /// its lines are drawn. Tool can compute its own data for the segment.
        /// </summary>
        protected virtual void ComputeAdditionalData()
        {
        }

        /// <summary>
        /// Per-pixel byte shared with subclasses during a stroke, for example to keep the strongest
        /// coverage a pixel has had so overlapping band and cap runs do not blend it twice.
        /// </summary>
        protected byte[,] coefs;

        /// <summary>
        /// Locked target bitmap data; valid only between LockBits and UnlockBits inside
        /// DrawSegment, which is also when drawLineInHemisphere and DrawLine read it.
        /// </summary>
        BitmapData bmpData;
        /// <summary>
        /// Locked data of Form.LastModifications, locked with the target's rectangle, so it must be
        /// at least the target's size.
        /// </summary>
        protected BitmapData sourceBmpData;
        protected int bitmapWidth;
        protected int bitmapHeight;
        /// <summary>
        /// Draws one stroke segment from lastMouseXY to (x, y) plus its cap, then makes (x, y) the
        /// new start; the useLastNorm argument is not read here.
        /// </summary>
        protected void DrawSegment(int x, int y, bool useLastNorm)
        {
            Bitmap targetBitmap = Form.BitmapZoomer.Bitmap;
            Rectangle rect = new Rectangle(0, 0, targetBitmap.Width, targetBitmap.Height);
            bmpData = targetBitmap.LockBits(rect, ImageLockMode.ReadWrite, ColorBgra.PixelFormat);

            sourceBmpData = Form.LastModifications.LockBits(rect, ImageLockMode.ReadWrite, ColorBgra.PixelFormat);

            bitmapHeight = targetBitmap.Height;
            bitmapWidth = targetBitmap.Width;
            // Exposed so subclasses can measure pixel distance from the segment line.
            currX = x;
            currY = y;


            // Read again on each call, so a palette change takes effect on the next segment.
            selectedColor = ColorBgra.FromColor(Form.PaletteSelectedColor);

            double perpFactor;
            bool isInfinite;
            bool outerForNewIsOnTheLeft;
            bool outerForLastIsOnTheLeft;

            // Zero-length segment, as sent by MouseUp or a repeated point: no band is drawn, the
            // previous orientation is reused and all lengths are zero, so only the cap can be
            // painted.
            if (x == lastMouseXY.X && y == lastMouseXY.Y)
            {
                perpFactor = lastPerpFactor;
                isInfinite = isLastPerpFactorInfinite;
                outerForLastIsOnTheLeft = outerForLastPerpIsOnTheLeft;
                outerForNewIsOnTheLeft = outerForLastPerpIsOnTheLeft;
                l = 0;
                intL100 = 0;
                dx = 0;
                intDX = 0;
                dy = 0;
                intDY = 0;
                ComputeAdditionalData();
            }
            else
            {
                // Euclidean length of the segment; from (0,0) to (3,4) this gives l = 5 and
                // intL100 = 500.
                l = Math.Sqrt(
                    (double)(y - lastMouseXY.Y) * (double)(y - lastMouseXY.Y) +
                    (double)(x - lastMouseXY.X) * (double)(x - lastMouseXY.X)
                    );
                intL100 = (int)(l * 100 + 0.5);

                // Both differences point from the new point back to the previous one.
                dx = lastMouseXY.X - x;
                intDX = lastMouseXY.X - x;
                dy = lastMouseXY.Y - y;
                intDY = lastMouseXY.Y - y;

                // compute top and bottom boundaries of new segment
                double c1 = 0;
                double c2 = 0;
                if (lastMouseXY.Y != y)
                {
                    c2 = Form.PenWidth * l / 2 - x * lastMouseXY.Y + lastMouseXY.X * y;
                    c1 = -Form.PenWidth * l / 2 - x * lastMouseXY.Y + lastMouseXY.X * y;
                    // Compares the two edges at row 0 and swaps them so c1 always yields the left
                    // bound a and c2 the right bound b.
                    if (-c1 / dy > -c2 / dy)
                    {
                        double t = c2;
                        c2 = c1;
                        c1 = t;
                    }
                }

                // compute right and left boundaries
                int loopTo;
                int loopFrom;
                double leftX;
                double rightX;
                // Optimization: for completely vertical segment right and left boundaries
                // can be easily computed. In the cycle over points later checking 
                // whether point lies between rightX and leftX can be skipped
                if (lastMouseXY.X == x)
                {
                    isInfinite = true;
                    if (y < lastMouseXY.Y)
                    {
                        loopFrom = y;
                        loopTo = lastMouseXY.Y;
                        // For a vertical segment the flag is true for whichever endpoint has the
                        // smaller y.
                        outerForNewIsOnTheLeft = true;
                        outerForLastIsOnTheLeft = false;
                    }
                    else
                    {
                        loopFrom = lastMouseXY.Y;
                        loopTo = y;
                        outerForNewIsOnTheLeft = false;
                        outerForLastIsOnTheLeft = true;
                    }
                    perpFactor = 0;
                    leftX = 0;
                    rightX = targetBitmap.Width;
                }
                else
                {
                    isInfinite = false;
                    if (y < lastMouseXY.Y)
                    {
                        // A slanted band's corners reach beyond the endpoints, so the row range is
                        // padded by half the pen width on both sides.
                        loopFrom = y - Form.PenWidth / 2;
                        loopTo = lastMouseXY.Y + Form.PenWidth / 2;
                    }
                    else
                    {
                        loopFrom = lastMouseXY.Y - Form.PenWidth / 2;
                        loopTo = y + Form.PenWidth / 2;
                    }

                    // leftX and rightX define the end lines perpendicular to the segment through
                    // each endpoint: at row i the line lies at base + perpFactor * i, which equals
                    // x + (y - i) * dy / dx for the new point.
                    perpFactor = (double)(dy) / (double)(dx);
                    if (lastMouseXY.X > x)
                    {
                        leftX = (double)x + (double)(y) * perpFactor;
                        rightX = (double)lastMouseXY.X + (double)(lastMouseXY.Y) * perpFactor;
                        // The endpoint with the smaller x has its outer side, away from the
                        // segment, on the left.
                        outerForNewIsOnTheLeft = true;
                        outerForLastIsOnTheLeft = false;
                    }
                    else
                    {
                        rightX = (double)x + (double)(y) * perpFactor;
                        leftX = (double)lastMouseXY.X + (double)(lastMouseXY.Y) * perpFactor;
                        outerForNewIsOnTheLeft = false;
                        outerForLastIsOnTheLeft = true;
                    }

                    // 1/k -> -k
                    perpFactor = -perpFactor;

                }

                // Clamping rows here lets the row loop and DrawLine skip any y bounds check.
                if (loopFrom < 0)
                {
                    loopFrom = 0;
                }
                // Use targetBitmap.Height here to prevent checking for x,y boundaries later
                if (loopTo >= targetBitmap.Height)
                {
                    loopTo = targetBitmap.Height - 1;
                }

                // Called after l, dx, dy and their integer copies are set and before any DrawLine,
                // so subclasses can prepare data for this segment.
                ComputeAdditionalData();

                int stride = sourceBmpData.Stride;

                unsafe
                {
                    byte* pSourceRow = (byte*)(sourceBmpData.Scan0.ToPointer());
                    byte* pTargetRow = (byte*)(bmpData.Scan0.ToPointer());

                    // Row pointers step by each bitmap's own stride, so source and target may
                    // differ in row padding.
                    pSourceRow = pSourceRow + stride * loopFrom;
                    pTargetRow = pTargetRow + bmpData.Stride * loopFrom;

                    int i;

                    for (i = loopFrom; i <= loopTo; i++)
                    {
                        int a, b;
                        if (lastMouseXY.Y != y)
                        {
                            // Ceiling and floor keep only whole pixels between the two band edges
                            // on row i.
                            a = (int)Math.Ceiling((c1 - (double)(i) * dx) / -dy);
                            b = (int)Math.Floor((c2 - (double)(i) * dx) / -dy);
                        }
                        else
                        {
                            // For a horizontal segment the band edges are rows, already enforced
                            // by the padded row range, so the row is limited only by the end
                            // lines.
                            a = 0;
                            b = targetBitmap.Width - 1;
                        }
                        // Cuts the band at the two end lines so the flat ends are left for the
                        // round caps.
                        a = Math.Max(a, (int)Math.Ceiling(leftX + perpFactor * (double)(i)));
                        b = Math.Min(b, (int)Math.Floor(rightX + perpFactor * (double)(i)));
                        // Clamps both bounds into the bitmap; after clamping a may exceed b, and
                        // then the DrawLine loops run zero times.
                        if (a < 0)
                        {
                            a = 0;
                        }
                        else if (a >= Form.BitmapZoomer.Bitmap.Width)
                        {
                            a = Form.BitmapZoomer.Bitmap.Width - 1;
                        }

                        if (b < 0)
                        {
                            b = 0;
                        }
                        else if (b >= Form.BitmapZoomer.Bitmap.Width)
                        {
                            b = Form.BitmapZoomer.Bitmap.Width - 1;
                        }

                        // The band is painted with circle = false, so subclasses use their
                        // line-distance formula.
                        DrawLine(pSourceRow, pTargetRow, a, b, i, false);

                        pSourceRow = pSourceRow + stride;
                        pTargetRow = pTargetRow + bmpData.Stride;
                    }
                }
            }

            #region this part is for computing which hemispheres should be drawn for round ends

            // Tap without any move: there is no orientation, so the whole circle is painted on
            // both halves.
            if (x == lastMouseXY.X && y == lastMouseXY.Y && isFirst)
            {
                lowHemisphere.drawHemisphere = true;
                lowHemisphere.isLeftSideUnlimited = true;
                lowHemisphere.isRightSideUnlimited = true;
                highHemisphere.drawHemisphere = true;
                highHemisphere.isLeftSideUnlimited = true;
                highHemisphere.isRightSideUnlimited = true;
                isFirst = false;
            }
            else
            {
                // First real segment: copying its own orientation as the previous one makes the
                // branch below paint a half cap on the outer side of the start point.
                if (isFirst)
                {
                    lastPerpFactor = perpFactor;
                    outerForLastPerpIsOnTheLeft = outerForLastIsOnTheLeft;
                    isLastPerpFactorInfinite = isInfinite;
                    isFirst = false;
                }
                // Equal flags mean both segments leave the shared point toward the same side, so
                // the cap must cover the outer side of both end lines; CompareFactors picks which
                // end line limits the lower half and which the upper half.
                if (outerForLastIsOnTheLeft == outerForLastPerpIsOnTheLeft)
                {
                    if (!outerForLastIsOnTheLeft)
                    {
                        if (CompareFactors(perpFactor, lastPerpFactor, isInfinite, isLastPerpFactorInfinite) < 0 ||
                            isInfinite && isLastPerpFactorInfinite)
                        {
                            // A vertical end line is horizontal, so the half it limits is not
                            // drawn here and the other half becomes unlimited on that side.
                            lowHemisphere.drawHemisphere = !isInfinite;
                            lowHemisphere.isLeftSideUnlimited = false;
                            lowHemisphere.isRightSideUnlimited = true;
                            lowHemisphere.leftSideLineFactor = perpFactor;
                            lowHemisphere.rightSideLineFactor = 0;
                            highHemisphere.drawHemisphere = true;
                            highHemisphere.isLeftSideUnlimited = isLastPerpFactorInfinite;
                            highHemisphere.isRightSideUnlimited = true;
                            highHemisphere.leftSideLineFactor = lastPerpFactor;
                            highHemisphere.rightSideLineFactor = 0;
                        }
                        else
                        {
                            lowHemisphere.drawHemisphere = !isLastPerpFactorInfinite;
                            lowHemisphere.isLeftSideUnlimited = false;
                            lowHemisphere.isRightSideUnlimited = true;
                            lowHemisphere.leftSideLineFactor = lastPerpFactor;
                            lowHemisphere.rightSideLineFactor = 0;
                            highHemisphere.drawHemisphere = true;
                            highHemisphere.isLeftSideUnlimited = isInfinite;
                            highHemisphere.isRightSideUnlimited = true;
                            highHemisphere.leftSideLineFactor = perpFactor;
                            highHemisphere.rightSideLineFactor = 0;
                        }
                    }
                    else
                    {
                        if (CompareFactors(perpFactor, lastPerpFactor, isInfinite, isLastPerpFactorInfinite) > 0 ||
                            isInfinite && isLastPerpFactorInfinite)
                        {
                            lowHemisphere.drawHemisphere = true;
                            lowHemisphere.isLeftSideUnlimited = true;
                            lowHemisphere.isRightSideUnlimited = isInfinite;
                            lowHemisphere.leftSideLineFactor = 0;
                            lowHemisphere.rightSideLineFactor = perpFactor;
                            highHemisphere.drawHemisphere = !isLastPerpFactorInfinite;
                            highHemisphere.isLeftSideUnlimited = true;
                            highHemisphere.isRightSideUnlimited = false;
                            highHemisphere.leftSideLineFactor = 0;
                            highHemisphere.rightSideLineFactor = lastPerpFactor;
                        }
                        else
                        {
                            lowHemisphere.drawHemisphere = true;
                            lowHemisphere.isLeftSideUnlimited = true;
                            lowHemisphere.isRightSideUnlimited = isLastPerpFactorInfinite;
                            lowHemisphere.leftSideLineFactor = 0;
                            lowHemisphere.rightSideLineFactor = lastPerpFactor;
                            highHemisphere.drawHemisphere = !isInfinite;
                            highHemisphere.isLeftSideUnlimited = true;
                            highHemisphere.isRightSideUnlimited = false;
                            highHemisphere.leftSideLineFactor = 0;
                            highHemisphere.rightSideLineFactor = perpFactor;
                        }
                    }
                }
                else
                {
                    // Both segments vertical and continuing in one direction: the bands meet edge
                    // to edge and no cap is needed.
                    if (isLastPerpFactorInfinite && isInfinite)
                    {
                        lowHemisphere.drawHemisphere = false;
                        highHemisphere.drawHemisphere = false;
                    }
                    else
                    {
                        // The segments continue through the point, so only the wedge between the
                        // two end lines on the outer side is missing; it is painted in one half
                        // bounded on both sides, and the other half is switched off.
                        if (outerForLastPerpIsOnTheLeft)
                        {
                            HemisphereInfo mainHemisphere;
                            HemisphereInfo additionalHemisphere;
                            if (CompareFactors(perpFactor, lastPerpFactor, isInfinite, isLastPerpFactorInfinite) > 0)
                            {
                                mainHemisphere = lowHemisphere;
                                additionalHemisphere = highHemisphere;
                            }
                            else
                            {
                                mainHemisphere = highHemisphere;
                                additionalHemisphere = lowHemisphere;
                            }

                            mainHemisphere.drawHemisphere = true;
                            mainHemisphere.isLeftSideUnlimited = isInfinite;
                            mainHemisphere.isRightSideUnlimited = isLastPerpFactorInfinite;
                            mainHemisphere.leftSideLineFactor = perpFactor;
                            mainHemisphere.rightSideLineFactor = lastPerpFactor;

                            additionalHemisphere.drawHemisphere = false;
                        }
                        else
                        {
                            HemisphereInfo mainHemisphere;
                            HemisphereInfo additionalHemisphere;
                            if (CompareFactors(lastPerpFactor, perpFactor, isLastPerpFactorInfinite, isInfinite) > 0)
                            {
                                mainHemisphere = lowHemisphere;
                                additionalHemisphere = highHemisphere;
                            }
                            else
                            {
                                mainHemisphere = highHemisphere;
                                additionalHemisphere = lowHemisphere;
                            }
                            mainHemisphere.drawHemisphere = true;
                            mainHemisphere.isLeftSideUnlimited = isLastPerpFactorInfinite;
                            mainHemisphere.isRightSideUnlimited = isInfinite;
                            mainHemisphere.leftSideLineFactor = lastPerpFactor;
                            mainHemisphere.rightSideLineFactor = perpFactor;
                            additionalHemisphere.drawHemisphere = false;
                        }
                    }
                }
            }
            #endregion

            // bresenhamCircle runs only when some half of the cap is to be drawn.
            if(lowHemisphere.drawHemisphere || highHemisphere.drawHemisphere)
            {
                bresenhamCircle();
            }

            // Both bitmaps are unlocked before invalidation; after this bmpData and sourceBmpData
            // must not be used.
            targetBitmap.UnlockBits(bmpData);
            Form.LastModifications.UnlockBits(sourceBmpData);


            // From MSDN:
            // The GetSystemMetrics function wraps the GetSystemMetricsEx function and
            // GetSystemMetricsEx uses the SM_CXEDGE and SM_CYEDGE. However,
            // GetSystemMetricsEx is not available until WindowsXP
            //
            // So I do not have access to edge size value and need to push it to 1
            Form.BitmapZoomer.InvalidateBitmap(
                Math.Min(x, lastMouseXY.X) - Form.PenWidth / 2 - 1,
                Math.Min(y, lastMouseXY.Y) - Form.PenWidth / 2 - 1,
                Math.Abs(x - lastMouseXY.X) + Form.PenWidth + 2,
                Math.Abs(y - lastMouseXY.Y) + Form.PenWidth + 2
                );

            // The new point and the orientation at it become the previous state for the next
            // segment's joint.
            lastMouseXY = new Point(x, y);
            lastPerpFactor = perpFactor;
            isLastPerpFactorInfinite = isInfinite;
            outerForLastPerpIsOnTheLeft = outerForNewIsOnTheLeft;
        }

        /// <summary>
        /// Orders two end-line factors, treating an infinite one as smaller than any finite one and
        /// two infinite ones as equal: (2, 1, finite, finite) gives 1, (5, 1, infinite, finite)
        /// gives -1.
        /// </summary>
        private int CompareFactors(double C1, double C2, bool isC1Infinite, bool isC2Infinite)
        {
            if (isC1Infinite && isC2Infinite)
            {
                return 0;
            }
            if (isC1Infinite)
            {
                return -1;
            }
            if (isC2Infinite)
            {
                return 1;
            }
            if (C1 == C2)
            {
                return 0;
            }
            if (C1 < C2)
            {
                return -1;
            }
            return 1;
        }

        /// <summary>
        /// Paints one cap row given as offsets x1..x2 on row y relative to lastMouseXY, clipped by
        /// the half's end-line limits; for leftSideLineFactor 0.5, y = 4 and x1 = -3 the left bound
        /// becomes max(-3, 2) = 2.
        /// </summary>
        private unsafe void drawLineInHemisphere(int x1, int x2, int y, HemisphereInfo info)
        {
            if (info.drawHemisphere == false)
            {
                return;
            }
            int cury = y + lastMouseXY.Y;

            // Rows outside the bitmap are skipped rather than clamped, so a cap near the edge is
            // cut off.
            if (cury < 0 || cury >= bitmapHeight)
            {
                return;
            }

            int leftX;
            if (info.isLeftSideUnlimited)
            {
                leftX = x1 + lastMouseXY.X;
            }
            else
            {
                leftX = Math.Max(x1, (int)((double)(y) * info.leftSideLineFactor)) + lastMouseXY.X;
            }

            if (leftX < 0)
            {
                leftX = 0;
            }

            int rightX;
            if (info.isRightSideUnlimited)
            {
                rightX = x2 + lastMouseXY.X;
            }
            else
            {
                rightX = Math.Min(x2, (int)((double)(y) * info.rightSideLineFactor)) + lastMouseXY.X;
            }

            if (rightX >= bitmapWidth)
            {
                rightX = bitmapWidth - 1;
            }

            unsafe
            {
                // Row pointers for row cury, each built from its own bitmap's stride.
                byte* pSourceRow = (byte*)(sourceBmpData.Scan0.ToPointer()) + cury * sourceBmpData.Stride;
                byte* pTargetRow = (byte*)(bmpData.Scan0.ToPointer()) + cury * bmpData.Stride;

                DrawLine(pSourceRow, pTargetRow, leftX, rightX, cury, true);
            }
        }

        /// <summary>
        /// Last circle row painted as a full span; when j repeats, only the two new end pixels of
        /// that row are added.
        /// </summary>
        private int oldBresenhamY;

        protected int currX;
        protected int currY;

        /// <summary>
        /// l, dx, dy and their integer forms (intL100 is l*100 rounded) are set by DrawSegment
        /// before ComputeAdditionalData and are zero for a zero-length segment.
        /// </summary>
        protected double l;          // distance between new and last points
        protected double dx;
        protected double dy;
        protected int intL100;
        protected int intDX;
        protected int intDY;

        protected ColorBgra selectedColor;


        /// <summary>
        /// Midpoint circle of radius PenWidth/2 centred at lastMouseXY, painted as horizontal spans
        /// using octant symmetry: rows ±j span ±xc and rows ±xc span ±j. For r = 2: p starts at -1;
        /// at xc = 0 rows ±2 get x 0 and rows 0 get -2..2; p becomes 5; at xc = 1 rows ±2 add x -1
        /// and 1, rows ±1 get -2..2; p becomes 11, j drops to 1 and the loop stops. A pen width
        /// below 2 gives r = 0 and paints only the centre pixel.
        /// </summary>
        private void bresenhamCircle()
        {
            int xc = 0;
            int j;
            int p;
            int r = Form.PenWidth / 2;
            p = 3 - (2 * r);
            xc = 0;
            oldBresenhamY = r + 1;

            for (j = r; xc <= j; xc++)
            {
                if (oldBresenhamY != j)
                {

                    drawLineInHemisphere(-xc, xc, j, highHemisphere);
                    drawLineInHemisphere(-xc, xc, -j, lowHemisphere);
                    oldBresenhamY = j;
                }
                else
                {
                    drawLineInHemisphere(-xc, -xc + 1, j, highHemisphere);
                    drawLineInHemisphere(xc - 1, xc, j, highHemisphere);
                    drawLineInHemisphere(-xc, -xc + 1, -j, lowHemisphere);
                    drawLineInHemisphere(xc - 1, xc, -j, lowHemisphere);
                }

                drawLineInHemisphere(-j, j, xc, highHemisphere);
                drawLineInHemisphere(-j, j, -xc, lowHemisphere);


                if (p < 0)
                {
                    p = p + (4 * xc) + 6;
                }
                else
                {
                    p = p + (4 * (xc - j)) + 10;
                    j -= 1;
                }
            }
        }

        /// <summary>
        /// Paints pixels xs..xe inclusive on row yn; both row pointers point at x = 0 of row yn in
        /// the source and target bitmaps, and circle is true for cap rows, false for band rows.
        /// </summary>
        protected abstract unsafe void DrawLine(byte* pSourceRow, byte* pTargetRow, int xs, int xe, int yn, bool circle);

        /// <summary>
        /// This method is called when user taps/drags over pocket pc screen.
        /// Tool can create some visualization on bitmap when only moving over
        /// screen (e.g. drawing final line for cutting line)
        /// </summary>
        /// <param name="x">x screen coordinate of mouse/stylus</param>
        /// <param name="y">y screen coordinate of mouse/stylus</param>
        public override void MouseMove(int x, int y)
        {
            // Each move draws the segment from the previous point to the stylus position.
            DrawSegment(x, y, true);
        }

        /// <summary>
        /// This method is called when user takes stylus from screen
        /// </summary>
        public override void MouseUp()
        {
            // A zero-length segment at the last point paints the end cap from the stored
            // orientation, or a full dot if the stylus never moved, before the stroke is pushed to
            // undo.
            DrawSegment(lastMouseXY.X, lastMouseXY.Y, true);

            Form.PushToUndo();
        }

        /// <summary>
        /// Which half of the cap to paint and how it is cut: a side not marked unlimited is limited
        /// at row offset y to x = y * its line factor.
        /// </summary>
        class HemisphereInfo
        {
            public bool drawHemisphere;
            public bool isLeftSideUnlimited;
            public bool isRightSideUnlimited;
            public double leftSideLineFactor;
            public double rightSideLineFactor;
        }
    }
}
