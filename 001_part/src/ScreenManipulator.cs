/*
 * Provides static P/Invoke helpers for the display and shell. ScreenOff and ScreenOn send a
 * SETPOWERMANAGEMENT escape through a screen device context. FullscreenOn maximizes a form and
 * hides the taskbar, SIP button and start icon before raising it to topmost, and FullscreenOff
 * restores them. These helpers and isForegroundWindow find the window by FindWindow on the form's
 * Text, so they depend on that caption matching the real window title. DisposeNotificationBubbles
 * broadcasts a mouse message.
 */
using System;
using System.Windows.Forms;

using IntPtr = System.IntPtr;

/// <summary>
/// Class for switching the display on and off (among other functions).
/// </summary>
class ScreenManipulator {
  /// <summary>
  /// Escape codes for ExtEscape; only SETPOWERMANAGEMENT is used here.
  /// </summary>
  protected const uint QUERYESCSUPPORT = 8;
  protected const uint GETVFRAMEPHYSICAL = 6144;
  protected const uint GETVFRAMELEN = 6145;
  protected const uint DBGDRIVERSTAT = 6146;
  protected const uint SETPOWERMANAGEMENT = 6147;
  protected const uint GETPOWERMANAGEMENT = 6148;

  /// <summary>
  /// Power states written into the escape buffer; only VideoPowerOn and VideoPowerOff are used.
  /// </summary>
  protected const uint VideoPowerOn = 1;
  protected const uint VideoPowerStandBy = 2;
  protected const uint VideoPowerSuspend = 3;
  protected const uint VideoPowerOff = 4;

  protected const uint SHFS_SHOWTASKBAR = 0x0001;
  protected const uint SHFS_HIDETASKBAR = 0x0002;
  protected const uint SHFS_SHOWSIPBUTTON = 0x0004;
  protected const uint SHFS_HIDESIPBUTTON = 0x0008;
  protected const uint SHFS_SHOWSTARTICON = 0x0010;
  protected const uint SHFS_HIDESTARTICON = 0x0020;

  protected const int HWND_TOPMOST = -1;
  protected const uint SWP_NOMOVE = 0x0002;
  protected const uint SWP_NOSIZE = 0x0001;
  protected const uint SWP_NOACTIVATE = 0x0010;
  protected const uint SWP_SHOWWINDOW = 0x0040;

  protected const uint HWND_BROADCAST = 0xffff;
  protected const uint WM_LBUTTONDOWN = 0x0201;

  [System.Runtime.InteropServices.DllImport("coredll.dll")]
    protected static extern IntPtr GetDC(IntPtr hwnd);

  [System.Runtime.InteropServices.DllImport("coredll.dll")]
    protected static extern IntPtr ExtEscape(IntPtr hDC, uint Esc, uint cbInData, byte[] InData, uint cbOutData, IntPtr OutData);

  [System.Runtime.InteropServices.DllImport("coredll.dll")]
    protected static extern void ReleaseDC(IntPtr hWnd, IntPtr hDC);

  [System.Runtime.InteropServices.DllImport("coredll.dll")]
    protected static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

  [System.Runtime.InteropServices.DllImport("coredll.dll")]
    protected static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

  [System.Runtime.InteropServices.DllImport("coredll.dll")]
    protected static extern IntPtr GetForegroundWindow();

  [System.Runtime.InteropServices.DllImport("coredll.dll")]
    protected static extern bool SetForegroundWindow(IntPtr hWnd);

  [System.Runtime.InteropServices.DllImport("aygshell.dll")]
    protected static extern bool SHFullScreen(IntPtr hwndRequester, uint dwState);

  [System.Runtime.InteropServices.DllImport("coredll.dll")]
    protected static extern int SendMessage(IntPtr hWnd, uint wMsg, int wParam, int lParam);

