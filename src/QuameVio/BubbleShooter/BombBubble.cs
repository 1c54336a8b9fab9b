/*
 * Bomb bubble that, once activated, schedules each eligible bubble in its neighboring cells to
 * activate or pop after a delay, and then pops itself. ScheduleActivate locks the board, and the
 * bomb's final Pop unlocks it. Delays come from Ease of the chain value, which neighboring bombs
 * inherit and grow, so the chain speeds up as it spreads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	public class BombBubble: BaseBubble, IHandleBubbleTouchBeforeActivation, IHandleBubbleTouchAfterActivation, ISchedulableActivation
	{
		[SerializeField]
		private GameObject m_artPrefab;
		[SerializeField]
		private float m_chainInterval = 0.2f;
		[SerializeField]
		private float m_maxChain = 20f;
		/// <summary>
		/// Delay accumulated along a bomb chain; OnSpawn resets it to zero.
		/// </summary>
		[System.NonSerialized]
		public float chain;
		[SerializeField]
		private bool m_activateBefore = false;
		private bool m_scheduled;
		
		private readonly VectorHex[] neighborIndices = new VectorHex[VectorHex.c_NEIGHBOR_COUNT];
		
		private bool m_didActivate = false;

		public override void OnSpawn()
		{
			chain = 0;
			SetArt(m_artPrefab, artPlacement);
			m_scheduled = false;
			m_didActivate = false;
			base.OnSpawn();
		}

		/// <summary>
		/// m_didActivate makes Pop and Activate run once each: the re-entry from Activate takes the
		/// unlock path.
		/// </summary>
		public override void Pop()
		{
			if (!m_didActivate)
			{
				// Activate ends by popping the bomb, which unlocks the board.
				Activate();
				return;
			}

            UnlockBoard();
            base.Pop();
		}

		/// <summary>
		/// Only one touch hook acts, and m_activateBefore chooses which.
		/// </summary>
		public void OnBubbleTouchBeforeActivation(IBubble bubble)
		{
			if (!m_activateBefore)
			{
				return;
			}
			if (!isScheduledToPop)
			{
				Activate();
			}
		}

		public void OnBubbleTouchAfterActivation(IBubble bubble)
		{
			if (m_activateBefore)
			{
				return;
			}
			if (!isScheduledToPop)
			{
				Activate();
			}
		}

		public override void Activate()
		{
			if (!m_didActivate)
			{
				m_didActivate = true;
				Position.GetNeighborsNonAlloc(neighborIndices);
				for (int i = 0; i < neighborIndices.Length; i++)
				{
					if (!board.IsValidGridPosition(neighborIndices[i]))
					{
						continue;
					}
					List<IBubble> cells = board.GetCells(neighborIndices[i]);
					if (cells == null)
					{
						continue;
					}
					foreach (IBubble cell in cells)
					{
						if (cell.isScheduledToPop)
						{
							continue;
						}
						if (!cell.isPoppable)
						{
							continue;
						}
						if (cell.isDropped)
						{
							continue;
						}
						if (cell.isPopped)
						{
							continue;
						}
						// Activatable bubbles, other bombs included, get a delayed activation
						// instead of a pop, which is what chains bombs.
						ISchedulableActivation schedulable = cell as ISchedulableActivation;
						if (schedulable != null)
						{
							if (cell is BombBubble)
							{
								((BombBubble)cell).chain = chain + Ease(chain, m_maxChain, m_chainInterval);
							}
							schedulable.ScheduleActivate(Ease(chain, m_maxChain, m_chainInterval));
							LogIt.Tom("Easing " + (chain / m_maxChain) + " : " + Ease(chain, m_maxChain, m_chainInterval));
						}
						else
						{
							cell.SchedulePop(Ease(chain, m_maxChain, m_chainInterval));
						}
					}
				}

				Pop();
			}
		}

        /// <summary>
        /// With the defaults, chain 0 gives f = -1, clamped to -0.7, so 0.2 * 0.49 = 0.098 s; chain
        /// 10 gives 0.2 * 0.25 = 0.05 s; chain 20 gives 0.
        /// </summary>
        public static float Ease(float count, float max, float startValue)
        {
            float f = (count / max) - 1f;
            if (f < -.7f)
            {
                f = (-.7f);
            }

            return startValue * (f * f); // easing
        }

		/// <summary>
		/// Only the first call locks the board and starts the delay.
		/// </summary>
		public void ScheduleActivate(float howMuchTime)
		{
			if (!m_scheduled)
			{
				m_scheduled = true;
				LockBoard();
				StartCoroutine(DoScheduleActivate(howMuchTime));
			}
		}

		private IEnumerator DoScheduleActivate(float howMuchTime)
		{
			yield return new WaitForSeconds(howMuchTime);

			Activate();
		}

	} // class BombBubble
} // namespace QuameVio.BubbleShooter
