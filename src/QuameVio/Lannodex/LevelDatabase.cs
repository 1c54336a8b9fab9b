using Newtonsoft.Json;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>The levels of the game, one file each in Resources/Levels (Level1, Level2, ...).</summary>
	public static class LevelDatabase
	{
		/// <summary>The level with this number (the first is 1); null when there is none.</summary>
		public static ILevelData GetLevelData(int levelNumber)
		{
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
