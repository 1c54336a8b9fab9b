using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>The missions, in the order the player meets them.</summary>
	public class MissionDatabase : ScriptableObject
	{
		[SerializeField]
		private MissionInfo[] m_missions = new MissionInfo[0];

		public MissionInfo GetMissionInfo(string missionId)
		{
			foreach (MissionInfo mission in m_missions)
			{
				if (mission.missionId == missionId)
				{
					return mission;
				}
			}
			LogIt.Warn("Cannot find MissionInfo for " + missionId);
			return null;
		}

		/// <summary>The player's current mission: the first whose character unlocks at a level not yet completed.</summary>
		public MissionInfo GetMissionInfoBasedOnPlayerLevel(int highestLevelCompletedIndex)
		{
			foreach (MissionInfo mission in m_missions)
			{
				if (mission.mivilinUnlockLevelNumber > highestLevelCompletedIndex + 1)
				{
					return mission;
				}
			}
			return null;
		}
	
		/// <summary>The mission that unlocks the character; null when none does.</summary>
		public MissionInfo GetMissionInfoUnlocking(string mivilinId)
		{
			foreach (MissionInfo mission in m_missions)
			{
				if (mission.unlocksMivilinId == mivilinId)
				{
					return mission;
				}
			}
			return null;
		}
	}
}
