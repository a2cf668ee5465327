/*
 * Static helpers for number parsing, URL escaping and clipboard access on Windows CE through
 * coredll.dll; the private constructor stops instances being made.
 */
using System;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;
using System.Globalization;

namespace PocketEarth
{
	public class Utility
	{
		private Utility()
		{
		}

		public static double ParseDouble(string s)
		{
			// The invariant culture makes '.' the decimal separator whatever the device locale;
			// text that is not a number throws.
			return double.Parse(s, NumberFormatInfo.InvariantInfo);
		}

		public static string EscapeUrl(string url)
		{
			// Only spaces and ampersands change, e.g. "a b&c" becomes "a+b%26c".
			return url.Replace(' ', '+').Replace("&", "%26");
		}

		private const uint WM_PASTE = 0x0302;

		[DllImport("coredll.dll")]
		private static extern IntPtr GetFocus();

		[DllImport("coredll.dll")]
		private static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

		public static void Paste()
		{
            IntPtr ptr = GetFocus();
			// With no focused window, nothing is pasted.
			if(ptr != IntPtr.Zero)
			{
				SendMessage(	ptr
					, WM_PASTE
					, 0
					, 0);
			}
		}

		[DllImport("coredll.dll")]
		private extern static bool IsClipboardFormatAvailable(uint format);

		public static bool IsClipboardTextAvailable()
		{
			return IsClipboardFormatAvailable(13); //CF_UNICODETEXT
		}
	}
}
