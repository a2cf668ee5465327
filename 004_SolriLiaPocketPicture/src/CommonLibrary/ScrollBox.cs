using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolriLia.CommonLibrary
{
    /// <summary>
    /// A control that paints a virtual area larger than itself and is scrolled by a
    /// <see cref="ScrollBox"/>. All values are in screen pixels.
    /// </summary>
    public interface IScrollableControl
    {
        int XScroll { get; set; }
        int YScroll { get; set; }
        int XMaxScroll { get; set; }
        int YMaxScroll { get; set; }
        int XSmallChange { get; set; }
        int YSmallChange { get; set; }
        int XLargeChange { get; set; }
        int YLargeChange { get; set; }
        Control Control { get; }
    }

    /// <summary>
    /// Container for one <see cref="IScrollableControl"/>: the child is sized to the visible
    /// area, and scroll bars appear when its virtual area is larger and drive its scroll values.
    /// </summary>
    public class ScrollBox : Control
    {
        private HScrollBar hScrollBar = new HScrollBar();
        private VScrollBar vScrollBar = new VScrollBar();
        private IScrollableControl child;
        private bool updating;

        public ScrollBox()
        {
            hScrollBar.Visible = false;
            vScrollBar.Visible = false;
            hScrollBar.ValueChanged += new EventHandler(hScrollBar_ValueChanged);
            vScrollBar.ValueChanged += new EventHandler(vScrollBar_ValueChanged);
            Controls.Add(hScrollBar);
            Controls.Add(vScrollBar);
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (e.Control is IScrollableControl)
            {
                child = (IScrollableControl)e.Control;
                UpdateScrollBars();
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            UpdateScrollBars();
        }

        /// <summary>
        /// Re-reads the child's scroll range, shows or hides the scroll bars, sizes the child to
        /// the visible area and keeps its scroll position within range.
        /// </summary>
        public void UpdateScrollBars()
        {
            if (child == null || updating)
            {
                return;
            }
            updating = true;
            int width = ClientSize.Width;
            int height = ClientSize.Height;
            bool horizontal = child.XMaxScroll > width;
            bool vertical = child.YMaxScroll > (horizontal ? height - hScrollBar.Height : height);
            if (vertical && !horizontal)
            {
                horizontal = child.XMaxScroll > width - vScrollBar.Width;
            }
            if (horizontal)
            {
                height -= hScrollBar.Height;
            }
            if (vertical)
            {
                width -= vScrollBar.Width;
            }
            width = Math.Max(width, 1);
            height = Math.Max(height, 1);

            child.Control.Bounds = new Rectangle(0, 0, width, height);
            child.XScroll = horizontal ? Math.Max(0, Math.Min(child.XScroll, child.XMaxScroll - width)) : 0;
            child.YScroll = vertical ? Math.Max(0, Math.Min(child.YScroll, child.YMaxScroll - height)) : 0;

            SetBar(hScrollBar, horizontal, new Rectangle(0, height, width, hScrollBar.Height),
                child.XMaxScroll, width, child.XSmallChange, child.XScroll);
            SetBar(vScrollBar, vertical, new Rectangle(width, 0, vScrollBar.Width, height),
                child.YMaxScroll, height, child.YSmallChange, child.YScroll);
            updating = false;
        }

        /// <summary>
        /// A scroll bar whose thumb is the visible part of the range: its value runs from 0 to
        /// range - visible.
        /// </summary>
        private static void SetBar(ScrollBar bar, bool visible, Rectangle bounds, int range, int page, int smallChange, int value)
        {
            bar.Visible = visible;
            if (!visible)
            {
                return;
            }
            bar.Bounds = bounds;
            bar.Minimum = 0;
            bar.Maximum = range - 1;
            bar.LargeChange = page;
            bar.SmallChange = smallChange;
            bar.Value = value;
        }

        private void hScrollBar_ValueChanged(object sender, EventArgs e)
        {
            if (child != null && !updating)
            {
                child.XScroll = hScrollBar.Value;
            }
        }

        private void vScrollBar_ValueChanged(object sender, EventArgs e)
        {
            if (child != null && !updating)
            {
                child.YScroll = vScrollBar.Value;
            }
        }
    }
}
