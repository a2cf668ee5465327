/*
 * Shows a bitmap magnified by an integer zoom factor in hundredths and turns mouse positions on
 * the control into bitmap pixel coordinates. Scroll offsets are kept in screen pixels of the
 * zoomed image. Whenever the bitmap or the zoom changes, the scroll limits and step sizes are
 * recomputed and handed to the parent ScrollBox, so the control must sit inside one. A press
 * inside the bitmap captures the mouse and raises BitmapMouseDown; later moves and the release are
 * raised as bitmap-coordinate events until the release or ForgetMouseDown. The selected points and
 * the selection rectangle are stored here for the selection tool, and InvalidateBitmap redraws a
 * region of the bitmap at once.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;

using SolriLia.CommonLibrary;



namespace SolriLia.PocketPicture
{
	/// <summary>
	/// This is main area.
	/// It must be located within a <see cref="ScrollBox"/> control so that it could be scrolled.
	/// </summary>
	public partial class BitmapZoomer : Control, IScrollableControl
	{
		private const int SelectionRectThickness = 3;
		private const int SelectionRectOffset = 2;

		public event EventHandler ZoomFactorChanged;

		public event BitmapMouseDownHandler BitmapMouseDown;
		public event BitmapMouseDownHandler BitmapMouseMove;
		public event BitmapMouseDownHandler BitmapMouseUp;
		
		/// <summary>
		/// Bitmap pixel coordinates picked so far. AddSelectedPoint appends to it and draws a
		/// cross; other code clears it.
		/// </summary>
		private List<Point> selectedPoints = new List<Point>();
		/// <summary>
		/// Hands out the live list, so a caller's Clear empties the zoomer's own points.
		/// </summary>
		public List<Point> SelectedPoints
		{
			get {return selectedPoints;}
		}
		
		/// <summary>
		/// Kept in bitmap pixels, not screen pixels; Rectangle.Empty stands for no selection.
		/// </summary>
		private Rectangle selectionRect = Rectangle.Empty;
		public Rectangle SelectionRect
		{
			get {return selectionRect;}
			set {selectionRect = value;}
		}

		/// <summary>
		/// A zoom factor equal to this unit is one screen pixel per bitmap pixel, so 200 doubles
		/// and 50 halves. Every conversion multiplies by zoomFactor and then divides by this unit,
		/// in integer arithmetic.
		/// </summary>
		public const int ZoomFactorUnit = 100;

		private Bitmap bitmap;
		/// <summary>
		/// The setter only stores the reference. Whoever replaces the bitmap disposes the old one,
		/// as CropSelectionAction does.
		/// </summary>
		public Bitmap Bitmap
		{
			get
			{
				return bitmap;
			}

			set
			{
				bitmap = value;
				ChangeSize();
			}
		}
		int zoomFactor;

		/// <summary>
		/// Keeps the bitmap point at the middle of the view in the middle after the change.
		/// Example: at zoom 200 with XScroll 400, Width 240 and a bitmap 1000 wide, oldx is 200 and
		/// the view spans 120 bitmap pixels, so centerX is 260. SetZoom(400, 260, …) then gives
		/// stayX 230 and xScroll 920.
		/// </summary>
		public int ZoomFactor
		{
			get
			{
				return zoomFactor;
			}

			set
			{
				if (zoomFactor != value)
				{
					if (zoomFactor != 0 && bitmap != null && value != 0)
					{
						int oldx = XScroll * ZoomFactorUnit / zoomFactor;
						int oldy = YScroll * ZoomFactorUnit / zoomFactor;
						int centerX, centerY;
						// When less of the bitmap remains to the right than the view can hold, the
						// middle of that remaining part is used instead.
						if (bitmap.Width - oldx < Width * ZoomFactorUnit / zoomFactor)
							centerX = oldx + (bitmap.Width - oldx) / 2;
						else
							centerX = oldx + Width * ZoomFactorUnit / zoomFactor / 2;
						if (bitmap.Height - oldy < Height * ZoomFactorUnit / zoomFactor)
							centerY = oldy + (bitmap.Height - oldy) / 2;
						else
							centerY = oldy + Height * ZoomFactorUnit / zoomFactor / 2;
						SetZoom(value, centerX, centerY);
					}
					else
					{
						// On the first zoom, or when there is no bitmap, the current scroll
						// offsets are kept.
						SetZoom(value, -1, -1);
					}
				}
			}
		}

		public Label debugLabel;

		int showGridOnZoomGreaterThan;
		public int ShowGridOnZoomGreaterThan
		{
			get
			{
				return showGridOnZoomGreaterThan;
			}

			set
			{
				showGridOnZoomGreaterThan = value;
				// Refresh repaints synchronously, so the grid setting shows at once.
				Refresh();
			}
		}

		/// <summary>
		/// Offset of the view into the zoomed image, in screen pixels. The setter only queues a
		/// repaint.
		/// </summary>
		int xScroll;
		public int XScroll
		{
			set
			{
				xScroll = value;
				Invalidate();
			}

			get { return xScroll; }
		}
		
		int yScroll;
		public int YScroll
		{
			set
			{
				yScroll = value;
				Invalidate();
			}

			get { return yScroll; }
		}

		/// <summary>
		/// Scroll extents and steps read through IScrollableControl. ChangeSize recomputes them,
		/// and these setters store a value without repainting.
		/// </summary>
		int xMaxScroll;
		public int XMaxScroll
		{
			set { xMaxScroll = value; }
			get { return xMaxScroll; }
		}
		
		int yMaxScroll;
		public int YMaxScroll
		{
			set { yMaxScroll = value; }
			get { return yMaxScroll; }
		}

		int xSmallChange;
		public int XSmallChange
		{
			set { xSmallChange = value; }
			get { return xSmallChange; }
		}
		
		int ySmallChange;
		public int YSmallChange
		{
			set { ySmallChange = value; }
			get { return ySmallChange; }
		}

		int xLargeChange;
		public int XLargeChange
		{
			set { xLargeChange = value; }
			get { return xLargeChange; }
		}
		
		int yLargeChange;
		public int YLargeChange
		{
			set { yLargeChange = value; }
			get { return yLargeChange; }
		}

		public Control Control
		{
			get { return this; }
		}

		/// <summary>
		/// True from a press accepted on the bitmap until the release or ForgetMouseDown.
		/// </summary>
		bool mouseDownWasOnOurControl;

		public BitmapZoomer() : base()
		{
			InitializeComponent();
		}

		private void ChangeSize()
		{
			if (bitmap != null)
			{
				// Example: a bitmap 320 wide at zoom 250 gives 320*250/100+1 = 801.
				xMaxScroll = bitmap.Width * zoomFactor / ZoomFactorUnit + 1;
				yMaxScroll = bitmap.Height * zoomFactor / ZoomFactorUnit + 1;
				// A small step is one zoomed bitmap pixel, but at least 1: at zoom 50 the quotient
				// is 0, so it becomes 1.
				xSmallChange = Math.Max(zoomFactor / ZoomFactorUnit, 1);
				ySmallChange = Math.Max(zoomFactor / ZoomFactorUnit, 1);
				xLargeChange = Width / 2;
				yLargeChange = Height / 2;
				((ScrollBox)Parent).UpdateScrollBars();
			}
			// Runs even without a bitmap, so the view is repainted.
			Refresh();
		}

		/* Set new zoom and zoom center.
		 * Zoom center is coordinates of bitmap that will be
		 * in center after zoom changes.
		 * If centerX == -1, then current scroll position will be kept
		 */
		public void SetZoom(int newZoomFactor, int centerX, int centerY)
		{
			if (centerX != -1)
			{
				// stayX is the bitmap column that becomes the left edge, clamped at 0. It is then
				// converted back to screen pixels for the scroll offset.
				int stayX = Math.Max(0, centerX - Width*ZoomFactorUnit / newZoomFactor / 2);
				int stayY = Math.Max(0, centerY - Height*ZoomFactorUnit / newZoomFactor / 2);
				xScroll = stayX * newZoomFactor / ZoomFactorUnit;
				yScroll = stayY * newZoomFactor / ZoomFactorUnit;
			}
			zoomFactor = newZoomFactor;
			ChangeSize();
			// Raised after ChangeSize, so handlers already see the new scroll ranges.
			if (ZoomFactorChanged != null)
				ZoomFactorChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Draws the cross straight onto the screen with the current scroll offsets, instead of
		/// waiting for a paint.
		/// </summary>
		public void AddSelectedPoint(int x, int y)
		{
			selectedPoints.Add(new Point(x, y));
			
			Graphics gr = this.CreateGraphics();
			DrawSelectedPoint(x, y, gr, 0, xScroll, yScroll);
			gr.Dispose();
		}

		/// <summary>
		/// Picks a pure channel for the first channel below 128, otherwise black. Example: a pixel
		/// (200, 50, 30) gives green.
		/// </summary>
		private Color GetContrastColor(Color c)
		{
			if (c.R < 128)
				return Color.FromArgb(255, 0, 0);
			else if (c.G < 128)
				return Color.FromArgb(0, 255, 0);
			else if (c.B < 128)
				return Color.FromArgb(0, 0, 255);
			else
				return Color.FromArgb(0, 0, 0);
		}
		
		/// <summary>
		/// Draws an X centred on the zoomed pixel at x*zoom/100 + zoom/100/2 minus the offset.
		/// Example: x 10 at zoom 400 gives a centre of 42 before the offset.
		/// </summary>
		private void DrawSelectedPoint(int x, int y, Graphics gr,
							int grid, int xoffset, int yoffset)
		{
			Color contrast = GetContrastColor(bitmap.GetPixel(x, y));
			Pen pen = new Pen(contrast, 2.0F);

			int delta = 3;
			// Arms are 3 pixels, or half a zoomed pixel above zoom 500: at zoom 800 that is 8/2 =
			// 4.
			if (zoomFactor > 500)
			{
				delta = zoomFactor / ZoomFactorUnit / 2;
			}
			gr.DrawLine(pen,
				x*zoomFactor/ZoomFactorUnit + zoomFactor/ZoomFactorUnit/2 - delta - xoffset,
				y*zoomFactor/ZoomFactorUnit + zoomFactor/ZoomFactorUnit/2 - delta - yoffset,
				x*zoomFactor/ZoomFactorUnit + zoomFactor/ZoomFactorUnit/2 + delta - xoffset,
				y*zoomFactor/ZoomFactorUnit + zoomFactor/ZoomFactorUnit/2 + delta - yoffset);
			gr.DrawLine(pen,
				x*zoomFactor/ZoomFactorUnit + zoomFactor/ZoomFactorUnit/2 - delta - xoffset,
				y*zoomFactor/ZoomFactorUnit + zoomFactor/ZoomFactorUnit/2 + delta - yoffset,
				x*zoomFactor/ZoomFactorUnit + zoomFactor/ZoomFactorUnit/2 + delta - xoffset,
				y*zoomFactor/ZoomFactorUnit + zoomFactor/ZoomFactorUnit/2 - delta - yoffset);
			pen.Dispose();
		}

		#region Event handlers

		protected virtual void OnBitmapMouseDown(int x, int y)
		{
			if (BitmapMouseDown != null)
				BitmapMouseDown(x, y);
		}
		
		protected virtual void OnBitmapMouseMove(int x, int y)
		{
			if (BitmapMouseMove != null)
				BitmapMouseMove(x, y);
		}
		
		protected virtual void OnBitmapMouseUp(int x, int y)
		{
			if (BitmapMouseUp != null)
				BitmapMouseUp(x, y);
		}

		/// <summary>
		/// Lets the next press be handled as a fresh one.
		/// </summary>
		public void ForgetMouseDown()
		{
			mouseDownWasOnOurControl = false;
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (mouseDownWasOnOurControl) {
				// In WM we sometimes previously get two MouseDown events
				// (where there is no previous MouseUp after the first event),
				// and in this case we just simulate MouseMove
				OnMouseMove(e);
			} else if (bitmap != null) {
				// Example: e.X 30 with xScroll 100 at zoom 400 gives (130*100)/400 = bitmap x 32.
				int x = (e.X + xScroll)*ZoomFactorUnit/zoomFactor;
				int y = (e.Y + yScroll)*ZoomFactorUnit/zoomFactor;
				// A press outside the bitmap is ignored, so no capture starts and no later moves
				// are reported.
				if (x >= 0 && x < bitmap.Width && y >= 0 && y < bitmap.Height) {
					// Capture keeps the mouse events coming while the pointer leaves the control
					// during a drag.
					Capture = true;
					mouseDownWasOnOurControl = true;
					OnBitmapMouseDown(x, y);
				}
			}
			base.OnMouseDown(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (bitmap != null && mouseDownWasOnOurControl)
			{
				int x = (e.X + xScroll)*ZoomFactorUnit/zoomFactor;
				int y = (e.Y + yScroll)*ZoomFactorUnit/zoomFactor;
				// Moves outside the bitmap are dropped rather than clamped.
				if (x >= 0 && x < bitmap.Width && y >= 0 && y < bitmap.Height)
				{
					OnBitmapMouseMove(x, y);
				}
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (mouseDownWasOnOurControl) {
				Capture = false;
				mouseDownWasOnOurControl = false;
				
				// No bounds check here, so a release outside the bitmap reports coordinates out of
				// range.
				int x = (e.X + xScroll)*ZoomFactorUnit/zoomFactor;
				int y = (e.Y + yScroll)*ZoomFactorUnit/zoomFactor;
				OnBitmapMouseUp(x, y);
			}
			base.OnMouseUp(e);
		}

		/// <summary>
		/// Left empty so no background erase runs before painting.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		#endregion

		#region Painting

		/// <summary>
		/// Invalidates pixels of bitmap at (x, y, w, h)
		/// </summary>
		public void InvalidateBitmap(int x, int y, int w, int h)
		{
			InvalidateBitmap(x, y, w, h, false);
		}
		
		/// <summary>
		/// Invalidates bitmap with optional redraw of selection
		/// </summary>
		public void InvalidateBitmap(int x, int y, int w, int h, bool updateSelection)
		{
			Graphics gr = CreateGraphics();
			
			// The rectangle is first trimmed to the bitmap's bounds.
			if (x < 0)
				x = 0;
			if (y < 0)
				y = 0;
			if (x + w > bitmap.Width)
				w = bitmap.Width - x;
			if (y + h > bitmap.Height)
				h = bitmap.Height - y;
			
			// Margin in screen pixels around the area: 6 when the selection outline must be
			// redrawn, plus 1 below 100% zoom to cover rounding. Example: (10, 5, 4, 3) at zoom
			// 200, scroll 0, with the selection gives the screen rectangle (14, 4, 20, 18).
			int sh = 0;
			if (updateSelection)
				sh = 6;
			if (zoomFactor < ZoomFactorUnit)
				sh++;
			
			DoPaint(gr, new Rectangle(x*zoomFactor/ZoomFactorUnit - xScroll - sh,
						y*zoomFactor/ZoomFactorUnit - yScroll - sh,
						w*zoomFactor/ZoomFactorUnit + 2*sh,
						h*zoomFactor/ZoomFactorUnit + 2*sh));
						
			gr.Dispose();
		}

		
		protected override void OnPaint(PaintEventArgs pe)
		{
			DoPaint(pe.Graphics, pe.ClipRectangle);
			base.OnPaint(pe);
		}
		
		#endregion

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
		}
		#endregion
	}
}
