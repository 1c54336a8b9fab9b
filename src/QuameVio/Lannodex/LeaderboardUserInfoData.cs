using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// A player on the leaderboard. The one picked is kept in the player prefs for the friend's
	/// collection scene, with a flag that reopens the leaderboard on the way back.
	/// </summary>
	[Serializable]
	public class LeaderboardUserInfoData
	{
		private const string PrefKey = "LeaderboardUserInfoData";
		private const string SceneChangeKey = "LeaderboardUserInfoData_SceneChange";

		public string FacebookId;
		public string FbUserName;
		public int Rank;
		public int Level;

		public static void SaveDataToPref(LeaderboardUserInfoData data)
		{
			PlayerPrefs.SetString(PrefKey, JsonUtility.ToJson(data));
		}

		public static LeaderboardUserInfoData LoadDataFromPref()
		{
			return JsonUtility.FromJson<LeaderboardUserInfoData>(PlayerPrefs.GetString(PrefKey, "{}"));
		}

		public static void SavePrefForSceneChange()
		{
			PlayerPrefs.SetInt(SceneChangeKey, 1);
		}

		public static bool PrefSetForSceneChange()
		{
			return PlayerPrefs.GetInt(SceneChangeKey, 0) == 1;
		}

		public static void ClearPrefForSceneChange()
		{
			PlayerPrefs.DeleteKey(SceneChangeKey);
		}
	}
}
