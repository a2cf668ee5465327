/*
 * Implements the zoom, pen-width and color commands of the tool bar, the hue, saturation and value
 * drop-down that edits a color, and the about dialog. Each action's DoAction does its own work
 * first and then calls base.DoAction, which closes the open drop-down and lets the owner of the
 * parent menu (Zoom1, BrushSize, AdvancedColor) show the picked child's image. ZoomMenu narrows
 * that so only zoom in and zoom out change its picture. HSVDropDownControl must get its form
 * before Initialize loads the form's palette color into the sliders. GetOptimalSize picks one of
 * four layouts from the space offered, and the OK button writes the edited color back.
 */
using System; 
using System.Windows.Forms; 
using System.Drawing;
using System.Diagnostics;
using Microsoft.Win32; 
using SolriLia.CommonLibrary;

namespace SolriLia.PocketPicture
{
    //
    // This file contains the GUI related classes. 
    //

    /// <summary>
    /// Action to zoom image to fit.
    /// </summary>
    public class ZoomToFitAction : Action
    {
        public ZoomToFitAction()
        {
            Name = "Fit";
            ParentName = "Zoom1";
            Hint = "Zoom to fit image in window";
        }
        /// <summary>
        /// Handle invocation of action, set zoom zo window fit.
        /// </summary>
        public override void DoAction()
        {
            // The factor is in units of BitmapZoomer.ZoomFactorUnit, and the smaller of the width
            // and height ratios wins, so the whole bitmap fits. For example, a 241×201 scroll box
            // and a 480×100 bitmap give 240*Unit/480 = Unit/2 across and 200*Unit/100 = 2*Unit
            // down, so Unit/2 (half size) is chosen. The -1 keeps one pixel of margin, and integer
            // division rounds down.
            int zoomFactor = Math.Min((Form.ScrollBox.Width - 1) * BitmapZoomer.ZoomFactorUnit / Form.BitmapZoomer.Bitmap.Width, (Form.ScrollBox.Height - 1) * BitmapZoomer.ZoomFactorUnit / Form.BitmapZoomer.Bitmap.Height);
            // A bitmap much larger than the window can drive the ratio to zero; the clamp keeps
            // the factor at least 1.
            if (zoomFactor < 1)
            {
                zoomFactor = 1;
            }
            Form.BitmapZoomer.ZoomFactor = zoomFactor;
            // Fit has no ImageName and draws nothing, so it owns no image; ZoomMenu.UpdatePicture
            // then falls back to its own picture.
            base.DoAction();
        }
    }
    /// <summary>
    /// Tool to zoom in image.
    /// </summary>
    public class ZoomInTool : PaintTool 
    {
        /// <summary>
        /// The text handed to PaintTool is kept by the base class; this constructor sets no Hint of
        /// its own.
        /// </summary>
        public ZoomInTool()
            : base("Select zoom-in tool")
        {
            Name = "Zoom in";
            ParentName = "Zoom1";
            ImageName = "ZoomIn";
        }
        /// <summary>
        /// Process left mouse down.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public override void MouseDown(int x, int y)
        {
            // Each click on the image multiplies the factor by 1.5 and passes the clicked point
            // along. Convert.ToInt32 rounds halves to even: 5 gives 7.5, which becomes 8, and 3
            // gives 4.5, which becomes 4.
            Form.BitmapZoomer.SetZoom(Convert.ToInt32(Form.BitmapZoomer.ZoomFactor * 1.5), x, y); 
        }
        /// <summary>
        /// Handle invocation of action, enter zoom-in mode.
        /// </summary>
        public override void SelectTool()
        {
            // The hint is set before base.SelectTool runs.
            Form.HintLabel.Text = "Point to image part to enlarge"; 
            base.SelectTool();
        }
        public override bool TemporaryTool()
        {
            return true;
        }
        /// <summary>
        /// Handle invocation of action, zoom image
        /// </summary>
        public override void DoAction()
        {
            // Process zoom-in action for buttons.
            if (Form.Mode == this)
            {
                // A press of the button while zoom-in is already the active mode enlarges at once
                // by 1.5, rounded as in MouseDown. On other presses only the base behaviour runs.
                Form.BitmapZoomer.ZoomFactor = Convert.ToInt32(Form.BitmapZoomer.ZoomFactor * 1.5);
            }
            base.DoAction();
        }
    }
    /// <summary>
    /// Action to zoom out image.
    /// </summary>
    public class ZoomOutAction : Action
    {
        public ZoomOutAction()
        {
            Name = "Zoom out";
            ParentName = "Zoom1";
            ImageName = "ZoomOut";
            Hint = "Zoom out";
        }
        /// <summary>
        /// Handle invocation of action, zoom out image.
        /// </summary>
        public override void DoAction()
        {
            // Leaving zoom-in mode first means a later tap on the image does not zoom in again
            // right after a zoom-out.
            if( Form.Mode is ZoomInTool ) 
            {
                // leave zoom-in mode
                Form.SetMode(null); 
            }
            // Dividing by 1.5 and rounding cannot take a factor of 1 below 1, because 1/1.5 = 0.67
            // rounds to 1. Likewise 2/1.5 = 1.33 becomes 1, and 9/1.5 = 6.
            Form.BitmapZoomer.ZoomFactor = Convert.ToInt32(Form.BitmapZoomer.ZoomFactor / 1.5); 
            base.DoAction();
        }
    }
    /// <summary>
    /// Tool collection for zooming.
    /// </summary>
    public class ZoomMenu : ToolCollection
    {
        Point defaultPosition = new Point(0, 0); 
        public ZoomMenu(ToolMenu[] menus, ZoomInTool zoomInTool)  
            : base("Zoom", "ZoomMenu", true,   menus, "Zoom menu", zoomInTool)
        {
            
        }
        /// <summary>
        /// Update image.
        /// </summary>
        /// <param name="childAction"></param>
        public override void UpdatePicture(Action childAction)
        {
            // Display indication for zoom.
            if (childAction is ZoomInTool || childAction is ZoomOutAction)
            {
                // Only zoom in and zoom out lend their images to the zoom menu button.
                base.UpdatePicture(childAction);
            }
            else
            {

                // Any other child, such as Fit, has index -1. The button goes back to the menu's
                // own image instead of showing an empty one.
                ImageIndex = OwnImageIndex;
                if (Element != null)
                {
                    Element.ImageIndex = OwnImageIndex;
                    Element.Refresh();
                }
            }
        }
    }
    /// <summary>
    /// Action to select a certain pen width. 
    /// </summary>
    public class PenWidthAction : Action
    {
        /// <summary>
        /// Width in pixels. It is applied to the form and compared with form.PenWidth to find the
        /// selected button.
        /// </summary>
        private int penWidth; 
        public PenWidthAction(int penWidth)
        {
            // A width of 3 gives the caption "3 p" and the hint "Set brush width to 3 pixels".
            Name = penWidth.ToString() + " p";
            this.penWidth = penWidth;
            ParentName = "BrushSize";
            Hint = "Set brush width to " + penWidth.ToString() + " pixels"; 
        }
        /// <summary>
        /// Show line with selected width.
        /// </summary>
        /// <param name="gr"></param>
        public override void DrawImage(Graphics gr)
        {
            // Form is already set here, because Action.CreateUI assigns the form before it calls
            // DrawImage. The diagonal line makes the bitmap non-blank, so CreateUI keeps it as
            // this action's own image.
            using (Pen pen = new Pen(Color.Green, penWidth))
                gr.DrawLine(pen, 0, 0, Form.ImageList.ImageSize.Width, Form.ImageList.ImageSize.Height);
        }
        /// <summary>
        /// Mark current pen width action as selected.
        /// </summary>
        /// <param name="form"></param>
        public override void CreateUI(PocketPictureForm form)
        {
            // The base call must come first: it creates Element, and SetPushed does nothing while
            // Element is null.
            base.CreateUI(form);
            // Only the action whose width equals the form's current width starts pushed and is
            // recorded as SelectedPen.
            if (form.PenWidth == penWidth)
            {
                Form.SelectedPen = this;
                SetPushed(true);
            }
        }
        /// <summary>
        /// Handle invocation of action, set pen width.
        /// </summary>
        public override void DoAction()
        {
            // The previously selected width button is released first, so one width button is shown
            // pushed at a time.
            if (Form.SelectedPen != null)
            {
                Form.SelectedPen.SetPushed(false);
            }
            // The new width goes to the form and is then written under the current user's registry
            // key, before the base call closes the drop-down.
            Form.PenWidth = penWidth;
            Form.SelectedPen = this; 
            SetPushed(true); 
            // store in registry
            Registry.SetValue(@"HKEY_CURRENT_USER\Software\PocketPicture", "PenWidth", penWidth);
            base.DoAction();
        }
    }
    /// <summary>
    /// View color palette on screen as control.
    /// </summary>
    public class ViewPaletteAction : Action
    {
        public ViewPaletteAction()
        {
            Name = "View palette"; 
            ImageName = "ViewPalette";
            ParentName = "AdvancedColor";
            Hint = "Show palette";
        }
        public override void CreateUI(PocketPictureForm form)
        {
            base.CreateUI(form);
            // This runs after base.CreateUI so that Element exists when the button is pushed.
            SetPushed(true); 
        }
        /// <summary>
        /// Handle click, show or hide palette control.
        /// </summary>
        public override void DoAction()
        {
            // In drop-down mode the drop-down must stay open after the click, so
            // CloseDropDownOnClick is cleared before base.DoAction reads it. With PaletteAsHSV
            // set, a new HSVDropDownControl with no ColorElement is created on each click, so its
            // OK button only sets the form's palette color.
            if (Form.PaletteControlDropDown)
            {
                CloseDropDownOnClick = false;
                if (Form.PaletteAsHSV)
                {
                    Element.Panel.DisplayDropDownMenuForToolBand(Element, new HSVDropDownControl(Form, null), Form.ToolBand); 
                }
                else
                {
                    Element.Panel.DisplayDropDownMenu(Element);
                }
            }
            else
            {
                // Show or hide palette control.
                CloseDropDownOnClick = true; 
                // In panel mode each click toggles the palette control. The pushed state mirrors
                // its visibility, and the drop-down closes as usual.
                Form.PaletteControl.Visible = !Form.PaletteControl.Visible;
                SetPushed(Form.PaletteControl.Visible);
            }
            base.DoAction();
        }
    }
    /// <summary>
    /// Color dialog to enter red-green-blue value. 
    /// </summary>
    public class ColorDialogAction : Action
    {
        public ColorDialogAction()
        {
            Name = "Color dialog";
            ImageName = "ColorDialog";
            ParentName = "AdvancedColor";
            Hint = "Enter red-green-blue values for color"; 
        }
        /// <summary>
        /// Handle click, show color dialog.
        /// </summary>
        public override void DoAction()
        {
            Form.ShowColorDialog();
            base.DoAction();
        }
    }
    /// <summary>
    /// Control with hue, saturation and value sliders. 
    /// </summary>
    public class HSVDropDownControl : System.Windows.Forms.UserControl, IDropDownControl
    {
        private PocketPictureForm form;

