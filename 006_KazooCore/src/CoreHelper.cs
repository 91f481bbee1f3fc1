/*
 * Static helpers for URL checks and rewriting and for index lists: registration page detection by
 * URL ending, reading and setting a size query parameter, and expanding running group boundaries
 * into a per-item index list.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Platform;
using CyreTro.Os.App;

namespace Kazoo.Core
{
	public class CoreHelper
	{
		public static bool IsRegistrationOnFinishedPage(string aNavigatedUrl)
		{
			var url = aNavigatedUrl.ToLower();
			return url.EndsWith("thanks")
				|| url.EndsWith("thanks-studio-master")
				|| url.EndsWith("thanks-tidal-already-claimed")
				|| url.EndsWith("thanks-tidal")
				|| url.EndsWith("maybe-later");
		}

		public static string GetSize(string aUrl)
		{
			try
			{
				var uri = new Uri(aUrl);
				// Query includes the leading '?', which Substring(1) strips before parsing. Null
				// comes back when there is no query, no size key, or the URL fails to parse.
				if (uri.Query.Length > 0)
				{
					var query = Lri.ParseQuery(uri.Query.Substring(1));
					if (query.ContainsKey("size"))
					{
						return query["size"];
					}
				}
			}
			catch (Exception ex)
			{
				var model = Mvx.Resolve<IModel>();
				model.Log.Write("CoreHelper.GetSize Error - " + ex.Message + " " + aUrl);
				return null;
			}
			return null;
		}

		public static string AppendSize(string aUrl, uint? aSize, bool aForceSize = false)
		{
			if (!aSize.HasValue)
			{
				return aUrl;
			}

			var result = aUrl;
			try
			{
				var uri = new Uri(aUrl);
				if (uri.Query.Length > 0)
				{
					var query = Lri.ParseQuery(uri.Query.Substring(1));
					var changed = false;
					if (query.ContainsKey("size") | aForceSize)
					{
						query["size"] = aSize.ToString();
						changed = true;
					}
					if (changed)
					{
						var parts = new List<string>();
						foreach (var pair in query)
						{
							// Keys are written as parsed and only values are escaped; e.g.
							// size=100&id=3 with aSize 200 becomes ?size=200&id=3, in the order
							// the parsed query enumerates. aForceSize adds a missing size key, but
							// a URL with no query is returned unchanged.
							parts.Add(pair.Key + "=" + Uri.EscapeDataString(pair.Value));
						}
						var newQuery = "?" + string.Join("&", parts);
						result = aUrl.Replace(uri.Query, newQuery);
					}
				}
			}
			catch (Exception ex)
			{
				var model = Mvx.Resolve<IModel>();
				model.Log.Write("CoreHelper.AppendSize Error - " + ex.Message + " " + aUrl);
			}
			return result;
		}

		public static bool IsRegistrationOnClosePage(string aNavigatedUrl)
		{
			return aNavigatedUrl.ToLower().EndsWith("close");
		}

		public static IList<uint> ExplodeIndexList(int aTotal, uint[] aIndexList)
		{
			var result = new List<uint>();
			uint previous = 0;
			int index = -1;
			// aIndexList holds the running end position of each group, and a zero-width step adds
			// nothing and does not advance the index. For aTotal 5 and [2,2,4], 0,0 is added, then
			// nothing, then 1,1, and the last item gets 2, giving [0,0,1,1,2].
			for (int i = 0; i < aIndexList.Length; i++)
			{
				uint count = aIndexList[i] - previous;
				if (count != 0)
				{
					index++;
				}
				for (int j = 0; j < count; j++)
				{
					result.Add((uint)index);
				}
				previous = aIndexList[i];
			}
			index++;
			for (int i = 0; i < aTotal - previous; i++)
			{
				result.Add((uint)index);
			}
			return result;
		}
	}
}
