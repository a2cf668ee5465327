/*
 * Each GetPosition rereads the gps file; when not opened or with no file it gives null, and a
 * missing or unparsable number leaves its valid flag false.
 */
using System;
using System.Globalization;
using System.IO;

namespace Microsoft.WindowsMobile.Samples.Location
{
	/// <summary>
	/// The GPS intermediate driver. Its position is the input file "gps" of the phone's folder:
	/// "latitude longitude" in degrees; no file, no fix.
	/// </summary>
	public class Gps
	{
		private bool m_opened;

		public void Open()
		{
			m_opened = true;
		}

		public void Close()
		{
			m_opened = false;
		}

		public GpsPosition GetPosition()
		{
			string path = Device.PathOf("gps");
			if (!m_opened || !File.Exists(path))
			{
				return null;
			}
			string[] parts = File.ReadAllText(path).Split(new char[] { ' ', '\t', '\n' }, StringSplitOptions.RemoveEmptyEntries);
			GpsPosition position = new GpsPosition();
			if (parts.Length >= 2)
			{
				position.m_latitudeValid = double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out position.m_latitude);
				position.m_longitudeValid = double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out position.m_longitude);
			}
			return position;
		}
	}

	public class GpsPosition
	{
		internal double m_latitude;
		internal double m_longitude;
		internal bool m_latitudeValid;
		internal bool m_longitudeValid;

		public double Latitude { get { return m_latitude; } }
		public double Longitude { get { return m_longitude; } }
		public bool LatitudeValid { get { return m_latitudeValid; } }
		public bool LongitudeValid { get { return m_longitudeValid; } }
	}
}
