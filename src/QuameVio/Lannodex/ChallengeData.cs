using System;

namespace QuameVio.Lannodex
{
	/// <summary>A challenge of the catalogue: its goal and when it runs.</summary>
	[Serializable]
	public class ChallengeData : QuestGoal
	{
		public string challengeId;
		public DateTimeOffset start;
		public DateTimeOffset end;
	}
}
