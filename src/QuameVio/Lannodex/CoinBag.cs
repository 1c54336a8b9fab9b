using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// A bag of coins that a character holds: tapping it opens it (its animator's "Pop") and tells
	/// the one listener; opened bags fly away ("Away").
	/// </summary>
	public class CoinBag : MonoBehaviour
	{
		[SerializeField]
		private Animator m_animator;

		private Action<CoinBag> m_onTapped;

		public string NpcId { get; private set; }

		public int coinCount { get; set; }

		public void Init(Action<CoinBag> onTapped, string npcId, int coinCount)
		{
			m_onTapped = onTapped;
			NpcId = npcId;
			this.coinCount = coinCount;
		}

		public void CallTapEvent()
		{
			m_animator.SetBool("Pop", true);
			if (m_onTapped != null)
			{
				m_onTapped(this);
			}
		}

		public void AnimateBagAway()
		{
			m_animator.SetTrigger("Away");
		}
	}
}
