using System;
using QuameVio.ExampleProject;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>The hearts on the HUD: how many, the time to the next one, and a plus button.</summary>
	public class HeartCounter : ButtonHud
	{
		[SerializeField]
		private HeartService m_heartService;

		[SerializeField]
		private Text m_heartsText;

		[SerializeField]
		private Text m_timerText;

		public event Action PlusClickEvent
		{
			add { ClickEvent += value; }
			remove { ClickEvent -= value; }
		}

		private void Update()
		{
			if (m_heartService.isUnlimitedHeartsActive)
			{
				m_heartsText.text = "∞";
				m_timerText.text = string.Empty;
				return;
			}
			m_heartsText.text = m_heartService.heartsRemaining.ToString();
			TimeSpan? next = m_heartService.timeUntilNextHeart;
			m_timerText.text = next.HasValue ? next.Value.ToPrettyString() : "MAX";
		}
	}
}
