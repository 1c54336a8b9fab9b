using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>A part of the HUD with a button: a click raises ClickEvent.</summary>
	public abstract class ButtonHud : MonoBehaviour
	{
		[SerializeField]
		protected Button m_button;

		public event Action ClickEvent;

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
