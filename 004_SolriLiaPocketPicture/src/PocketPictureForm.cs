using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using SolriLia.CommonLibrary;

namespace SolriLia.PocketPicture
{
    /// <summary>
    /// The main window: the picture in a scroll box, the main toolbar with the child menus of its
    /// buttons, the status line and the palette. It owns the current tool and the undo history.
    /// </summary>
    public class PocketPictureForm : System.Windows.Forms.Form
    {
        private const string SettingsKey = @"HKEY_CURRENT_USER\Software\PocketPicture";

        private ScrollBox scrollBox = new ScrollBox();
        private BitmapZoomer bitmapZoomer = new BitmapZoomer();
        private Label hintLabel = new Label();
        private ToolBand toolBand = new ToolBand();
        private ImageList imageList = new ImageList();
        private MainMenu mainMenu = new MainMenu();
        private PaletteControl paletteControl;
        private List<ToolMenu> toolMenus = new List<ToolMenu>();
        private ToolMenu selection1;
        private ToolMenu selection2;
        private SelectionTool selectionTool = new SelectionTool();
        private PaintTool mode;
        private PaintTool defaultMode;
        private Action activeMainMenuItem;
        private PenWidthAction selectedPen;
        private Color paletteSelectedColor = Color.Black;
        private Bitmap lastModifications;
        private List<Bitmap> undoHistory = new List<Bitmap>();
        private int undoPosition = -1;

        private int penWidth;
        private int airBrushDensity;
        private int semitransparentBrushTransparency;
        private bool currentColorIsTransparentColorForSelection;
        private bool paletteControlDropDown;
        private bool paletteAsHSV;

        public PocketPictureForm()
        {
            Text = "PocketPicture";
            ClientSize = new Size(480, 560);
            imageList.ImageSize = new Size(20, 20);

            // The zoomer must be in the scroll box and zoomed before it gets a picture.
            scrollBox.Dock = DockStyle.Fill;
            scrollBox.Controls.Add(bitmapZoomer);
            bitmapZoomer.ZoomFactor = BitmapZoomer.ZoomFactorUnit;
            bitmapZoomer.ShowGridOnZoomGreaterThan = 400;
            bitmapZoomer.BitmapMouseDown += new BitmapMouseDownHandler(bitmapZoomer_BitmapMouseDown);
            bitmapZoomer.BitmapMouseMove += new BitmapMouseDownHandler(bitmapZoomer_BitmapMouseMove);
            bitmapZoomer.BitmapMouseUp += new BitmapMouseDownHandler(bitmapZoomer_BitmapMouseUp);

            LoadSettings();

            hintLabel.Dock = DockStyle.Bottom;
            hintLabel.Height = 32;
            paletteControl = new PaletteControl(this);
            paletteControl.Dock = DockStyle.Bottom;
            paletteControl.Visible = !paletteControlDropDown;

            CreateActions();

            // Docked controls added later lie further out: the tool band on top, the status line
            // at the bottom, the picture filling the rest.
            Controls.Add(scrollBox);
            Controls.Add(paletteControl);
            Controls.Add(hintLabel);
            for (int i = toolMenus.Count - 1; i >= 0; i--)
            {
                Controls.Add(toolMenus[i].Panel);
            }
            Controls.Add(toolBand);

            MenuItem about = new MenuItem("About");
            about.Click += new EventHandler(about_Click);
            mainMenu.MenuItems.Add(about);
            Menu = mainMenu;
            PerformLayout();

            // The first picture is a blank canvas the size of the view (the zoomer's scroll range is
            // one pixel more than the picture).
            Bitmap picture = new Bitmap(scrollBox.ClientSize.Width - 1, scrollBox.ClientSize.Height - 1, ColorBgra.PixelFormat);
            Graphics gr = Graphics.FromImage(picture);
            gr.Clear(Color.White);
            gr.Dispose();
            bitmapZoomer.Bitmap = picture;
            PaletteSelectedColor = paletteSelectedColor;
            PushToUndo();
        }

