/*
 * Thin wrappers over Windows CE coredll and aygshell calls. RegistryKey opens or creates a key
 * under a predefined root and reads or writes DWORD values. ScreenManipulator switches display
 * power through a driver escape and makes a form cover the whole screen. A RegistryKey holds the
 * native handle from Open or OpenCreate and closes it only in its finalizer, so the key stays open
 * until garbage collection. Failures come back as null from the factory methods or as an unchanged
 * value from LoadValue, while the result codes of writes and deletes are discarded.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

class RegistryKey
{
	/// <summary>
	/// The predefined root handles 0x80000001 and 0x80000002, passed as the root argument of Open,
	/// OpenCreate and Delete.
	/// </summary>
	public const uint HKEY_CURRENT_USER = (0x80000000 + 1);
	public const uint HKEY_LOCAL_MACHINE = (0x80000000 + 2);
	
	/// <summary>
	/// Zero means no key; the finalizer only closes a nonzero handle.
	/// </summary>
	protected uint handle = 0;

	[DllImport("coredll.dll", EntryPoint="RegOpenKeyExW")]
	protected static extern Int32 RegOpenKeyExW(
		UInt32 handle, String path, Int32 reserved0, Int32 reserved1, ref UInt32 newHandle);
	[DllImport("coredll.dll", EntryPoint="RegCreateKeyExW")]
	protected static extern Int32 RegCreateKeyExW(
		UInt32 handle, String path, Int32 reserved0, String class_, Int32 reserved1, Int32 reserved2, Int32 reserved3, ref UInt32 phkResult, ref Int32 disposition);
	[DllImport("coredll.dll", EntryPoint="RegSetValueExW")]
	protected static extern Int32 RegSetValueExW(
		UInt32 handle, String path, Int32 reserved0, Int32 type, byte[] data, Int32 length);
	[DllImport("coredll.dll", EntryPoint="RegQueryValueExW")]
	protected static extern Int32 RegQueryValueExW(
		UInt32 handle, String path, Int32 reserved0, ref Int32 type, byte[] data, ref Int32 length);
	[DllImport("coredll.dll", EntryPoint="RegCloseKey")]
	protected static extern Int32 RegCloseKey(UInt32 handle);
	[DllImport("coredll.dll", EntryPoint="RegDeleteKeyW")]
	protected static extern Int32 RegDeleteKeyW(UInt32 handle, String path);
	
	protected const int REG_DWORD  = 4;

	protected RegistryKey(UInt32 handle)
	{
		this.handle = handle;
	}
	
	~RegistryKey()
	{
		if (handle != 0)
			RegCloseKey(handle);
	}

	/// <summary>
	/// Returns null when RegOpenKeyExW gives any nonzero result, such as when the key does not
	/// exist, so callers can skip loading.
	/// </summary>
	public static RegistryKey Open(UInt32 root, string name)
	{
		UInt32 newHandle = 0;

		if (RegOpenKeyExW(	root, name, 0, 0, ref newHandle) != 0)
			return null;
			
		return new RegistryKey(newHandle);
	}

	/// <summary>
	/// Unlike Open, this creates the key when it is missing. The disposition output is discarded.
	/// </summary>
	public static RegistryKey OpenCreate(UInt32 root, string name)
	{
		UInt32 newHandle = 0;
		Int32 disposition = 0;

		if (RegCreateKeyExW(root, name, 0, null, 0, 0, 0, ref newHandle, ref disposition) != 0)
			return null;
			
		return new RegistryKey(newHandle);
	}
	
	public static void Delete(UInt32 root, string name)
	{
		RegDeleteKeyW(root, name);
	}
	
	/// <summary>
	/// Uses a two-call query: the first call, with no buffer, reports the size, and the second
	/// fills a buffer of that size. The value is left unchanged when either call fails or the
	/// stored type is not REG_DWORD, so callers keep their defaults. Otherwise the first four bytes
	/// become the value.
	/// </summary>
	public void LoadValue (string name, ref UInt32 value)
	{
		Int32 type = 0;

		int length = 0;
		byte[] data = null;

		//Get the length of the data
		if (RegQueryValueExW(handle, name, 0, ref type, data, ref length) != 0)
			return;

		data = new byte[length];
		
		if (RegQueryValueExW(handle, name, 0, ref type, data, ref length) != 0)
			return;

		if (type != REG_DWORD)
			return;

		value = (uint)BitConverter.ToInt32(data, 0);
	}

	public void LoadValue (string name, ref byte value)
	{
		// Passing the current byte in means a missing value keeps it. A stored value is cut to its
		// low 8 bits, so 300 becomes 44.
		UInt32 temp = value;
		LoadValue(name, ref temp);
		value = (byte)temp;
	}
	
	public UInt32 GetValue (string name)
	{
		// Returns 0 when the value is missing or not a DWORD.
		UInt32 value = 0; LoadValue(name, ref value); return value;
	}

	public void SetValue(string name, UInt32 value)
	{
		// Writes four bytes in the machine's byte order as REG_DWORD. The result of RegSetValueExW
		// is ignored.
		byte[] data = BitConverter.GetBytes(value);
		RegSetValueExW(handle, name, 0, REG_DWORD, data, data.Length);
	}
}



class ScreenManipulator
{
	/// <summary>
	/// Escape codes for ExtEscape; ScreenOff and ScreenOn pass SETPOWERMANAGEMENT.
	/// </summary>
	protected const UInt32 QUERYESCSUPPORT   = 8;
	protected const UInt32 GETVFRAMEPHYSICAL = 6144;
	protected const UInt32 GETVFRAMELEN      = 6145;
	protected const UInt32 DBGDRIVERSTAT     = 6146;
	protected const UInt32 SETPOWERMANAGEMENT= 6147;
	protected const UInt32 GETPOWERMANAGEMENT= 6148;

	protected const UInt32 VideoPowerOn      = 1;
	protected const UInt32 VideoPowerStandBy = 2;
	protected const UInt32 VideoPowerSuspend = 3;
	protected const UInt32 VideoPowerOff     = 4;
    
	[DllImport("coredll.dll", EntryPoint="GetDC")]
	protected static extern IntPtr GetDC(IntPtr hwnd);
	[DllImport("coredll.dll", EntryPoint="ExtEscape")]
	protected static extern IntPtr ExtEscape(IntPtr hDC, UInt32 Esc, UInt32 cbInData, byte[] InData, UInt32 cbOutData, IntPtr OutData);
	[DllImport("coredll.dll", EntryPoint="ReleaseDC")]
	protected static extern void ReleaseDC(IntPtr hWnd, IntPtr hDC);


	public static void ScreenOff()
	{
		// The 12-byte buffer holds three uints: its own length 12 at offset 0, 1 at offset 4, and
		// the power state at offset 8, here VideoPowerOff (4). The screen DC from
		// GetDC(IntPtr.Zero) is released after the escape, and ExtEscape's result is not checked.
		byte[] b = new byte[12];
		BitConverter.GetBytes((UInt32)12).CopyTo(b, 0);
		BitConverter.GetBytes(VideoPowerOn).CopyTo(b, 4);
		BitConverter.GetBytes(VideoPowerOff).CopyTo(b, 8);
		IntPtr hdc;
		hdc = GetDC(IntPtr.Zero);
		ExtEscape(hdc,	SETPOWERMANAGEMENT,	12, b, 0, IntPtr.Zero);
		ReleaseDC(IntPtr.Zero, hdc);
	}

	public static void ScreenOn()
	{
		// Uses the same layout as ScreenOff, with VideoPowerOn (1) at offset 8.
		byte[] b = new byte[12];
		BitConverter.GetBytes((UInt32)12).CopyTo(b, 0);
		BitConverter.GetBytes(VideoPowerOn).CopyTo(b, 4);
		BitConverter.GetBytes(VideoPowerOn).CopyTo(b, 8);
		IntPtr hdc;
		hdc = GetDC(IntPtr.Zero);
		ExtEscape(hdc,	SETPOWERMANAGEMENT,	12, b, 0, IntPtr.Zero);
		ReleaseDC(IntPtr.Zero, hdc);
	}


	[DllImport("coredll.dll", EntryPoint="SetWindowPos")]
	protected static extern Boolean SetWindowPos(IntPtr hWnd, Int32 hWndInsertAfter, Int32 X, Int32 Y, Int32 cx, Int32 cy, UInt32 uFlags);
	[DllImport("coredll.dll", EntryPoint="FindWindow")]
	protected static extern IntPtr FindWindow(String lpClassName, String lpWindowName);
	[DllImport("coredll.dll", EntryPoint="SetForegroundWindow")]
	protected static extern Boolean SetForegroundWindow(IntPtr hWnd);
	[DllImport("aygshell.dll", EntryPoint="SHFullScreen")]
	protected static extern Boolean SHFullScreen(IntPtr hwndRequester, UInt32 dwState);

	protected const UInt32 SHFS_SHOWTASKBAR	= 0x0001;
	protected const UInt32 SHFS_HIDETASKBAR	= 0x0002;
	protected const UInt32 SHFS_SHOWSIPBUTTON	= 0x0004;
	protected const UInt32 SHFS_HIDESIPBUTTON	= 0x0008;
	protected const UInt32 SHFS_SHOWSTARTICON	= 0x0010;
	protected const UInt32 SHFS_HIDESTARTICON	= 0x0020;

	protected const Int32 HWND_TOPMOST = -1;
	protected const UInt32 SWP_NOMOVE = 0x0002;
	protected const UInt32 SWP_NOSIZE = 0x0001;
	protected const UInt32 SWP_NOACTIVATE = 0x0010;
	protected const UInt32 SWP_SHOWWINDOW = 0x0040;

	public static void FullscreenOn(Form parent)
	{
		// Maximizing first and then forcing the window topmost and to the foreground leaves it
		// covering the screen.
		parent.WindowState = FormWindowState.Maximized;

		// The window is found by the form's caption, so another window with the same title could
		// be matched. When none is found, only the maximize takes effect.
		IntPtr hwnd = FindWindow(null, parent.Text);

		if(hwnd.ToInt32() != 0) {
			// SHFullScreen is called once per flag.
			SHFullScreen(hwnd, SHFS_HIDETASKBAR);  //wir vergessen mal die Uhr...
			SHFullScreen(hwnd, SHFS_HIDESIPBUTTON);
			SHFullScreen(hwnd, SHFS_HIDESTARTICON);

			// NOMOVE and NOSIZE keep the maximized bounds, so only the z-order changes, to
			// topmost.
			SetWindowPos(hwnd, HWND_TOPMOST, 0, 0, 0, 0, SWP_NOMOVE | SWP_NOSIZE);
			SetForegroundWindow(hwnd);
		}
	}

	public static void FullscreenOff(Form parent)
	{
		// Reverses the three hide calls, then restores the normal window state. When no window is
		// found, only the state changes.
		IntPtr hwnd = FindWindow(null, parent.Text);

		if(hwnd.ToInt32() != 0) {
			SHFullScreen(hwnd, SHFS_SHOWTASKBAR);
			SHFullScreen(hwnd, SHFS_SHOWSIPBUTTON);
			SHFullScreen(hwnd, SHFS_SHOWSTARTICON);
		}

		parent.WindowState = FormWindowState.Normal;
	}
	
}
