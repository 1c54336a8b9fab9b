using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// A shooter whose level comes in segments: the level's layout is one segment. When a segment is
	/// clear and the level goes on, the next segment is the layout dealt again into the free cells.
	/// A segment is clear when the level is won.
	/// </summary>
	public class SegmentedBubbleShooter : LannodexBubbleShooter
	{
		/// <summary>The segment being played, from 0.</summary>
		public int segmentIndex { get; private set; }

		public override void Load(ILevelData levelData, int levelIndex, bool testing)
		{
			segmentIndex = 0;
			base.Load(levelData, levelIndex, testing);
		}

		public virtual bool IsSegmentClear()
		{
			return IsGameWon();
		}

		/// <summary>Deals the next segment: each bubble of the level's layout whose cell is free.</summary>
		public void LoadNextSegment()
		{
			segmentIndex++;
			foreach (BubbleTypeBubbleDataPair pair in levelData.bubbles)
			{
				IBubble bubble = PoolManager.GetInstance(bubbleDatabase.GetBubblePrefab(pair.bubbleType)).GetComponent<IBubble>();
				bubble.board = board;
				bubble.bubbleType = pair.bubbleType;
				bubble.Load(pair.bubbleData);
				if (board.GetCell(bubble.col, bubble.row, bubble.layer) == null)
				{
					board.SetCell(bubble.col, bubble.row, bubble, bubble.layer);
				}
				else
				{
					PoolManager.PoolObject(bubble.gameObject);
				}
			}
			UpdateFirstRowIndex();
		}
	}
}
