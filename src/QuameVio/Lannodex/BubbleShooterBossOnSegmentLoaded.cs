/*
 * PlayMaker action run when a boss segment loads. It finds the freeze balls on the board, plays
 * the boss cast animation once with a one-second wait, then plays each freeze ball's cast
 * animation over the bubble in its cell. During its animation a freeze ball sits in layer 1, and
 * afterwards it moves into the default layer. The action finishes when the count of pending
 * animations returns to zero, or at once if none were found.
 */
using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{

	[HutongGames.PlayMaker.ActionCategory("Bubble Shooter")]
	public class BubbleShooterBossOnSegmentLoaded : BubbleShooterAction
	{
		private int m_freezeBallsCount;

		public BubbleShooterBossOnSegmentLoaded()
		{
		} // BubbleShooterBossOnSegmentLoaded()

		public override void OnEnter()
		{
			base.OnEnter();
			StartCoroutine(CastFreezeBalls());
		} // OnEnter()

		private IEnumerator CastFreezeBalls()
		{
			bool bossCastAnimationComplete = false;
			if (bubbleShooter == null || bubbleShooter.board == null)
			{
				LogIt.Error(this, "null bubbleShooter or board");
				yield break;
			}

			IBubble[] allBubbles = bubbleShooter.board.cells;
			if (allBubbles == null)
			{
				LogIt.Error(this, "null allBubbles");
				yield break;
			}

			// Counts up for each freeze ball started here and down for each completed cast
			// animation.
			m_freezeBallsCount = 0;
			for (int n = 0; n < allBubbles.Length; ++n)
			{
				if (allBubbles[n] == null)
				{
					continue;
				}

				FreezeBallBubble foundFreezeBall = allBubbles[n] as FreezeBallBubble;
				if (foundFreezeBall == null)
				{
					continue;
				}

				m_freezeBallsCount++;

				// The boss casts only for the first freeze ball found, so the wait happens once,
				// before any freeze ball animates.
				if (!bossCastAnimationComplete)
				{
					bossCastAnimationComplete = true;
					BossBubbleShooter bossShooter = bubbleShooter as BossBubbleShooter;
					if (bossShooter != null && bossShooter.BossAnimController != null && m_freezeBallsCount > 0)
					{
						bossShooter.BossAnimController.Cast();
						yield return new WaitForSeconds(1f);
					}
				}

				IBubble bubbleFoundUnderneath = ChangeData(foundFreezeBall);
				// Subscribed before the animation is played so its completion is caught; the
				// handler unsubscribes itself.
				foundFreezeBall.CastAnimationCompleted += CastAnimationCompleteForFreezeBall;
				foundFreezeBall.PlayCastAnimation(bubbleFoundUnderneath);
			}

			if (m_freezeBallsCount == 0)
			{
				Finish();
			}
		} // CastFreezeBalls()

		private void CastAnimationCompleteForFreezeBall(IBubble bubble)
		{
			FreezeBallBubble freezeBallBubble = bubble as FreezeBallBubble;
			if (freezeBallBubble != null)
			{
				freezeBallBubble.SetToBackLayerForGameplay();
				ChangeCellLayerForFreezeBall(freezeBallBubble);
				freezeBallBubble.CastAnimationCompleted -= CastAnimationCompleteForFreezeBall;
			}

			m_freezeBallsCount--;
			if (m_freezeBallsCount == 0)
			{
				Finish();
			}
		} // CastAnimationCompleteForFreezeBall()

		private IBubble ChangeData(FreezeBallBubble foundFreezeBall)
		{
			// Reads the default-layer bubble before the freeze ball is registered at layer 1, and
			// returns it as the bubble the animation plays over.
			IBubble bubbleFoundUnderneath = bubbleShooter.board.GetCell(foundFreezeBall.col, foundFreezeBall.row, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
			foundFreezeBall.SetToBackLayerForGameplay();
			bubbleShooter.board.SetCell(foundFreezeBall.col, foundFreezeBall.row, foundFreezeBall, 1);
			return bubbleFoundUnderneath;
		} // ChangeData()

		private void ChangeCellLayerForFreezeBall(FreezeBallBubble freezeBallBubble)
		{
			bubbleShooter.board.RemoveCell(freezeBallBubble.col, freezeBallBubble.row, 1);
			bubbleShooter.board.SetCell(freezeBallBubble.col, freezeBallBubble.row, freezeBallBubble, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
		} // ChangeCellLayerForFreezeBall()
	} // class BubbleShooterBossOnSegmentLoaded
} // namespace QuameVio.Lannodex
