/*
 * Draws a hue and saturation picker: a cached bitmap whose six colour sectors sweep hue along one
 * axis and saturation along the other, with a ring marking the current choice. Initialize sizes
 * the control and the pixel steps from the screen dpi, and RenderBitmap fills the bitmap once.
 * Painting copies the clipped part of the bitmap and then draws the ring. A drag turns the pointer
 * position into hue and saturation, rebuilds SelectedColor through HSVToColor with the held value,
 * and raises SelectedColorChanged. Setting SelectedColor works the other way, converting RGB to
 * HSV; saturation runs from 0 to maxValue in both directions, not to 255.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SolriLia.CommonLibrary;
using System.Drawing.Imaging;

namespace SolriLia.PocketPicture
{
    public class HueSaturationControl : Control
    {
        /// <summary>
        /// Kept as given by the SelectedColor setter, but rebuilt from hue, saturation and value by
        /// ComputeSelectedColor after a drag or a SelectedValue change.
        /// </summary>
        private Color selectedColor = Color.White;
        private int selectedHue;
        /// <summary>
        /// Ranges from 0 to maxValue (230), not 0 to 255; HSVToColor divides by maxValue.
        /// </summary>
        private int selectedSaturation;
        /// <summary>
        /// Brightness of the output colour only; the bitmap is always drawn with maxValue as its
        /// brightest channel, so this value never changes the bitmap.
        /// </summary>
        private byte selectedValue = 255;
        /// <summary>
        /// Bitmap and control size in pixels, set by Initialize.
        /// </summary>
        private int maxWidth;
        private int maxHeight;
        /// <summary>
        /// Top of the saturation scale and the brightest channel value the bitmap draws.
        /// </summary>
        private const byte maxValue = 230;

        /// <summary>
        /// Pixels in one hue sector; six sectors make up the hue axis.
        /// </summary>
        int divSector;
        /// <summary>
        /// Hue degrees per pixel along the hue axis.
        /// </summary>
        int divHue;
        /// <summary>
        /// Saturation units per pixel along the saturation axis, and also the step of the
        /// saturation loop in RenderBitmap.
        /// </summary>
        byte divSaturation;

        /// <summary>
        /// False until Initialize has sized the control; the Orientation setter clears it so the
        /// sizes are worked out again.
        /// </summary>
        private bool initialized = false;
        private bool mouseDown = false;

        private Bitmap bmp = null;
        private Orientation orientation = Orientation.Vertical;

        public Orientation Orientation
        {
            get
            {
                return this.orientation;
            }
            set
            {
                if (this.orientation == value)
                {
                    return;
                }

                this.orientation = value;

                // Clearing both makes the next paint resize the control for the new axes and draw
                // the bitmap again.
                this.initialized = false;
                if (this.bmp != null)
                {
                    this.bmp.Dispose();
                    this.bmp = null;
                }

                this.Invalidate();
            }
        }

        public int SelectedHue
        {
            get
            {
                return this.selectedHue;
            }
        }

        public int SelectedSaturation
        {
            get
            {
                return this.selectedSaturation;
            }
        }

        public byte SelectedValue
        {
            get
            {
                return this.selectedValue;
            }
            set
            {
                this.selectedValue = value;
                // The bitmap does not depend on value, so only the colour is rebuilt;
                // SelectedColorChanged is not raised here.
                this.ComputeSelectedColor();
                this.Refresh();
            }
        }

        public void Initialize()
        {
            if (this.initialized)
            {
                return;
            }

            if (this.orientation == Orientation.Vertical)
            {
                Graphics graphics = this.CreateGraphics();
                int xdpi = (int)graphics.DpiX;
                graphics.Dispose();

                // Vertical case, where hue runs across and saturation runs up. At 96 dpi this
                // gives 180 columns, a first height of 96 * 231 / 192 = 115, and six sectors of 30
                // columns that fill the 180 columns exactly.
                this.maxWidth = xdpi * 180 / 96;
                this.maxHeight = xdpi * (maxValue + 1) / 192;
                // xdpi / 96 is whole-number division, so divSector changes only at multiples of 96
                // dpi.
                this.divSector = xdpi / 96 * 30;

                // At 96 dpi: 231 / 115 = 2 saturation units per row and 360 / 180 = 2 hue degrees
                // per column.
                this.divSaturation = (byte)((maxValue + 1) / this.maxHeight);
                this.divHue = 360 / this.maxWidth;
                // One row for each step of the saturation loop in RenderBitmap: 116 at 96 dpi.
                this.maxHeight = maxValue / this.divSaturation + 1;
            }
            else
            {
                // The horizontal case mirrors the vertical one with the axes swapped: hue runs
                // down the rows and saturation across the columns.
                Graphics graphics = this.CreateGraphics();
                int ydpi = (int)graphics.DpiY;
                graphics.Dispose();

                this.maxHeight = ydpi * 180 / 96;
                this.maxWidth = ydpi * (maxValue + 1) / 192;
                this.divSector = ydpi / 96 * 30;

                this.divSaturation = (byte)((maxValue + 1) / this.maxWidth);
                this.divHue = 360 / this.maxHeight;
                // One column for each saturation step, as in the vertical case.
                this.maxWidth = maxValue / this.divSaturation + 1;
            }

            // The control is sized to the bitmap, so paint coordinates and bitmap pixels match one
            // to one.
            this.Width = this.maxWidth;
            this.Height = this.maxHeight;

            this.initialized = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (this.bmp != null)
            {
                this.bmp.Dispose();
                this.bmp = null;
            }

            base.Dispose(disposing);
        }


        /// <summary>
        /// Fills the cached bitmap, then returns at once on later calls until the Orientation
        /// setter drops it. In every pixel the largest channel is maxValue and the smallest is the
        /// saturation step s, so rows or columns with a larger s are paler.
        /// </summary>
        protected unsafe void RenderBitmap()
        {
            this.Initialize();

            if (this.bmp != null)
            {
                return;
            }

            if (this.bmp != null)
            {
                this.bmp.Dispose();
                this.bmp = null;
            }

            byte vmax = maxValue;
            // Initialize runs first in this method, so maxWidth and maxHeight are already set.
            this.bmp = new Bitmap(this.maxWidth, this.maxHeight, PixelFormat.Format32bppRgb);

            BitmapData bmpData = this.bmp.LockBits(new Rectangle(0, 0, this.maxWidth, this.maxHeight), ImageLockMode.ReadWrite, ColorBgra.PixelFormat);
            byte* bmpPtr = (byte*)bmpData.Scan0.ToPointer();

            if (this.orientation == Orientation.Vertical)
            {
                // Rows are written top down with s = 0, 2, ..., 230 at 96 dpi, and the byte s
                // stops at 232 without wrapping. svalue is the spread between the brightest and
                // dimmest channel: 230 on the top row (full saturation) and 0 on the bottom row.
                for (byte s = 0; s <= maxValue; s += this.divSaturation)
                {
                    byte svalue = (byte)(vmax - s);

                    ColorBgra* ptr = (ColorBgra*)bmpPtr;
                    // With no spread left, the bottom row is a flat grey with maxValue in each
                    // channel.
                    if (svalue == 0)
                    {
                        for (int x = 0; x < this.maxWidth; x++)
                        {
                            *ptr = ColorBgra.FromRgb(vmax, vmax, vmax);
                            ptr++;
                        }
                    }
                    else
                    {
                        // Red to yellow. At c = 0 green equals s; with s = 0 and 30 columns, green
                        // reaches 230 - 230 * 15 / 30 = 115 at c = 15.
                        for (int c = 0; c < this.divSector; c++)
                        {
                            *ptr = ColorBgra.FromRgb(vmax, (byte)(vmax - svalue * (this.divSector - c) / this.divSector), s);
                            ptr++;
                        }

                        // Yellow to green: red falls from maxValue toward s.
                        for (int c = 0; c < this.divSector; c++)
                        {
                            *ptr = ColorBgra.FromRgb((byte)(vmax - svalue * c / this.divSector), vmax, s);
                            ptr++;
                        }

                        // Green to cyan: blue rises.
                        for (int c = 0; c < this.divSector; c++)
                        {
                            *ptr = ColorBgra.FromRgb(s, vmax, (byte)(vmax - svalue * (this.divSector - c) / this.divSector));
                            ptr++;
                        }

                        // Cyan to blue: green falls.
                        for (int c = 0; c < this.divSector; c++)
                        {
                            *ptr = ColorBgra.FromRgb(s, (byte)(vmax - svalue * c / this.divSector), vmax);
                            ptr++;
                        }


                        // Blue to magenta: red rises.
                        for (int c = 0; c < this.divSector; c++)
                        {
                            *ptr = ColorBgra.FromRgb((byte)(vmax - svalue * (this.divSector - c) / this.divSector), s, vmax);
                            ptr++;
                        }

                        // Magenta back to red: blue falls.
                        for (int c = 0; c < this.divSector; c++)
                        {
                            *ptr = ColorBgra.FromRgb(vmax, s, (byte)(vmax - svalue * c / this.divSector));
                            ptr++;
                        }
                    }

                    // Stride is the byte length of a locked row, so stepping by it reaches the
                    // start of the next row.
                    bmpPtr += bmpData.Stride;
                }
            }
            else
            {
                // Horizontal case: the same six ramps, but c counts rows within a sector and s
                // steps across the columns of each row. Column x holds saturation step x, so the
                // left column is full saturation.
                for (int c = 0; c < this.divSector; c++)
                {
                    ColorBgra* ptr = (ColorBgra*)bmpPtr;
                    for (byte s = 0; s <= maxValue; s += this.divSaturation)
                    {
                        byte svalue = (byte)(vmax - s);

                        *ptr = ColorBgra.FromRgb(vmax, (byte)(vmax - svalue * (this.divSector - c) / this.divSector), s);
                        ptr++;
                    }
                    bmpPtr += bmpData.Stride;
                }

                for (int c = 0; c < this.divSector; c++)
                {
                    ColorBgra* ptr = (ColorBgra*)bmpPtr;
                    for (byte s = 0; s <= maxValue; s += this.divSaturation)
                    {
                        byte svalue = (byte)(vmax - s);

                        *ptr = ColorBgra.FromRgb((byte)(vmax - svalue * c / this.divSector), vmax, s);
                        ptr++;
                    }
                    bmpPtr += bmpData.Stride;
                }

                for (int c = 0; c < this.divSector; c++)
                {
                    ColorBgra* ptr = (ColorBgra*)bmpPtr;
                    for (byte s = 0; s <= maxValue; s += this.divSaturation)
                    {
                        byte svalue = (byte)(vmax - s);

                        *ptr = ColorBgra.FromRgb(s, vmax, (byte)(vmax - svalue * (this.divSector - c) / this.divSector));
                        ptr++;
                    }
                    bmpPtr += bmpData.Stride;
                }

                for (int c = 0; c < this.divSector; c++)
                {
                    ColorBgra* ptr = (ColorBgra*)bmpPtr;
                    for (byte s = 0; s <= maxValue; s += this.divSaturation)
                    {
                        byte svalue = (byte)(vmax - s);

                        *ptr = ColorBgra.FromRgb(s, (byte)(vmax - svalue * c / this.divSector), vmax);
                        ptr++;
                    }
                    bmpPtr += bmpData.Stride;
                }


                for (int c = 0; c < this.divSector; c++)
                {
                    ColorBgra* ptr = (ColorBgra*)bmpPtr;
                    for (byte s = 0; s <= maxValue; s += this.divSaturation)
                    {
                        byte svalue = (byte)(vmax - s);

                        *ptr = ColorBgra.FromRgb((byte)(vmax - svalue * (this.divSector - c) / this.divSector), s, vmax);
                        ptr++;
                    }
                    bmpPtr += bmpData.Stride;
                }

                for (int c = 0; c < this.divSector; c++)
                {
                    ColorBgra* ptr = (ColorBgra*)bmpPtr;
                    for (byte s = 0; s <= maxValue; s += this.divSaturation)
                    {
                        byte svalue = (byte)(vmax - s);

                        *ptr = ColorBgra.FromRgb(vmax, s, (byte)(vmax - svalue * c / this.divSector));
                        ptr++;
                    }
                    bmpPtr += bmpData.Stride;
                }
            }

            this.bmp.UnlockBits(bmpData);
        }

        public Color SelectedColor
        {
            get
            {
                return this.selectedColor;
            }
            set
            {
                // An unchanged colour returns before hue, saturation and value are recomputed.
                if (this.selectedColor == value)
                {
                    return;
                }


                this.selectedColor = value;

                // RGB to HSV: value is the largest channel, saturation is the spread divided by
                // it, and hue is the sector of the largest channel plus an offset. For example,
                // (255,128,0) gives max 1 and delta 1, so s = 1 and h = 0.502 * 60 = 30.1, stored
                // as hue 30, saturation 230 and value 255.
                double min, max, delta;
                double r = ((double)this.selectedColor.R) / ((double)255);
                double g = ((double)this.selectedColor.G) / ((double)255);
                double b = ((double)this.selectedColor.B) / ((double)255);

                min = Math.Min(Math.Min(r, g), b);
                max = Math.Max(Math.Max(r, g), b);

                double h, s, v;
                v = max;
                delta = max - min;

                // Black and greys have no hue, so hue and saturation both become 0.
                if (max == 0 || delta == 0)
                {
                    s = 0;
                    h = 0;
                }
                else
                {
                    s = delta / max;

                    if (r == max)
                    {
                        h = (g - b) / delta;
                    }
                    else if (g == max)
                    {
                        h = 2 + (b - r) / delta;
                    }
                    else
                    {
                        h = 4 + (r - g) / delta;
                    }
                }

                h *= 60;
                // A red-dominant colour with blue above green gives a negative h, which is moved
                // into 0..360 here.
                if (h < 0)
                {
                    h += 360;
                }

                this.selectedHue = (int)h;
                // Saturation is scaled to maxValue to match the bitmap axis and HSVToColor.
                this.selectedSaturation = (int)(s * maxValue);
                this.selectedValue = (byte)(v * ((double)255));

                // Only repaints; SelectedColorChanged is not raised for a colour set from code.
                this.Refresh();                    
            }
        }

        protected override void OnPaint(PaintEventArgs pe)
        {
            this.PaintOnRectangle(pe.Graphics, pe.ClipRectangle);

            base.OnPaint(pe);
        }

        protected void PaintOnRectangle(Graphics gr, Rectangle rect)
        {
            this.RenderBitmap();

            // The same rectangle is used as source and destination because the control and the
            // bitmap share one pixel grid.
            gr.DrawImage(this.bmp, rect, rect, GraphicsUnit.Pixel);

            Pen pen = new Pen(Color.Black, 3);
            // The 6x6 ring is centred on the pixel for the selected hue and saturation. Hue 30
            // with divHue 2 puts it at column 15, and saturation 230 with divSaturation 2 puts it
            // at row 115 - 115 = 0 of a 116-row bitmap.
            if (this.orientation == Orientation.Vertical)
            {
                gr.DrawEllipse(pen, new Rectangle(this.selectedHue / this.divHue - 3, this.bmp.Height - 1 - this.selectedSaturation / this.divSaturation - 3, 6, 6));
            }
            else
            {
                gr.DrawEllipse(pen, new Rectangle(this.bmp.Width - 1 - this.selectedSaturation / this.divSaturation - 3, this.selectedHue / this.divHue - 3, 6, 6));
            }
            pen.Dispose();
        }

        protected void RepaintRectangle(Rectangle rect)
        {
            // Paints outside a paint event. PaintOnRectangle copies only rect from the bitmap but
            // draws the ring unclipped, so passing the old ring's area both erases the old ring
            // and draws the new one.
            Graphics gr = this.CreateGraphics();
            this.PaintOnRectangle(gr, rect);
            gr.Dispose();
        }

        /// <summary>
        /// Left empty because the bitmap covers the whole control, so no background is painted
        /// first.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        private event EventHandler selectedColorChanged;
        public event EventHandler SelectedColorChanged
        {
            add
            {
                this.selectedColorChanged += value;
            }
            remove
            {
                this.selectedColorChanged -= value;
            }
        }

        /// <summary>
        /// Called only from OnMouseMove, so code that sets SelectedColor or SelectedValue does not
        /// raise the event.
        /// </summary>
        protected void OnSelectedColorChanged()
        {
            if (this.selectedColorChanged != null)
            {
                selectedColorChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.mouseDown = true;
            // Capture keeps moves arriving after the pointer leaves the control; the clamps in
            // OnMouseMove bring those positions back into range.
            this.Capture = true;

            // Running the move handler makes a single tap select a colour without a drag.
            this.OnMouseMove(e);

            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.mouseDown)
            {
                Rectangle prevrect;
                if (this.orientation == Orientation.Vertical)
                {
                    // The old ring's 12x12 area is taken before hue and saturation change, and it
                    // covers the 6x6 ellipse with its 3-pixel pen.
                    prevrect = new Rectangle(this.selectedHue / this.divHue - 6, this.bmp.Height - 1 - this.selectedSaturation / this.divSaturation - 6, 12, 12);

                    // Example, vertical at 96 dpi: e.X = 90 and e.Y = 15 give hue 180 and
                    // saturation (115 - 15) * 2 = 200.
                    this.selectedHue = e.X * this.divHue;
                    this.selectedSaturation = (this.maxHeight - 1 - e.Y) * this.divSaturation;
                }
                else
                {
                    prevrect = new Rectangle(this.bmp.Width - 1 - this.selectedSaturation / this.divSaturation - 6, this.selectedHue / this.divHue - 6, 12, 12);

                    this.selectedHue = e.Y * this.divHue;
                    this.selectedSaturation = (this.maxWidth - 1 - e.X) * this.divSaturation;
                }


                // Positions outside the control, which are possible under capture, clamp to hue
                // 0..359 and saturation 0..maxValue.
                if (this.selectedHue > 359)
                {
                    this.selectedHue = 359;
                }
                else if (this.selectedHue < 0)
                {
                    this.selectedHue = 0;
                }

                if (this.selectedSaturation > maxValue)
                {
                    this.selectedSaturation = maxValue;
                }
                else if (this.selectedSaturation < 0)
                {
                    this.selectedSaturation = 0;
                }

                // The colour is rebuilt first so that event handlers read the new SelectedColor.
                // The repaint then restores the old ring's area and draws the new ring.
                this.ComputeSelectedColor();

                this.RepaintRectangle(prevrect);

                this.OnSelectedColorChanged();
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (this.mouseDown)
            {
                // A last move applies the release point before the drag ends.
                this.OnMouseMove(e);
            }

            this.mouseDown = false;
            this.Capture = false;

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Inverse of the SelectedColor setter, taking saturation on the 0..maxValue scale and
        /// value on 0..255. For example, hue 30, saturation 230 and value 255 give s = 1, v = 1, hi
        /// = 0 and f = 0.5, so t = 0.5, p = 0, and the result is (255, 127, 0).
        /// </summary>
        public static Color HSVToColor(int selectedHue, int selectedSaturation, int selectedValue)
        {
            double h, s, v;
            double r = 0, g = 0, b = 0;

            // The remainder puts hue 360 back into sector 0.
            h = selectedHue % 360;
            s = ((double)selectedSaturation) / (double)maxValue;
            v = ((double)selectedValue) / (double)255;            

            if (s == 0)
            {
                r = v;
                g = v;
                b = v;
            }
            else
            {
                double f;
                int hi;

                // hi picks one of six 60-degree sectors and f is the position inside it; p, q and
                // t are the low, falling and rising channels.
                double rh = h / 60;
                hi = (int)Math.Floor(rh);
                f = rh - hi;
                double p = v * (1 - s);
                double q = v * (1 - s * f);
                double t = v * (1 - s * (1 - f));

                switch (hi)
                {
                    case 0:
                        {
                            r = v;
                            g = t;
                            b = p;
                            break;
                        }
                    case 1:
                        {
                            r = q;
                            g = v;
                            b = p;
                            break;
                        }
                    case 2:
                        {
                            r = p;
                            g = v;
                            b = t;
                            break;
                        }
                    case 3:
                        {
                            r = p;
                            g = q;
                            b = v;
                            break;
                        }
                    case 4:
                        {
                            r = t;
                            g = p;
                            b = v;
                            break;
                        }
                    case 5:
                        {
                            r = v;
                            g = p;
                            b = q;
                            break;
                        }
                }
            }

            // Each channel is truncated, so 0.5 becomes 127.
            return Color.FromArgb((int)(r * ((double)255)), (int)(g * ((double)255)), (int)(b * ((double)255)));
        }

        protected void ComputeSelectedColor()
        {
            // Uses the held selectedValue, so a brightness set earlier carries into each new hue
            // and saturation pick.
            this.selectedColor = HueSaturationControl.HSVToColor(this.selectedHue, this.selectedSaturation, selectedValue);
        }
    }
}
