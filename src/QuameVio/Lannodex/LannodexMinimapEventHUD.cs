using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>The mini-map event's button on the collection HUD: it leads to the mini-map.</summary>
	public class LannodexMinimapEventHUD : MonoBehaviour
	{
		[SerializeField]
		private string m_minimapSceneName = "LannodexMiniMap";

		/// <summary>Goes to the mini-map.</summary>
		public void OnClick()
		{
			QuameVio.BubbleShooter.LoadingScreen.LoadLevel(m_minimapSceneName);
		}

		public void HideHUD()
		{
			gameObject.SetActive(false);
		}
	}
}
