using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using QuameVio.ServerService;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The live events' catalogues: json lists downloaded from the CDN; each event runs from its
	/// start to its end (UTC).
	/// </summary>
	public static class LiveEventCatalogue
	{
		/// <summary>The downloaded list; empty when the file was not downloaded.</summary>
		public static List<T> Load<T>(string fileName)
		{
			string path = DownloadManager.Instance.GetLocalPath(fileName);
			if (string.IsNullOrEmpty(path))
			{
				LogIt.Warn("LiveEventCatalogue", fileName + " is not downloaded");
				return new List<T>();
			}
			return JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path));
		}

		public static bool IsLive(DateTimeOffset start, DateTimeOffset end)
		{
			DateTimeOffset now = DateTimeOffset.UtcNow;
			return start <= now && now < end;
		}
	}
}
