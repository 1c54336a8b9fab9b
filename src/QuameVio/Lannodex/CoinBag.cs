using System;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// A coin mine bag that a character holds, with its coins: tapping it opens it and tells the
	/// one listener; opened bags fly away (the animator's "Away").
	/// </summary>
	public class CoinBag : CoinMineBag
	{
		public string NpcId { get; private set; }

		public int coinCount { get; set; }

		public void Init(Action<CoinBag> onTapped, string npcId, int coinCount)
		{
			NpcId = npcId;
			this.coinCount = coinCount;
			// An opened bag (its coins taken by the controller) answers no more taps.
			Init(bag => { if (this.coinCount > 0) onTapped(this); });
		}

		public void AnimateBagAway()
		{
			GetComponentInChildren<Animator>().SetTrigger("Away");
		}
	}
}
