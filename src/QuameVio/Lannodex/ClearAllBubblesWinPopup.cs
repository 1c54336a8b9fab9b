using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>Every bubble of the goal is cleared: it shows how many.</summary>
	public class ClearAllBubblesWinPopup : ClosePopup
	{
		[SerializeField]
		private Text m_countText;

		public void PopulateData(int totalBubbles)
		{
			m_countText.text = totalBubbles.ToString();
		}
	}
}
