using System;
using System.Collections.Generic;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// A timed quest of the catalogue, for one cohort: its goal, the level it opens at, how long it
	/// runs, the reward pools it pays from and its icons.
	/// </summary>
	[Serializable]
	public class PapaQuestData : QuestGoal
	{
		public string ID;
		public string cohort;
		public int requiredLevel;
		public int durationDays;
		public int durationHours;
		public List<int> rewardTiers;
		public string questIcon;
		public string rewardIcon;
	}
}