        /// <summary>
        /// Element whose color is create outside this HSVDropDown, may be null.
        /// If set, its color is updated.
        /// </summary>
        private ColorElement colorElement; 

        /// <summary>
        /// Color element which invokes this drop down. Color is created locally, may be null.
        /// </summary>
        public ColorElement ColorElement
        {
            get {
                return colorElement;
            }
            set {
                colorElement = value; 
            }
        }
        /// <summary>
        /// Form whose palette color is set when "OK" is pressed.
        /// </summary>
        public PocketPictureForm Form
        {
            get {
                return form;
            }
            set {
                form = value; 
            }
        }
        /// <summary>
        /// These three child controls have no layout until one of the Orient methods places and
        /// sizes them.
        /// </summary>
        HueSaturationControl hueSaturationControl = new HueSaturationControl();
        LuminanceControl luminanceControl = new LuminanceControl();
        Button button = new Button();

        /// <summary>
        /// Only the fields are set here. Initialize must run afterwards to load the form's current
        /// color, so form must not be null by then.
        /// </summary>
        public HSVDropDownControl(PocketPictureForm form, ColorElement element)
        {
            Controls.Add(hueSaturationControl);
            Controls.Add(luminanceControl);
            Controls.Add(button);
            button.Text = "OK"; 
            button.Click += new EventHandler(button_Click);
            hueSaturationControl.SelectedColorChanged += new EventHandler(hueSaturationControl_SelectedColorChanged);
            luminanceControl.SelectedValueChanged += new EventHandler(luminanceControl_SelectedValueChanged);
            this.form = form;
            this.colorElement = element;
        }
        /// <summary>
        /// Handle value change from luminance control.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void luminanceControl_SelectedValueChanged(object sender, EventArgs e)
        {
            // The luminance slider's value replaces the value part of the hue and saturation
            // control, and the resulting color is then pushed back through ColorEdit. The cast
            // keeps only the low byte.
            hueSaturationControl.SelectedValue = (byte)luminanceControl.SelectedValue;
            ColorEdit = hueSaturationControl.SelectedColor;
        }
        /// <summary>
        /// Set value from hue and sattion field. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void hueSaturationControl_SelectedColorChanged(object sender, EventArgs e)
        {
            // The setter below also realigns the luminance slider, so the two controls stay
            // consistent.
            ColorEdit = hueSaturationControl.SelectedColor; 
        }