        /// <summary>
        /// Reads the settings, with their defaults for a first start.
        /// </summary>
        private void LoadSettings()
        {
            penWidth = ReadSetting("PenWidth", 3);
            airBrushDensity = ReadSetting("AirBrushDensity", 20);
            semitransparentBrushTransparency = ReadSetting("SemitransparentBrushTransparency", 50);
            currentColorIsTransparentColorForSelection = ReadSetting("CurrentColorIsTransparentColorForSelection", 0) != 0;
            paletteControlDropDown = ReadSetting("PaletteControlDropDown", 0) != 0;
            paletteAsHSV = ReadSetting("PaletteAsHSV", 0) != 0;
        }

        private static int ReadSetting(string name, int defaultValue)
        {
            object value = Registry.GetValue(SettingsKey, name, defaultValue);
            return value is int ? (int)value : defaultValue;
        }

        /// <summary>
        /// Creates every action, groups them into their ToolMenus by ParentName and builds the
        /// main toolbar and the child menus.
        /// </summary>
        private void CreateActions()
        {
            ZoomInTool zoomInTool = new ZoomInTool();
            List<Action> actions = new List<Action>();
            actions.AddRange(new Action[] {
                new BrushTool(), new AirBrushTool(), new RealAirBrushTool(), new SemiTransparentBrushTool(),
                new MotionBlurBrushTool(), new BlurBrushTool() });
            foreach (int width in new int[] { 1, 2, 3, 5, 8, 12 })
            {
                actions.Add(new PenWidthAction(width));
            }
            actions.AddRange(new Action[] {
                new ViewPaletteAction(), new ColorDialogAction(),
                new CopySelectionAction(), new ResizeSelectionAction(), new CropSelectionAction(), new CopyToClipboardAction(),
                new SelectAllAction(), new RotateLeftAction(), new RotateRightAction(), new FlipHorizontalAction(), new FlipVerticalAction(),
                new ZoomToFitAction(), zoomInTool, new ZoomOutAction() });
            foreach (int zoom in new int[] { 100, 200, 300, 400, 600, 25, 50, 800, 1600 })
            {
                actions.Add(new SetZoomAction(zoom));
            }
            actions.Add(new RedoAction());
            foreach (Action action in actions)
            {
                ToolMenu menu = FindToolMenu(action.ParentName);
                if (menu == null)
                {
                    menu = new ToolMenu(action.ParentName);
                    toolMenus.Add(menu);
                }
                menu.Actions.Add(action);
            }
            selection1 = FindToolMenu("Selection1");
            selection2 = FindToolMenu("Selection2");

            selectionTool.Name = "Select";
            selectionTool.ImageName = "SelectionTool";
            ToolCollection brushes = new ToolCollection("Brush", "BrushMenu", true,
                new ToolMenu[] { FindToolMenu("BrushType"), FindToolMenu("BrushSize") }, "Brush type and width", null);
            AddMainAction(brushes, null);
            AddMainAction(new ToolCollection("Color", "ColorMenu", true,
                new ToolMenu[] { FindToolMenu("AdvancedColor") }, "Palette and color dialog", null), null);
            AddMainAction(selectionTool, new ToolMenu[] { selection1, selection2 });
            AddMainAction(new ZoomMenu(new ToolMenu[] { FindToolMenu("Zoom1"), FindToolMenu("Zoom2") }, zoomInTool), null);
            AddMainAction(new UndoAction(new ToolMenu[] { FindToolMenu("Undo") }), null);

            foreach (Action action in FindToolMenu("AdvancedColor").Actions)
            {
                if (action is ViewPaletteAction && paletteControlDropDown)
                {
                    action.Element.DropDown = paletteControl;
                }
            }
            defaultMode = (PaintTool)FindToolMenu("BrushType").Actions[0];
            SetMode(defaultMode);
            ShowMenus(brushes.Menus);
            SetActiveMainMenuItem(brushes);
        }

