using System;
using System.Collections.Generic;

namespace SolriLia.PocketPicture
{
    /// <summary>
    /// Defines toolbar button with drop-down menu of any other buttons
    /// </summary>
    public class SubMenuAction : Action
    {
        ToolMenu[] menus;
        /// <summary>
        /// Contains links to all actions to be shown in the drop-down menu
        /// </summary>
        public ToolMenu[] Menus
        {
            get { return menus; }
            set { menus = value; }
        }

        PaintTool defaultPaintTool;

        /// <summary>
        /// Creates new sub menu action
        /// </summary>
        /// <param name="name">Name of the action</param>
        /// <param name="imageName">Name of the toolbar image for collapsed button</param>
        /// <param name="menus">List of all actions to be shown in the drop-down menu</param>
        /// <param name="hint">Status bar message</param>
        /// <param name="defaultPaintTool">Paint tool to be set when collapsed button is selected</param>
        public SubMenuAction(string name, string imageName, ToolMenu[] menus, string hint, PaintTool defaultPaintTool)
        {
            Name = name;
            ImageName = imageName;
            CreateChildMenu = true;
            ShowImagesInDropDown = true;
            DisplayCheckBoxIfNoImage = false;
            this.menus = menus;
            this.Hint = hint;
            this.defaultPaintTool = defaultPaintTool;
        }

        /// <summary>
        /// Defines a menu action. Invokes the drop-down menu
        /// </summary>
        public override void DoAction()
        {
            // The drop-down is shown and the button marked active before the mode changes. With no
            // default tool, the form's default mode is used.
            Form.ShowMenus(menus);
            Form.SetActiveMainMenuItem(this);
            if (defaultPaintTool != null)
            {
                Form.SetMode(defaultPaintTool);
            }
            else
            {
                Form.SetMode(Form.DefaultMode);
            }

            base.DoAction ();
        }

        /// <summary>
        /// Gets or sets default paint tool
        /// </summary>
        public PaintTool DefaultPaintTool
        {
            get { return defaultPaintTool; }
            set { defaultPaintTool = value; }
        }
    }

    /// <summary>
    /// Defines a set of alternative actions (e.g. pen types and sizes)
    /// </summary>
    public class ToolCollection : SubMenuAction
    {
        /// <summary>
        /// Creates a new ToolCollection
        /// </summary>
        /// <param name="name">Name of the action</param>
        /// <param name="imageName">Name of the toolbar image for collapsed button</param>
        /// <param name="showImagesInDropDown">Specifies if images should be shown in drop-down menu</param>
        /// <param name="menus">List of all actions to be shown in the drop-down menu</param>
        /// <param name="hint">Status bar message</param>
        /// <param name="defaultPaintTool">Paint tool to be set when collapsed button is selected</param>
        public ToolCollection(string name, string imageName, bool showImagesInDropDown,
            ToolMenu[] menus, string hint, PaintTool defaultPaintTool)
            : base(name, imageName, menus, hint, defaultPaintTool)
        {
            ShowImagesInDropDown = showImagesInDropDown;
        }

    }

    /// <summary>
    /// Defines undo toolbar button and menu item
    /// </summary>
    public class UndoAction : ToolCollection
    {
        /// <summary>
        /// Creates new undo button
        /// </summary>
        /// <param name="menus">Defines menu items to be shown when this button is pressed</param>
        public UndoAction(ToolMenu[] menus)
            : base("Undo", "Undo", false, menus, "Undo", null)
        {
        }

        /// <summary>
        /// Defines a menu action. If a drawing tool is selected
        /// the same as pressing button esc on a man-machine interface
        /// is performed.
        /// </summary>
        public override void DoAction()
        {
            // While a drawing tool can cancel its pending operation, that cancel replaces undo,
            // and no history step is used.
            if (Form.Mode.CanCancel())
            {
                Form.Mode.Cancel();
            }
            else
            {
                Form.DoUndo();
            }

            // The drop-down holding redo opens only when the form says redo is available.
            if (Form.ShowRedo)
            {
                base.DoAction();
            }
        }
    }

    /// <summary>
    /// Defines redo toolbar button and menu item
    /// </summary>
    public class RedoAction : Action
    {
        /// <summary>
        /// Creates new redo toolbar button
        /// </summary>
        public RedoAction()
        {
            Name = "Redo";
            ImageName = "Redo";
            Hint = "Redo";
            ParentName = "Undo";
        }

        /// <summary>
        /// Defines menu action to perform redo
        /// </summary>
        public override void DoAction()
        {
            Form.DoRedo();

            base.DoAction();
        }

    }

    /// <summary>
    /// Defines button to set the specific zoom level
    /// </summary>
    public class SetZoomAction : Action
    {
        private int zoomFactor;

        /// <summary>
        /// Creates new zoom button
        /// </summary>
        /// <param name="zoomFactor">Required zoom level (percent)</param>
        public SetZoomAction(int zoomFactor)
        {
            // Whole multiples of 100 get names like "x2", other values like "50%".
            if (zoomFactor / BitmapZoomer.ZoomFactorUnit * BitmapZoomer.ZoomFactorUnit == zoomFactor)
            {
                Name = "x" + (zoomFactor / BitmapZoomer.ZoomFactorUnit).ToString();
            }
            else
            {
                Name = zoomFactor.ToString() + "%";
            }
            this.zoomFactor = zoomFactor;
            // Levels from 100 up to below 700 go into one drop-down, and all others into the
            // second one.
            if (zoomFactor < 700 && zoomFactor >= 100)
            {
                ParentName = "Zoom1";
            }
            else
            {
                ParentName = "Zoom2";
            }
            Hint = "Zoom " + Name;
        }

        /// <summary>
        /// Sets zoom level
        /// </summary>
        public override void DoAction()
        {
            Form.BitmapZoomer.ZoomFactor = zoomFactor;

            base.DoAction();
        }
    }
}