        /// <summary>
        /// Edited color, shown on the button and in the sliders.
        /// </summary>
        public Color ColorEdit
        {
            // The edited color lives only in the button's BackColor; there is no separate field.
            get
            {
                return button.BackColor; 
            }
            set
            {
                button.BackColor = value; 
                hueSaturationControl.SelectedColor = value; 
                // The luminance slider is tinted with the current hue and saturation at full value
                // 255, so it shows the range that the value setting moves through.
                luminanceControl.SelectedColor = HueSaturationControl.HSVToColor(hueSaturationControl.SelectedHue, hueSaturationControl.SelectedSaturation, 255);
                // This is read after SelectedColor was assigned, so it is the value derived from
                // the new color.
                luminanceControl.SelectedValue = hueSaturationControl.SelectedValue; 
                // The text contrasts with the background. A value of 200 gives black text, while
                // 100 or exactly 128 gives white.
                if (hueSaturationControl.SelectedValue > 128)
                {
                    button.ForeColor = Color.Black;
                }
                else
                {
                    button.ForeColor = Color.White;
                }
                button.Refresh(); 
            }
        }
        /// <summary>
        /// Handle button click: store color in control color and in form color. 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void button_Click(object sender, EventArgs e)
        {
            // The color element is optional and is only updated when the drop-down was opened from
            // one.
            if (colorElement != null)
            {
                colorElement.Color = ColorEdit;
                colorElement.Refresh(); 
            }
            // The form's palette color is always set, and then listeners are asked to close the
            // drop-down that hosts this control.
            form.PaletteSelectedColor = ColorEdit;
            OnCloseParentDropDown();
        }

