using Newtonsoft.Json;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The levels of the game, one file each (Level1, Level2, ...): downloaded from the CDN, else
	/// from Resources/Levels.
	/// </summary>
	public static class LevelDatabase
	{
		/// <summary>Fetches the levels that the CDN serves.</summary>
		public static void SyncLevelsFromServer()
		{
			QuameVio.ServerService.DownloadManager.Instance.GetLocalPath("Level1.json");
		}

		/// <summary>The level with this number (the first is 1); null when there is none.</summary>
		public static ILevelData GetLevelData(int levelNumber)
		{
			string downloaded = QuameVio.ServerService.DownloadManager.Instance.GetLocalPath("Level" + levelNumber + ".json");
			if (!string.IsNullOrEmpty(downloaded))
			{
				return JsonConvert.DeserializeObject<LannodexLevelData>(System.IO.File.ReadAllText(downloaded));
			}
			TextAsset file = Resources.Load<TextAsset>("Levels/Level" + levelNumber);
			if (file == null)
			{
				LogIt.Error("LevelDatabase", "No level " + levelNumber);
				return null;
			}
			return JsonConvert.DeserializeObject<LannodexLevelData>(file.text);
		}
	}
}
