using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SolriLia.CommonLibrary
{
    /// <summary>
    /// One pixel as GDI+ keeps a 32 bpp ARGB bitmap in memory: blue, green, red, alpha, one byte
    /// each, so a locked row can be walked with a ColorBgra pointer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ColorBgra
    {
        public byte B;
        public byte G;
        public byte R;
        public byte A;

        /// <summary>
        /// The pixel format to lock bitmaps with so their pixels are ColorBgra.
        /// </summary>
        public static PixelFormat PixelFormat
        {
            get { return PixelFormat.Format32bppArgb; }
        }

        public static ColorBgra FromColor(Color c)
        {
            return FromRgba(c.R, c.G, c.B, c.A);
        }

        /// <summary>
        /// An opaque colour.
        /// </summary>
        public static ColorBgra FromRgb(byte r, byte g, byte b)
        {
            return FromRgba(r, g, b, 255);
        }

        public static ColorBgra FromRgba(byte r, byte g, byte b, byte a)
        {
            ColorBgra c;
            c.B = b;
            c.G = g;
            c.R = r;
            c.A = a;
            return c;
        }

        /// <summary>
        /// Blends each channel, alpha included, from <paramref name="from"/> towards
        /// <paramref name="to"/>: 0 percent gives from, 100 percent gives to.
        /// </summary>
        public static ColorBgra LerpIntPercent(ColorBgra from, ColorBgra to, int percent)
        {
            return FromRgba(
                (byte)(from.R + (to.R - from.R) * percent / 100),
                (byte)(from.G + (to.G - from.G) * percent / 100),
                (byte)(from.B + (to.B - from.B) * percent / 100),
                (byte)(from.A + (to.A - from.A) * percent / 100));
        }
    }
}
