using System;
using System.Text;
using Microsoft.WindowsMobile.Utilities;

namespace PocketEarth
{
	/// <summary>
	/// Static helpers over the phone's registry. Keys are native handles; IntPtr.Zero stands for a
	/// key that could not be opened, and every helper accepts it.
	/// </summary>
	public class Registry
	{
		private const int REG_SZ = 1;
		private const int REG_DWORD = 4;

		public enum HKey
		{
			LOCAL_MACHINE,
			CURRENT_USER
		}

		private Registry()
		{
		}

		/// <summary>
		/// The predefined handle: HKEY_LOCAL_MACHINE is 0x80000002, HKEY_CURRENT_USER 0x80000001.
		/// </summary>
		public static IntPtr GetRootKey(HKey root)
		{
			return new IntPtr(unchecked((int)(root == HKey.LOCAL_MACHINE ? 0x80000002 : 0x80000001)));
		}

		/// <summary>
		/// Opens an existing key; IntPtr.Zero when it does not exist.
		/// </summary>
		public static IntPtr OpenKey(IntPtr parent, string subKey)
		{
			IntPtr key = IntPtr.Zero;
			if (parent == IntPtr.Zero ||
				Win32Utilities.SafeNativeMethods.RegOpenKeyEx(parent, subKey, 0, 0, ref key) != 0)
			{
				return IntPtr.Zero;
			}
			return key;
		}

		public static void CloseKey(IntPtr key)
		{
			if (key != IntPtr.Zero)
			{
				Win32Utilities.SafeNativeMethods.RegCloseKey(key);
			}
		}

		/// <summary>
		/// Removes a value; a missing value is left as it is.
		/// </summary>
		public static void DeleteValue(IntPtr key, string name)
		{
			if (key != IntPtr.Zero)
			{
				Win32Utilities.SafeNativeMethods.RegDeleteValue(key, name);
			}
		}

		/// <summary>
		/// An Int32 for a DWORD, a String for REG_SZ, the bytes of any other type; null when the
		/// key or the value is missing.
		/// </summary>
		public static object GetValue(IntPtr key, string name)
		{
			int type = 0;
			int size = 0;
			if (key == IntPtr.Zero ||
				Win32Utilities.SafeNativeMethods.RegQueryValueEx(key, name, 0, ref type, null, ref size) != 0)
			{
				return null;
			}
			byte[] data = new byte[size];
			if (Win32Utilities.SafeNativeMethods.RegQueryValueEx(key, name, 0, ref type, data, ref size) != 0)
			{
				return null;
			}
			switch (type)
			{
				case REG_DWORD:
					return BitConverter.ToInt32(data, 0);
				case REG_SZ:
					string text = Encoding.Unicode.GetString(data, 0, size);
					int end = text.IndexOf('\0');
					return end < 0 ? text : text.Substring(0, end);
				default:
					return data;
			}
		}

		public static void SetValue(IntPtr key, string name, int value)
		{
			byte[] data = BitConverter.GetBytes(value);
			Win32Utilities.SafeNativeMethods.RegSetValueEx(key, name, 0, REG_DWORD, data, data.Length);
		}

		public static void SetValue(IntPtr key, string name, string value)
		{
			byte[] data = Encoding.Unicode.GetBytes(value + "\0");
			Win32Utilities.SafeNativeMethods.RegSetValueEx(key, name, 0, REG_SZ, data, data.Length);
		}
	}
}
