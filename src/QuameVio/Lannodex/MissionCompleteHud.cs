using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>A finished mission on the HUD: the character won; a click collects it.</summary>
	public class MissionCompleteHud : MonoBehaviour
	{
		[SerializeField]
		private Image m_icon;

		[SerializeField]
		private Button m_button;

		public event Action ClickEvent;

		public void Init(Sprite icon)
		{
			m_icon.sprite = icon;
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
