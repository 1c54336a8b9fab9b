using System;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Out of bubbles: buy more for coins (confirm), take the one free second chance (freebee), or
	/// give up (cancel). A first-time hint from Papa covers it until tapped.
	/// </summary>
	public class MivilinSecondChancePopup : ConfirmCancelPopup
	{
		[SerializeField]
		private Text m_priceText;

		[SerializeField]
		private Text m_coinsText;

		[SerializeField]
		private Button m_freebeeButton;

		[SerializeField]
		private GameObject m_ftuePanel;

		[SerializeField]
		private GameObject m_questWarning;

		public Text FTUEName;

		public Text FTUEText;

		public Transform attachPoint;

		public event Action FreebeeEvent;

		/// <summary>The quest that giving up would cost progress in, if any.</summary>
		public ActivePapaQuest quest
		{
			set { m_questWarning.SetActive(value != null); }
		}

		public int playerCoinCount
		{
			set { m_coinsText.text = value.ToString(); }
		}

		public void Init(int price, int boughtSoFar)
		{
			m_priceText.text = price.ToString();
			m_freebeeButton.gameObject.SetActive(true);
			m_ftuePanel.SetActive(true);
		}

		public void OnFTUEClicked()
		{
			m_ftuePanel.SetActive(false);
		}

		public void HideFreebee()
		{
			m_freebeeButton.gameObject.SetActive(false);
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			m_freebeeButton.onClick.AddListener(OnFreebeeClicked);
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			m_freebeeButton.onClick.RemoveListener(OnFreebeeClicked);
		}

		private void OnFreebeeClicked()
		{
			FreebeeEvent?.Invoke();
		}
	}
}
