/*
 * Shows quest progress after a level. PopulateData must be called first with the active quest and
 * its progress before the level. OnIntroStart sets the meter, text and icons to that earlier value
 * from the static ActivePapaQuest.quest, and OnIntroEnd animates them up to the quest's current
 * progress. When the animation finishes, a win event is sent if progress reached the amount, and
 * the popup closes itself after a short wait.
 */
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace QuameVio.Lannodex
{
	public class PapaQuestVictoryFlowPopup : ClosePopup
	{
		[SerializeField] Text m_progressText;
		[SerializeField] Image m_objectiveIcon;
		public Image rewardIcon;

		[SerializeField] ImageFillMeter m_progressMeter;
		[SerializeField] AudioClip m_meterFillingSFX;

		ActivePapaQuest m_currentQuest;

		private int m_qProgressBeforeLevel;
		private bool m_isHeftysChallenge = false;

		public void PopulateData(ActivePapaQuest quest, int questProgressBeforeLevel, bool isHeftysChallenge)
		{
			m_currentQuest = quest;
			m_qProgressBeforeLevel = questProgressBeforeLevel;
			m_isHeftysChallenge = isHeftysChallenge;
		}

		protected override void OnIntroStart()
		{
			base.OnIntroStart();

			// Example: 3 before the level with amount 10 starts the meter at 0.3 and the text at
			// 3/10.
			float progressFillValue = (float)m_qProgressBeforeLevel / ActivePapaQuest.quest.amount;
			m_progressText.text = m_qProgressBeforeLevel + "/" + ActivePapaQuest.quest.amount;
			m_progressMeter.SetInitialValue(progressFillValue);

			if (!string.IsNullOrEmpty(ActivePapaQuest.quest.questIcon))
			{
				m_objectiveIcon.sprite = PapaQuestService.instance.GetIcon(ActivePapaQuest.quest.questIcon);
			}
			if (!string.IsNullOrEmpty(ActivePapaQuest.quest.rewardIcon))
			{
				rewardIcon.sprite = PapaQuestService.instance.GetIcon(ActivePapaQuest.quest.rewardIcon);
			}
		}

		protected override void OnIntroEnd()
		{
			base.OnIntroEnd();
			UpdateData();
		}

		void UpdateData()
		{
			int progressFill = m_qProgressBeforeLevel;
			int progressPopupEnd = m_currentQuest.progress;
			int progressTotal = ActivePapaQuest.quest.amount;

			// The filling sound plays only when progress rose and a clip is assigned.
			if (progressFill < progressPopupEnd && m_meterFillingSFX)
			{
				AudioManager.instance.PlaySoundEffect(m_meterFillingSFX);
			}

			float duration = 0.5f;
			// Tweens the integer progress over half a second and redraws meter and text on each
			// update, so going from 3 to 5 of 10 moves the meter from 0.3 to 0.5 while the text
			// counts from 3/10 to 5/10.
			DOTween.To(
				() => { return progressFill; },
				x => progressFill = x, progressPopupEnd, duration)
				.OnUpdate(() =>
				{
					m_progressMeter.fillAmount = (float)progressFill / progressTotal;
					m_progressText.text = "" + progressFill + "/" + progressTotal;
				}
			)
				.OnComplete(() =>
				{
					// Once the tween completes, progressFill holds the final progress, so this
					// tests the new value against the amount.
					bool hasCompleted = progressFill >= progressTotal;
					if (hasCompleted)
					{
						Sony.Analytics.Quest_Event(QuestEffector.WIN, m_currentQuest);
					}
					StartCoroutine(InitiateCloseSequence());
				});
		}

		System.Collections.IEnumerator InitiateCloseSequence()
		{
			// Closes through OnCloseClicked 0.78 seconds after the tween ends.
			yield return new WaitForSeconds(0.78f);
			OnCloseClicked();
		}
	}
}
