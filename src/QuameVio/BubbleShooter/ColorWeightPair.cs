using System;

namespace QuameVio.BubbleShooter
{
	/// <summary>How likely the queue is to deal a colour.</summary>
	[Serializable]
	public class ColorWeightPair
	{
		public BubbleColorMask color;
		public int weight;
	}
}
