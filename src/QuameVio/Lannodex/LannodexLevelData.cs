using System;
using System.Collections.Generic;
using System.Linq;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>A level of the game as its file holds it, with helpers that read a level.</summary>
	[Serializable]
	public class LannodexLevelData : ILevelData
	{
		public string GameMode { get; set; }
		public int rowCount { get; set; }
		public int bubbleCount { get; set; }
		public BubbleColorMask[] startingBubbles { get; set; }
		public ColorWeightPair[] colorWeights { get; set; }
		public ColorRandomizer[] colorRandomizers { get; set; }
		public List<BubbleTypeBubbleDataPair> bubbles { get; set; }
		public LannodexData LannodexData { get; set; }

		public static bool GetIsBossLevel(ILevelData levelData)
		{
			return levelData.GameMode == Lannodex.GameMode.BossOnly.ToString() || levelData.GameMode == Lannodex.GameMode.BossWithNpc.ToString();
		}

		/// <summary>What the level asks to collect: the character to rescue, else each item with its count.</summary>
		public static ItemProgress[] GetLevelCollectObjectives(ILevelData levelData)
		{
			string npcId = levelData.bubbles.Where(b => b.bubbleType == BubbleType.NpcBubble)
				.Select(b => NpcBubble.GetNpcId(b.bubbleData)).FirstOrDefault(id => !string.IsNullOrEmpty(id));
			if (npcId != null)
			{
				return new[] { new ItemProgress { stringId = npcId, totalQuantity = 1 } };
			}
			return levelData.bubbles.Where(b => b.bubbleType == BubbleType.ItemBubble)
				.GroupBy(b => ItemBubble.GetItemId(b.bubbleData))
				.Select(g => new ItemProgress { stringId = g.Key, totalQuantity = g.Count() }).ToArray();
		}
	}
}
