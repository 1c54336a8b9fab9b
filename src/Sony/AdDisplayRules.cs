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
	}
}