        /// <summary>
        /// This is the backing delegate for the event below; OnCloseParentDropDown invokes it.
        /// </summary>
        EventHandler closeParentDropDownHandler;

        public event EventHandler CloseParentDropDown
        {
            add
            {
                closeParentDropDownHandler += value;
            }
            remove
            {
                closeParentDropDownHandler -= value;
            }
        }



        /// <summary>
        /// This layout puts the horizontal slider field on top and a strip below it, with the
        /// button at the left (a tenth of the width) and the luminance slider filling the rest. The
        /// strip is a third of the field's height, capped by the space left. For example, a 300×200
        /// field with maxHeight 250 gives min(66, 50) = 50, a 30×50 button, a 270×50 slider at
        /// (30,200) and a 300×250 result.
        /// </summary>
        protected Size OrientShortHorizontal(int maxWidth, int maxHeight)
        {
            hueSaturationControl.Orientation = Orientation.Horizontal;
            hueSaturationControl.Initialize();


            hueSaturationControl.Location = new Point(0, 0);
            button.Location = new Point(0, hueSaturationControl.Height);

            button.Height = Math.Min(hueSaturationControl.Height / 3, maxHeight - hueSaturationControl.Height);
            button.Width = hueSaturationControl.Width / 10;

            luminanceControl.Orientation = Orientation.Horizontal;
            luminanceControl.Location = new Point(button.Width, hueSaturationControl.Height);
            luminanceControl.Height = button.Height;
            luminanceControl.Width = hueSaturationControl.Width - button.Width;

            return new Size(hueSaturationControl.Width, hueSaturationControl.Height + button.Height);
        }
        /// <summary>
        /// This is the mirror of the short horizontal layout. The strip runs down the right side,
        /// with the button at the top (a tenth of the height) and the luminance slider below it.
        /// The strip width is a third of the field's width, capped by the space left.
        /// </summary>
        protected Size OrientShortVertical(int maxWidth, int maxHeight)
        {
            hueSaturationControl.Orientation = Orientation.Vertical;
            hueSaturationControl.Initialize();


            hueSaturationControl.Location = new Point(0, 0);
            button.Location = new Point(hueSaturationControl.Width, 0);

            button.Width = Math.Min(hueSaturationControl.Width / 3, maxWidth - hueSaturationControl.Width);
            button.Height = hueSaturationControl.Height / 10;

            luminanceControl.Orientation = Orientation.Vertical;
            luminanceControl.Location = new Point(hueSaturationControl.Width, button.Height);
            luminanceControl.Height = hueSaturationControl.Height - button.Height;
            luminanceControl.Width = button.Width;
            return new Size(hueSaturationControl.Width + button.Width, hueSaturationControl.Height);
        }



