using System;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// A boss counter attack: when the boss's health falls past healthPercent, the boss throws
	/// numberOfAttacks bubbles, each picked by the weights and covered at coverPercent odds. Attacks
	/// sort from the highest health threshold down, the order in which a falling health meets them.
	/// </summary>
	[Serializable]
	public class CounterAttackSetting : IComparable<CounterAttackSetting>
	{
		public bool enabled;
		public int healthPercent;
		public int numberOfAttacks;
		public int coverPercent;
		public int blueWeight;
		public int chompyWeight;
		public int dragonFlyWeight;
		public int greenWeight;
		public int purpleWeight;
		public int redWeight;
		public int stoneWeight;
		public int tealWeight;
		public int yellowWeight;

		public int CompareTo(CounterAttackSetting other)
		{
			return other.healthPercent.CompareTo(healthPercent);
		}
	}
}
