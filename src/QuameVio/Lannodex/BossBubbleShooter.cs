/*
 * Boss-level shooter that tracks how close the boss is to defeat. Dropping freeze balls lowers
 * boss life toward zero and raises BossLifeChanged. In BossWithNpc mode the level is won as soon
 * as a center NPC bubble is dropped or popped; otherwise it is won once the dropped freeze balls
 * reach the count required by the level data. Load must run first, since it sets that count and
 * resets the counters.
 */
using System;
using Random = UnityEngine.Random;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	public class BossBubbleShooter : SegmentedBubbleShooter
	{

		public event Action<float> BossLifeChanged;
		public event Action BossCounterActivated;

		private int m_freezeBallsDropped;
		private int m_totalBossHealth;
		private int m_droppedNpcBubbles;
		private bool m_winCheatActivated;
		private bool m_dropBubblesCheatActivated;

		public const int BOTTOM_LINE_FOR_BUBBLES = 12;

		public BubbleDatabase bubblesDatabase { get { return bubbleDatabase; } }

		public BossAnimationLoader bossAnimationLoader { get; internal set; }

		public BossAnimationController BossAnimController
		{
			get
			{
				return bossAnimationLoader == null ? null : bossAnimationLoader.bossAnim;
			}
		}

		public override void Load(ILevelData iLevelData, int loadingLevelIndex, bool testing)
		{
			levelData = iLevelData;
			bossAnimationLoader = GetComponentInChildren<BossAnimationLoader>();
			if (levelData != null)
			{
				m_totalBossHealth = levelData.LannodexData.FreezeBallsRequired;
			}

			m_freezeBallsDropped = 0;
			m_droppedNpcBubbles = 0;
			countersRunUpToBossHealth = 1f;
			Debug.Log("BossBubbleShooter set m_freezeBallsDropped to zero and m_totalBossHealth to " + m_totalBossHealth);
			base.Load(iLevelData, loadingLevelIndex, testing);
		}

		public void RaiseBossCounterEvent()
		{
			if (BossCounterActivated != null)
			{
				BossCounterActivated();
			}
		}

		protected override void OnBubbleLandedOnBoard(IBubble landedBubble)
		{
			base.OnBubbleLandedOnBoard(landedBubble);
			// A bubble landing on row 12 or any higher row index is popped at once.
			if (landedBubble.row >= BOTTOM_LINE_FOR_BUBBLES)
			{
				landedBubble.SchedulePop(0f, true);
			}
		}

		protected override void OnBubbleDropped(IBubble bubble)
		{
			if (bubble.bubbleType == BubbleType.FreezeBall)
			{
				m_freezeBallsDropped++;
				if (BossLifeChanged != null)
				{
					BossLifeChanged(bossLife);
				}
			}
			else if (bubble.bubbleType == BubbleType.NpcBubble)
			{
				NpcBubble npcBubble = bubble as NpcBubble;
				if (npcBubble != null && npcBubble.isCenter)
				{
					m_droppedNpcBubbles++;
					if (BossLifeChanged != null)
					{
						// Center NPC drops report 0 rather than bossLife, which counts freeze
						// balls only.
						BossLifeChanged(0);
					}
				}
			}
			base.OnBubbleDropped(bubble);
		}

		protected override void OnBubblePopped(IBubble bubble)
		{
			NpcBubble npcBubble = bubble as NpcBubble;
			if (npcBubble != null && npcBubble.isCenter)
			{
				m_droppedNpcBubbles++;
			}

			base.OnBubblePopped(bubble);
		}

		public override bool IsGameWon()
		{
			if (m_winCheatActivated)
			{
				return true;
			}

			// IsGameWon also carries out the one-shot drop-all cheat, so any caller, including
			// IsSegmentClear, can trigger it.
			if (m_dropBubblesCheatActivated)
			{
				m_dropBubblesCheatActivated = false;
				DropAllBubbles();
			}

			if(levelData.GameMode == GameMode.BossWithNpc.ToString())
			{
				return m_droppedNpcBubbles > 0;
			}

			return m_freezeBallsDropped >= m_totalBossHealth;
		}

		public override bool IsSegmentClear()
		{
			if (IsGameWon())
			{
				return true;
			}

			// Without a win, the segment is clear only when no freeze ball and no center NPC
			// bubble is left among board.cells.
			int freezeBallCount = 0;
			int centerNpcCount = 0;
			IBubble[] allBubbles = board.cells;
			for (int n = 0; n < allBubbles.Length; n++)
			{
				if (allBubbles[n].bubbleType == BubbleType.FreezeBall)
				{
					freezeBallCount++;
				}
				else
				{
					NpcBubble npcBubble = allBubbles[n] as NpcBubble;
					if (npcBubble != null && npcBubble.isCenter)
					{
						centerNpcCount++;
					}
				}
			}
			return freezeBallCount <= 0 && centerNpcCount <= 0;
		}

		public float bossLife
		{
			get
			{
				// The float cast keeps the division fractional: 2 of 5 dropped gives 1 - 0.4 =
				// 0.6, whereas integer division would give 1 until all 5 fell.
				return 1f - (float)m_freezeBallsDropped / m_totalBossHealth;
			}
		}

		public float countersRunUpToBossHealth { get; set; }

	} // class BossBubbleShooter
} // namespace QuameVio.Lannodex
