/*
 * Follows the bubble count of the queue it is bound to and sets the animator's "Low" flag on every
 * change.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>Warns on the launcher (its animator's "Low") while few bubbles are left.</summary>
	public class BubbleQueueLowWarning : MonoBehaviour
	{
		[SerializeField]
		private Animator m_animator;

		[SerializeField]
		private int m_lowCount = 5;

		private BubbleQueue m_queue;

		/// <summary>
		/// Rebinding first unsubscribes from the previous queue, so one warning never follows two
		/// queues; the direct call sets the flag for the current count.
		/// </summary>
		public void BindTo(LannodexBubbleShooter shooter)
		{
			if (m_queue != null)
			{
				m_queue.BubbleCountChangeEvent -= HandleBubbleCountChanged;
			}
			m_queue = shooter.bubbleQueue;
			m_queue.BubbleCountChangeEvent += HandleBubbleCountChanged;
			HandleBubbleCountChanged(m_queue.bubbleCount, false);
		}

		private void HandleBubbleCountChanged(int count, bool hasBeenLow)
		{
			// With m_lowCount 5, counts 1 to 5 set the flag; 0 or 6 and more clear it.
			m_animator.SetBool("Low", count > 0 && count <= m_lowCount);
		}

		private void OnDestroy()
		{
			if (m_queue != null)
			{
				m_queue.BubbleCountChangeEvent -= HandleBubbleCountChanged;
			}
		}
	}
}
