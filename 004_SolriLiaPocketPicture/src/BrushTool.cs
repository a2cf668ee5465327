using SolriLia.CommonLibrary;

namespace SolriLia.PocketPicture
{
    /// <summary>
    /// Defines solid brush
    /// </summary>
    public class BrushTool : BaseBrushTool
    {
        /// <summary>
        /// Creates new solid brush tool
        /// </summary>
        public BrushTool() : base("Select solid brush")
        {
            Name = "Solid brush";
            ParentName = "BrushType";
        }

        /// <summary>
        /// Draws one segment of the brush
        /// </summary>
        /// <param name="yn">Y-ccordinate of the segment</param>
        /// <param name="xs">X-coordinate of the first pixel of the seegment</param>
        /// <param name="xe">X-coordinate of the last pixel of the seegment</param>
        /// <param name="pSourceRow">Pointer to the first pixel of the source row</param>
        /// <param name="pTargetRow">Pointer to the first pixel of the target row</param>
        protected override unsafe void DrawLine(byte* pSourceRow, byte* pTargetRow, int xs, int xe, int yn, bool circle)
        {
            // Overwrites the span with the selected colour and ignores the source. Repeated
            // coverage gives the same result, so coefs is not needed here.
            ColorBgra* pTarget = (ColorBgra*)pTargetRow;
            pTarget += xs;
            for (int i = xs; i <= xe; ++i)
            {
                *pTarget = selectedColor;
                ++pTarget;
            }
        }

        /// <summary>
        /// This method is called when user selects this tool. Tool
        /// can display tools options and does some another settings.
        /// </summary>
        public override void SelectTool()
        {
            Form.HintLabel.Text = "Painting with brush";
        }
    }
}