        /// <summary>
        /// Puts an action on the main toolbar and builds its child menus: a SubMenuAction's Menus,
        /// or <paramref name="menus"/> for a tool with none.
        /// </summary>
        private void AddMainAction(Action action, ToolMenu[] menus)
        {
            action.CreateUI(this);
            toolBand.Add(action.Element);
            if (action is SubMenuAction)
            {
                menus = ((SubMenuAction)action).Menus;
            }
            if (!action.CreateChildMenu || menus == null)
            {
                return;
            }
            foreach (ToolMenu menu in menus)
            {
                menu.Owner = action;
                foreach (Action child in menu.Actions)
                {
                    if (child.Element == null)
                    {
                        child.CreateUI(this);
                    }
                    child.Element.ShowImage = action.ShowImagesInDropDown;
                    menu.Panel.Add(child.Element);
                }
            }
        }

        /// <summary>
        /// The ToolMenu of this name; null for none.
        /// </summary>
        public ToolMenu FindToolMenu(string name)
        {
            foreach (ToolMenu menu in toolMenus)
            {
                if (menu.Name == name)
                {
                    return menu;
                }
            }
            return null;
        }

        #region Tools and menus

        public PaintTool Mode
        {
            get { return mode; }
        }

        /// <summary>
        /// The last tool that is not temporary: the current brush.
        /// </summary>
        public PaintTool DefaultMode
        {
            get { return defaultMode; }
        }

        /// <summary>
        /// Makes <paramref name="tool"/> current; null means DefaultMode. The old tool's pending
        /// operation is cancelled and its status cleared.
        /// </summary>
        public void SetMode(PaintTool tool)
        {
            if (tool == null)
            {
                tool = defaultMode;
            }
            if (tool == mode)
            {
                return;
            }
            if (mode != null)
            {
                if (mode.CanCancel())
                {
                    mode.Cancel();
                }
                mode.ClearStatus();
                mode.SetPushed(false);
            }
            mode = tool;
            if (!tool.TemporaryTool())
            {
                defaultMode = tool;
            }
            tool.SetPushed(true);
            tool.SelectTool();
        }

        /// <summary>
        /// Shows exactly these ToolMenus under the main toolbar.
        /// </summary>
        public void ShowMenus(params ToolMenu[] menus)
        {
            foreach (ToolMenu menu in toolMenus)
            {
                menu.Panel.Visible = Array.IndexOf(menus, menu) >= 0;
            }
        }

        /// <summary>
        /// Highlights this main toolbar item instead of the previous one.
        /// </summary>
        public void SetActiveMainMenuItem(Action item)
        {
            if (activeMainMenuItem != null && activeMainMenuItem != item)
            {
                activeMainMenuItem.SetPushed(false);
            }
            activeMainMenuItem = item;
            item.SetPushed(true);
        }

        public ToolMenu Selection1
        {
            get { return selection1; }
        }

        public ToolMenu Selection2
        {
            get { return selection2; }
        }

        public SelectionTool SelectionTool
        {
            get { return selectionTool; }
        }

        public ToolBand ToolBand
        {
            get { return toolBand; }
        }

        public ImageList ImageList
        {
            get { return imageList; }
        }

        public Label HintLabel
        {
            get { return hintLabel; }
        }

        #endregion

        #region Picture and undo

        public ScrollBox ScrollBox
        {
            get { return scrollBox; }
        }

        public BitmapZoomer BitmapZoomer
        {
            get { return bitmapZoomer; }
        }

        /// <summary>
        /// The picture as it was before the current stroke, the same size as the picture.
        /// </summary>
        public Bitmap LastModifications
        {
            get { return lastModifications; }
        }

        /// <summary>
        /// Records the picture after a finished change; what could be redone is dropped.
        /// </summary>
        public void PushToUndo()
        {
            undoHistory.RemoveRange(undoPosition + 1, undoHistory.Count - undoPosition - 1);
            undoHistory.Add(new Bitmap(bitmapZoomer.Bitmap));
            undoPosition = undoHistory.Count - 1;
            UpdateLastModifications();
        }

