using System;
using DG.Tweening;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>A coin out of a bag: it flies to the HUD's coin counter and says so when it gets there.</summary>
	public class CoinBagCoin : MonoBehaviour
	{
		[SerializeField]
		private float m_flightSeconds = 0.6f;

		public int BagId { get; private set; }

		public void InitAndFlyToHud(int bagId, Transform hudTarget, Action<CoinBagCoin> onReached)
		{
			BagId = bagId;
			transform.DOMove(hudTarget.position, m_flightSeconds).OnComplete(() => onReached(this));
		}
	}
}