        /// <summary>
        /// The field is horizontal but the strip stands to its right. Its width is a third of the
        /// field's height, capped by the space left but never under 10 pixels. For example, a
        /// 300×200 field with maxWidth 320 gives max(10, min(66, 20)) = 20.
        /// </summary>
        protected Size OrientLongHorizontal(int maxWidth, int maxHeight)
        {
            hueSaturationControl.Orientation = Orientation.Horizontal;
            hueSaturationControl.Initialize();


            hueSaturationControl.Location = new Point(0, 0);
            button.Location = new Point(hueSaturationControl.Width, 0);

            button.Width = Math.Max(10, Math.Min(hueSaturationControl.Height / 3, maxWidth - hueSaturationControl.Width));
            button.Height = hueSaturationControl.Height / 10;

            luminanceControl.Orientation = Orientation.Vertical;
            luminanceControl.Location = new Point(hueSaturationControl.Width, button.Height);
            luminanceControl.Height = hueSaturationControl.Height - button.Height;
            luminanceControl.Width = button.Width;

            return new Size(hueSaturationControl.Width + button.Width, hueSaturationControl.Height);
        }
        /// <summary>
        /// The field is vertical with the strip below it. Its height is a third of the field's
        /// width, capped by the space left, with a floor of 10 pixels.
        /// </summary>
        protected Size OrientLongVertical(int maxWidth, int maxHeight)
        {
            hueSaturationControl.Orientation = Orientation.Vertical;
            hueSaturationControl.Initialize();

            hueSaturationControl.Location = new Point(0, 0);
            button.Location = new Point(0, hueSaturationControl.Height);

            button.Height = Math.Max(10, Math.Min(hueSaturationControl.Width / 3, maxHeight - hueSaturationControl.Height));
            button.Width = hueSaturationControl.Width / 10;

            luminanceControl.Orientation = Orientation.Horizontal;
            luminanceControl.Location = new Point(button.Width, hueSaturationControl.Height);
            luminanceControl.Height = button.Height;
            luminanceControl.Width = hueSaturationControl.Width - button.Width;

            return new Size(hueSaturationControl.Width, hueSaturationControl.Height + button.Height);
        }