  /// <summary>
  /// Turn the display off.
  /// </summary>
  public static void ScreenOff() {
    // Builds a 12-byte buffer with the total length 12 at offset 0, the value 1 at offset 4 and
    // the power state 4 at offset 8.
    byte[] data = new byte[3*sizeof(uint)];
    BitConverter.GetBytes(sizeof(uint)*3).CopyTo(data, 0);
    BitConverter.GetBytes(1).CopyTo(data, 4);
    BitConverter.GetBytes(VideoPowerOff).CopyTo(data, 8);
    
    // A zero window handle gives the whole-screen DC, which is released right after the escape;
    // the escape's result is ignored.
    IntPtr hDC = GetDC(IntPtr.Zero);
    ExtEscape(hDC, SETPOWERMANAGEMENT, sizeof(uint)*3, data, 0, IntPtr.Zero);
    ReleaseDC(IntPtr.Zero, hDC);
  }

  /// <summary>
  /// Turn the display on.
  /// </summary>
  public static void ScreenOn() {
    // Same layout as ScreenOff, with power state 1 at offset 8.
    byte[] data = new byte[3*sizeof(uint)];
    BitConverter.GetBytes(sizeof(uint)*3).CopyTo(data, 0);
    BitConverter.GetBytes(1).CopyTo(data, 4);
    BitConverter.GetBytes(VideoPowerOn).CopyTo(data, 8);
    
    IntPtr hDC = GetDC(IntPtr.Zero);
    ExtEscape(hDC, SETPOWERMANAGEMENT, sizeof(uint)*3, data, 0, IntPtr.Zero);
    ReleaseDC(IntPtr.Zero, hDC);
  }

  public static void FullscreenOn(Form parent) {
    // enter fullscreen mode
    parent.WindowState = FormWindowState.Maximized;
    // If no window has this caption, the form is only maximized, and the shell items and z-order
    // stay as they were.
    IntPtr hWnd = FindWindow(null, parent.Text);
    if (hWnd.ToInt32() != 0) {
      // hide taskbar, SIP button and start icon
      SHFullScreen(hWnd, SHFS_HIDETASKBAR);
      SHFullScreen(hWnd, SHFS_HIDESIPBUTTON);
      SHFullScreen(hWnd, SHFS_HIDESTARTICON);
      // make sure it stays on top
      SetWindowPos(hWnd,HWND_TOPMOST,0,0,0,0,SWP_NOSIZE|SWP_NOMOVE);
      SetForegroundWindow(hWnd);
    }
  }

  public static void FullscreenOff(Form parent) {
    IntPtr hWnd = FindWindow(null, parent.Text);
    if (hWnd.ToInt32() != 0) {
      // restore taskbar, SIP button and start icon
      SHFullScreen(hWnd, SHFS_SHOWTASKBAR);
      SHFullScreen(hWnd, SHFS_SHOWSIPBUTTON);
      SHFullScreen(hWnd, SHFS_SHOWSTARTICON);
    }
    // Topmost is not cleared here; only the shell items and window state are restored.
    parent.WindowState = FormWindowState.Normal;
  }

  /// <summary>
  /// Determines whether the given Form has the focus.
  /// </summary>
  public static bool isForegroundWindow(Form parent) {
      IntPtr hWnd = FindWindow(null, parent.Text);
      IntPtr hFore = GetForegroundWindow();
      // A failed lookup of either window also counts as focused; for example, FindWindow returning
      // 0 gives true.
      if ((hWnd.ToInt32() == 0) || (hFore.ToInt32() == 0) || (hWnd.ToInt32() == hFore.ToInt32()))
	  return true;
      else
	  return false;
  }

  public static void DisposeNotificationBubbles() {
    // For WM_LBUTTONDOWN, lParam packs x in the low word and y in the high word, so 0xffff means x
    // 65535, y 0; the message goes to all top-level windows.
    SendMessage((IntPtr)HWND_BROADCAST, WM_LBUTTONDOWN, 0, (int)HWND_BROADCAST);

  }
}
