using System; 
using System.Windows.Forms; 
using Microsoft.Win32; 
using SolriLia.CommonLibrary;

namespace SolriLia.PocketPicture
{
    internal class RotateLeftAction : Action
    {
        public RotateLeftAction()
        {
            Name = "Rotate left";
            ImageName = "RotateLeftAction";
            ParentName = "Selection2";
            Hint = "Rotate selection left\r\n(counterclockwise)";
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
    }
}
