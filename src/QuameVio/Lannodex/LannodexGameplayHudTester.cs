using UnityEngine;

namespace QuameVio.Lannodex {
	/// <summary>
	/// Holds a serialized reference to a LannodexGameplayHud; no behaviour of its own.
	/// </summary>
	public class LannodexGameplayHudTester : MonoBehaviour {
		[SerializeField] private LannodexGameplayHud m_hud;

		private LannodexGameplayHud hud { get { return m_hud; } }
	}
}
