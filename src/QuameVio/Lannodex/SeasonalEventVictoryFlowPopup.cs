using System.Collections;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The seasonal event's progress after a level: its meter rises from the value before the level
	/// to the value now, then the popup closes by itself.
	/// </summary>
	public class SeasonalEventVictoryFlowPopup : ClosePopup
	{
		[SerializeField]
		private ImageFillMeter m_progressMeter;

		[SerializeField]
		private Text m_progressText;

		private ActiveSeasonalEvent m_event;
		private int m_progressBeforeLevel;

		public void PopulateData(ActiveSeasonalEvent seasonalEvent, int progressBeforeLevel)
		{
			m_event = seasonalEvent;
			m_progressBeforeLevel = progressBeforeLevel;
		}

		private int amount
		{
			get { return ActiveSeasonalEvent.seasonalEventData != null ? Mathf.Max(1, ActiveSeasonalEvent.seasonalEventData.amount) : 1; }
		}

		protected override void OnIntroStart()
		{
			base.OnIntroStart();
			m_progressMeter.SetInitialValue((float)m_progressBeforeLevel / amount);
			m_progressText.text = m_progressBeforeLevel + "/" + amount;
		}

		protected override void OnIntroEnd()
		{
			base.OnIntroEnd();
			StartCoroutine(Fill());
		}

		private IEnumerator Fill()
		{
			m_progressMeter.Begin();
			m_progressMeter.fillAmount = (float)m_event.progress / amount;
			m_progressText.text = m_event.progress + "/" + amount;
			yield return new WaitForSeconds(1f);
			m_progressMeter.Finish();
			OnCloseClicked();
		}
	}
}
