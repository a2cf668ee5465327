using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Web;

namespace PocketEarth
{
	/// <summary>
	/// Static helpers for the search service (local.live.com/search.ashx, posted like the
	/// directions). It answers one match a line, fields separated by tabs:
	///   place	name	fromLatitude	fromLongitude	toLatitude	toLongitude
	///   business	name	address	phone	latitude	longitude
	/// best match first. No line, or no answer at all, means no match.
	/// </summary>
	public class Search
	{
		private Search()
		{
		}

		/// <summary>
		/// The bounding box of the best match for an address or the name of a place.
		/// </summary>
		public static bool SearchForAddress(string address, out double fromLatitude, out double fromLongitude, out double toLatitude, out double toLongitude)
		{
			fromLatitude = fromLongitude = toLatitude = toLongitude = 0;
			string[][] matches = Query("mkt=" + FormPocketEarth.Locale + "&where=" + HttpUtility.UrlEncode(address), "place");
			if (matches.Length == 0)
			{
				return false;
			}
			fromLatitude = Utility.ParseDouble(matches[0][2]);
			fromLongitude = Utility.ParseDouble(matches[0][3]);
			toLatitude = Utility.ParseDouble(matches[0][4]);
			toLongitude = Utility.ParseDouble(matches[0][5]);
			return true;
		}

		/// <summary>
		/// The businesses in the box whose name or category matches, numbered from 1; null when
		/// there are none.
		/// </summary>
		public static NumberedPushPin[] SearchForBusiness(string business, double fromLatitude, double fromLongitude, double toLatitude, double toLongitude)
		{
			string box = String.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}",
				fromLatitude, fromLongitude, toLatitude, toLongitude);
			string[][] matches = Query("mkt=" + FormPocketEarth.Locale + "&what=" + HttpUtility.UrlEncode(business) +
				"&box=" + box, "business");
			if (matches.Length == 0)
			{
				return null;
			}
			NumberedPushPin[] pushPins = new NumberedPushPin[matches.Length];
			for (int i = 0; i < matches.Length; i++)
			{
				pushPins[i] = new NumberedPushPin(i + 1, matches[i][1], Color.Red,
					Utility.ParseDouble(matches[i][4]), Utility.ParseDouble(matches[i][5]), true);
				pushPins[i].Address = matches[i][2];
				pushPins[i].Phone = matches[i][3];
			}
			return pushPins;
		}

		/// <summary>
		/// The answer's lines of the given kind whose numbers parse, split into their six fields.
		/// </summary>
		private static string[][] Query(string requestParams, string kind)
		{
			ArrayList matches = new ArrayList();
			string reply;
			try
			{
				reply = VirtualEarthServer.DoWebRequest("search", requestParams);
			}
			catch (System.IO.IOException)
			{
				reply = "";
			}
			foreach (string line in reply.Split('\n'))
			{
				string[] fields = line.TrimEnd('\r').Split('\t');
				bool numbers = fields.Length == 6 && fields[0] == kind;
				// A place's last four fields are numbers, a business's last two.
				for (int i = (kind == "place" ? 2 : 4); numbers && i < 6; i++)
				{
					double number;
					numbers = double.TryParse(fields[i], NumberStyles.Float, CultureInfo.InvariantCulture, out number);
				}
				if (numbers)
				{
					matches.Add(fields);
				}
			}
			return (string[][])matches.ToArray(typeof(string[]));
		}
	}
}
