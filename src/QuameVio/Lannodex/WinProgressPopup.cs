/*
 * A close popup for a won level; it forwards its next button's clicks to NextEvent.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>The level won: close (or next) goes on.</summary>
	public class WinProgressPopup : ClosePopup
	{
		[SerializeField]
		private Button m_nextButton;

		public event Action NextEvent;

		protected override void OnEnable()
		{
			base.OnEnable();
			// The listener is added on enable and removed on disable, so reopening the popup never
			// registers the click twice.
			m_nextButton.onClick.AddListener(OnNextClicked);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			m_nextButton.onClick.RemoveListener(OnNextClicked);
		}

		private void OnNextClicked()
		{
			NextEvent?.Invoke();
		}
	}
}
