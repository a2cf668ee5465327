using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.Text;

namespace MapServices
{
	/// <summary>
	/// local.live.com/search.ashx: "where" finds places (places.txt), "what" within "box" finds
	/// businesses (businesses.txt). One match a line, tab-separated, best first:
	///   place	name	south	west	north	east
	///   business	name	address	phone	latitude	longitude
	/// </summary>
	internal class Search
	{
		public static string Answer(NameValueCollection query, string dataFolder)
		{
			StringBuilder answer = new StringBuilder();
			if (query["where"] != null)
			{
				// The place sharing the most words with the text, when the words of one are all
				// in the other; of those, the one with the fewest words of its own.
				string[] words = Words(query["where"]);
				string[] best = null;
				int bestShared = 0, bestLength = 0;
				foreach (string[] place in Server.ReadData(dataFolder, "places.txt"))
				{
					string[] placeWords = Words(place[0]);
					int shared = Shared(words, placeWords);
					if (words.Length > 0 && (shared == words.Length || shared == placeWords.Length) &&
						(shared > bestShared || (shared == bestShared && placeWords.Length < bestLength)))
					{
						best = place;
						bestShared = shared;
						bestLength = placeWords.Length;
					}
				}
				if (best != null)
				{
					answer.Append("place\t" + String.Join("\t", best) + "\n");
				}
			}
			else if (query["what"] != null && query["box"] != null)
			{
				string[] words = Words(query["what"]);
				string[] box = query["box"].Split(',');
				double south = Math.Min(Parse(box[0]), Parse(box[2])), north = Math.Max(Parse(box[0]), Parse(box[2]));
				double west = Math.Min(Parse(box[1]), Parse(box[3])), east = Math.Max(Parse(box[1]), Parse(box[3]));
				foreach (string[] business in Server.ReadData(dataFolder, "businesses.txt"))
				{
					double latitude = Parse(business[4]), longitude = Parse(business[5]);
					if (words.Length > 0 && Shared(words, Words(business[0] + " " + business[1])) == words.Length &&
						latitude >= south && latitude <= north && longitude >= west && longitude <= east)
					{
						answer.Append("business\t" + business[0] + "\t" + business[2] + "\t" + business[3] + "\t" +
							business[4] + "\t" + business[5] + "\n");
					}
				}
			}
			return answer.ToString();
		}

		private static double Parse(string number)
		{
			return double.Parse(number, CultureInfo.InvariantCulture);
		}

		private static string[] Words(string text)
		{
			StringBuilder letters = new StringBuilder();
			foreach (char c in text.ToLowerInvariant())
			{
				letters.Append(char.IsLetterOrDigit(c) ? c : ' ');
			}
			return letters.ToString().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		}

		private static int Shared(string[] words, string[] others)
		{
			int shared = 0;
			foreach (string word in words)
			{
				if (Array.IndexOf(others, word) >= 0)
				{
					shared++;
				}
			}
			return shared;
		}
	}
}
