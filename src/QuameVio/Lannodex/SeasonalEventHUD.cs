/*
 * Collection-HUD side of the seasonal event: a click shows the running event's progress in a
 * popup, and a completed event's reward is paid through the HUD's reward sequence and then marked
 * as given.
 */
using System;
using QuameVio.Popups;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>The seasonal event on the collection HUD: it shows the event's progress and pays the completed event's reward.</summary>
	public class SeasonalEventHUD : MonoBehaviour
	{
		[SerializeField]
		private CollectionHudManager m_hud;

		/// <summary>Shows the running event's progress ("SeasonalEventPopup").</summary>
		public void OnClick()
		{
			ActiveSeasonalEvent state = SeasonalEventManager.GetCurrentSeasonalEventState();
			if (state == null)
			{
				return;
			}
			IPopupService popupService = NewPopupService.Instance;
			SeasonalEventVictoryFlowPopup popup = popupService.GetPopup<SeasonalEventVictoryFlowPopup>("SeasonalEventVictoryFlowPopup");
			popup.CloseOnNextClose(popupService);
			// The value before the level is the current progress, so the meter starts and ends at
			// the same fill.
			popup.PopulateData(state, state.progress);
			popupService.OpenAndCloseOthers(popup);
		}

		public void PopSeasonalEventRewards(Action onClosed)
		{
			ActiveSeasonalEvent state = SeasonalEventManager.GetCurrentSeasonalEventState();
			// The state call first refreshes ActiveSeasonalEvent.seasonalEventData, which this
			// lookup then reads. When no event is running, there is no reward.
			RewardData reward = state != null ? RewardSystem.GetRewardDataBasedOnId(ActiveSeasonalEvent.seasonalEventData.rewardId) : null;
			if (reward == null)
			{
				onClosed();
				return;
			}
			m_hud.rewardSequenceHud.PopRewards(reward, RewardSequenceType.SEASONAL, ActiveSeasonalEvent.seasonalEventData.rewardIcon, false, () =>
			{
				// Adds the event id to seasonalEventsPlayed, so HasCompletedSeasonalEvent turns
				// false and the reward is not paid a second time.
				SeasonalEventManager.RewardsGiven();
				onClosed();
			});
		}
	}
}
