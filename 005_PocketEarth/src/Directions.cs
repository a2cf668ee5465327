/*
 * Requests driving directions between two pins from the map server and parses its script-like
 * reply into instructions, packed waypoint coordinates and per-zoom routes. GetDirections is the
 * only way to build an instance. It sends the query, then matches the reply in stages with
 * RegExMatch, each stage continuing where the last one stopped. It decodes the packed coordinate
 * strings through DecodeCoordinatesString and DecodeEncodedNumbers. After that the object is only
 * read: through its properties, PushPins for the map, RouteForZoomLevel while drawing, and
 * ToString and ShowAsText for a text listing.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.Collections;
using System.Web;

using Microsoft.WindowsMobile.PocketOutlook;

namespace PocketEarth
{
	public class Directions
	{
		/// <summary>
		/// One entry per instruction captured from the reply; PushPins, GetFullInstructionText and
		/// ToString index it in the same order.
		/// </summary>
		private Instruction[] m_instructions;
		private double m_startLatitude;
		private double m_startLongitude;
		private double m_endLatitude;
		private double m_endLongitude;
		private string m_startAddress;
		private string m_endAddress;
		private double m_viewLatitude1;
		private double m_viewLongitude1;
		private double m_viewLatitude2;
		private double m_viewLongitude2;
		private double m_distance;
		private string m_units;
		private string m_time;
		/// <summary>
		/// Filled by the LineRegion scan in GetDirections, given zoom levels afterwards, and
		/// searched by RouteForZoomLevel.
		/// </summary>
		private Route[] m_routes;
		private double[] m_waypointLatitudes;
		private double[] m_waypointLongitudes;
		private NumberedPushPin[] m_pushpins;

		public Instruction[] Instructions
		{
			get { return m_instructions; }
		}

		public double StartLatitude
		{
			get { return m_startLatitude; }
		}

		public double StartLongitude
		{
			get { return m_startLongitude; }
		}

		public double EndLatitude
		{
			get { return m_endLatitude; }
		}

		public double EndLongitude
		{
			get { return m_endLongitude; }
		}

		public string StartAddress
		{
			get { return m_startAddress; }
		}

		public string EndAddress
		{
			get { return m_endAddress; }
		}

		public double ViewLatitude1
		{
			get { return m_viewLatitude1; }
		}

		public double ViewLongitude1
		{
			get { return m_viewLongitude1; }
		}

		public double ViewLatitude2
		{
			get { return m_viewLatitude2; }
		}

		public double ViewLongitude2
		{
			get { return m_viewLongitude2; }
		}

		public double Distance
		{
			get { return m_distance; }
		}

		public string Units
		{
			get { return m_units; }
		}

		public string Time
		{
			get { return m_time; }
		}

		public double[] WaypointLatitudes
		{
			get { return m_waypointLatitudes; }
		}

		public double[] WaypointLongitudes
		{
			get { return m_waypointLongitudes; }
		}

		/// <summary>
		/// Built on first access and then cached: one red pin per instruction, numbered from 1, at
		/// the instruction's position. Each pin takes its text from GetFullInstructionText, so only
		/// the first pin carries the trip totals.
		/// </summary>
		public NumberedPushPin[] PushPins
		{
			get
			{
				if (m_pushpins == null)
				{
					int count = Instructions.Length;
					m_pushpins = new NumberedPushPin[count];

					for (int i = 0; i < count; i++)
					{
						m_pushpins[i] = new NumberedPushPin
						(
							i + 1, 
							GetFullInstructionText(i),
							System.Drawing.Color.Red,
							Instructions[i].Latitude, 
							Instructions[i].Longitude,
							true
						);
					}
				}

				return m_pushpins;
			}
		}

		private string GetFullInstructionText(int i)
		{
			Instruction ins = Instructions[i];
			string insText;

			// A distance of 0.0 stands for a "null" distance in the reply, so such steps show
			// their text alone; other steps append distance and units, as in "Turn left (0.3mi)".
			if (ins.Distance == 0.0)
				insText = ins.Text;
			else
				insText = string.Format("{0} ({1}{2})", ins.Text, ins.Distance, Units);

			if (i == 0)
				insText = string.Format("{0} Total:{1} {2}{3}", insText, m_time, m_distance, m_units);

			return insText;
		}

		private Directions()
		{
		}

		/// <summary>
		/// Reads "Units" from the application's registry key; GetDirections sends "mi" only when
		/// this is exactly "Miles", and "k" otherwise.
		/// </summary>
		public static string GetDesiredUnits()
		{
			IntPtr key = FormPocketEarth.OpenRegistryKey();
			String str = (String)Registry.GetValue(key, "Units");
			Registry.CloseKey(key);

			return str;
		}

		static internal Directions GetDirections(PushPin start, PushPin end)
		{
			int i;
			Directions directions = new Directions();
			string reply;
			string args;

			// The invariant culture keeps a dot as the decimal separator whatever the device
			// locale.
			args = String.Format(System.Globalization.CultureInfo.InvariantCulture,
				"startlat={0}&startlon={1}&endlat={2}&endlon={3}&units={4}",
				start.Latitude,
				start.Longitude,
				end.Latitude,
				end.Longitude,
				(GetDesiredUnits() == "Miles" ? "mi" : "k"));

			reply = VirtualEarthServer.DoWebRequest("directions", args);

			// In the shorthand, #{name}# captures a number or null and {name} captures a
			// single-quoted string (see RegExMatch). The instruction part repeats, so each of its
			// four named groups keeps one capture per instruction. The pattern is anchored at the
			// start and ends just after the quote that opens the packed latitude string.
			Match m = RegExMatch(reply,
@"^/\*<ver>#{version}#</ver>\*/VE_Directions.Populate\({startAddress},\[#{startLat}#,#{startLon}#\],{endAddress},\[#{endLat}#,#{endLon}#\],\[(new VE_RouteInstruction\({instruction},#{instructionLat}#,#{instructionLon}#,#{instructionDistance}#\)(,?))+\],'");

			// If the reply does not fit, the server's own error text is shown when the reply
			// carries one, else a generic message, and the caller gets null.
			if (!m.Success)
			{
				Match m2 = RegExMatch(reply, @"HandleFailedDirections\({error}\)");

				MessageBox.Show(m2.Success ? m2.Groups["error"].Value : "Could not get directions from the server.");
				return null;
			}

			directions.m_startLatitude     = Utility.ParseDouble(m.Groups["startLat"].Value);
			directions.m_startLongitude    = Utility.ParseDouble(m.Groups["startLon"].Value);
			directions.m_endLatitude       = Utility.ParseDouble(m.Groups["endLat"].Value);
			directions.m_endLongitude      = Utility.ParseDouble(m.Groups["endLon"].Value);
			directions.m_startAddress      = m.Groups["startAddress"].Value;
			// An empty address in the reply falls back to the pin's own text.
			if (directions.m_startAddress.Length == 0)
			{
				directions.m_startAddress = start.ToString();
			}
			directions.m_endAddress        = m.Groups["endAddress"].Value;
			if (directions.m_endAddress.Length == 0)
			{
				directions.m_endAddress = end.ToString();
			}
			
			// The four capture collections are read by position, so instruction i takes the i-th
			// text, latitude, longitude and distance.
			int numInstructions = m.Groups["instruction"].Captures.Count;
			directions.m_instructions = new Instruction[numInstructions];
			for (i = 0; i < numInstructions; i++)
			{
				directions.m_instructions[i] = new Instruction();
			}

			i = 0;
			foreach (Capture c in m.Groups["instruction"].Captures)
			{
				// Collapses double spaces, strips the keyword span markup and turns three numeric
				// character references back into parentheses and a slash.
				directions.m_instructions[i++].Text = c.Value.Replace("  ", " ").Replace("<span id=\"instructionKeyword\">", "").Replace("</span>", "").Replace("&#40;", "(").Replace("&#41;", ")").Replace("&#47;", "/");
			}
			i = 0;
			foreach (Capture c in m.Groups["instructionLat"].Captures)
			{
				directions.m_instructions[i++].Latitude = Utility.ParseDouble(c.Value);
			}
			i = 0;
			foreach (Capture c in m.Groups["instructionLon"].Captures)
			{
				directions.m_instructions[i++].Longitude = Utility.ParseDouble(c.Value);
			}
			i = 0;
			foreach (Capture c in m.Groups["instructionDistance"].Captures)
			{
				directions.m_instructions[i++].Distance = ((c.Value == "null") ? 0.0 :  Utility.ParseDouble(c.Value));
			}

			// The waypoint arrays follow the match as two single-quoted strings; scan for the
			// closing quote, skipping quotes escaped by a backslash.
			int mStart = m.Length;
			// Starting one before mStart makes the first IndexOf search begin at mStart itself.
			int mEnd = mStart - 1;
			do mEnd = reply.IndexOf('\'', mEnd + 1);
			while (IsEscaped(reply, mEnd));

			String lats = reply.Substring(mStart, mEnd - mStart);

			// Skips the closing quote, one separator character and the next opening quote.
			int mStart2 = mEnd + 3;
			int mEnd2   = mStart2 - 1;
			do mEnd2 = reply.IndexOf('\'', mEnd2 + 1);
			while (IsEscaped(reply, mEnd2));

			String lons = reply.Substring(mStart2, mEnd2 - mStart2);

			directions.m_waypointLatitudes  = DecodeCoordinatesString(lats);
			directions.m_waypointLongitudes = DecodeCoordinatesString(lons);

			// Skips the closing quote and one separator, so rest begins with the total distance,
			// as the anchored pattern below expects.
			String rest = reply.Substring(mEnd2 + 2);

			// Reads total distance, units, the time string and the two corners of the initial
			// view; the quickest group is matched but not stored.
			m = RegExMatch(rest, "^#{distance}#,{units}, {quickest},{time},\\[new Msn.VE.LatLong\\(#{viewLat1}#,#{viewLon1}#\\), new Msn.VE.LatLong\\(#{viewLat2}#,#{viewLon2}#\\)\\],");
			directions.m_distance    = Utility.ParseDouble(m.Groups["distance"].Value);
			directions.m_units       = m.Groups["units"].Value;
			directions.m_time        = m.Groups["time"].Value;
			directions.m_viewLatitude1 = Utility.ParseDouble(m.Groups["viewLat1"].Value);
			directions.m_viewLongitude1= Utility.ParseDouble(m.Groups["viewLon1"].Value);
			directions.m_viewLatitude2 = Utility.ParseDouble(m.Groups["viewLat2"].Value);
			directions.m_viewLongitude2= Utility.ParseDouble(m.Groups["viewLon2"].Value);

			// Read WaypointIndices
			ArrayList routes = new ArrayList();
			// The region scan starts after the match just made; that match was anchored at the
			// start of rest, so its length is also its end position.
			int mI = m.Length;
			bool hasNext = false;
			Route r = null;
			// Each LineRegion holds a bounding box and a list of waypoint indices. Regions
			// separated by a comma form one Route: their indices are appended together and a later
			// box overwrites an earlier one. A Route is stored when its last region is followed by
			// any other character.
			while ((mI = rest.IndexOf("new Msn.VE.LineRegion", mI)) != -1)
			{
				// Jumps a fixed distance from where the marker starts; the pattern below is not
				// anchored and finds the next LatLong pair from there.
				mI += 23;
				m = RegExMatch(rest, mI,
					"new Msn\\.VE\\.LatLong\\(#{routeRegionLat1}#,#{routeRegionLon1}#\\), new Msn\\.VE\\.LatLong\\(#{routeRegionLat2}#,#{routeRegionLon2}#\\)\\],\\[(#{waypointIndex}#,?)+\\]\\)");
				if (!hasNext)
				{
					r = new Route();
				}
				r.RegionLatitude1 = Utility.ParseDouble(m.Groups["routeRegionLat1"].Value);
				r.RegionLatitude2 = Utility.ParseDouble(m.Groups["routeRegionLat2"].Value);
				r.RegionLongitude1 = Utility.ParseDouble(m.Groups["routeRegionLon1"].Value);
				r.RegionLongitude2 = Utility.ParseDouble(m.Groups["routeRegionLon2"].Value);
				foreach (Capture c in m.Groups["waypointIndex"].Captures)
				{
					r.WaypointIndices.Add(int.Parse(c.Value));
				}
				// The character right after the region decides whether the next region belongs to
				// the same route.
				hasNext = (rest[m.Index + m.Length] == ',');
				if (!hasNext)
				{
					routes.Add(r);
				}
			}
			// Assigns the new array to m_routes and copies the collected routes into it in reply
			// order.
			routes.CopyTo(directions.m_routes = new Route[routes.Count]);

			// m still holds the last region's match, so rest now starts at the list of zoom
			// levels, the i-th of which goes to the i-th route.
			rest = rest.Substring(m.Index + m.Length);

			m = RegExMatch(rest, "^\\]\\],\\[(#{zoomLevelsForGeneralizedLines}#,?)+\\]\\);");
			i = 0;
			foreach (Capture c in m.Groups["zoomLevelsForGeneralizedLines"].Captures)
			{
				directions.m_routes[i++].ZoomLevel = int.Parse(c.Value);
			}
			return directions;
		}

		/// <summary>
		/// A quote is escaped when an odd number of backslashes stands before it; after an even
		/// number they are escaped backslashes themselves.
		/// </summary>
		static private bool IsEscaped(string s, int quote)
		{
			int backslashes = 0;
			while (s[quote - 1 - backslashes] == '\\')
			{
				backslashes++;
			}
			return backslashes % 2 == 1;
		}

		/// <summary>
		/// Undoes the string escaping of the reply, then reads the text as packed numbers: four
		/// characters per value, signed, divided by a million.
		/// </summary>
		static private double[] DecodeCoordinatesString(string s)
		{
			System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"\\x[0-9a-fA-F][0-9a-fA-F]");
			// Each backslash, x and two hex digits becomes the one character with that code, for
			// example code 0x7f; afterwards doubled backslashes and escaped quotes lose their
			// escaping.
			s = r.Replace(s, new System.Text.RegularExpressions.MatchEvaluator(HexEvaluator));
			s = s.Replace(@"\\", @"\").Replace(@"\'", "'");

			return DecodeEncodedNumbers(s, 4, 1000000.0, true);
		}

		/// <summary>
		/// Parses the two hex digits after the backslash and x as a character code, so the result
		/// is one character below 256.
		/// </summary>
		static private string HexEvaluator(Match match)
		{
			string hex = match.Value.Substring(2);

			char newChar = (char)int.Parse(hex, System.Globalization.NumberStyles.AllowHexSpecifier);

			return new String(newChar, 1);            
		}

		/// <summary>
		/// Reads each group of numberLength characters as a big-endian integer, one byte per
		/// character. With signed, the top bit of the first byte is the sign and is cleared from
		/// the value; each integer is then divided by divisor. With 4, 1000000 and signed, codes
		/// 0x80 0x0F 0x42 0x40 give a set sign and 0x000F4240 = 1000000, so -1.0.
		/// </summary>
		static private double[] DecodeEncodedNumbers(string encodedNumbers, int numberLength, double divisor, bool signed)
		{
			int lenCheck  = encodedNumbers.Length;
			// Trailing characters that do not fill a whole group are ignored; an empty string
			// gives an empty array.
			int lenNeeded = lenCheck - lenCheck % numberLength;
			double[] doubles = new double[lenNeeded / numberLength];

			bool isNegative = false;
			int  n          = 0;
			int  last       = numberLength - 1;

			for (int i = 0; i < lenNeeded; i++)
			{
				int c   = encodedNumbers[i];
				int pos = i % numberLength;

				if (signed && (pos == 0))
				{
					isNegative = ((c & 0x80) != 0);
					c &=   0x7f;
				}

				n |= c;

				// After the last byte of a group the value is stored and the accumulator and sign
				// are reset; otherwise the bits shift up to make room for the next byte.
				if (pos == last)
				{
					double d = n / divisor;
					doubles[i/numberLength] = (isNegative? -d : d);
					n = 0;
					isNegative = false;
				}
				else
				{
					n <<= 8;
				}
			}

			return doubles;
		}

		/// <summary>
		/// Expands the shorthand before matching from startAt. #{name}# becomes a named group
		/// holding null or digits, dots and minus signs, and {name} becomes a named group inside
		/// single quotes that allows backslash-escaped quotes. The replacements run in this order
		/// so #{ and }# are consumed before bare braces; #{lat}# ends up as
		/// (?&lt;lat&gt;(null|[0-9\.-]+)). A new Regex is built on every call.
		/// </summary>
		private static Match RegExMatch(string input, int startAt, string regex)
		{
			string newregex = regex.Replace("#{", "(?<").Replace("{", "'(?<").Replace("}#", @">(null|[0-9\.-]+))").Replace("}", @">([^']|\\')*)'");

			Regex r = new Regex(newregex);

			return r.Match(input, startAt);
		}

		private static Match RegExMatch(string input, string regex)
		{
			return RegExMatch(input, 0, regex);
		}

		/// <summary>
		/// Walks the routes from the second one on, expecting zoom levels to fall along the array.
		/// The first route whose level is below the request yields the route before it, and an
		/// equal level yields itself. With levels 15, 10, 5, requests of 12 or 20 get the first
		/// route, 10 gets the second and 3 gets null. With fewer than two routes the result is
		/// null.
		/// </summary>
		public Route RouteForZoomLevel(int zoomlevel)
		{
			Route route = null;

			for (int i = 1; i < m_routes.Length; i++)
			{
				if (m_routes[i].ZoomLevel < zoomlevel)
				{
					route = m_routes[i - 1];
					break;
				}
				else if (m_routes[i].ZoomLevel == zoomlevel)
				{
					route = m_routes[i];
					break;
				}
			}

			return route;
		}

		internal void ShowAsText()
		{

			// From version 5 the listing opens as a new e-mail on the first account; older systems
			// get an HTML file with a line break per newline, opened in the browser.
			if (FormPocketEarth.OsVersion >= 5)
			{
				using (OutlookSession session = new OutlookSession())
				{
					MessagingApplication.DisplayComposeForm(session.EmailAccounts[0].Name, null,
						"Directions from " + StartAddress + " to " + EndAddress, ToString());
				}
			}
			else
			{
				string FileName = FormPocketEarth.InstallationPath + @"\Directions.htm";

				TextWriter tw = new StreamWriter(FileName);
				tw.Write(ToString().Replace("\n", "<br/>\n"));
				tw.Close();
				FormPocketEarth.LaunchInternetExplorer(FileName);
			}
		}

		/// <summary>
		/// Uses the invariant culture, so numbers print with a dot. Lists start, end, total time
		/// and distance, then each instruction numbered from 1 with its distance and the overall
		/// units.
		/// </summary>
		public override string ToString()
		{
			StringBuilder s = new StringBuilder(500);

			s.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "From: {0}\nTo: {1}\n{2}, {3} {4}\n",
				StartAddress, EndAddress, Time, Distance, Units);

			for (int i = 0; i < Instructions.Length; i++)
			{
				s.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0}. {1} ({2} {3})\n", i + 1, 
					m_instructions[i].Text,
					m_instructions[i].Distance, Units);
			}

			return s.ToString();
		}
	}
}
