using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using SolriLia.CommonLibrary;

namespace SolriLia.PocketPicture
{
	public partial class BitmapZoomer
	{
		/// <summary>
		/// Paints the clip rectangle (control coordinates) off-screen and copies it once: the
		/// zoomed picture and the area beyond it (DrawPixels), the pixel grid above
		/// ShowGridOnZoomGreaterThan, the selected points and the selection frame.
		/// </summary>
		private void DoPaint(Graphics gr, Rectangle clipRectangle)
		{
			Rectangle clip = Rectangle.Intersect(clipRectangle, ClientRectangle);
			if (clip.Width <= 0 || clip.Height <= 0)
				return;

			Bitmap buffer = new Bitmap(clip.Width, clip.Height, ColorBgra.PixelFormat);
			DrawPixels(buffer, clip);
			Graphics g = Graphics.FromImage(buffer);
			g.TranslateTransform(-clip.X, -clip.Y);

			if (bitmap != null && zoomFactor != 0)
			{
				// The bitmap pixels under the clip, by the mapping the mouse handlers use.
				int x0 = Math.Max(0, (clip.Left + xScroll) * ZoomFactorUnit / zoomFactor);
				int y0 = Math.Max(0, (clip.Top + yScroll) * ZoomFactorUnit / zoomFactor);
				int x1 = Math.Min(bitmap.Width, (clip.Right + xScroll) * ZoomFactorUnit / zoomFactor + 1);
				int y1 = Math.Min(bitmap.Height, (clip.Bottom + yScroll) * ZoomFactorUnit / zoomFactor + 1);
				if (x1 > x0 && y1 > y0 && zoomFactor > showGridOnZoomGreaterThan)
				{
					Pen gridPen = new Pen(Color.Gray);
					for (int x = x0; x <= x1; x++)
					{
						int sx = x * zoomFactor / ZoomFactorUnit - xScroll;
						g.DrawLine(gridPen, sx, y0 * zoomFactor / ZoomFactorUnit - yScroll, sx, y1 * zoomFactor / ZoomFactorUnit - yScroll);
					}
					for (int y = y0; y <= y1; y++)
					{
						int sy = y * zoomFactor / ZoomFactorUnit - yScroll;
						g.DrawLine(gridPen, x0 * zoomFactor / ZoomFactorUnit - xScroll, sy, x1 * zoomFactor / ZoomFactorUnit - xScroll, sy);
					}
				}

				foreach (Point p in selectedPoints)
				{
					DrawSelectedPoint(p.X, p.Y, g, 0, xScroll, yScroll);
				}

				if (!selectionRect.IsEmpty)
				{
					// The frame lies SelectionRectOffset pixels outside the rectangle, within the
					// margin InvalidateBitmap repaints for it.
					Rectangle frame = new Rectangle(
						selectionRect.X * zoomFactor / ZoomFactorUnit - xScroll - SelectionRectOffset,
						selectionRect.Y * zoomFactor / ZoomFactorUnit - yScroll - SelectionRectOffset,
						selectionRect.Width * zoomFactor / ZoomFactorUnit + 2 * SelectionRectOffset - 1,
						selectionRect.Height * zoomFactor / ZoomFactorUnit + 2 * SelectionRectOffset - 1);
					g.DrawRectangle(new Pen(Color.Black, SelectionRectThickness), frame);
					Pen dash = new Pen(Color.White);
					dash.DashStyle = DashStyle.Dash;
					g.DrawRectangle(dash, frame);
				}
			}

			g.Dispose();
			gr.DrawImage(buffer, clip.X, clip.Y);
			buffer.Dispose();
		}

		/// <summary>
		/// Fills the buffer for the clip with the zoomed picture, each screen pixel showing the
		/// bitmap pixel the mouse handlers map it to (nearest neighbour), and the back colour
		/// beyond the picture.
		/// </summary>
		private unsafe void DrawPixels(Bitmap buffer, Rectangle clip)
		{
			ColorBgra back = ColorBgra.FromColor(BackColor);
			BitmapData target = buffer.LockBits(new Rectangle(0, 0, clip.Width, clip.Height), ImageLockMode.WriteOnly, ColorBgra.PixelFormat);
			BitmapData source = null;
			int[] columns = new int[clip.Width];
			if (bitmap != null && zoomFactor != 0)
			{
				source = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, ColorBgra.PixelFormat);
				for (int sx = 0; sx < clip.Width; sx++)
				{
					int x = (clip.X + sx + xScroll) * ZoomFactorUnit / zoomFactor;
					columns[sx] = x < bitmap.Width ? x : -1;
				}
			}
			for (int sy = 0; sy < clip.Height; sy++)
			{
				ColorBgra* pTarget = (ColorBgra*)((byte*)target.Scan0.ToPointer() + sy * target.Stride);
				int y = source == null ? -1 : (clip.Y + sy + yScroll) * ZoomFactorUnit / zoomFactor;
				ColorBgra* pSource = y >= 0 && y < bitmap.Height ? (ColorBgra*)((byte*)source.Scan0.ToPointer() + y * source.Stride) : null;
				for (int sx = 0; sx < clip.Width; sx++)
				{
					pTarget[sx] = pSource != null && columns[sx] >= 0 ? pSource[columns[sx]] : back;
				}
			}
			if (source != null)
				bitmap.UnlockBits(source);
			buffer.UnlockBits(target);
		}
	}
}
