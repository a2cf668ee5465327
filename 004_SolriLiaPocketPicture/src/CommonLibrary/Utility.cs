using System;

namespace SolriLia.CommonLibrary
{
    /// <summary>
    /// Small helpers shared by the tools.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Limits a computed channel value to 0..255.
        /// </summary>
        public static byte ClampToByte(int value)
        {
            if (value < 0)
            {
                return 0;
            }
            if (value > 255)
            {
                return 255;
            }
            return (byte)value;
        }
    }
}
