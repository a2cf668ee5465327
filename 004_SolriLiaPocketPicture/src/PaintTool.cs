using System;
using System.Collections.Generic;
using SolriLia.CommonLibrary;

namespace SolriLia.PocketPicture
{
    /// <summary>
    /// Handles the stylus on the picture; (x, y) is a bitmap pixel.
    /// </summary>
    public delegate void BitmapMouseDownHandler(int x, int y);

    /// <summary>
    /// A tool that takes the stylus input on the picture while it is the form's mode.
    /// </summary>
    public abstract class PaintTool : Action
    {
        /// <summary>
        /// Creates the tool with its status bar hint.
        /// </summary>
        protected PaintTool(string hint)
        {
            Hint = hint;
        }

        /// <summary>
        /// Makes this tool the form's mode.
        /// </summary>
        public override void DoAction()
        {
            Form.SetMode(this);
            base.DoAction();
        }

        /// <summary>
        /// Called when the tool becomes the form's mode: it starts without a status.
        /// </summary>
        public virtual void SelectTool()
        {
            ClearStatus();
        }

        /// <summary>
        /// Drops what the tool keeps between strokes; a stylus gesture still under way is
        /// forgotten, so it does not go on in the next tool.
        /// </summary>
        public virtual void ClearStatus()
        {
            Form.BitmapZoomer.ForgetMouseDown();
        }

        /// <summary>
        /// Stylus down at a bitmap pixel; a tool that does not react to it keeps this.
        /// </summary>
        public virtual void MouseDown(int x, int y)
        {
        }

        /// <summary>
        /// Stylus moved to a bitmap pixel while down; a tool that does not react to it keeps this.
        /// </summary>
        public virtual void MouseMove(int x, int y)
        {
        }

        /// <summary>
        /// Stylus up; a tool that does not react to it keeps this.
        /// </summary>
        public virtual void MouseUp()
        {
        }

        /// <summary>
        /// A temporary tool never becomes the form's DefaultMode.
        /// </summary>
        public virtual bool TemporaryTool()
        {
            return false;
        }

        /// <summary>
        /// Drops the tool's pending operation (Esc).
        /// </summary>
        public virtual void Cancel()
        {
            ClearStatus();
        }

        /// <summary>
        /// True when the tool has a pending operation that <see cref="Cancel"/> would drop.
        /// </summary>
        public virtual bool CanCancel()
        {
            return false;
        }
    }

    /// <summary>
    /// A named group of actions: those whose ParentName is its name. The form shows it as a row
    /// of buttons under its owner's main toolbar button.
    /// </summary>
    public class ToolMenu
    {
        private string name;
        private List<Action> actions = new List<Action>();
        private ToolPanel panel = new ToolPanel();
        private Action owner;

        public ToolMenu(string name)
        {
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        public List<Action> Actions
        {
            get { return actions; }
        }

        /// <summary>
        /// The row of buttons showing the actions.
        /// </summary>
        public ToolPanel Panel
        {
            get { return panel; }
        }

        /// <summary>
        /// The main toolbar action whose child menu this is.
        /// </summary>
        public Action Owner
        {
            get { return owner; }
            set { owner = value; }
        }
    }
}
