using System;

namespace Sony
{
	/// <summary>
	/// When rewarded videos may show: the placements allowed, the hours since install, the views a
	/// day, the minutes between views and the level the player must have completed.
	/// </summary>
	[Serializable]
	public class AdDisplayRules
	{
		public bool allowIngameBooster;
		public bool allowOutOfHearts;
		public bool allowPrelevelBooster;
		public bool allowSecondChance;
		public float minHrsSinceInstallToView;
		public int sharedViewsPerDay;
		public float sharedTimer;
		public int minimumLevel;

		/// <summary>The rules the constants give: the RV_... keys (1 allows a placement).</summary>
		public static AdDisplayRules FromConstants()
		{
			int value;
			return new AdDisplayRules
			{
				allowIngameBooster = GameConstants.TryGetInt("RV_ALLOW_INGAMEBOOSTER", out value) && value == 1,
				allowOutOfHearts = GameConstants.TryGetInt("RV_ALLOW_OUTOFHEARTS", out value) && value == 1,
				allowPrelevelBooster = GameConstants.TryGetInt("RV_ALLOW_PRELEVELBOOSTER", out value) && value == 1,
				allowSecondChance = GameConstants.TryGetInt("RV_ALLOW_SECONDCHANCE", out value) && value == 1,
				minHrsSinceInstallToView = GameConstants.GetInt("RV_MIN_HOURS_SINCE_INSTALL"),
				sharedViewsPerDay = GameConstants.GetInt("RV_VIEWS_PER_DAY"),
				sharedTimer = GameConstants.GetInt("RV_MINUTES_BETWEEN_VIEWS"),
				minimumLevel = GameConstants.GetInt("RV_MINIMUM_LEVEL"),
			};
		}
	}
}
