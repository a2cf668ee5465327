/*
 * Menu actions for the two Selection submenus. Each constructor sets the parent menu, label, icon
 * name and hint, and each DoAction works on the form's SelectionTool. Replicate, resize and crop
 * need the selection tool to be the current mode with a finished selection; otherwise they show a
 * message. Select all works through Form.SelectionTool without that check. Copy to clipboard, when
 * the tool is active, selects the whole picture for the moment if nothing is selected.
 * base.DoAction runs at the end, except after the early return that follows the no-selection
 * message.
 */
using System;
using System.Drawing;

namespace SolriLia.PocketPicture
{
	/// <summary>
	/// Actions that are available from Selection menu
	/// </summary>

	public class SelectAllAction : Action
	{
		public SelectAllAction()
		{
			ParentName = "Selection2";
			Name = "All";
			ImageName = "SelectAll";
			Hint = "Select all";
		}

		public override void DoAction()
		{
			// Takes the tool from Form.SelectionTool and does not check Form.Mode.
			SelectionTool t = Form.SelectionTool;
			
			t.SelectAll();
			
			base.DoAction();
		}
	}

	public class CopySelectionAction : Action
	{
		public CopySelectionAction()
		{
			ParentName = "Selection1";
			Name = "Replicate selection";
			ImageName = "CopySelectionAction";
			Hint = "Duplicate selection";
		}

		public override void DoAction()
		{
			if (Form.Mode is SelectionTool)
			{
				SelectionTool t = (SelectionTool) Form.Mode;
				if ((t.State == SelectionTool.StateType.NoSelection) ||
					(t.State == SelectionTool.StateType.HasFirstPoint))
				{
					System.Windows.Forms.MessageBox.Show("At first you must select an area");
					return;
				}
				else
				{
					// The next press inside the rectangle stamps a copy and leaves the original in
					// place. Leaving ResizeSelection this way makes the State setter resample the
					// resized pixels.
					t.State = SelectionTool.StateType.CopySelection;
				}
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("At first you must select an area");
			}
			
			base.DoAction();
		}
	}
	
	public class ResizeSelectionAction : Action
	{
		public ResizeSelectionAction()
		{
			ParentName = "Selection1";
			Name = "Resize selection";
			ImageName = "ResizeSelectionAction";
			Hint = "Resize selected part of image";
		}

		public override void DoAction()
		{
			if (Form.Mode is SelectionTool)
			{
				SelectionTool t = (SelectionTool) Form.Mode;
				if ((t.State == SelectionTool.StateType.NoSelection) ||
					(t.State == SelectionTool.StateType.HasFirstPoint))
				{
					System.Windows.Forms.MessageBox.Show("At first you must select an area");
					return;
				}
				else
				{
					// From now on, presses and drags set the rectangle's bottom-right corner.
					t.State = SelectionTool.StateType.ResizeSelection;
				}
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("At first you must select an area");
			}
			
			base.DoAction();
		}
	}

	public class CropSelectionAction : Action
	{
		public CropSelectionAction()
		{
			ParentName = "Selection1";
			Name = "Crop selection";
			ImageName = "CropSelectionAction";
			Hint = "Crop selection as whole image";
		}

		public override void DoAction()
		{
			if (Form.Mode is SelectionTool)
			{
				SelectionTool t = (SelectionTool) Form.Mode;
				if ((t.State == SelectionTool.StateType.NoSelection) ||
					(t.State == SelectionTool.StateType.HasFirstPoint))
				{
					System.Windows.Forms.MessageBox.Show("At first you must select an area");
					return;
				}
				else
				{
					// This assignment first turns a pending resize into the selection bitmap. The
					// clone is taken before Cancel, because Cancel frees the selection through
					// SelectTool.
					t.State = SelectionTool.StateType.MoveSelection;
					Bitmap newBitmap = (Bitmap) t.Selection.Clone();
					t.Cancel();
					
					Form.BitmapZoomer.Bitmap.Dispose();
					// The setter recomputes scroll ranges for the new size; the old bitmap is
					// disposed just before.
					Form.BitmapZoomer.Bitmap = newBitmap;
					Form.PushToUndo();
				}
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("At first you must select an area");
			}
			
			base.DoAction();
		}
	}
	
	public class CopyToClipboardAction : Action
	{
		public CopyToClipboardAction()
		{
			ParentName = "Selection1";
			Name = "Copy to clipboard";
			ImageName = "CopyAction";
			Hint = "Copy selection to clipboard";
		}

		public override void DoAction()
		{
			if (Form.Mode is SelectionTool)
			{
				SelectionTool t = (SelectionTool) Form.Mode;
				bool unselect = false;
				if ((t.State == SelectionTool.StateType.NoSelection) ||
					(t.State == SelectionTool.StateType.HasFirstPoint))
				{
					// Selects everything only for this copy. Cancel below drops that selection
					// again.
					t.SelectAll();
					unselect = true;
				}
				
				// A separate copy, so the clipboard object outlives the selection that Cancel
				// disposes.
				Bitmap newBitmap = new Bitmap(t.Selection);
				System.Windows.Forms.Clipboard.SetDataObject(newBitmap);
				
				if (unselect)
				{
					t.Cancel();
				}
			}
			else
			{
				System.Windows.Forms.MessageBox.Show("At first you must select an area");
			}
			
			base.DoAction();
		}
	}
}
