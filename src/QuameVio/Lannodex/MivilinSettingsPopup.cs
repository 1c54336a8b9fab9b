/*
 * Turns the settings controls into the popup's own events. On enable, each audio toggle is set
 * from the audio manager (on when its volume is above zero) and all five controls are subscribed;
 * on disable, they are unsubscribed. The popup changes no audio itself; subscribers to
 * BgmToggleEvent and SfxToggleEvent do.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>The settings: music and sound toggles, support, about, and the Facebook button.</summary>
	public class MivilinSettingsPopup : ClosePopup
	{
		[SerializeField]
		private Toggle m_bgmToggle;

		[SerializeField]
		private Toggle m_sfxToggle;

		[SerializeField]
		private Button m_supportButton;

		[SerializeField]
		private Button m_aboutButton;

		[SerializeField]
		private Button m_facebookButton;

		public event Action<bool> BgmToggleEvent;

		public event Action<bool> SfxToggleEvent;

		public event Action SupportClickEvent;

		public event Action AboutButtonClicked;

		public event Action FacebookClickEvent;

		protected override void OnEnable()
		{
			base.OnEnable();
			// The toggles are set before their listeners are added, so setting this initial state
			// raises no toggle events.
			m_bgmToggle.isOn = AudioManager.instance.bgmVolume > 0f;
			m_sfxToggle.isOn = AudioManager.instance.sfxVolume > 0f;
			m_bgmToggle.onValueChanged.AddListener(OnBgmToggled);
			m_sfxToggle.onValueChanged.AddListener(OnSfxToggled);
			m_supportButton.onClick.AddListener(OnSupportClicked);
			m_aboutButton.onClick.AddListener(OnAboutClicked);
			m_facebookButton.onClick.AddListener(OnFacebookClicked);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			m_bgmToggle.onValueChanged.RemoveListener(OnBgmToggled);
			m_sfxToggle.onValueChanged.RemoveListener(OnSfxToggled);
			m_supportButton.onClick.RemoveListener(OnSupportClicked);
			m_aboutButton.onClick.RemoveListener(OnAboutClicked);
			m_facebookButton.onClick.RemoveListener(OnFacebookClicked);
		}

		private void OnBgmToggled(bool on)
		{
			BgmToggleEvent?.Invoke(on);
		}

		private void OnSfxToggled(bool on)
		{
			SfxToggleEvent?.Invoke(on);
		}

		private void OnSupportClicked()
		{
			SupportClickEvent?.Invoke();
		}

		private void OnAboutClicked()
		{
			AboutButtonClicked?.Invoke();
		}

		private void OnFacebookClicked()
		{
			FacebookClickEvent?.Invoke();
		}

		public override void ClearListeners()
		{
			// Drops every subscriber of the five events before the base class clears its own. The
			// control listeners stay until OnDisable removes them.
			BgmToggleEvent = null;
			SfxToggleEvent = null;
			SupportClickEvent = null;
			AboutButtonClicked = null;
			FacebookClickEvent = null;
			base.ClearListeners();
		}
	}
}
