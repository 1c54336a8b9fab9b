using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>Shows the level that unlocks the current mission's character, and that character.</summary>
	public class MissionGoalPopup : ConfirmPopup
	{
		[SerializeField]
		private Text m_levelText;

		[SerializeField]
		private Image m_rewardImage;

		public void SetGoalLevel(int levelNumber)
		{
			m_levelText.text = levelNumber.ToString();
		}

		public void SetRewardSprite(Sprite sprite)
		{
			m_rewardImage.sprite = sprite;
		}
	}
}
