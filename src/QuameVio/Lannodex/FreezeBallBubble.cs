using System;
using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The freeze ball of a boss level: dropping it hurts the boss. The boss casts it onto a bubble:
	/// it plays its cast (its art's "Cast"), takes that bubble's place, and says when it is done.
	/// </summary>
	public class FreezeBallBubble : BaseBubble
	{
		[SerializeField]
		private float m_castSeconds = 1f;

		[SerializeField]
		private string m_backSortingLayer = "BubblesBack";

		public event Action<IBubble> CastAnimationCompleted;

		public void PlayCastAnimation(IBubble bubbleUnderneath)
		{
			StartCoroutine(Cast(bubbleUnderneath));
		}

		private IEnumerator Cast(IBubble bubbleUnderneath)
		{
			Animator animator = bubbleArt != null ? bubbleArt.GetComponent<Animator>() : null;
			if (animator != null)
			{
				animator.SetTrigger("Cast");
			}
			yield return new WaitForSeconds(m_castSeconds);
			if (CastAnimationCompleted != null)
			{
				CastAnimationCompleted(this);
			}
			if (bubbleUnderneath != null && bubbleUnderneath.gameObject.activeSelf && board.GetCell(col, row, (int)BubbleLayer.BUBBLE_LAYER_DEFAULT) != bubbleUnderneath)
			{
				PoolManager.PoolObject(bubbleUnderneath.gameObject);
			}
		}

		/// <summary>Draws the ball behind the bubbles.</summary>
		public void SetToBackLayerForGameplay()
		{
			if (bubbleArt != null)
			{
				SetSortingLayer sorting = bubbleArt.GetComponent<SetSortingLayer>() ?? bubbleArt.AddComponent<SetSortingLayer>();
				sorting.sortingLayer = m_backSortingLayer;
			}
		}
	}
}
