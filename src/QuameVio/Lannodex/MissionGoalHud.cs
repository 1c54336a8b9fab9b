using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>The current mission's goal on the HUD: the character to unlock and at which level; a click opens it.</summary>
	public class MissionGoalHud : ButtonHud
	{
		[SerializeField]
		private Image m_icon;

		[SerializeField]
		private Text m_levelText;

		public void SetUI(Sprite icon, int unlockLevelNumber)
		{
			m_icon.sprite = icon;
			m_levelText.text = unlockLevelNumber.ToString();
		}
	}
}
