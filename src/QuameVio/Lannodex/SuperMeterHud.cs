using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>The super meter on the gameplay HUD: the colour that fills it, and the orb that pop effects fly to.</summary>
	public class SuperMeterHud : MonoBehaviour
	{
		[SerializeField]
		private Transform m_meterOrbLocation;

		public BubbleColorMask color { get; set; }

		public Transform MeterOrbLocationTransform
		{
			get { return m_meterOrbLocation; }
		}
	}
}
