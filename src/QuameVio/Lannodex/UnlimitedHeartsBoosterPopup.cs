/*
 * A confirm popup that rewrites the time left each frame while the unlimited-hearts booster runs,
 * using the saved end time.
 */
using QuameVio.BubbleShooter;
using QuameVio.ExampleProject;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>Says the unlimited-hearts booster is running, and for how long more.</summary>
	public class UnlimitedHeartsBoosterPopup : ConfirmPopup
	{
		[SerializeField]
		private Text m_timeLeftText;

		private HeartService m_heartService;

		public void Init(HeartService heartService)
		{
			m_heartService = heartService;
		}

		protected override void Update()
		{
			base.Update();
			// Until Init supplies a heart service, or once the booster has ended, the text keeps
			// its last value.
			if (m_heartService != null && m_heartService.isUnlimitedHeartsBoosterActive)
			{
				m_timeLeftText.text = (LannodexSaveService.Instance.playerData.unlimitedHeartsBoosterEndTime - System.DateTimeOffset.Now).ToPrettyString();
			}
		}
	}
}