        public void DoUndo()
        {
            if (undoPosition > 0)
            {
                undoPosition--;
                RestoreFromHistory();
            }
        }

        public void DoRedo()
        {
            if (ShowRedo)
            {
                undoPosition++;
                RestoreFromHistory();
            }
        }

        /// <summary>
        /// True when there is something to redo.
        /// </summary>
        public bool ShowRedo
        {
            get { return undoPosition < undoHistory.Count - 1; }
        }

        /// <summary>
        /// Shows the picture of the current history step; the tool's status is cleared, since the
        /// picture may have another size.
        /// </summary>
        private void RestoreFromHistory()
        {
            bitmapZoomer.Bitmap = new Bitmap(undoHistory[undoPosition]);
            UpdateLastModifications();
            mode.ClearStatus();
        }

        private void UpdateLastModifications()
        {
            if (lastModifications != null)
            {
                lastModifications.Dispose();
            }
            lastModifications = new Bitmap(bitmapZoomer.Bitmap);
        }

        private void bitmapZoomer_BitmapMouseDown(int x, int y)
        {
            ToolPanel.CloseDropDown();
            mode.MouseDown(x, y);
        }

        private void bitmapZoomer_BitmapMouseMove(int x, int y)
        {
            mode.MouseMove(x, y);
        }

        /// <summary>
        /// Ends the stroke; the tool's status is cleared so that a brush's coverage does not
        /// carry over into the next stroke.
        /// </summary>
        private void bitmapZoomer_BitmapMouseUp(int x, int y)
        {
            PaintTool tool = mode;
            tool.MouseUp();
            tool.ClearStatus();
        }

        #endregion

        #region Settings and colour

        public int PenWidth
        {
            get { return penWidth; }
            set { penWidth = value; }
        }

        /// <summary>
        /// The pen width button shown pushed.
        /// </summary>
        public PenWidthAction SelectedPen
        {
            get { return selectedPen; }
            set { selectedPen = value; }
        }

        /// <summary>
        /// Percentage of pixels the air brush paints.
        /// </summary>
        public int AirBrushDensity
        {
            get { return airBrushDensity; }
        }

        /// <summary>
        /// Transparency percentage of the semitransparent brush.
        /// </summary>
        public int SemitransparentBrushTransparency
        {
            get { return semitransparentBrushTransparency; }
        }

        /// <summary>
        /// When true, moving or copying a selection leaves out pixels of the current colour.
        /// </summary>
        public bool CurrentColorIsTransparentColorForSelection
        {
            get { return currentColorIsTransparentColorForSelection; }
        }

        /// <summary>
        /// When true, the palette opens as a drop-down instead of being docked.
        /// </summary>
        public bool PaletteControlDropDown
        {
            get { return paletteControlDropDown; }
        }

        /// <summary>
        /// In drop-down mode, show the hue/saturation/value picker instead of the palette.
        /// </summary>
        public bool PaletteAsHSV
        {
            get { return paletteAsHSV; }
        }

        public PaletteControl PaletteControl
        {
            get { return paletteControl; }
        }

        /// <summary>
        /// The drawing colour.
        /// </summary>
        public Color PaletteSelectedColor
        {
            get { return paletteSelectedColor; }
            set
            {
                paletteSelectedColor = value;
                paletteControl.SelectedColor = value;
            }
        }

        /// <summary>
        /// Lets the user enter the drawing colour's red, green and blue values.
        /// </summary>
        public void ShowColorDialog()
        {
            RgbColorDialog dialog = new RgbColorDialog(paletteSelectedColor);
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                PaletteSelectedColor = dialog.Color;
            }
            dialog.Dispose();
        }

        #endregion

        private void about_Click(object sender, EventArgs e)
        {
            AboutDialog dialog = new AboutDialog();
            dialog.ShowDialog();
            dialog.Dispose();
        }
    }
}
