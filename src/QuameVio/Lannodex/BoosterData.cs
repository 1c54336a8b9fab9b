using System;

namespace QuameVio.Lannodex
{
	/// <summary>A booster: its texts, and the level whose completion unlocks it.</summary>
	[Serializable]
	public struct BoosterData
	{
		public BoosterType boosterType;
		public string nameLocalizationId;
		public string descriptionLocalizationId;
		public int levelNumberCompletedToUnlock;
	}
}
