/*
 * Scales control geometry and pixel values from a 96 dpi layout to the value read once from
 * GetDeviceCaps.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;

namespace PocketEarth
{
	public class DpiHelper
	{
		public static void AdjustAllControls(Control parent)
		{
			// Each child is scaled and then recursed into; the parent itself is not.
			if (dpi == 96)
				return;

			foreach (Control control in parent.Controls)
			{
				AdjustControl(control);
				AdjustAllControls(control);
			}
		}

		public static void AdjustControl(Control control)
		{
			control.Bounds = new Rectangle(
				control.Left * dpi / 96,
				control.Top * dpi / 96,
				control.Width * dpi / 96,
				control.Height * dpi / 96);
		}

		public static int Scale(int x)
		{
			// Integer division truncates: at 120 dpi, 5 becomes 600 / 96 = 6.
			return x * dpi / 96;
		}

		static int dpi = SafeNativeMethods.GetDeviceCaps(IntPtr.Zero, 88);

		class SafeNativeMethods
		{
			[DllImport("coredll.dll")]
			internal static extern int GetDeviceCaps(IntPtr hdc, int nIndex);
		}
	}
}
