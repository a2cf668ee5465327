using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolriLia.CommonLibrary
{
    /// <summary>
    /// A toolbar button: shows image <see cref="ImageIndex"/> of its image list, or its text when
    /// it has no image, and can be shown pushed.
    /// </summary>
    public class ToolElement : Control
    {
        private const int CheckBoxSize = 10;
        private ImageList imageList;
        private int imageIndex = -1;
        private bool pushed;
        private bool showImage = true;
        private bool checkBox;
        private Control dropDown;

        public ToolElement(string text, ImageList imageList)
        {
            Text = text;
            this.imageList = imageList;
        }

        public int ImageIndex
        {
            get { return imageIndex; }
            set
            {
                imageIndex = value;
                Invalidate();
            }
        }

        public bool Pushed
        {
            get { return pushed; }
            set
            {
                pushed = value;
                Invalidate();
            }
        }

        /// <summary>
        /// False shows the text even when there is an image (text-only menus).
        /// </summary>
        public bool ShowImage
        {
            get { return showImage; }
            set { showImage = value; }
        }

        /// <summary>
        /// An element without an image is drawn as a check box, checked while pushed.
        /// </summary>
        public bool CheckBox
        {
            get { return checkBox; }
            set { checkBox = value; }
        }

        /// <summary>
        /// The control <see cref="ToolPanel.DisplayDropDownMenu"/> shows under this element.
        /// </summary>
        public Control DropDown
        {
            get { return dropDown; }
            set { dropDown = value; }
        }

        /// <summary>
        /// The panel this element sits in.
        /// </summary>
        public ToolPanel Panel
        {
            get { return Parent as ToolPanel; }
        }

        private bool HasImage
        {
            get { return showImage && imageIndex >= 0 && imageIndex < imageList.Images.Count; }
        }

        /// <summary>
        /// The width the element needs for its image or text.
        /// </summary>
        public int PreferredWidth
        {
            get
            {
                if (HasImage)
                {
                    return imageList.ImageSize.Width + 8;
                }
                int width = TextRenderer.MeasureText(Text, Font).Width + 8;
                return checkBox ? width + CheckBoxSize + 4 : width;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics gr = e.Graphics;
            gr.FillRectangle(new SolidBrush(pushed && !(checkBox && !HasImage) ? SystemColors.ControlDark : SystemColors.Control), ClientRectangle);
            gr.DrawRectangle(new Pen(pushed ? SystemColors.ControlDarkDark : SystemColors.ControlLight), 0, 0, Width - 1, Height - 1);
            if (HasImage)
            {
                gr.DrawImage(imageList.Images[imageIndex], (Width - imageList.ImageSize.Width) / 2, (Height - imageList.ImageSize.Height) / 2);
            }
            else
            {
                int x = 4;
                if (checkBox)
                {
                    Rectangle box = new Rectangle(x, (Height - CheckBoxSize) / 2, CheckBoxSize, CheckBoxSize);
                    gr.DrawRectangle(new Pen(ForeColor), box);
                    if (pushed)
                    {
                        gr.DrawLine(new Pen(ForeColor, 2), box.Left + 2, box.Top + 5, box.Left + 4, box.Bottom - 2);
                        gr.DrawLine(new Pen(ForeColor, 2), box.Left + 4, box.Bottom - 2, box.Right - 2, box.Top + 2);
                    }
                    x += CheckBoxSize + 4;
                }
                TextRenderer.DrawText(gr, Text, Font, new Rectangle(x, 0, Width - x, Height), ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
            }
            base.OnPaint(e);
        }
    }

    /// <summary>
    /// A row of <see cref="ToolElement"/>s, and the host of the drop-downs opened from them.
    /// </summary>
    public class ToolPanel : Control
    {
        private static Panel openDropDown;
        private static ToolElement openDropDownElement;
        private static IDropDownControl openDropDownContent;

        private const int RowHeight = 26;

        public ToolPanel()
        {
            Height = RowHeight;
            Dock = DockStyle.Top;
        }

        public void Add(ToolElement element)
        {
            Controls.Add(element);
            LayoutElements();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            LayoutElements();
        }

        /// <summary>
        /// Places the elements left to right, each as wide as it needs, in as many rows as the
        /// panel's width requires.
        /// </summary>
        public void LayoutElements()
        {
            int x = 0;
            int y = 0;
            foreach (Control c in Controls)
            {
                ToolElement element = c as ToolElement;
                if (element != null)
                {
                    int width = element.PreferredWidth;
                    if (x > 0 && x + width > Width)
                    {
                        x = 0;
                        y += RowHeight;
                    }
                    element.Bounds = new Rectangle(x, y + 1, width, RowHeight - 2);
                    x += width + 1;
                }
            }
            if (Height != y + RowHeight)
            {
                Height = y + RowHeight;
            }
        }

        /// <summary>
        /// Shows the element's own drop-down control under it, or closes it when it is open.
        /// </summary>
        public void DisplayDropDownMenu(ToolElement element)
        {
            if (CloseDropDownOf(element) || element.DropDown == null)
            {
                return;
            }
            Form form = FindForm();
            Point location = form.PointToClient(element.PointToScreen(new Point(0, element.Height)));
            Size size = element.DropDown.Size;
            Open(element, null, element.DropDown, new Rectangle(
                Math.Max(0, Math.Min(location.X, form.ClientSize.Width - size.Width - 2)), location.Y, size.Width + 2, size.Height + 2));
        }

        /// <summary>
        /// Shows <paramref name="content"/> in a drop-down under <paramref name="band"/>, or over
        /// the whole window when its area does not fit below the band.
        /// </summary>
        public void DisplayDropDownMenuForToolBand(ToolElement element, IDropDownControl content, ToolBand band)
        {
            if (CloseDropDownOf(element))
            {
                content.ReleaseResources();
                return;
            }
            Form form = FindForm();
            int top = form.PointToClient(band.PointToScreen(new Point(0, band.Height))).Y;
            int maxWidth = form.ClientSize.Width - 2;
            int maxHeight = form.ClientSize.Height - top - 2;
            if (content.Area > maxWidth * maxHeight)
            {
                top = 0;
                maxHeight = form.ClientSize.Height - 2;
            }
            Size size = content.GetOptimalSize(maxWidth, maxHeight);
            content.Control.Size = size;
            content.Initialize();
            content.CloseParentDropDown += new EventHandler(content_CloseParentDropDown);
            Open(element, content, content.Control, new Rectangle(0, top, size.Width + 2, size.Height + 2));
        }

        private void content_CloseParentDropDown(object sender, EventArgs e)
        {
            CloseDropDown();
        }

        private void Open(ToolElement element, IDropDownControl content, Control control, Rectangle bounds)
        {
            Form form = FindForm();
            Panel host = new Panel();
            host.BorderStyle = BorderStyle.FixedSingle;
            host.Bounds = bounds;
            control.Location = new Point(0, 0);
            control.Visible = true;
            host.Controls.Add(control);
            form.Controls.Add(host);
            host.BringToFront();
            openDropDown = host;
            openDropDownElement = element;
            openDropDownContent = content;
        }

        private static bool CloseDropDownOf(ToolElement element)
        {
            bool wasOpen = openDropDown != null && openDropDownElement == element;
            CloseDropDown();
            return wasOpen;
        }

        /// <summary>
        /// Closes the open drop-down, if any.
        /// </summary>
        public static void CloseDropDown()
        {
            if (openDropDown == null)
            {
                return;
            }
            Panel host = openDropDown;
            IDropDownControl content = openDropDownContent;
            openDropDown = null;
            openDropDownElement = null;
            openDropDownContent = null;
            if (content != null)
            {
                content.CloseDropDown();
            }
            host.Parent.Controls.Remove(host);
            Control control = host.Controls[0];
            host.Controls.Remove(control);
            host.Dispose();
            if (content != null)
            {
                content.ReleaseResources();
                if (content.DisposeWithForm)
                {
                    control.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// The band of main tool buttons, against which drop-downs are placed.
    /// </summary>
    public class ToolBand : ToolPanel
    {
    }

    /// <summary>
    /// A colour swatch.
    /// </summary>
    public class ColorElement : Control
    {
        private Color color;
        private bool selected;

        public ColorElement(Color color)
        {
            this.color = color;
        }

        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                Invalidate();
            }
        }

        /// <summary>
        /// The swatch of the current colour is framed.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            set
            {
                selected = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.FillRectangle(new SolidBrush(color), ClientRectangle);
            e.Graphics.DrawRectangle(new Pen(selected ? Color.Black : SystemColors.ControlDark, selected ? 3 : 1), 0, 0, Width - 1, Height - 1);
            base.OnPaint(e);
        }
    }
}
