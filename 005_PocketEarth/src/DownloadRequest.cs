/*
 * Downloads one URL into the tile cache while the caller blocks. Download skips URLs already on
 * disk, starts an asynchronous response and waits up to 30 seconds on a native manual-reset event.
 * ResponseCallback opens a ".incomplete" file and starts reading, and ReadCallback writes each
 * block and chains the next read until the stream ends. The caller's thread and the callback
 * threads share all state under a lock on the instance. Success, failure and abort each signal the
 * event; on success the file is renamed and handed to the cache, and the finally block releases
 * what is still open.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace PocketEarth
{
	public class DownloadRequest
	{
		private class SafeNativeMethods
		{
			internal const int WAIT_TIMEOUT = 0x102;

			[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "WaitForSingleObject", SetLastError = true)]
			internal static extern uint WaitForSingleObject(IntPtr h, int timeout);

			[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "CreateEventW", SetLastError = true)]
			internal static extern IntPtr CreateEventW(IntPtr lpEventAttributes, bool bManualReset, bool bInitialState, string lpName);

			[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "EventModify", SetLastError = true)]
			internal static extern bool EventModify(IntPtr h, int func);

			[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint = "CloseHandle", SetLastError = true)]
			internal static extern bool CloseHandle(IntPtr h);

			internal static bool SetEvent(IntPtr h)
			{
				return EventModify(h, 3);
			}
		}

		private const int s_bufferSize = 1024;
		private byte[]        m_bufferRead;
		private WebRequest    m_request;
		private WebResponse   m_response;
		private Stream        m_responseStream;
		private string        m_url;
		private bool          m_aborted;
		/// <summary>
		/// Set by Abort when the response has not arrived yet; ResponseCallback then aborts as soon
		/// as it holds the response.
		/// </summary>
		private bool          m_abortAfterResponseCallback;
		private bool          m_responseCallbackCalled;
		private bool          m_succeeded;
		/// <summary>
		/// Final path from the tile cache; data goes to this name plus ".incomplete" until the
		/// download succeeds.
		/// </summary>
		private string        m_filename;
		private FileStream    m_fileStream;
		private TileCache     m_tileCache;
		private IntPtr        m_done;

		public string Url
		{
			get
			{
				return m_url;
			}
		}

		public DownloadRequest(string url)
		{
			m_url = url;
		}

		public void Download(TileCache tileCache)
		{
			// Already cached, so nothing is created and there is nothing to release.
			if (File.Exists(tileCache.UrlToFilename(Url)))
				return;

			m_tileCache = tileCache;
			m_done = SafeNativeMethods.CreateEventW(IntPtr.Zero, true, false, null);
			m_request = WebRequest.Create(Url);
			Logger.Log("Download {0}", Url);

			try
			{
				m_request.BeginGetResponse(new AsyncCallback(ResponseCallBack), this);

				uint uReturn = SafeNativeMethods.WaitForSingleObject(m_done, 30000);

				Logger.Log("Download end. abort={0} success={1}", m_aborted, m_succeeded);
				// On timeout the request is aborted and the wait repeats without limit, so the
				// cleanup below waits for Abort or a pending callback to signal.
				if (uReturn == SafeNativeMethods.WAIT_TIMEOUT)
				{
					Abort();
					SafeNativeMethods.WaitForSingleObject(m_done, -1);
				}
				else if (m_succeeded)
				{
					OnSuccessfulDownload();
				}
			}
			catch (WebException) { Logger.Log("Download WebException"); }
			catch (SocketException) { Logger.Log("Socket exception");  }

			finally
			{
				// Runs under the lock so no callback can interleave. A file stream still open here
				// means success handling never ran, so the partial file is deleted; clearing
				// m_request turns later Abort calls into no-ops.
				lock (this)
				{
					SafeNativeMethods.CloseHandle(m_done);
					m_done = IntPtr.Zero;

					if (m_fileStream != null)
					{
						m_fileStream.Close();
						m_fileStream = null;
						
						File.Delete(m_filename + ".incomplete");
					}

					if (m_responseStream != null)
					{
						m_responseStream.Close();
						m_responseStream = null;
					}

					if (m_response != null)
					{
						m_response.Close();
						m_response = null;
					}

					m_request = null;
				}
			}
		}

		public void Abort()
		{
			lock (this)
			{
				if (m_request != null)
				{
					Logger.Log("Abort {0} {1}", m_filename, Url);
					// Once the response exists, abort at once; m_aborted makes a pending read
					// callback return early. Before that, the abort is left to ResponseCallback.
					if (m_responseCallbackCalled)
					{
						m_aborted = true;
						m_request.Abort();
						Done();
					}
					else
					{
						m_abortAfterResponseCallback = true;
					}
				}
			}
		}

		private void Done()
		{
			SafeNativeMethods.SetEvent(m_done);
		}

		/// <summary>
		/// Entry point for the framework; the lock serializes callbacks, Abort and Download's
		/// cleanup.
		/// </summary>
		static private void ResponseCallBack(IAsyncResult asyncResult)
		{
			DownloadRequest downloadRequest = (DownloadRequest)asyncResult.AsyncState;

			lock (downloadRequest)
			{
				downloadRequest.ResponseCallback(asyncResult);
			}
		}

		private void ResponseCallback(IAsyncResult asyncResult)
		{
			Logger.Log("ResponseCallback {0}", Url);

			// ignore if aborted
			if (m_aborted)
			{
				Logger.Log("ResponseCallback: abort");
				return;
			}

			// Failures below signal the event without setting m_succeeded, so Download skips
			// success handling and deletes the partial file; unknown exceptions are rethrown after
			// signalling.
			try
			{
				// Suck data into a buffer
				m_response = m_request.EndGetResponse(asyncResult);
				m_responseCallbackCalled = true;
				// An abort asked for before the response came: drop the response and call Abort
				// again, which now takes its immediate path inside the same re-entrant lock.
				if (m_abortAfterResponseCallback)
				{
					m_response.Close();
					m_response = null;
					Abort();
					return;
				}
				m_responseStream = m_response.GetResponseStream();

				m_filename = m_tileCache.UrlToFilename(Url);
				m_fileStream = new FileStream(m_filename + ".incomplete", FileMode.Create, FileAccess.Write);
				Logger.Log("ResponseCallback creating {0}", m_filename);
				m_bufferRead = new byte[s_bufferSize];
				m_responseStream.BeginRead(m_bufferRead, 0, s_bufferSize, new AsyncCallback(ReadCallBack), this);
			}
			catch (WebException) { Logger.Log("ResponseCallback WebException {0}", m_filename); Done(); } // technically it is 404 status code
			catch (SocketException) { Done(); }
			catch (Exception e)
			{
				Logger.Log("ResponseCallback Exception {0}", m_filename);
				Done();

				throw e;
			}
		}

		static private void ReadCallBack(IAsyncResult asyncResult)
		{
			DownloadRequest downloadRequest = (DownloadRequest)asyncResult.AsyncState;

			lock (downloadRequest)
			{
				downloadRequest.ReadCallback(asyncResult);
			}
		}

		private void ReadCallback(IAsyncResult asyncResult)
		{
			Logger.Log("ReadCallback {0}", m_filename);

			// ignore if aborted
			if (m_aborted)
			{
				Logger.Log("ReadCallback: abort");
				return;
			}

			try
			{
				int read = m_responseStream.EndRead(asyncResult);
				Logger.Log("ReadCallback bytes={1} {0}", m_filename, read);

				// Read some data into our buffer
				if (read > 0)
				{
					// The same buffer is reused for each chained read.
					m_fileStream.Write(m_bufferRead, 0, read);

					// Read some more data
					m_responseStream.BeginRead(m_bufferRead, 0, s_bufferSize, new AsyncCallback(ReadCallBack), this);
				}
				else // all done
				{
					// A read of zero bytes marks the end of the stream.
					m_succeeded = true;
					Done();
				}
			}
			catch (WebException)
			{
				Logger.Log("ReadCallback WebException {0}", m_filename);
				Done();
			} // technically it is 404 status code
			catch (SocketException)
			{
				Logger.Log("ReadCallback SocketException {0}", m_filename);
				Done();
			}
			catch (InvalidOperationException)
			{
				Logger.Log("ReadCallback InvalidOperationException {0}", m_filename);
				Done();
			}
			catch (Exception e)
			{
				Logger.Log("ReadCallback Exception {0}", m_filename);
				Logger.Log("{0}", e.Message);
				Logger.Close();
				Done();

				throw e;
			}
		}

		/// <summary>
		/// Runs on the caller's thread after the wait. The partial file is closed before File.Move
		/// so it can be renamed, and only then is the file handed to the cache.
		/// </summary>
		private void OnSuccessfulDownload()
		{
			Logger.Log("SuccessfulDownload {0}", m_filename);
			lock (this)
			{
				m_fileStream.Close();
				m_responseStream.Close();
				m_response.Close();

				m_fileStream = null;
				m_responseStream = null;
				m_response = null;
			}

			File.Move(m_filename + ".incomplete", m_filename);

			m_tileCache.InsertFile(m_filename, m_url);

			// The first successful download in the process registers the device once; failures are
			// ignored.
			if (!s_registered)
			{
				s_registered = true;
				try
				{
					DeviceInfo.Register();
				}
				catch (Exception)
				{
					// who cares
				}
			}
		}

		static private bool s_registered = false;
	}
}
