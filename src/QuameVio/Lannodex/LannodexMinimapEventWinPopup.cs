using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>A mini-map level is won: it shows the bubbles cleared.</summary>
	public class LannodexMinimapEventWinPopup : ClosePopup
	{
		[SerializeField]
		private Text m_countText;

		public void PopulateData(int totalBubbles)
		{
			m_countText.text = totalBubbles.ToString();
		}
	}
}
