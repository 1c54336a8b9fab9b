/*
 * Butterfly bubble that covers a regular colored bubble and moves when a neighbor pops. It spawns
 * in layer 1; at its first turn start it takes the cell's default-layer slot and keeps the covered
 * bubble, locked, as affectedBubble. A neighboring non-foam pop marks it to fly. After all pops it
 * jumps to a random normal colored bubble within three hexes, restoring the old bubble and
 * covering the new one, or pops if no target qualifies. Its own pop puts the covered bubble back
 * on the board.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	public class ButterflyBubble : ColoredBubble, IHandleBubblePop, IHandleTurnStart, IHandleBubbleActionAfterPoppingAll
	{
		[SerializeField] private GameObject artPrefab;
		private const int editorLayer = 1;
		private IBubble m_affectedBubble;
		private bool m_shouldFly;
		private bool m_shouldPopAffectedBubble;
		private bool m_bubbleInited;
		
		private int m_tempLayer = editorLayer;
		private Animator m_butterflyArtAnimator;

		/// <summary>
		/// The setter locks each new covered bubble and unlocks the previous one only if it still
		/// reports not poppable, so an already unlocked bubble is not unlocked again.
		/// </summary>
		private IBubble affectedBubble
		{
			get
			{
				return m_affectedBubble;
			}
			set
			{
				// remove lock for the old affected bubble
				if (m_affectedBubble != null && !m_affectedBubble.isPoppable)
				{
					m_affectedBubble.RemoveLock();
				}

				// update the affected bubble
				m_affectedBubble = value;

				// add lock for the new affected bubble
				if (m_affectedBubble != null)
				{
					m_affectedBubble.AddLock();
				}
			}
		}

		/// <summary>
		/// In the editor scene this is always layer 1; in play it starts at 1 and switches in
		/// InitBubbleAfterSpawn.
		/// </summary>
		public override int layer => IsLevelEditorScene() ? editorLayer : m_tempLayer;

		public override void OnSpawn()
		{
			SetArt(artPrefab, artPlacement);
			m_shouldFly = false;
			// A pooled butterfly starts again on layer 1 with no covered bubble, and is set up at
			// its first turn start.
			m_shouldPopAffectedBubble = false;
			m_bubbleInited = false;
			m_tempLayer = editorLayer;
			m_affectedBubble = null;
			base.OnSpawn();
		}
		
		protected override void SetArt(GameObject artPrefab, Transform artPlacement)
		{
			base.SetArt(artPrefab, artPlacement);
			
			if (IsLevelEditorScene())
			{
				bubbleArt.transform.localScale = new Vector3(.5f, .5f, .5f);
			}
		}
		
		public override void Pop()
		{
			base.Pop();
			if (affectedBubble != null)
			{
				// A covered bubble that is still on the board goes back into this cell's default
				// layer, and it is popped too when m_shouldPopAffectedBubble is set.
				if (!affectedBubble.isDropped && !affectedBubble.isPopped)
				{
					board.SetCell(Position, affectedBubble, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
					if (m_shouldPopAffectedBubble)
					{
						if (!affectedBubble.isPoppable)
						{
							affectedBubble.RemoveLock();
						}
						affectedBubble.Pop();
					}
				}

				// in case this "popped" without the bubble being removed from the affected bubble list, remove it (happens in boss levels)
				if (!affectedBubble.isPoppable)
				{
					affectedBubble.RemoveLock();
				}
			}
		}
		
		public override void Drop()
		{
			// Dropping takes the same path as popping, so the covered bubble is restored here too.
			Pop();
		}

		public void OnBubblePopped(IBubble bubble)
		{
			if (bubble == null)
			{
				LogIt.Error(this, "OnBubblePopped(null) was called.");
				return;
			}
			if (!m_bubbleInited)
			{
				LogIt.Warn("Bubble is not initialized yet");
				return;
			}
			// A pop seen while the butterfly itself is popping or scheduled means the covered
			// bubble pops with it and no flight happens.
			if (isPopped || isScheduledToPop)
			{
				m_shouldPopAffectedBubble = true;
				m_shouldFly = false;
			}
			else
			{
				if (Position.IsNeighbor(bubble.Position) && m_shouldFly == false && !(bubble is FoamBubble))
				{
					m_shouldFly = true;
				}
			}
		}

		public void OnBubblePopEnded(IBubble bubble) { }

		public void OnTurnStart()
		{
			// The fly flag is cleared each turn, so only pops from the current turn trigger a
			// flight.
			m_shouldFly = false;
			if (!m_bubbleInited)
			{
				InitBubbleAfterSpawn();
			}

			// Get access to the animator within the bubble
			if (m_butterflyArtAnimator == null)
			{
				m_butterflyArtAnimator = bubbleArt.GetComponentInChildren<Animator>();

				if(m_butterflyArtAnimator == null)
				{
					LogIt.Error("ButterflyBubble", "The bubble expected an animator to be in the bubble art for butterfly");
				}
			}

		}

		/// <summary>
		/// Must read the default-layer bubble before that slot is overwritten with the butterfly;
		/// the butterfly then leaves layer 1, and layer reports the default layer.
		/// </summary>
		private void InitBubbleAfterSpawn()
		{
			if (affectedBubble == null)
			{
				affectedBubble = board.GetCell(Position, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
			}
			board.RemoveCell(Position, 1);
			board.SetCell(Position, this, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
			m_tempLayer = (int)BubbleLayer.BUBBLE_LAYER_DEFAULT;
			affectedBubble.gameObject.transform.SetParent(board.bubbleContainer);
			m_bubbleInited = true;
		}

		private void FlyToDifferentPos()
		{
			m_shouldPopAffectedBubble = true;
			var tmpLandingTargets = board?.cells;
			if (tmpLandingTargets != null)
			{
				tmpLandingTargets.Randomize();
				for (int i = 0; i < tmpLandingTargets.Length; i++)
				{
					bool valid = IsValidFlightTarget(tmpLandingTargets[i]);
					if (valid)
					{
						StartCoroutine(ChangePositionsOnBoard(tmpLandingTargets[i]));
						return;
					}
				}
			}
			LogIt.Mukul("Pop because no position found on tries");
			MivilinBoard mivilinBoard = board as MivilinBoard;
			if (mivilinBoard != null)
			{
				mivilinBoard.specialBubbleActions.Remove(this);
			}
			// With no target the butterfly pops alone: clearing the flag restores the covered
			// bubble without popping it.
			m_shouldPopAffectedBubble = false;
			Pop();
		}

		private bool IsValidFlightTarget(IBubble landingTarget)
		{
			bool valid = landingTarget != null && landingTarget.layer == (int)BubbleLayer.BUBBLE_LAYER_DEFAULT && landingTarget.bubbleType == BubbleType.NormalColored
						 && landingTarget.bubbleType != BubbleType.ButterflyBubble
						 && VectorHex.Distance(Position, landingTarget.Position) <= 3 && !landingTarget.isPopped &&
						 !landingTarget.isDropped;
			if (valid)
			{
				// Every bubble stacked at the target position, in any layer, must be a normal
				// colored bubble, so a covered or occupied cell is rejected.
				var list = board.GetCells(landingTarget.Position);
				foreach (var bubble in list)
				{
					if (bubble.bubbleType != BubbleType.NormalColored)
					{
						valid = false;
					}
				}
			}

			return valid;
		}

		private IEnumerator ChangePositionsOnBoard(IBubble targetBubble)
		{
			if (targetBubble == null)
			{
				LogIt.Error(this, "Null targetBubble");
				yield break;
			}

			Vector3 originalLocalPos = gameObject.transform.localPosition;
			VectorHex targetPosition = targetBubble.Position;
			if (this.Position == targetPosition)
			{
				LogIt.Error(this, "Should not change position to the same position we are already on.");
			}
			// Grab the bubbles and substitute their positions cleanly:
			board.RemoveCell(Position, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
			if (affectedBubble != null)
			{
				affectedBubble.RemoveLock();
				board.SetCell(Position, affectedBubble, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
			}
			affectedBubble = board.GetCell(targetPosition, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
			if (affectedBubble == null || affectedBubble != targetBubble)
			{
				LogIt.Error(this, "I converted some code wrong? Board should have a way to remove a bubble directly maybe.");
			}
			board.RemoveCell(targetPosition, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
			if (affectedBubble != null)
			{
				affectedBubble.gameObject.transform.SetParent(board.bubbleContainer);
			}
			board.SetCell(targetPosition, this, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT);
			if (m_butterflyArtAnimator)
			{
				m_butterflyArtAnimator.SetTrigger("Fly");
			}
			// SetCell has moved the transform to the target, so that position is read, the
			// transform is reset, and DOTween slides it there over 1 second.
			Vector3 targetLocalPos = gameObject.transform.localPosition;
			gameObject.transform.localPosition = originalLocalPos;
			gameObject.transform.DOLocalMove(targetLocalPos, 1f);
			if (
				(affectedBubble != null && affectedBubble.Position != targetPosition)
				|| targetBubble.Position != targetPosition)
			{
				LogIt.Error(this, "Unexpected position change.");
			}
			// Staying in specialBubbleActions until the slide ends keeps the flight registered as
			// a pending board action for that second.
			yield return new WaitForSeconds(1f);
			MivilinBoard mivilinBoard = this.board as MivilinBoard;
			if (mivilinBoard != null)
			{
				mivilinBoard.specialBubbleActions.Remove(this);
			}
		}

		public void OnBubbleActionAfterPoppingAll()
		{
			var mivilinBoard = board as MivilinBoard;
			if (mivilinBoard != null)
			{
				// Registers before deciding; a butterfly that will not fly is removed at once,
				// while a flying one is removed when its flight ends or it pops.
				mivilinBoard.specialBubbleActions.Add(this);
			}
			
			if (m_shouldFly)
			{
				FlyToDifferentPos();
			}
			else if (mivilinBoard != null)
			{
				mivilinBoard.specialBubbleActions.Remove(this);
			}
		}

		private bool IsLevelEditorScene()
		{
			if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LannodexLevelEditor")
			{
				return true;
			}
			return false;
		}
	}
}
