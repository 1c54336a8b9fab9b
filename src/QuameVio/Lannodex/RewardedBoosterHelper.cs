using System.Collections.Generic;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Boosters given by a rewarded video: their next use is left out of the level's used-booster
	/// tally (so it is never refunded).
	/// </summary>
	public static class RewardedBoosterHelper
	{
		private static readonly HashSet<BoosterType> s_blocked = new HashSet<BoosterType>();

		public static void SetBlockIncrement(BoosterType type)
		{
			s_blocked.Add(type);
		}

		/// <summary>Whether this use is left out; it answers yes once per block.</summary>
		public static bool ShouldBlockIncrement(BoosterType type)
		{
			return s_blocked.Remove(type);
		}
	}
}
