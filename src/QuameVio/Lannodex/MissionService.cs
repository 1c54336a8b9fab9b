using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The player's missions over the save: the current mission is the first whose character
	/// unlocks at a level not yet completed; it is in progress once accepted. The mission just
	/// ending is the one whose character was won but not yet awarded.
	/// </summary>
	public class MissionService : MonoBehaviour, IMissionService
	{
		[SerializeField]
		private MissionDatabase m_missionDatabase;

		private static LannodexPlayerData playerData
		{
			get { return LannodexSaveService.Instance.playerData; }
		}

		public bool missionIsInProgress
		{
			get
			{
				MissionInfo current = GetCurrentMissionInfo();
				return current != null && playerData.currentMissionId == current.missionId;
			}
		}

		public MissionInfo GetCurrentMissionInfo()
		{
			return m_missionDatabase.GetMissionInfoBasedOnPlayerLevel(playerData.highestLevelCompletedIndex);
		}

		public void AcceptMission(string missionId)
		{
			playerData.currentMissionId = missionId;
			LannodexSaveService.Instance.Save();
		}

		/// <summary>The mission ends and its character is awarded.</summary>
		public void CompleteCurrentMission()
		{
			playerData.currentMissionId = string.Empty;
			playerData.missionNpcNotYetAwarded = string.Empty;
			LannodexSaveService.Instance.Save();
		}

		public MissionInfo GetMissionJustEnding()
		{
			if (string.IsNullOrEmpty(playerData.missionNpcNotYetAwarded))
			{
				return null;
			}
			return m_missionDatabase.GetMissionInfoUnlocking(playerData.missionNpcNotYetAwarded);
		}
	}
}
