// Stand-in for the Windows Mobile SDK's managed assemblies (Microsoft.WindowsMobile.PocketOutlook,
// .Telephony, .Forms, .Samples.Location): only the members PocketEarth calls. What the phone would
// do with no screen here (compose a mail, dial a number) is written to device.log, and the contacts
// are kept in a file, both in the phone's folder that the native stand-in (stubs/wince) uses.
using System;
using System.IO;

namespace Microsoft.WindowsMobile
{
	/// <summary>
	/// The phone's folder: WINCE_DEVICE, or ~/.wince-device when it is not set.
	/// </summary>
	internal class Device
	{
		private Device()
		{
		}

		public static string PathOf(string name)
		{
			string folder = Environment.GetEnvironmentVariable("WINCE_DEVICE");
			if (folder == null || folder.Length == 0)
			{
				folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".wince-device");
			}
			Directory.CreateDirectory(folder);
			return Path.Combine(folder, name);
		}

		/// <summary>
		/// Appends one line to device.log, with its time, as the native stand-in does.
		/// </summary>
		public static void Log(string text)
		{
			File.AppendAllText(PathOf("device.log"), DateTime.Now.ToString("HH:mm:ss.fff") + " " + text + "\n");
		}
	}
}
