/*
 * Turns each of its four buttons into an event of its own: support, a new daily gift, the dialogue
 * menu and the A/B tests. The popup acts on none of them itself; whoever subscribes to the events
 * decides what happens.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>About the game: support, and the testers' buttons (a new daily gift, the dialogue menu, the A/B tests).</summary>
	public class AboutPopup : ClosePopup
	{
		[SerializeField]
		private Button m_supportButton;

		[SerializeField]
		private Button m_newDailyGiftButton;

		[SerializeField]
		private Button m_dialogueDebugButton;

		[SerializeField]
		private Button m_abTestingCheatButton;

		public event Action NewDailyGiftRequested;

		public event Action SupportClickEvent;

		public event Action DialogueDebugMenuRequested;

		public event Action ABTestingCheatClickedEvent;

		/// <summary>
		/// Each listener added here is removed in OnDisable, so showing the popup again does not
		/// raise an event twice per click; the base call comes first in both.
		/// </summary>
		protected override void OnEnable()
		{
			base.OnEnable();
			m_supportButton.onClick.AddListener(OnSupportClicked);
			m_newDailyGiftButton.onClick.AddListener(OnNewDailyGiftClicked);
			m_dialogueDebugButton.onClick.AddListener(OnDialogueDebugClicked);
			m_abTestingCheatButton.onClick.AddListener(OnABTestingCheatClicked);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			m_supportButton.onClick.RemoveListener(OnSupportClicked);
			m_newDailyGiftButton.onClick.RemoveListener(OnNewDailyGiftClicked);
			m_dialogueDebugButton.onClick.RemoveListener(OnDialogueDebugClicked);
			m_abTestingCheatButton.onClick.RemoveListener(OnABTestingCheatClicked);
		}

		/// <summary>
		/// Each handler only forwards the click; with no subscriber the ?. call does nothing.
		/// </summary>
		private void OnSupportClicked()
		{
			SupportClickEvent?.Invoke();
		}

		private void OnNewDailyGiftClicked()
		{
			NewDailyGiftRequested?.Invoke();
		}

		private void OnDialogueDebugClicked()
		{
			DialogueDebugMenuRequested?.Invoke();
		}

		private void OnABTestingCheatClicked()
		{
			ABTestingCheatClickedEvent?.Invoke();
		}
	}
}
