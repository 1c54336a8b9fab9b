using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>Says an unlimited-hearts event is on: its message with its hours.</summary>
	public class UnlimitedHeartsEventPopup : ConfirmPopup
	{
		[SerializeField]
		private Text m_messageText;

		public void Init(HeartService heartService, int hourDuration, string messageLocalizationId)
		{
			m_messageText.text = string.Format(Localization.GetText(messageLocalizationId), hourDuration);
		}
	}
}
