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
			Init(bag => onTapped(this));
		}

		public void AnimateBagAway()
		{
			GetComponentInChildren<Animator>().SetTrigger("Away");
		}
	}
}
