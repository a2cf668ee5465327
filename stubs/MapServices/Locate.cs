using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;

namespace MapServices
{
	/// <summary>
	/// local.live.com/locate.ashx: the position of the known access points in "pos"
	/// (MAC^^RSSI|...), weighted by signal. One known access point is a coarse answer.
	/// </summary>
	internal class Locate
	{
		public static string Answer(NameValueCollection query, string dataFolder)
		{
			ArrayList known = Server.ReadData(dataFolder, "access-points.txt");
			double latitude = 0, longitude = 0, weights = 0;
			int found = 0;
			foreach (string accessPoint in (query["pos"] == null ? "" : query["pos"]).Split('|'))
			{
				string[] parts = accessPoint.Split(new string[] { "^^" }, StringSplitOptions.None);
				foreach (string[] row in known)
				{
					if (parts.Length == 2 && String.Compare(row[0], parts[0], true) == 0)
					{
						// -40 dBm weighs 100 times -80 dBm.
						double weight = Math.Pow(10, int.Parse(parts[1]) / 20.0);
						latitude += weight * double.Parse(row[1], CultureInfo.InvariantCulture);
						longitude += weight * double.Parse(row[2], CultureInfo.InvariantCulture);
						weights += weight;
						found++;
					}
				}
			}
			if (found == 0)
			{
				return "ShowMessage(\"%1 could not find your location from the access points in range.\");";
			}
			return "SetAutoLocateViewport(" + Server.Number(latitude / weights) + ", " + Server.Number(longitude / weights) + ", " +
				(found > 1 ? 15 : 10) + ", true, \"\");";
		}
	}
}
