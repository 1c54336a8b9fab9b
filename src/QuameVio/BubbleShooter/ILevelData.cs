using System.Collections.Generic;
using QuameVio.Lannodex;

namespace QuameVio.BubbleShooter
{
	/// <summary>A level as the shooter loads it.</summary>
	public interface ILevelData
	{
		string GameMode { get; }
		int rowCount { get; }
		/// <summary>The shots the player has.</summary>
		int bubbleCount { get; }
		/// <summary>The colours the queue deals first, in order.</summary>
		BubbleColorMask[] startingBubbles { get; }
		ColorWeightPair[] colorWeights { get; }
		ColorRandomizer[] colorRandomizers { get; }
		List<BubbleTypeBubbleDataPair> bubbles { get; }
		LannodexData LannodexData { get; }
	}
}
