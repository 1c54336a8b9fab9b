using System;
using System.Collections.Generic;

namespace QuameVio.BubbleShooter
{
	/// <summary>A bubble of a level: its type code and the data it loads (cell, colour, ...).</summary>
	[Serializable]
	public class BubbleTypeBubbleDataPair
	{
		public int bubbleType;
		public Dictionary<string, object> bubbleData;
	}
}
