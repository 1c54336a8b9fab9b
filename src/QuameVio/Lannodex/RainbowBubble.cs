using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The rainbow shot: it has every colour, so it joins the group of each colour it touches, and
	/// every such group of three or more pops.
	/// </summary>
	public class RainbowBubble : ColoredBubbleBase
	{
		[SerializeField]
		private GameObject m_artPrefab;

		public override void OnSpawn()
		{
			SetArt(m_artPrefab, artPlacement);
			base.OnSpawn();
			bubbleColorMask = BubbleColorMask.Everything;
		}

		protected override List<BubbleDistance> GetConnectedBubblesWithSameColor(IBubble first)
		{
			var result = new List<BubbleDistance> { new BubbleDistance(first, 0) };
			var seen = new HashSet<IBubble> { first };
			var neighbors = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];
			first.Position.GetNeighborsNonAlloc(neighbors);
			foreach (VectorHex position in neighbors)
			{
				IBubble neighbor = board.IsValidGridPosition(position) ? board.GetCell(position, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT) : null;
				if (neighbor == null || seen.Contains(neighbor) || !neighbor.bubbleColorMask.IsSingleColor())
				{
					continue;
				}
				List<BubbleDistance> group = base.GetConnectedBubblesWithSameColor(neighbor);
				if (group.Count < MATCH_COUNT)
				{
					continue;
				}
				foreach (BubbleDistance found in group)
				{
					if (seen.Add(found.bubble))
					{
						result.Add(new BubbleDistance(found.bubble, found.distance + 1));
					}
				}
			}
			return result;
		}
	}
}
