/*
 * Turns share-button clicks into ShareEvent for a listener to act on. The listener is attached on
 * enable and removed on disable, so repeated showings never add a second handler.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>The mini-map event is completed: share it, or close.</summary>
	public class LannodexMinimapEventCompletedPopup : ClosePopup
	{
		[SerializeField]
		private Button m_shareButton;

		public event Action ShareEvent;

		protected override void OnEnable()
		{
			base.OnEnable();
			m_shareButton.onClick.AddListener(OnShareClicked);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			m_shareButton.onClick.RemoveListener(OnShareClicked);
		}

		private void OnShareClicked()
		{
			ShareEvent?.Invoke();
		}
	}
}
