using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>The current mission's goal on the HUD: the character to unlock and at which level; a click opens it.</summary>
	public class MissionGoalHud : MonoBehaviour
	{
		[SerializeField]
		private Image m_icon;

		[SerializeField]
		private Text m_levelText;

		[SerializeField]
		private Button m_button;

		public event Action ClickEvent;

		public void SetUI(Sprite icon, int unlockLevelNumber)
		{
			m_icon.sprite = icon;
			m_levelText.text = unlockLevelNumber.ToString();
		}

		private void OnEnable()
		{
			m_button.onClick.AddListener(OnClicked);
		}

		private void OnDisable()
		{
			m_button.onClick.RemoveListener(OnClicked);
		}

		private void OnClicked()
		{
			ClickEvent?.Invoke();
		}
	}
}