        #region IDropDownControl Members

        /// <summary>
        /// The field is first measured in the orientation of the longer screen side, and min and
        /// max are the shorter and longer sides. If the field's longer edge fits the shorter side,
        /// the short layout keeps that orientation. If its shorter edge times 4/3 fits, the other
        /// orientation's short layout is used; otherwise a long layout is used. On a 240×320
        /// screen, a measured 150×200 field takes the first branch and a 200×300 field takes the
        /// last one (200*4/3 = 266 &gt; 240). The warnings do not stop the layout.
        /// </summary>
        public Size GetOptimalSize(int maxWidth, int maxHeight)
        {
            Orientation first;
            int min, max;
            if (maxWidth < maxHeight)
            {
                first = Orientation.Vertical;
                min = maxWidth;
                max = maxHeight;
            }
            else
            {
                first = Orientation.Horizontal;
                min = maxHeight;
                max = maxWidth;
            }
            hueSaturationControl.Orientation = first;
            hueSaturationControl.Initialize(); 
            // This warns when even the field's shorter edge exceeds the shorter screen side.
            if (Math.Min(hueSaturationControl.Width, hueSaturationControl.Height) > min)
            {
                MessageBox.Show("There is not enough screen space");
            }
            if (Math.Max(hueSaturationControl.Width, hueSaturationControl.Height) <= min)
            {
                if (first == Orientation.Vertical)
                {
                    return OrientShortVertical(maxWidth, maxHeight);
                }
                return OrientShortHorizontal(maxWidth, maxHeight);
            }
            // Integer arithmetic is used, so a 180-pixel edge gives exactly 240 and passes for a
            // 240-pixel side.
            if (Math.Min(hueSaturationControl.Width, hueSaturationControl.Height) * 4 / 3 <= min)
            {
                if (Math.Max(hueSaturationControl.Width, hueSaturationControl.Height) > max)
                {
                    MessageBox.Show("There is not enough screen space");
                }
                if (first == Orientation.Vertical)
                {
                    return OrientShortHorizontal(maxWidth, maxHeight);
                }
                return OrientShortVertical(maxWidth, maxHeight);
            }

            // This warns when the field plus a strip of about half its shorter edge is longer than
            // the longer screen side.
            if (Math.Max(hueSaturationControl.Width, hueSaturationControl.Height) + Math.Min(hueSaturationControl.Width, hueSaturationControl.Height) / 2 > max)
            {
                MessageBox.Show("There is not enough screen space");
            }
            if (first == Orientation.Vertical)
            {
                return OrientLongHorizontal(maxWidth, maxHeight);
            }
            return OrientLongVertical(maxWidth, maxHeight);
        }

        public void CloseDropDown()
        {
        }

        /// <summary>
        /// Only the two sliders are disposed and set to null. The layout methods, Area and
        /// ColorEdit use them, so none of these may run after this call.
        /// </summary>
        public void ReleaseResources()
        {
            if (hueSaturationControl != null)
            {
                hueSaturationControl.Dispose();
                hueSaturationControl = null;
            }
            if (luminanceControl != null)
            {
                luminanceControl.Dispose();
                luminanceControl = null;
            }
        }

        /// <summary>
        /// The form's palette color goes through ColorEdit, which sets the button and both sliders
        /// at once.
        /// </summary>
        public void Initialize()
        {
            ColorEdit = form.PaletteSelectedColor; 
        }

