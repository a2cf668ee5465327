using System;

namespace PocketEarth.SerialGps
{
	/// <summary>
	/// A class representing the current fix.
	/// </summary>
	public class GpsFix
	{
		/// <summary>
		/// The distance spanned by one degree of arc, used by ComputePolarVector for both axes; a
		/// degree of longitude is shorter by the cosine of the latitude.
		/// </summary>
		public const double MilesPerDegree = 69.09758508645551;
		public const double MetersPerDegree = 111201.9079615667;

		public const double EarthCircumference = 40008;
		public const double DegreesInACircle = 360;
		/// <summary>
		/// 40008 km / 360 gives about 111.13 km per degree, used by ComputeSpeed.
		/// </summary>
		public const double KmPerDegree = EarthCircumference / DegreesInACircle;
		public const double MetersPerKm = 1000.0;

		private double m_latitude;
		public double Latitude 
		{
			get { return m_latitude; }
		}
		private double m_longitude;
		public double Longitude 
		{
			get { return m_longitude; }
		}
		private double m_altitude;

		private int m_satellitesVisible;

		private DateTime m_time;
		public DateTime Time
		{
			get { return m_time; }
		}

		public GpsFix()
		{
		}

		protected static readonly char[] NmeaColumnDelimiters = { ',' };

		/// <summary>
		/// Converts a string in DegreeMinute format to decimal degree format.
		/// </summary>
		/// <param name="Magnitude">(digits 0,1 & 2 degrees, digits 3 onwards minutes)</param>
		/// <returns>Magnitude converted to degrees format</returns>
		public static double ConvertFromDegMinToDeg( string Magnitude, string DirectionNSEW )
		{
			double retmag = Utility.ParseDouble(Magnitude);
			// GPS uses format DDMM.MMMMM so...
			// Remove the integer part of x.60 which gives you minutes as an integer
			// and the .MMMMM is converted to decimal part of degrees
			retmag = (int)(retmag/100) + (((int)(retmag*1000))%100000)/60000.0;
			DirectionNSEW = DirectionNSEW.ToUpper();
			// S & W are negative.
			if (DirectionNSEW == "S" || DirectionNSEW == "W")
				retmag = -retmag;
			return retmag;
		}

		/// <summary>
		/// The fix of a GGA sentence ($GPGGA, or another talker's): UTC time, latitude, longitude,
		/// satellites in use and altitude. Null for any other line, a line cut short, a bad
		/// checksum or a sentence without a fix (quality 0).
		/// </summary>
		public static GpsFix GetFix(string nmeaLine)
		{
			// A line may start with the LF of the previous line's CR LF.
			string line = nmeaLine.Trim();
			int star = line.IndexOf('*');
			if (star >= 0)
			{
				int sum = 0;
				for (int i = 1; i < star; i++)
				{
					sum ^= line[i];
				}
				if (star + 3 > line.Length || sum.ToString("X2") != line.Substring(star + 1, 2).ToUpper())
				{
					return null;
				}
				line = line.Substring(0, star);
			}
			string[] parts = line.Split(NmeaColumnDelimiters);
			if (parts.Length < 10 || parts[0].Length != 6 || parts[0][0] != '$' || !parts[0].EndsWith("GGA")
				|| parts[1].Length < 6 || parts[2].Length == 0 || parts[4].Length == 0
				|| parts[6].Length == 0 || parts[6] == "0")
			{
				return null;
			}
			GpsFix fix = new GpsFix();
			DateTime today = DateTime.UtcNow.Date;
			fix.m_time = today.Add(new TimeSpan(int.Parse(parts[1].Substring(0, 2)), int.Parse(parts[1].Substring(2, 2)), 0))
				.AddSeconds(Utility.ParseDouble(parts[1].Substring(4)));
			fix.m_latitude = ConvertFromDegMinToDeg(parts[2], parts[3]);
			fix.m_longitude = ConvertFromDegMinToDeg(parts[4], parts[5]);
			if (parts[7].Length > 0)
			{
				fix.m_satellitesVisible = int.Parse(parts[7]);
			}
			if (parts[9].Length > 0)
			{
				fix.m_altitude = Utility.ParseDouble(parts[9]);
			}
			return fix;
		}

		public static bool GetCourseAndSpeed(string line, out double course, out double kph) {
			string[] parts = line.Split(NmeaColumnDelimiters);
			// A VTG sentence splits into 9 fields, or 10 with the mode of NMEA 2.3. Field 1 holds
			// the course in degrees and field 7 the speed in km/h, and both must be non-empty.
			if ((9 == parts.Length || 10 == parts.Length) && "$GPVTG" == parts[0] && parts[1].Length != 0
				&& parts[7].Length != 0)
			{
				course = Utility.ParseDouble(parts[1]);
				kph = Utility.ParseDouble(parts[7]);
				return true;
			}
			course = 0;
			kph = 0;
			return false;
		}

		/// <summary>
		/// Calculate distance, heading and elevation between 2 points
		/// </summary>
		/// <param name="pos1">Start position reading</param>
		/// <param name="pos2">End position reading</param>
		/// <param name="Dist">Distance in meters</param>
		/// <param name="HDist">Horizontal distance in meters</param>
		/// <param name="Heading">Heading in degrees</param>
		/// <param name="Elevation">Elevation in degrees.</param>
		public static void ComputePolarVector(GpsFix pos1, GpsFix pos2, out double Dist, 
			out double HDist, out double Heading, out int Elevation)
		{
			double dblH = MetersPerDegree * (pos1.m_longitude - pos2.m_longitude)
				* Math.Cos((pos1.m_latitude + pos2.m_latitude) / 2 * Math.PI / 180);
			double dblV = MetersPerDegree * (pos1.m_latitude - pos2.m_latitude);
			HDist = Math.Sqrt(Math.Pow(dblH, 2) + Math.Pow(dblV, 2));
			Dist = Math.Sqrt(Math.Pow(dblH, 2) + Math.Pow(dblV, 2) + 
				Math.Pow(pos1.m_altitude - pos2.m_altitude, 2));
			// The compass bearing from pos1 to pos2: 0 is north, 90 east, up to 360.
			Heading = 90 * Math.Atan2(-dblH, -dblV) / (Math.PI/2);
			if (Heading < 0)
				Heading += DegreesInACircle;
			Elevation = (int)(90 * Math.Acos(HDist/Dist) / (Math.PI/2));
			if (pos1.m_altitude > pos2.m_altitude)
				Elevation = Elevation * -1;
		}

		public static double ComputeSpeed(GpsFix p1, GpsFix p2)
		{
			// Use Pythagoras to calculate distances. No corrections for elevation
			// compensation.
			double dist = Math.Sqrt( Math.Pow((p2.m_latitude-p1.m_latitude)*KmPerDegree,2)
				+ Math.Pow((p2.m_longitude-p1.m_longitude)*KmPerDegree*Math.Cos((p1.m_latitude+p2.m_latitude)/2*Math.PI/180),2)
				+ Math.Pow((p2.m_altitude-p1.m_altitude)/MetersPerKm,2) ) ;

			// Time is in hours, so the result is km/h. Two fixes with the same timestamp give a
			// zero divisor.
			double time = (p2.m_time-p1.m_time).TotalHours;

			return dist/time;
		}

		private static GpsFix m_fix = new GpsFix();
	}
}
