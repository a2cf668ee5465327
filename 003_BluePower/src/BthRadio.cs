using System;
using System.Runtime.InteropServices;

namespace BluePower
{
    /// <summary>
    /// The device's Bluetooth radio, read and switched through bthutil.dll.
    /// </summary>
    public class BthRadio
    {
        /// <summary>
        /// The radio's modes, with the values BthGetMode and BthSetMode use.
        /// </summary>
        public enum RadioMode
        {
            RadioOff = 0,
            Connectable = 1,
            Discoverable = 2
        }

        [DllImport("bthutil.dll")]
        private static extern int BthGetMode(ref RadioMode dwMode);

        [DllImport("bthutil.dll")]
        private static extern int BthSetMode(RadioMode dwMode);

        /// <summary>
        /// The radio's current mode; RadioOff when it cannot be read.
        /// </summary>
        public RadioMode GetState()
        {
            RadioMode enmMode = RadioMode.RadioOff;

            if (BthGetMode(ref enmMode) != 0)
            {
                return RadioMode.RadioOff;
            }
            return enmMode;
        }

        public void SetState(RadioMode enmMode)
        {
            BthSetMode(enmMode);
        }
    }
}