        public System.Windows.Forms.Control Control
        {
            get { return this; }
        }

        public bool DisposeWithForm
        {
            get { return true; }
        }

        /// <summary>
        /// This estimates the area as one and a half times the horizontal slider field, to allow
        /// for the button and luminance strip. For example, a 300×200 field gives 60000*3/2 =
        /// 90000. Reading it also switches the field to horizontal and re-initializes it.
        /// </summary>
        public float Area
        {
            get
            {
                hueSaturationControl.Orientation = Orientation.Horizontal;
                hueSaturationControl.Initialize();    
                return hueSaturationControl.Width * hueSaturationControl.Height * 3 / 2;
            }
        }
        #endregion

        protected virtual void OnCloseParentDropDown()
        {
            // Copying to a local first keeps the null check and the call on the same delegate,
            // even if a handler is removed in between.
            EventHandler h = closeParentDropDownHandler;
            if (h != null)
                h(this, EventArgs.Empty);
        }

    }


    /// <summary>
    /// Dialog box showing about.
    /// </summary>
    public class AboutDialog : System.Windows.Forms.Form
    {
        private System.ComponentModel.IContainer components;
        public System.Windows.Forms.TextBox TextBox;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menuItem1;
        private System.Windows.Forms.MenuItem menuItem2;

        public AboutDialog()
        {
            InitializeComponent();
            System.Reflection.AssemblyCopyrightAttribute copyrightInfo = (System.Reflection.AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(System.Reflection.Assembly.GetExecutingAssembly(), typeof(System.Reflection.AssemblyCopyrightAttribute));
            this.TextBox.Text =
                  System.Reflection.Assembly.GetExecutingAssembly().GetName().Name + " " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()
                + "\r\nCheck for new versions and suggest new features at http://vendor.example/pocketpicture.\r\n"
                + copyrightInfo.Copyright
                + "\r\nThis software is free, available under GNU Lesser General Public License, see license text at installation folder.\r\n"
                + "Portions Copyright (c) 2006 Ann Example, Ben Sample, Cal Demo, Dee Test, Eli Mock, Fay Dummy, Gus Stub, Hal Fake, and Ivy Placeholder.\r\n"
                + "Portions Copyright (c) 2006 Microsoft Corporation. All Rights Reserved.\r\n"
                + "Part of this software available under MIT License, see license text at installation folder.\r\n";
        }

        /// <summary>
        /// Only the selected text is copied when there is a selection; otherwise the whole about
        /// text is copied.
        /// </summary>
        private void menuItem2_Click(object sender, EventArgs e)
        {
            if (this.TextBox.SelectionLength > 0)
            {
                System.Windows.Forms.Clipboard.SetDataObject(this.TextBox.SelectedText);
            }
            else
            {
                System.Windows.Forms.Clipboard.SetDataObject(this.TextBox.Text);
            }
        }

        private void menuItem1_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Disposing the component container here releases anything the designer registered in it;
        /// base.Dispose then releases the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.TextBox = new System.Windows.Forms.TextBox();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.SuspendLayout();
            // 
            // TextBox
            // 
            this.TextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TextBox.Location = new System.Drawing.Point(0, 0);
            this.TextBox.Multiline = true;
            this.TextBox.Name = "TextBox";
            this.TextBox.ReadOnly = true;
            this.TextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TextBox.Size = new System.Drawing.Size(240, 268);
            this.TextBox.TabIndex = 1;
            this.TextBox.Text = "textBox1";
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.menuItem1);
            this.mainMenu1.MenuItems.Add(this.menuItem2);
            // 
            // menuItem1
            // 
            this.menuItem1.Text = "Close";
            this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Text = "Copy to clipboard";
            this.menuItem2.Click += new System.EventHandler(this.menuItem2_Click);
            // 
            // AboutDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.TextBox);
            this.Menu = this.mainMenu1;
            this.Name = "AboutDialog";
            this.Text = "About";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
