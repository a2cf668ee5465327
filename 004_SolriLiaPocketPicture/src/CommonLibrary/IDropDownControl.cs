using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolriLia.CommonLibrary
{
    /// <summary>
    /// Content that a <see cref="ToolPanel"/> shows in a drop-down opened against a tool band.
    /// </summary>
    public interface IDropDownControl
    {
        /// <summary>
        /// Lays the content out for the space available and returns the size it needs.
        /// </summary>
        Size GetOptimalSize(int maxWidth, int maxHeight);

        /// <summary>
        /// Called just before the drop-down is shown.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Called when the drop-down closes.
        /// </summary>
        void CloseDropDown();

        /// <summary>
        /// Called after the drop-down has closed.
        /// </summary>
        void ReleaseResources();

        /// <summary>
        /// The control shown in the drop-down.
        /// </summary>
        Control Control { get; }

        /// <summary>
        /// True when the control is disposed together with the drop-down.
        /// </summary>
        bool DisposeWithForm { get; }

        /// <summary>
        /// Estimated area the content needs, in square pixels.
        /// </summary>
        float Area { get; }

        /// <summary>
        /// Raised by the content when the drop-down should close (e.g. its OK button).
        /// </summary>
        event EventHandler CloseParentDropDown;
    }
}
