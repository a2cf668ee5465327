using System;
using Microsoft.WindowsMobile.Utilities;

namespace PocketEarth
{
	/// <summary>
	/// Tells the usage service which device runs the program.
	/// </summary>
	public class DeviceInfo
	{
		private DeviceInfo()
		{
		}

		/// <summary>
		/// Logs this install's use with the device's identity: an id made on first use and kept
		/// in the registry, the device's name, platform and OS version, and the program's version.
		/// </summary>
		public static void Register()
		{
			IntPtr key = FormPocketEarth.OpenRegistryKey();
			string deviceId = Registry.GetValue(key, "DeviceId") as string;
			if (deviceId == null)
			{
				deviceId = Win32Utilities.CreateGuid().ToString();
				if (key != IntPtr.Zero)
				{
					Registry.SetValue(key, "DeviceId", deviceId);
				}
			}
			Registry.CloseKey(key);

			com.ellaren.www.Vem vem = new com.ellaren.www.Vem();
			vem.LogUsage(deviceId, Environment.MachineName, Environment.OSVersion.Platform.ToString(),
				Environment.OSVersion.Version.ToString(), Environment.MachineName,
				FormPocketEarth.FullAppName + " " + FormPocketEarth.AppVersion);
		}
	}
}
