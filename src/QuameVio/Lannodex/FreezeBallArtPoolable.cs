/*
 * Bubble art that also exposes a serialized freeze-bubble effect object.
 */
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	public class FreezeBallArtPoolable : BubbleArtPoolable
	{
		[SerializeField]
		private GameObject m_freezeBubbleEffect;
		public GameObject FreezeBubbleEffect { get { return m_freezeBubbleEffect; } }
	}
}
