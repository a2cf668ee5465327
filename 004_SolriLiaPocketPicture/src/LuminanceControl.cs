/*
 * Draws a brightness slider for one colour: a cached gradient from that colour at full strength
 * down to black, framed in grey, with a triangle arrow at the selected value from 0 to 255.
 * RenderBitmap rebuilds the gradient only when the colour or control size has changed or the
 * Orientation setter has dropped it. Painting composes the frame, gradient and arrow in an
 * offscreen bitmap the size of the clip. A drag turns the pointer position into SelectedValue,
 * repaints and raises SelectedValueChanged, while setting either property from code only repaints.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using SolriLia.CommonLibrary;
using System.Drawing.Imaging;

namespace SolriLia.PocketPicture
{
    public class LuminanceControl : Control
    {
        /// <summary>
        /// Ranges from 0 for black to 255 for the full colour; both the arrow position and a
        /// dragged position map to this range.
        /// </summary>
        private int selectedValue = 128;
        private Color selectedColor = Color.White;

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
                // Dropping the gradient makes the next paint rebuild it for the new axes.
                if (this.bmp != null)
                {
                    this.bmp.Dispose();
                    this.bmp = null;
                }

                this.Invalidate();
            }
        }

        public Color SelectedColor
        {
            get
            {
                return this.selectedColor;
            }
            set
            {
                if (this.selectedColor == value)
                {
                    return;
                }

                // A new colour no longer matches bitmapRenderedForColor, so the next paint
                // rebuilds the gradient.
                this.selectedColor = value;
                this.Refresh();
            }
        }

        public int SelectedValue
        {
            get
            {
                return this.selectedValue;
            }
            set
            {
                if (this.selectedValue == value)
                {
                    return;
                }

                // Repaints without raising SelectedValueChanged.
                this.selectedValue = value;
                this.Refresh();
            }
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
        /// The colour the cached gradient was drawn for. Both colours start as White, but bmp is
        /// still null, so the first paint renders anyway.
        /// </summary>
        private Color bitmapRenderedForColor = Color.White;
        /// <summary>
        /// The control size the cached gradient was drawn for; a resize rebuilds it too.
        /// </summary>
        private Size bitmapRenderedForSize;

        /// <summary>
        /// Draws the gradient into a bitmap half the control's thickness and two pixels shorter
        /// along its length; PaintOnRectangle puts it one pixel inside the grey frame and the arrow
        /// in the other half.
        /// </summary>
        public unsafe void RenderBitmap()
        {
            if (this.bitmapRenderedForColor == this.selectedColor && this.bitmapRenderedForSize == this.Size && this.bmp != null)
            {
                return;
            }

            if (this.bmp != null)
            {
                this.bmp.Dispose();
                this.bmp = null;
            }

            this.bitmapRenderedForColor = this.selectedColor;
            this.bitmapRenderedForSize = this.Size;

            if (this.orientation == Orientation.Vertical)
            {
                this.bmp = new Bitmap(this.Width / 2, this.Height - 2, PixelFormat.Format32bppRgb);
                

                BitmapData bmpData = this.bmp.LockBits(new Rectangle(0, 0, this.bmp.Width, this.bmp.Height), ImageLockMode.ReadWrite, ColorBgra.PixelFormat);
                byte* bmpPtr = (byte*)bmpData.Scan0.ToPointer();

                int max = this.bmp.Height - 1;
                // Intensity y/max of the colour, with y counting down while the rows are written
                // top down, so the top row is the full colour and the bottom row is black. The
                // bitmap must be at least 2 rows high, because max is a divisor.
                for (int y = max; y >= 0; y--)
                {
                    // Example: a 100-row bitmap (max 99) and the colour (200,100,50) give row y =
                    // 49 the colour (98, 49, 24).
                    ColorBgra color = ColorBgra.FromRgb((byte)(this.bitmapRenderedForColor.R * y / max), (byte)(this.bitmapRenderedForColor.G * y / max), (byte)(this.bitmapRenderedForColor.B * y / max));
                    ColorBgra* ptr = (ColorBgra*)bmpPtr;
                    for (int x = 0; x < this.bmp.Width; x++)
                    {
                        *ptr = color;
                        ptr++;
                    }

                    bmpPtr += bmpData.Stride;
                }

                this.bmp.UnlockBits(bmpData);
            }
            else
            {
                this.bmp = new Bitmap(this.Width - 2, this.Height / 2, PixelFormat.Format32bppRgb);
                

                BitmapData bmpData = this.bmp.LockBits(new Rectangle(0, 0, this.bmp.Width, this.bmp.Height), ImageLockMode.ReadWrite, ColorBgra.PixelFormat);
                byte* bmpPtr = (byte*)bmpData.Scan0.ToPointer();


                // Horizontal case: x counts down across each row, so the left column is the full
                // colour and the right column is black; the bitmap needs at least 2 columns
                // because max is a divisor.
                int max = this.bmp.Width - 1;
                for (int y = 0; y < this.bmp.Height; y++)
                {
                    ColorBgra* ptr = (ColorBgra*)bmpPtr;
                    for (int x = max; x >= 0; x--)
                    {
                        ColorBgra color = ColorBgra.FromRgb((byte)(this.bitmapRenderedForColor.R * x / max), (byte)(this.bitmapRenderedForColor.G * x / max), (byte)(this.bitmapRenderedForColor.B * x / max));
                        *ptr = color;
                        ptr++;
                    }

                    bmpPtr += bmpData.Stride;
                }

                this.bmp.UnlockBits(bmpData);
            }
        }

        protected void PaintOnRectangle(Graphics graphics, Rectangle rect)
        {
            this.RenderBitmap();

            // An empty clip would make the Bitmap constructor throw, so nothing is painted.
            if (rect.Width == 0 || rect.Height == 0)
            {
                return;
            }

            Bitmap backBmp;
            try
            {
                // The frame, gradient and arrow are drawn into this clip-sized bitmap first and
                // reach the target in one DrawImage call.
                backBmp = new Bitmap(rect.Width, rect.Height);
            }
            catch (Exception exc)
            {
                // If the offscreen bitmap cannot be created, the message is drawn at the top left
                // in place of the slider.
                graphics.DrawString("Error " + exc.Message, new Font("Arial", 8.0F, FontStyle.Regular), new SolidBrush(Color.Black), 0.0F, 0.0F);
                return;
            }

            Graphics gr = Graphics.FromImage(backBmp);
            gr.FillRectangle(new SolidBrush(this.BackColor), new Rectangle(0, 0, rect.Width, rect.Height));

            // All shapes use control coordinates shifted by the clip origin, so they land in the
            // right place inside the clip-sized bitmap.
            gr.DrawRectangle(new Pen(Color.Gray), new Rectangle(-rect.Left, -rect.Top, this.bmp.Width, this.bmp.Height));
            // The gradient sits one pixel inside the frame. Intersecting with the clip-sized area
            // copies only the visible part of it, read from the matching source pixels.
            Rectangle rsect = Rectangle.Intersect(new Rectangle(1 - rect.Left, 1 - rect.Top, this.bmp.Width, this.bmp.Height), new Rectangle(0, 0, rect.Width, rect.Height));
            gr.DrawImage(this.bmp, rsect, new Rectangle(rsect.X - 1 + rect.Left, rsect.Y - 1 + rect.Top, rsect.Width, rsect.Height), GraphicsUnit.Pixel);

            if (this.orientation == Orientation.Vertical)
            {
                // Value 255 puts the arrow tip one pixel down, at the first gradient row, and
                // value 0 puts it at bmp.Height + 1. With value 128 and a 100-row gradient, 127 *
                // 100 / 255 = 49, so the tip is at 50.
                int arrowPosY = ((255 - this.selectedValue) * this.bmp.Height) / 255 + 1 - rect.Top;
                // The tip is 4 pixels right of the gradient and the base is at Width - 3. The
                // half-height equals that span, so the sides slope at 45 degrees. The fill is the
                // colour scaled by value / 255, the same scaling the gradient uses.
                gr.FillPolygon(new SolidBrush(Color.FromArgb(this.bitmapRenderedForColor.R * this.selectedValue / 255, this.bitmapRenderedForColor.G * this.selectedValue / 255, this.bitmapRenderedForColor.B * this.selectedValue / 255)), new Point[] { new Point(4 + this.bmp.Width - rect.Left, arrowPosY), new Point(this.Width - 3 - rect.Left, arrowPosY - (this.Width - 3 - 4 - this.bmp.Width)), new Point(this.Width - 3 - rect.Left, arrowPosY + (this.Width - 3 - 4 - this.bmp.Width)) });
                gr.DrawPolygon(new Pen(Color.Gray), new Point[] { new Point(4 + this.bmp.Width - rect.Left, arrowPosY), new Point(this.Width - 3 - rect.Left, arrowPosY - (this.Width - 3 - 4 - this.bmp.Width)), new Point(this.Width - 3 - rect.Left, arrowPosY + (this.Width - 3 - 4 - this.bmp.Width)) });
            }
            else
            {
                // The same arrow turned to point up from below the gradient, placed by x instead
                // of y.
                int arrowPosX = ((255 - this.selectedValue) * this.bmp.Width) / 255 + 1 - rect.Left;
                gr.FillPolygon(new SolidBrush(Color.FromArgb(this.bitmapRenderedForColor.R * this.selectedValue / 255, this.bitmapRenderedForColor.G * this.selectedValue / 255, this.bitmapRenderedForColor.B * this.selectedValue / 255)), new Point[] { new Point(arrowPosX, 4 + this.bmp.Height - rect.Top), new Point(arrowPosX - (this.Height - 3 - 4 - this.bmp.Height), this.Height - 3 - rect.Top), new Point(arrowPosX + (this.Height - 3 - 4 - this.bmp.Height), this.Height - 3 - rect.Top) });
                gr.DrawPolygon(new Pen(Color.Gray), new Point[] { new Point(arrowPosX, 4 + this.bmp.Height - rect.Top), new Point(arrowPosX - (this.Height - 3 - 4 - this.bmp.Height), this.Height - 3 - rect.Top), new Point(arrowPosX + (this.Height - 3 - 4 - this.bmp.Height), this.Height - 3 - rect.Top) }); 
            }

            gr.Dispose();

            graphics.DrawImage(backBmp, new Rectangle(0, 0, backBmp.Width, backBmp.Height), rect, GraphicsUnit.Pixel);
            
            backBmp.Dispose();
        }

        protected void RepaintRectangle(Rectangle rect)
        {
            Graphics gr = this.CreateGraphics();
            this.PaintOnRectangle(gr, rect);
            gr.Dispose();
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            this.PaintOnRectangle(e.Graphics, e.ClipRectangle);

            base.OnPaint(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.mouseDown = true;
            // Capture keeps moves arriving off the control, and the move handler then sets the
            // value at the tapped point.
            this.Capture = true;

            this.OnMouseMove(e);

            base.OnMouseDown(e);
        }

        private event EventHandler selectedValueChanged;
        public event EventHandler SelectedValueChanged
        {
            add
            {
                this.selectedValueChanged += value;
            }
            remove
            {
                this.selectedValueChanged -= value;
            }
        }

        protected void OnSelectedValueChanged()
        {
            if (this.selectedValueChanged != null)
            {
                selectedValueChanged(this, EventArgs.Empty);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (this.mouseDown)
            {
                // A change of orientation or size since the last paint drops the gradient, and the
                // value is taken from the one drawn next.
                this.RenderBitmap();
                if (this.orientation == Orientation.Vertical)
                {
                    // Inverse of the arrow position: on a 100-row gradient, e.Y = 51 gives 255 -
                    // 50 * 255 / 100 = 128. The division truncates toward zero, so e.Y = 0 gives
                    // 257 before the clamp.
                    this.selectedValue = 255 - ((e.Y - 1) * 255) / this.bmp.Height;
                }
                else
                {
                    this.selectedValue = 255 - ((e.X - 1) * 255) / this.bmp.Width;
                }
                
                // Positions past either end, possible while the mouse is captured, clamp to
                // 0..255.
                if (this.selectedValue < 0)
                {
                    this.selectedValue = 0;
                }
                else if (this.selectedValue > 255)
                {
                    this.selectedValue = 255;
                }

                // The whole control is repainted before handlers are told. The event is raised on
                // every move during a drag, even when the value is unchanged.
                this.Refresh();
                this.OnSelectedValueChanged();
            }

            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (this.mouseDown)
            {
                // The release point sets the final value before capture is released.
                this.OnMouseMove(e);
            }
            this.mouseDown = false;
            this.Capture = false;

            base.OnMouseUp(e);
        }
    }
}
