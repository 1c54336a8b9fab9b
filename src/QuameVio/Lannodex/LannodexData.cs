using System;

namespace QuameVio.Lannodex
{
	/// <summary>The parts of a level that are this game's own: its super, its boss and its place.</summary>
	[Serializable]
	public class LannodexData
	{
		/// <summary>"None", "North", "Bomb", "V Split" or "Bounce".</summary>
		public string SuperType;
		/// <summary>The colour whose pops and drops fill the super meter, as a BubbleColorMask name.</summary>
		public string SuperColor;
		public int SuperBubblesRequired;
		public int FreezeBallsRequired;
		/// <summary>The collection location whose background the level shows.</summary>
		public string Location;
		public CounterAttackSetting[] BossCounterAttacks;
	}
}
