using System;
using System.Runtime.InteropServices;

namespace BluePower
{
    /// <summary>
    /// The device's power supply, read through coredll.dll.
    /// </summary>
    public class PowerManagement
    {
        private const byte AC_LINE_ONLINE = 1;

        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEM_POWER_STATUS_EX
        {
            public byte ACLineStatus;
            public byte BatteryFlag;
            public byte BatteryLifePercent;
            public byte Reserved1;
            public uint BatteryLifeTime;
            public uint BatteryFullLifeTime;
            public byte Reserved2;
            public byte BackupBatteryFlag;
            public byte BackupBatteryLifePercent;
            public byte Reserved3;
            public uint BackupBatteryLifeTime;
            public uint BackupBatteryFullLifeTime;
        }

        [DllImport("coredll.dll")]
        private static extern bool GetSystemPowerStatusEx(ref SYSTEM_POWER_STATUS_EX pStatus, bool fUpdate);

        /// <summary>
        /// True while the device runs on AC power; false on battery or when the status cannot be read.
        /// </summary>
        public bool IsACConnected()
        {
            SYSTEM_POWER_STATUS_EX objStatus = new SYSTEM_POWER_STATUS_EX();

            if (!GetSystemPowerStatusEx(ref objStatus, true))
            {
                return false;
            }
            return (objStatus.ACLineStatus == AC_LINE_ONLINE);
        }
    }
}
