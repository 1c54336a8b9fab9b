using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>A coloured bubble that gives three more shots when it pops; it shows an effect flying to the shot count.</summary>
	public class PlusBubble : ColoredBubble
	{
		[SerializeField]
		private GameObject m_vfxPrefab;

		/// <summary>A new instance of the +3 effect, from the pool.</summary>
		public GameObject GetVFX()
		{
			return PoolManager.GetInstance(m_vfxPrefab);
		}
	}
}
