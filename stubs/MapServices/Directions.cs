using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;

namespace MapServices
{
	/// <summary>
	/// local.live.com/directions.ashx: a route from start to end along the start's meridian, then
	/// along the end's parallel, written as the VE_Directions.Populate call the client parses.
	/// </summary>
	internal class Directions
	{
		private const double MilesPerDegree = 69.09;
		private const double KilometersPerMile = 1.609344;

		public static string Answer(NameValueCollection query)
		{
			double startLat = Parse(query["startlat"]), startLon = Parse(query["startlon"]);
			double endLat = Parse(query["endlat"]), endLon = Parse(query["endlon"]);
			bool miles = query["units"] == "mi";
			double north = (endLat - startLat) * MilesPerDegree;
			double east = (endLon - startLon) * MilesPerDegree * Math.Cos(endLat * Math.PI / 180);
			if (Math.Abs(north) < 0.01 && Math.Abs(east) < 0.01)
			{
				return "HandleFailedDirections('No route was found: the start and the destination are the same place.');";
			}
			double factor = miles ? 1 : KilometersPerMile;
			double leg1 = Math.Abs(north) * factor, leg2 = Math.Abs(east) * factor;
			string units = miles ? "mi" : "km";

			// Waypoints: four steps up the meridian to the corner, four along the parallel.
			double[] lats = new double[9], lons = new double[9];
			for (int i = 0; i <= 4; i++)
			{
				lats[i] = startLat + (endLat - startLat) * i / 4;
				lons[i] = startLon;
				lats[4 + i] = endLat;
				lons[4 + i] = startLon + (endLon - startLon) * i / 4;
			}

			StringBuilder reply = new StringBuilder("/*<ver>2</ver>*/VE_Directions.Populate('',[");
			reply.Append(N(startLat) + "," + N(startLon) + "],'',[" + N(endLat) + "," + N(endLon) + "],[");
			reply.Append(Instruction("Depart <span id=\"instructionKeyword\">" + (north >= 0 ? "north" : "south") + "</span> along the meridian", startLat, startLon, N(Round(leg1))) + ",");
			reply.Append(Instruction("Turn <span id=\"instructionKeyword\">" + (east >= 0 ? "east" : "west") + "</span> along the parallel", endLat, startLon, N(Round(leg2))) + ",");
			reply.Append(Instruction("Arrive at your destination", endLat, endLon, "null") + "],'");
			reply.Append(Encode(lats) + "','" + Encode(lons) + "',");
			double hours = (leg1 + leg2) / (miles ? 30 : 30 * KilometersPerMile);
			reply.Append(N(Round(leg1 + leg2)) + ",'" + units + "', 'Quickest','" + Time(hours) + "',[");
			reply.Append(LatLong(Math.Max(startLat, endLat), Math.Min(startLon, endLon)) + ", " + LatLong(Math.Min(startLat, endLat), Math.Max(startLon, endLon)) + "],[");
			// Two generalised routes in falling zoom order: every waypoint in two regions (one
			// per leg), then only the ends and the corner.
			reply.Append("[" + Region(lats, lons, 0, 4, "0,1,2,3,4") + "," + Region(lats, lons, 4, 8, "4,5,6,7,8") + "],");
			reply.Append("[" + Region(lats, lons, 0, 8, "0,4,8") + "]],[14,9]);");
			return reply.ToString();
		}

		private static double Parse(string number)
		{
			return double.Parse(number, CultureInfo.InvariantCulture);
		}

		private static double Round(double distance)
		{
			return Math.Round(distance, 1);
		}

		private static string N(double value)
		{
			return Server.Number(value);
		}

		private static string Instruction(string text, double lat, double lon, string distance)
		{
			return "new VE_RouteInstruction('" + text + "'," + N(lat) + "," + N(lon) + "," + distance + ")";
		}

		private static string LatLong(double lat, double lon)
		{
			return "new Msn.VE.LatLong(" + N(lat) + "," + N(lon) + ")";
		}

		private static string Region(double[] lats, double[] lons, int from, int to, string indices)
		{
			return "new Msn.VE.LineRegion([" + LatLong(Math.Max(lats[from], lats[to]), Math.Min(lons[from], lons[to])) + ", " +
				LatLong(Math.Min(lats[from], lats[to]), Math.Max(lons[from], lons[to])) + "],[" + indices + "])";
		}

		private static string Time(double hours)
		{
			int minutes = (int)Math.Ceiling(hours * 60);
			return minutes < 60 ? minutes + " mins" : (minutes / 60) + " hr " + (minutes % 60) + " mins";
		}

		/// <summary>
		/// Each coordinate as 4 bytes, big-endian, sign in the top bit, magnitude x 1,000,000.
		/// Printable bytes go as they are, a quote as \' and a backslash as \\, the rest (and 'x',
		/// which would read as an escape) as \xNN.
		/// </summary>
		private static string Encode(double[] values)
		{
			StringBuilder text = new StringBuilder();
			foreach (double value in values)
			{
				long magnitude = (long)Math.Round(Math.Abs(value) * 1000000);
				byte[] bytes = new byte[] { (byte)((int)(magnitude >> 24) | (value < 0 ? 0x80 : 0)), (byte)(magnitude >> 16), (byte)(magnitude >> 8), (byte)magnitude };
				foreach (byte b in bytes)
				{
					if (b == '\'' || b == '\\')
					{
						text.Append('\\').Append((char)b);
					}
					else if (b >= 0x20 && b < 0x7F && b != 'x')
					{
						text.Append((char)b);
					}
					else
					{
						text.Append("\\x" + b.ToString("X2"));
					}
				}
			}
			return text.ToString();
		}
	}
}
