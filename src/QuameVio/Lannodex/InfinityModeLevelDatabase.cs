using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The challenge's endless levels, in Resources/InfinityLevels (Easy1, Easy2, ..., Medium1, ...).
	/// The difficulty rises every LevelsPerDifficulty levels completed; within it a level not yet
	/// played is drawn, and all become new again once each was played.
	/// </summary>
	public static class InfinityModeLevelDatabase
	{
		private const int LevelsPerDifficulty = 5;

		/// <summary>"difficulty,number" of the level loaded last.</summary>
		public static string loadedInfinityLevelInfo = string.Empty;

		/// <summary>
		/// The level that resumeInfo names, else a new one; null when there is none.
		/// </summary>
		public static ILevelData GetInfinityLevel(int highestInfinityLevelCompleted, ref Dictionary<InfinityLevelDifficulty, List<int>> played, string resumeInfo)
		{
			string info = resumeInfo;
			if (string.IsNullOrEmpty(info))
			{
				var difficulty = (InfinityLevelDifficulty)Mathf.Min(highestInfinityLevelCompleted / LevelsPerDifficulty, (int)InfinityLevelDifficulty.Hard);
				int count = 0;
				while (Load(difficulty + (count + 1).ToString()) != null)
				{
					count++;
				}
				if (count == 0)
				{
					LogIt.Error("InfinityModeLevelDatabase", "No " + difficulty + " levels");
					return null;
				}
				if (played == null)
				{
					played = new Dictionary<InfinityLevelDifficulty, List<int>>();
				}
				List<int> playedNumbers;
				if (!played.TryGetValue(difficulty, out playedNumbers))
				{
					played[difficulty] = playedNumbers = new List<int>();
				}
				if (playedNumbers.Count >= count)
				{
					playedNumbers.Clear();
				}
				List<int> fresh = Enumerable.Range(1, count).Where(n => !playedNumbers.Contains(n)).ToList();
				int number = fresh[Random.Range(0, fresh.Count)];
				playedNumbers.Add(number);
				info = difficulty + "," + number;
			}
			string[] parts = info.Split(',');
			TextAsset file = Load(parts[0] + parts[1]);
			if (file == null)
			{
				LogIt.Error("InfinityModeLevelDatabase", "No infinity level " + info);
				return null;
			}
			loadedInfinityLevelInfo = info;
			return JsonConvert.DeserializeObject<LannodexLevelData>(file.text);
		}

		private static TextAsset Load(string name)
		{
			return Resources.Load<TextAsset>("InfinityLevels/" + name);
		}
	}
}
