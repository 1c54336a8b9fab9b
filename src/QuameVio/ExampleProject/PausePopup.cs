/*
 * Shows the level number and the sound and music toggles, and turns the player's actions into
 * events: toggle changes become SfxToggleEvent or BgmToggleEvent, and the quit button becomes
 * QuitEvent. Listeners are attached in OnEnable and removed in OnDisable, so clicks count only
 * while the popup is enabled.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ExampleProject
{
	/// <summary>The pause menu: the level, music and sound toggles, quit, and close to resume.</summary>
	public class PausePopup : ClosePopup
	{
		[SerializeField]
		private Text m_levelText;

		[SerializeField]
		private Toggle m_sfxToggle;

		[SerializeField]
		private Toggle m_bgmToggle;

		[SerializeField]
		private Button m_quitButton;

		/// <summary>
		/// True only while SetSfxToggleValue or SetBgmToggleValue sets a toggle from code, so the
		/// onValueChanged that follows is not passed on as the player's choice.
		/// </summary>
		private bool m_settingToggles;

		public event Action<bool> SfxToggleEvent;

		public event Action<bool> BgmToggleEvent;

		public event Action QuitEvent;

		public int levelIndex
		{
			// The index counts from zero and the label from one: index 0 shows "1".
			set { m_levelText.text = (value + 1).ToString(); }
		}

		public void SetSfxToggleValue(bool on)
		{
			m_settingToggles = true;
			// Changing isOn fires onValueChanged at once, while the flag is still up; the flag is
			// lowered afterwards.
			m_sfxToggle.isOn = on;
			m_settingToggles = false;
		}

		public void SetBgmToggleValue(bool on)
		{
			m_settingToggles = true;
			m_bgmToggle.isOn = on;
			m_settingToggles = false;
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_sfxToggle.onValueChanged.AddListener(OnSfxToggled);
			m_bgmToggle.onValueChanged.AddListener(OnBgmToggled);
			m_quitButton.onClick.AddListener(OnQuitClicked);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			m_sfxToggle.onValueChanged.RemoveListener(OnSfxToggled);
			m_bgmToggle.onValueChanged.RemoveListener(OnBgmToggled);
			m_quitButton.onClick.RemoveListener(OnQuitClicked);
		}

		private void OnSfxToggled(bool on)
		{
			if (!m_settingToggles)
			{
				SfxToggleEvent?.Invoke(on);
			}
		}

		private void OnBgmToggled(bool on)
		{
			if (!m_settingToggles)
			{
				BgmToggleEvent?.Invoke(on);
			}
		}

		private void OnQuitClicked()
		{
			QuitEvent?.Invoke();
		}
	}
}
