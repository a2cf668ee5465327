using System;
using System.Windows.Forms;
using System.Threading;
using PocketEarth; 
using PocketEarth.SerialGps;

namespace PocketEarth.SerialGps
{
	public class GpsCache
	{
		public double Latitude
		{
			get { return m_latitude; }
		}
		public double Longitude
		{
			get { return m_longitude; }
		}

		private ComPort m_port;
		private double m_latitude;
		private double m_longitude;
		private DateTime m_time;
		private bool m_stop;

		public bool HasData
		{
			// A coordinate of exactly zero counts as having no fix.
			get { return m_latitude != 0 && m_longitude != 0; }
		}

		public void Stop()
		{
			m_stop = true;
		}

		public GpsCache()
		{
			System.IntPtr hkey = FormPocketEarth.OpenRegistryKey();
			// /////////////////////////////////////////////////////////////////////////////////
			// NOTE: Do not use GetGpsPortAndSpeed, because someone else is listening to GPS
			// events, and you will cause strangeness to happen.  Instead, we use our own
			// values for the GPS port and speed, and we will read it directly (i.e. polling
			// mode.)
			string portName = (string)Registry.GetValue(hkey, "Gps");
			string baud = (string)Registry.GetValue(hkey, "Baud");
			Registry.CloseKey(hkey);

			// Only COM ports are read. For any other port no thread starts and HasData stays
			// false.
			if (! portName.StartsWith("COM")) {
				// restrict to com ports for now
				return;
			}

			try {
				m_port = new ComPort(portName);
				// use 8-1-None to support Holux M-1000
				m_port.SetPortSettings(baud + "-N-8-1-X");

			} catch (Exception ex) {
				MessageBox.Show("Could not open GPS port " + portName + ".  " + ex.Message, 
					"Virtual Earth Mobile");
				// A port that opened but could not be configured is stopped, so later calls see no
				// port.
				if (m_port != null) {
					m_port.StopPort();
					m_port = null;
				}
				return;
			}

			// Below-normal priority keeps the polling loop from slowing the UI.
			Thread listener = new Thread(ListenerThread);
			listener.Priority = ThreadPriority.BelowNormal;
			listener.Start();
		}

		private void ListenerThread() {
			byte[] buffer = new byte[10 * 1024];
			TextAccumulator accum = new TextAccumulator();

			uint bytes;

			do {
				if ((bytes = m_port.ReadBytes(ref buffer)) > 0) {
					accum.AccumulateBytes(buffer, bytes);
				}
				string line;
				// Drains every complete line now buffered; the newest valid fix wins.
				do {
					line = accum.ReadLine();
					if (line != null) {
						GpsFix fix = GpsFix.GetFix(line);
						if (fix != null) {
							m_latitude = fix.Latitude;
							m_longitude = fix.Longitude;
							m_time = fix.Time;
						}
					}
				} while (line != null);

				// sleep until next time
				System.Threading.Thread.Sleep(5000);
			} while (! m_stop);

			m_port.StopPort();
			m_port = null;
		}
	}
}
