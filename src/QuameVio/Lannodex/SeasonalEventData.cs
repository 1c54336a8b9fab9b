using System;

namespace QuameVio.Lannodex
{
	/// <summary>A seasonal event of the catalogue: its goal, when it runs and its reward.</summary>
	[Serializable]
	public class SeasonalEventData : QuestGoal
	{
		public string ID;
		public DateTimeOffset start;
		public DateTimeOffset end;
		public string rewardId;
		public string rewardIcon;
	}
}
