using System;

namespace QuameVio.Lannodex
{
	/// <summary>A mission: who gives it, and the character it unlocks at which level.</summary>
	[Serializable]
	public class MissionInfo
	{
		public string missionId;
		public string missionGiverMivilinId;
		public string unlocksMivilinId;
		public int mivilinUnlockLevelNumber;
		public string dialogueIdOnComplete;
	}
}
