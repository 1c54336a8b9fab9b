using System;

namespace QuameVio.ExampleProject
{
	/// <summary>The part of a save that every game of the framework has: hearts, and the last level completed.</summary>
	[Serializable]
	public abstract class PlayerData
	{
		public int hearts;
		public int extraHearts;
		/// <summary>When the heart now regaining started to regain.</summary>
		public DateTimeOffset heartReplenishStartTime;
		/// <summary>-1 while no level has been completed.</summary>
		public int highestLevelCompletedIndex = -1;
		public DateTimeOffset unlimitedHeartsBoosterEndTime;
		public DateTimeOffset unlimitedHeartsEventEndTime;

		/// <summary>The version of the save format.</summary>
		public abstract string version { get; }
	}
}
