using System;
using System.Runtime.InteropServices;

namespace PocketEarth.SerialGps
{
	/// <summary>
	/// A serial port of the phone ("COM1:"), read without waiting: each read returns what has
	/// arrived since the last.
	/// </summary>
	public class ComPort
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct DCB
		{
			public int DCBlength;
			public int BaudRate;
			public uint Flags;
			public ushort wReserved;
			public ushort XonLim;
			public ushort XoffLim;
			public byte ByteSize;
			public byte Parity;
			public byte StopBits;
			public byte XonChar;
			public byte XoffChar;
			public byte ErrorChar;
			public byte EofChar;
			public byte EvtChar;
			public ushort wReserved1;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct COMMTIMEOUTS
		{
			public uint ReadIntervalTimeout;
			public uint ReadTotalTimeoutMultiplier;
			public uint ReadTotalTimeoutConstant;
			public uint WriteTotalTimeoutMultiplier;
			public uint WriteTotalTimeoutConstant;
		}

		private class SafeNativeMethods
		{
			internal const uint GENERIC_READ = 0x80000000;
			internal const uint GENERIC_WRITE = 0x40000000;
			internal const uint OPEN_EXISTING = 3;
			// DCB flags
			internal const uint fBinary = 0x1;
			internal const uint fParity = 0x2;
			internal const uint fOutxCtsFlow = 0x4;
			internal const uint fOutX = 0x100;
			internal const uint fInX = 0x200;
			internal const uint RTS_CONTROL_HANDSHAKE = 0x2000;

			[DllImport("coredll.dll", EntryPoint = "CreateFileW", SetLastError = true)]
			internal static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
				IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern bool GetCommState(IntPtr hFile, ref DCB lpDCB);

			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern bool SetCommState(IntPtr hFile, ref DCB lpDCB);

			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern bool SetCommTimeouts(IntPtr hFile, ref COMMTIMEOUTS lpCommTimeouts);

			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern bool ReadFile(IntPtr hFile, byte[] lpBuffer, int nNumberOfBytesToRead, out int lpNumberOfBytesRead, IntPtr lpOverlapped);

			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern bool CloseHandle(IntPtr hObject);
		}

		private static readonly IntPtr InvalidHandle = new IntPtr(-1);
		private IntPtr m_handle;

		/// <summary>
		/// Opens the port; throws when it cannot be opened.
		/// </summary>
		public ComPort(string portName)
		{
			m_handle = SafeNativeMethods.CreateFile(portName, SafeNativeMethods.GENERIC_READ | SafeNativeMethods.GENERIC_WRITE,
				0, IntPtr.Zero, SafeNativeMethods.OPEN_EXISTING, 0, IntPtr.Zero);
			if (m_handle == InvalidHandle || m_handle == IntPtr.Zero)
			{
				throw new ApplicationException("The port does not exist or is in use (error " + Marshal.GetLastWin32Error() + ").");
			}

			// A read returns at once with whatever has arrived.
			COMMTIMEOUTS timeouts = new COMMTIMEOUTS();
			timeouts.ReadIntervalTimeout = uint.MaxValue;
			SafeNativeMethods.SetCommTimeouts(m_handle, ref timeouts);
		}

		/// <summary>
		/// Sets speed, parity, data bits, stop bits and flow control from
		/// "baud-parity-databits-stopbits-flow", e.g. "4800-N-8-1-X": parity a DcbParity letter,
		/// stop bits 1, 1.5 or 2, flow X (XON/XOFF), P (hardware) or anything else for none.
		/// </summary>
		public void SetPortSettings(string settings)
		{
			string[] parts = settings.Split('-');
			DCB dcb = new DCB();
			dcb.DCBlength = Marshal.SizeOf(typeof(DCB));
			SafeNativeMethods.GetCommState(m_handle, ref dcb);
			dcb.BaudRate = int.Parse(parts[0]);
			dcb.Parity = (byte)(DcbParity)Enum.Parse(typeof(DcbParity), parts[1]);
			dcb.ByteSize = byte.Parse(parts[2]);
			dcb.StopBits = (byte)(parts[3] == "1.5" ? 1 : parts[3] == "2" ? 2 : 0);
			dcb.Flags = SafeNativeMethods.fBinary;
			if (dcb.Parity != (byte)DcbParity.N)
			{
				dcb.Flags |= SafeNativeMethods.fParity;
			}
			if (parts[4] == "X")
			{
				dcb.Flags |= SafeNativeMethods.fOutX | SafeNativeMethods.fInX;
			}
			else if (parts[4] == "P")
			{
				dcb.Flags |= SafeNativeMethods.fOutxCtsFlow | SafeNativeMethods.RTS_CONTROL_HANDSHAKE;
			}
			if (!SafeNativeMethods.SetCommState(m_handle, ref dcb))
			{
				throw new ApplicationException("The port does not take the settings " + settings + ".");
			}
		}

		/// <summary>
		/// Reads what has arrived, up to the buffer's size; the count of bytes read.
		/// </summary>
		public uint ReadBytes(ref byte[] buffer)
		{
			int read;
			if (!SafeNativeMethods.ReadFile(m_handle, buffer, buffer.Length, out read, IntPtr.Zero))
			{
				return 0;
			}
			return (uint)read;
		}

		public void StopPort()
		{
			if (m_handle != InvalidHandle)
			{
				SafeNativeMethods.CloseHandle(m_handle);
				m_handle = InvalidHandle;
			}
		}
	}
}
