/*
 * Runs the rectangle selection as a state machine over StateType. A first press stores a corner,
 * dragging sizes the rectangle, and the release lifts the covered pixels into the selection
 * bitmap. After that, presses inside the rectangle pick it up to move it or stamp a copy, and in
 * resize mode presses set its bottom-right corner. The rectangle and first point live on the
 * form's BitmapZoomer, the lifted pixels in selection, and the pixels under the current placement
 * in oldBitmap, which ClearSelection paints back before the next placement. The State setter
 * updates the hint label and, when leaving resize, resamples the selection from the picture.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System;
using System.Diagnostics;

namespace SolriLia.PocketPicture
{
	public class SelectionTool : PaintTool
	{
		#region Public members
		public enum StateType {
			NoSelection,
			HasFirstPoint,
			MoveSelection,
			CopySelection,
			ResizeSelection
		}
		#endregion

		#region Private Members
		/// <summary>
		/// Assigned through State, except where the setter's side effects must be skipped.
		/// </summary>
		private StateType state;
		/// <summary>
		/// Picture pixels covered by the last placement, anchored at SelectionRect's corner. When
		/// null, ClearSelection fills with the palette color.
		/// </summary>
		Bitmap oldBitmap;
		/// <summary>
		/// Lifted pixels. During a resize they are stretched into SelectionRect, so the two sizes
		/// can differ.
		/// </summary>
		Bitmap selection;
		#endregion
		
		#region Public properties
		public StateType State
		{
			set
			{
				// Leaving resize for move or copy takes the stretched image from the picture as
				// the new selection, so later moves keep the new size.
				if (state == StateType.ResizeSelection)
					if (value == StateType.MoveSelection || value == StateType.CopySelection)
					{
						selection.Dispose();
						selection = new Bitmap(
							this.Form.BitmapZoomer.SelectionRect.Width,
							this.Form.BitmapZoomer.SelectionRect.Height,
							System.Drawing.Imaging.PixelFormat.Format32bppRgb);
						Graphics gr = Graphics.FromImage(selection);
						gr.DrawImage(this.Form.BitmapZoomer.Bitmap,
							new Rectangle(0, 0,
							this.Form.BitmapZoomer.SelectionRect.Width,
							this.Form.BitmapZoomer.SelectionRect.Height),
							this.Form.BitmapZoomer.SelectionRect,
							GraphicsUnit.Pixel);
						gr.Dispose();
					}
				
				if (value == StateType.NoSelection)
				{
					Form.HintLabel.Text = "Select first point";
				}
				else if (value == StateType.HasFirstPoint)
				{
					Trace.Assert(Form.BitmapZoomer.SelectedPoints.Count == 1, "Must be one and only one selected point");
					Point p = Form.BitmapZoomer.SelectedPoints[0];
					Form.HintLabel.Text = "(" + p.X + ", " + p.Y + "). Select second point";
				}
				else if (value == StateType.MoveSelection)
				{
					Form.HintLabel.Text = GetSelectionDesc() + "Select background color and move selection";
				}
				else if (value == StateType.CopySelection)
				{
					Form.HintLabel.Text = GetSelectionDesc() + "Select background color and copy selection";
				}
				else if (value == StateType.ResizeSelection)
				{
					Form.HintLabel.Text = GetSelectionDesc() + "Select background color and resize selection";
				}
				
				state = value;
			}
			
			get { return state; }
		}

		public Bitmap Selection
		{
			get{ return selection; }
			set{ selection = value; }
		}
		#endregion

		#region Constructors
		public SelectionTool() : base("Select selection tool and open selection menu")
		{
			this.CreateChildMenu = true;
			this.DisplayCheckBoxIfNoImage = false;
		}
		#endregion
		
		#region Public Methods
		/// <summary>
		/// Clears selection area
		/// </summary>
		public void ClearSelection(Graphics gr)
		{
			// Restores the saved pixels at the rectangle's top-left and then drops them, so they
			// are never restored twice. Without saved pixels, the area is filled with the palette
			// color, which the hints call the background color.
			if (oldBitmap != null)
			{
				gr.DrawImage(oldBitmap,
					new Rectangle(this.Form.BitmapZoomer.SelectionRect.X, this.Form.BitmapZoomer.SelectionRect.Y,
								oldBitmap.Width, oldBitmap.Height),
					new Rectangle(0, 0,
								oldBitmap.Width, oldBitmap.Height),
					GraphicsUnit.Pixel);
				oldBitmap.Dispose();
				oldBitmap = null;
			}
			else
				using (SolidBrush brush = new SolidBrush(this.Form.PaletteSelectedColor))
					gr.FillRectangle(brush, this.Form.BitmapZoomer.SelectionRect);
		}
		#endregion
		
		#region Overrides from PaintTool
		
		public override bool TemporaryTool()
		{
			return true;
		}
		
		/// <summary>
		/// Returns to the empty state and frees both bitmaps; Cancel relies on this.
		/// </summary>
		public override void SelectTool()
		{
			State = StateType.NoSelection;
			
			//clear selection
			if (oldBitmap != null)
				oldBitmap.Dispose();
			oldBitmap = null;
			
			if (selection != null)
				selection.Dispose();
			selection = null;
		}

		public override void MouseDown(int x, int y)
		{
			if (state == StateType.NoSelection)
			{
				Form.BitmapZoomer.AddSelectedPoint(x, y);
				State = StateType.HasFirstPoint;
			}
			else if (state == StateType.MoveSelection ||
					state == StateType.CopySelection)
			{
				// A press inside the rectangle records the grab offset. Example: a rectangle at
				// (10, 20) pressed at (15, 22) gives offsets 5 and 2, so a later move to (30, 40)
				// places it at (25, 38).
				if ((x >= this.Form.BitmapZoomer.SelectionRect.Left) &&
					(y >= this.Form.BitmapZoomer.SelectionRect.Top) &&
					(x < this.Form.BitmapZoomer.SelectionRect.Right) &&
					(y < this.Form.BitmapZoomer.SelectionRect.Bottom))
				{
					xoffset = x - this.Form.BitmapZoomer.SelectionRect.Left;
					yoffset = y - this.Form.BitmapZoomer.SelectionRect.Top;
					// Places the selection where it already is, so a copy is stamped right on the
					// press.
					CopyOrMoveSelection(x - xoffset, y - yoffset);
				}
				else
				{
					// A press outside the rectangle drops the selection and starts a new one with
					// this point as the first corner.
					Cancel();
					Form.BitmapZoomer.AddSelectedPoint(x, y);
					State = StateType.HasFirstPoint;
				}
			}
			else if (state == StateType.ResizeSelection)
			{
				ResizeSelection(x, y);
			}
		}

		/// <summary>
		/// Copy or move bitmap region defined by SelectionRect to (x, y).
		/// Clears SelectionRect.
		/// </summary>
		public void CopyOrMoveSelection(int x, int y)
		{
			Rectangle newRect = new Rectangle(x,
					y,
					this.Form.BitmapZoomer.SelectionRect.Width,
					this.Form.BitmapZoomer.SelectionRect.Height);

			// Steps in order: clear the old place (move only), save the pixels under the new
			// place, draw the selection there, then repaint the union of the old and new
			// rectangles.
			Graphics gr = Graphics.FromImage(this.Form.BitmapZoomer.Bitmap);
			if (state == StateType.MoveSelection)
			{
				ClearSelection(gr);
			}

			// In copy mode the previous under-pixels are dropped without being restored, which
			// leaves the original in place.
			if (oldBitmap != null)
				oldBitmap.Dispose();
			oldBitmap = new Bitmap(this.Form.BitmapZoomer.SelectionRect.Width,
					this.Form.BitmapZoomer.SelectionRect.Height,
					System.Drawing.Imaging.PixelFormat.Format32bppRgb);

			Graphics gr1 = Graphics.FromImage(oldBitmap);
			gr1.DrawImage(this.Form.BitmapZoomer.Bitmap,
						new Rectangle(0, 0, newRect.Width, newRect.Height),
						newRect,
						GraphicsUnit.Pixel);
			gr1.Dispose();
			
			ImageAttributes attrs = new ImageAttributes();
			Bitmap drawn = selection;
			// With the option on, pixels of the current palette color are left out and the picture
			// shows through. They are made transparent in a copy, as libgdiplus ignores colour keys.
			if (this.Form.CurrentColorIsTransparentColorForSelection)
				(drawn = new Bitmap(selection)).MakeTransparent(this.Form.PaletteSelectedColor);
			// Stretches the selection into newRect, which has SelectionRect's size.
			gr.DrawImage(drawn,
						newRect,
						0, 0, selection.Width, selection.Height,
						GraphicsUnit.Pixel,
						attrs);
			gr.Dispose();
			
			int oldl = this.Form.BitmapZoomer.SelectionRect.Left;
			int oldt = this.Form.BitmapZoomer.SelectionRect.Top;
			int newr = this.Form.BitmapZoomer.SelectionRect.Right;
			int newb = this.Form.BitmapZoomer.SelectionRect.Bottom;
			// Example: (10, 10, 20, 20) moved to (15, 12) repaints (10, 10, 25, 22), which covers
			// both the vacated and the new area.
			int oldl2 = Math.Min(oldl, newRect.Left);
			int oldt2 = Math.Min(oldt, newRect.Top);
			int oldr2 = Math.Max(newr, newRect.Right);
			int oldb2 = Math.Max(newb, newRect.Bottom);
			this.Form.BitmapZoomer.SelectionRect = newRect;
			this.Form.BitmapZoomer.InvalidateBitmap(oldl2, oldt2, oldr2 - oldl2, oldb2 - oldt2, true);

			// After the first stamp, copy mode turns into move, so the rest of the drag moves the
			// stamped copy.
			State = StateType.MoveSelection;
		}
		
		private void ResizeSelection(int x, int y)
		{
			// Points above or left of the top-left corner are ignored. Otherwise the corner stays
			// and (x, y) becomes the last pixel inside: a rectangle at (10, 10) pressed at (19,
			// 14) becomes 10x5.
			if ((x < this.Form.BitmapZoomer.SelectionRect.X) || (y < this.Form.BitmapZoomer.SelectionRect.Y))
				return;
				
			Rectangle newRect = new Rectangle(
					this.Form.BitmapZoomer.SelectionRect.X,
					this.Form.BitmapZoomer.SelectionRect.Y,
					x + 1 - this.Form.BitmapZoomer.SelectionRect.X,
					y + 1 - this.Form.BitmapZoomer.SelectionRect.Y);

			Graphics gr = Graphics.FromImage(this.Form.BitmapZoomer.Bitmap);
			// ClearSelection also sets oldBitmap to null, so it can be replaced below.
			ClearSelection(gr);

			oldBitmap = new Bitmap(newRect.Width,
					newRect.Height,
					System.Drawing.Imaging.PixelFormat.Format32bppRgb);

			Graphics gr1 = Graphics.FromImage(oldBitmap);
			gr1.DrawImage(this.Form.BitmapZoomer.Bitmap,
						new Rectangle(0, 0, newRect.Width, newRect.Height),
						newRect,
						GraphicsUnit.Pixel);
			gr1.Dispose();
			
			ImageAttributes attrs = new ImageAttributes();
			Bitmap drawn = selection;
			if (this.Form.CurrentColorIsTransparentColorForSelection)
				(drawn = new Bitmap(selection)).MakeTransparent(this.Form.PaletteSelectedColor);
			gr.DrawImage(drawn,
						newRect,
						0, 0, selection.Width, selection.Height,
						GraphicsUnit.Pixel,
						attrs);
			gr.Dispose();
			
			int oldl = this.Form.BitmapZoomer.SelectionRect.Left;
			int oldt = this.Form.BitmapZoomer.SelectionRect.Top;
			int newr = this.Form.BitmapZoomer.SelectionRect.Right;
			int newb = this.Form.BitmapZoomer.SelectionRect.Bottom;
			int oldl2 = Math.Min(oldl, newRect.Left);
			int oldt2 = Math.Min(oldt, newRect.Top);
			int oldr2 = Math.Max(newr, newRect.Right);
			int oldb2 = Math.Max(newb, newRect.Bottom);
			this.Form.BitmapZoomer.SelectionRect = newRect;
			this.Form.BitmapZoomer.InvalidateBitmap(oldl2, oldt2, oldr2 - oldl2, oldb2 - oldt2, true);
		}

		/// <summary>
		/// Lifts the pixels under SelectionRect into selection, forgets the first corner and enters
		/// move mode. oldBitmap is left alone, so after a fresh selection the first move fills the
		/// vacated place with the palette color.
		/// </summary>
		public void FillSelection()
		{
			if (selection != null)
				selection.Dispose();
			selection = new Bitmap(this.Form.BitmapZoomer.SelectionRect.Width,
					this.Form.BitmapZoomer.SelectionRect.Height,
					System.Drawing.Imaging.PixelFormat.Format32bppRgb);
			Graphics gr = Graphics.FromImage(selection);
			gr.DrawImage(this.Form.BitmapZoomer.Bitmap,
					new Rectangle(0, 0,
					this.Form.BitmapZoomer.SelectionRect.Width,
					this.Form.BitmapZoomer.SelectionRect.Height),
					this.Form.BitmapZoomer.SelectionRect,
					GraphicsUnit.Pixel);
			gr.Dispose();
			
			this.Form.BitmapZoomer.SelectedPoints.Clear();
			
			State = StateType.MoveSelection;
		}
		
		public override void MouseUp()
		{
			if (state == StateType.HasFirstPoint)
			{
				// A zero-size rectangle means no move followed the first press, so a plain click
				// is cancelled.
				if ((this.Form.BitmapZoomer.SelectionRect.Width == 0) ||
					(this.Form.BitmapZoomer.SelectionRect.Height == 0))
				{
					Cancel();
				}
				else
				{
					FillSelection();
				}
			}
			else if (state == StateType.MoveSelection ||
					state == StateType.ResizeSelection)
			{
				// Each completed drag of a move or resize is one undo step. A resize lasts a
				// single drag, and the State setter then resamples it.
				Form.PushToUndo();
				if (state == StateType.ResizeSelection)
					State = StateType.MoveSelection;
			}
		}

		public override void MouseMove(int x, int y)
		{
			if (state == StateType.HasFirstPoint)
			{
				Trace.Assert(Form.BitmapZoomer.SelectedPoints.Count == 1, "Must be one and only one selected point");
				Point p = Form.BitmapZoomer.SelectedPoints[0];
				// The rectangle spans both points inclusively. Example: first point (5, 8) and
				// pointer (2, 10) give (2, 8, 4, 3).
				int l = Math.Min(p.X, x);
				int t = Math.Min(p.Y, y);
				int w = Math.Abs(p.X - x) + 1;
				int h = Math.Abs(p.Y - y) + 1;
				Rectangle newRect = new Rectangle(l, t, w, h);
				int oldl = newRect.Left;
				int oldt = newRect.Top;
				int oldr = newRect.Right;
				int oldb = newRect.Bottom;
				// The union with the previous rectangle is repainted, so shrinking erases the old
				// outline.
				if ((this.Form.BitmapZoomer.SelectionRect.Width != 0) &&
					(this.Form.BitmapZoomer.SelectionRect.Height != 0))
				{
					oldl = Math.Min(this.Form.BitmapZoomer.SelectionRect.Left, oldl);
					oldt = Math.Min(this.Form.BitmapZoomer.SelectionRect.Top, oldt);
					oldr = Math.Max(this.Form.BitmapZoomer.SelectionRect.Right, oldr);
					oldb = Math.Max(this.Form.BitmapZoomer.SelectionRect.Bottom, oldb);
				}
				this.Form.BitmapZoomer.SelectionRect = newRect;
				this.Form.BitmapZoomer.InvalidateBitmap(oldl, oldt, oldr-oldl, oldb-oldt, true);
				this.Form.HintLabel.Text = GetSelectionDesc();
				// Refreshed at once so the label follows the drag.
				this.Form.HintLabel.Refresh();
			}
			else if (state == StateType.MoveSelection ||
					state == StateType.CopySelection)
			{
				CopyOrMoveSelection(x - xoffset, y - yoffset);
			}
			else if (state == StateType.ResizeSelection)
			{
				ResizeSelection(x, y);
			}
		}
		
		public override void DoAction()
		{
			// Shows both selection submenus. A second choice of the tool while it is resizing ends
			// the resize.
			this.Form.ShowMenus(this.Form.Selection1, this.Form.Selection2);
			this.Form.SetActiveMainMenuItem(this);
			CloseDropDownOnClick = true;
			if (Form.Mode == this)
			{
				if (State == StateType.ResizeSelection)
				{
					State = StateType.MoveSelection;
				}
			}
			
			base.DoAction();
		}
		
		private string GetSelectionDesc()
		{
			// Formats as "(x, y), WxH " with a trailing space so callers can append a hint.
			return "(" + Form.BitmapZoomer.SelectionRect.X +
				   ", " + Form.BitmapZoomer.SelectionRect.Y +
				   "), " + Form.BitmapZoomer.SelectionRect.Width +
				   "x" + Form.BitmapZoomer.SelectionRect.Height +
				   " ";
		}
		
		public override void Cancel()
		{
			if (state == StateType.HasFirstPoint)
			{
				Form.BitmapZoomer.SelectedPoints.Clear();
				Form.BitmapZoomer.Refresh();
				SelectTool();
			}
			else if (state == StateType.MoveSelection ||
					state == StateType.CopySelection ||
					state == StateType.ResizeSelection)
			{
				Form.BitmapZoomer.SelectionRect = Rectangle.Empty;
				Form.BitmapZoomer.Refresh();
				SelectTool();
			}
			
			base.Cancel();
		}
		
		public override bool CanCancel()
		{
			// Only the empty state has nothing to cancel.
			return (state != StateType.NoSelection);
		}
		
		/// <summary>
		/// Rotates or flips the selection in place, keeping its top-left corner: a rotation of a
		/// non-square selection swaps its width and height. The change is one undo step.
		/// </summary>
		public void RotateFlipSelection(RotateFlipType type)
		{
			if (Form.Mode != this || state == StateType.NoSelection || state == StateType.HasFirstPoint)
			{
				System.Windows.Forms.MessageBox.Show("At first you must select an area");
				return;
			}
			// A pending resize is snapshotted first, as for the other selection actions.
			State = StateType.MoveSelection;
			Rectangle rect = this.Form.BitmapZoomer.SelectionRect;
			Graphics gr = Graphics.FromImage(this.Form.BitmapZoomer.Bitmap);
			// Vacates the old place, restoring the saved pixels or filling with the palette color.
			ClearSelection(gr);
			gr.Dispose();

			// libgdiplus frees the pixels of a bitmap that has been drawn on twice when it rotates
			// it, so a fresh copy of the pixels is turned instead.
			Rectangle all = new Rectangle(0, 0, selection.Width, selection.Height);
			Bitmap turned = new Bitmap(selection.Width, selection.Height, selection.PixelFormat);
			BitmapData from = selection.LockBits(all, ImageLockMode.ReadOnly, selection.PixelFormat);
			BitmapData to = turned.LockBits(all, ImageLockMode.WriteOnly, selection.PixelFormat);
			// Both bitmaps share one pixel format and size, so copying Stride*Height bytes moves
			// every row unchanged.
			byte[] pixels = new byte[from.Stride * from.Height];
			System.Runtime.InteropServices.Marshal.Copy(from.Scan0, pixels, 0, pixels.Length);
			System.Runtime.InteropServices.Marshal.Copy(pixels, 0, to.Scan0, pixels.Length);
			selection.UnlockBits(from);
			turned.UnlockBits(to);
			turned.RotateFlip(type);
			selection.Dispose();
			selection = turned;

			// Drawn back as a copy, since the old place is already cleared.
			this.Form.BitmapZoomer.SelectionRect = new Rectangle(rect.X, rect.Y, selection.Width, selection.Height);
			// Set on the field to skip the setter; copy mode keeps CopyOrMoveSelection from
			// clearing again, and its final State assignment updates the hint.
			state = StateType.CopySelection;
			CopyOrMoveSelection(rect.X, rect.Y);
			// CopyOrMoveSelection only repaints the new rectangle here, so the old footprint is
			// repainted separately.
			this.Form.BitmapZoomer.InvalidateBitmap(rect.X, rect.Y, rect.Width, rect.Height, true);
			Form.PushToUndo();
		}

		public void SelectAll()
		{
			// What lay under an earlier placement belongs to that area; the whole picture has
			// nothing under it.
			if (oldBitmap != null)
				oldBitmap.Dispose();
			oldBitmap = null;
			// The whole picture becomes the rectangle; FillSelection lifts it and enters move
			// mode, and the full repaint shows the outline.
			Form.BitmapZoomer.SelectionRect = new Rectangle(0, 0, Form.BitmapZoomer.Bitmap.Width, Form.BitmapZoomer.Bitmap.Height);
			FillSelection();
			Form.BitmapZoomer.InvalidateBitmap(0, 0,
				Form.BitmapZoomer.Bitmap.Width, Form.BitmapZoomer.Bitmap.Height, true);
		}
		#endregion

		/// <summary>
		/// Grab point inside the rectangle, recorded on a press and kept by MouseMove while
		/// dragging.
		/// </summary>
		private int xoffset;
		private int yoffset;
	}
}
