using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace PocketEarth
{
	/// <summary>
	/// One direction of a point-to-point message queue shared with another process, by name.
	/// The read side raises ReadQueueNewMsg, on its own thread, whenever a message is waiting.
	/// </summary>
	public class P2PMsgQueue
	{
		public enum ReadWriteResult
		{
			OK,
			Timeout,
			Disconnected,
			BufferFail
		}

		/// <summary>
		/// The bytes of one message.
		/// </summary>
		public class Message
		{
			private byte[] m_messageBytes;

			public Message()
			{
			}

			public Message(byte[] messageBytes)
			{
				m_messageBytes = messageBytes;
			}

			public byte[] MessageBytes
			{
				get { return m_messageBytes; }
				set { m_messageBytes = value; }
			}
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct MSGQUEUEOPTIONS
		{
			public int dwSize;
			public int dwFlags;
			public int dwMaxMessages;
			public int cbMaxMessage;
			public int bReadAccess;
		}

		private class SafeNativeMethods
		{
			internal const int MSGQUEUE_ALLOW_BROKEN = 2;
			internal const int ERROR_INSUFFICIENT_BUFFER = 122;
			internal const int ERROR_PIPE_NOT_CONNECTED = 233;
			internal const int ERROR_ALREADY_EXISTS = 183;
			internal const int ERROR_TIMEOUT = 1460;
			internal const int WAIT_OBJECT_0 = 0;

			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern IntPtr CreateMsgQueue(string lpszName, ref MSGQUEUEOPTIONS lpOptions);

			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern bool ReadMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, int cbBufferSize, out int lpNumberOfBytesRead, int dwTimeout, out int pdwFlags);

			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern bool WriteMsgQueue(IntPtr hMsgQ, byte[] lpBuffer, int cbDataSize, int dwTimeout, int dwFlags);

			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern bool CloseMsgQueue(IntPtr hMsgQ);

			[DllImport("coredll.dll", SetLastError = true)]
			internal static extern int WaitForSingleObject(IntPtr hHandle, int dwMilliseconds);
		}

		private IntPtr m_handle;
		private int m_maxMessageBytes;
		private Thread m_listener;
		private bool m_closed;

		public event EventHandler ReadQueueNewMsg;

		/// <summary>
		/// Opens the queue, creating it if no process has; firstTimeCreate tells which. A write
		/// side may be opened before any reader: its messages wait in the queue.
		/// </summary>
		public P2PMsgQueue(bool readAccess, string name, int maxMessageBytes, int maxMessages, out bool firstTimeCreate)
		{
			MSGQUEUEOPTIONS options = new MSGQUEUEOPTIONS();
			options.dwSize = Marshal.SizeOf(typeof(MSGQUEUEOPTIONS));
			options.dwFlags = SafeNativeMethods.MSGQUEUE_ALLOW_BROKEN;
			options.dwMaxMessages = maxMessages;
			options.cbMaxMessage = maxMessageBytes;
			options.bReadAccess = readAccess ? 1 : 0;
			m_maxMessageBytes = maxMessageBytes;
			m_handle = SafeNativeMethods.CreateMsgQueue(name, ref options);
			if (m_handle == IntPtr.Zero)
			{
				throw new ApplicationException("Could not open the message queue " + name + " (error " + Marshal.GetLastWin32Error() + ")");
			}
			firstTimeCreate = Marshal.GetLastWin32Error() != SafeNativeMethods.ERROR_ALREADY_EXISTS;
			if (readAccess)
			{
				m_listener = new Thread(new ThreadStart(Listen));
				m_listener.IsBackground = true;
				m_listener.Start();
			}
		}

		/// <summary>
		/// Waits on the queue and raises ReadQueueNewMsg while a message is waiting, until Close.
		/// </summary>
		private void Listen()
		{
			while (!m_closed)
			{
				int result = SafeNativeMethods.WaitForSingleObject(m_handle, 250);
				if (m_closed || result < 0)
				{
					break;
				}
				EventHandler handler = ReadQueueNewMsg;
				if (result == SafeNativeMethods.WAIT_OBJECT_0 && handler != null)
				{
					handler(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Takes one message off the queue; msg then holds exactly its bytes.
		/// </summary>
		public ReadWriteResult Receive(ref Message msg, int timeoutMs)
		{
			byte[] buffer = new byte[m_maxMessageBytes];
			int read, flags;
			if (!SafeNativeMethods.ReadMsgQueue(m_handle, buffer, buffer.Length, out read, timeoutMs, out flags))
			{
				return ToResult(Marshal.GetLastWin32Error());
			}
			byte[] bytes = new byte[read];
			Array.Copy(buffer, bytes, read);
			msg.MessageBytes = bytes;
			return ReadWriteResult.OK;
		}

		public ReadWriteResult Send(ref Message msg, int timeoutMs)
		{
			if (!SafeNativeMethods.WriteMsgQueue(m_handle, msg.MessageBytes, msg.MessageBytes.Length, timeoutMs, 0))
			{
				return ToResult(Marshal.GetLastWin32Error());
			}
			return ReadWriteResult.OK;
		}

		private static ReadWriteResult ToResult(int error)
		{
			switch (error)
			{
				case SafeNativeMethods.ERROR_TIMEOUT:
					return ReadWriteResult.Timeout;
				case SafeNativeMethods.ERROR_INSUFFICIENT_BUFFER:
					return ReadWriteResult.BufferFail;
				default:
					return ReadWriteResult.Disconnected;
			}
		}

		/// <summary>
		/// Stops the listener and closes the queue; a second call does nothing.
		/// </summary>
		public void Close()
		{
			if (m_closed)
			{
				return;
			}
			m_closed = true;
			if (m_listener != null && m_listener != Thread.CurrentThread)
			{
				m_listener.Join();
			}
			SafeNativeMethods.CloseMsgQueue(m_handle);
			m_handle = IntPtr.Zero;
		}
	}
}
