using System; 
using System.Drawing;
using System.Windows.Forms; 
using Microsoft.Win32; 
using SolriLia.CommonLibrary;

namespace SolriLia.PocketPicture
{
    /// <summary>
    /// A command shown as a toolbar button or menu item. <see cref="CreateUI"/> makes its element;
    /// a click on the element runs <see cref="DoAction"/>.
    /// </summary>
    public class Action
    {
        private string name;
        private string imageName;
        private string parentName;
        private string hint;
        private PocketPictureForm form;
        private ToolElement element;
        private int imageIndex = -1;
        private int ownImageIndex = -1;
        private bool createChildMenu;
        private bool showImagesInDropDown = true;
        private bool displayCheckBoxIfNoImage = true;
        private bool closeDropDownOnClick = true;

        /// <summary>
        /// Caption of the button or menu item, shown when the action has no image.
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Name of the toolbar image resource.
        /// </summary>
        public string ImageName
        {
            get { return imageName; }
            set { imageName = value; }
        }

        /// <summary>
        /// Name of the <see cref="ToolMenu"/> this action belongs to.
        /// </summary>
        public string ParentName
        {
            get { return parentName; }
            set { parentName = value; }
        }

        /// <summary>
        /// Status line text for the action.
        /// </summary>
        public string Hint
        {
            get { return hint; }
            set { hint = value; }
        }

        public PocketPictureForm Form
        {
            get { return form; }
        }

        /// <summary>
        /// The UI element, null until <see cref="CreateUI"/> ran.
        /// </summary>
        public ToolElement Element
        {
            get { return element; }
        }

        /// <summary>
        /// Image the element shows now; it may be a child's image.
        /// </summary>
        public int ImageIndex
        {
            get { return imageIndex; }
            set { imageIndex = value; }
        }

        /// <summary>
        /// Index of this action's own image, -1 when it has none.
        /// </summary>
        public int OwnImageIndex
        {
            get { return ownImageIndex; }
        }

        /// <summary>
        /// The form builds the child menus of an action that asks for them.
        /// </summary>
        public bool CreateChildMenu
        {
            get { return createChildMenu; }
            set { createChildMenu = value; }
        }

        /// <summary>
        /// Whether the child menus show images or text only.
        /// </summary>
        public bool ShowImagesInDropDown
        {
            get { return showImagesInDropDown; }
            set { showImagesInDropDown = value; }
        }

        /// <summary>
        /// An action without an image is drawn as a check box unless this is false.
        /// </summary>
        public bool DisplayCheckBoxIfNoImage
        {
            get { return displayCheckBoxIfNoImage; }
            set { displayCheckBoxIfNoImage = value; }
        }

        /// <summary>
        /// Whether an open drop-down closes after this action ran.
        /// </summary>
        public bool CloseDropDownOnClick
        {
            get { return closeDropDownOnClick; }
            set { closeDropDownOnClick = value; }
        }

        /// <summary>
        /// Runs the action. Overrides call it last: it closes the open drop-down and lets the
        /// owner of this action's menu show this action's image.
        /// </summary>
        public virtual void DoAction()
        {
            if (closeDropDownOnClick)
            {
                ToolPanel.CloseDropDown();
            }
            ToolMenu menu = form.FindToolMenu(parentName);
            if (menu != null && menu.Owner != null)
            {
                menu.Owner.UpdatePicture(this);
            }
        }

        /// <summary>
        /// Binds the action to the form and creates its element: its image comes from the
        /// resource named <see cref="ImageName"/>, or from <see cref="DrawImage"/>.
        /// </summary>
        public virtual void CreateUI(PocketPictureForm form)
        {
            this.form = form;
            Size size = form.ImageList.ImageSize;
            Bitmap image = null;
            if (imageName != null)
            {
                System.IO.Stream stream = typeof(Action).Assembly.GetManifestResourceStream(typeof(Action).Namespace + ".Images." + imageName + ".png");
                if (stream != null)
                {
                    image = new Bitmap(new Bitmap(stream), size);
                }
            }
            else
            {
                image = new Bitmap(size.Width, size.Height);
                Graphics gr = Graphics.FromImage(image);
                DrawImage(gr);
                gr.Dispose();
                if (IsBlank(image))
                {
                    image.Dispose();
                    image = null;
                }
            }
            if (image != null)
            {
                form.ImageList.Images.Add(image);
                ownImageIndex = form.ImageList.Images.Count - 1;
            }
            imageIndex = ownImageIndex;
            element = new ToolElement(name, form.ImageList);
            element.ImageIndex = imageIndex;
            element.CheckBox = displayCheckBoxIfNoImage;
            element.MouseDown += new MouseEventHandler(element_MouseDown);
            element.Click += new EventHandler(element_Click);
        }

        private static bool IsBlank(Bitmap image)
        {
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    if (image.GetPixel(x, y).A != 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void element_MouseDown(object sender, MouseEventArgs e)
        {
            form.HintLabel.Text = hint;
        }

        private void element_Click(object sender, EventArgs e)
        {
            DoAction();
        }

        /// <summary>
        /// Draws the image of an action that has no image resource; nothing by default.
        /// </summary>
        public virtual void DrawImage(Graphics gr)
        {
        }

        /// <summary>
        /// Shows the image of the child action picked last.
        /// </summary>
        public virtual void UpdatePicture(Action childAction)
        {
            ImageIndex = childAction.ImageIndex;
            if (element != null)
            {
                element.ImageIndex = ImageIndex;
                element.Refresh();
            }
        }

        /// <summary>
        /// Shows the element pushed (checked) or released.
        /// </summary>
        public void SetPushed(bool pushed)
        {
            if (element != null)
            {
                element.Pushed = pushed;
            }
        }
    }

    internal class RotateLeftAction : Action
    {
        public RotateLeftAction()
        {
            Name = "Rotate left";
            ImageName = "RotateLeftAction";
            ParentName = "Selection2";
            Hint = "Rotate selection left\r\n(counterclockwise)";
        }

        public override void DoAction()
        {
            Form.SelectionTool.RotateFlipSelection(RotateFlipType.Rotate270FlipNone);
            base.DoAction();
        }
    }
    internal class RotateRightAction : Action
    {
        public RotateRightAction()
        {
            Name = "Rotate right";
            ImageName = "RotateRightAction";
            ParentName = "Selection2";
            Hint = "Rotate selection right\r\n(clockwise)";
        }

        public override void DoAction()
        {
            Form.SelectionTool.RotateFlipSelection(RotateFlipType.Rotate90FlipNone);
            base.DoAction();
        }
    }
    internal class FlipHorizontalAction : Action
    {
        public FlipHorizontalAction()
        {
            Name = "Flip horizontally";
            ImageName = "FlipHorizontallyAction";
            ParentName = "Selection2";
            Hint = "Flip selection horizontally";
        }

        public override void DoAction()
        {
            Form.SelectionTool.RotateFlipSelection(RotateFlipType.RotateNoneFlipX);
            base.DoAction();
        }
    }
    internal class FlipVerticalAction : Action
    {
        public FlipVerticalAction()
        {
            Name = "Flip vertically";
            ImageName = "FlipVerticallyAction";
            ParentName = "Selection2";
            Hint = "Flip selection vertically";
        }

        public override void DoAction()
        {
            Form.SelectionTool.RotateFlipSelection(RotateFlipType.RotateNoneFlipY);
            base.DoAction();
        }
    }
}
