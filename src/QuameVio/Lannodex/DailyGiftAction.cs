using System;
using HutongGames.PlayMaker;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Collection FSM action: when a daily gift is due, the day's box gives its gifts through the
	/// rewards sequence and the claim (time, streak) is saved; then finishes. A player who never
	/// claimed one gets the first day's.
	/// </summary>
	[ActionCategory("Collection")]
	public class DailyGiftAction : CollectionAction
	{
		int m_streakDay;

		public override void OnEnter()
		{
			base.OnEnter();

			int? day = saveService.playerData.GetDailyGiftDay();
			if (day == null)
			{
				Finish();
				return;
			}
			m_streakDay = Mathf.Max(day.Value, 1);
			RewardData gifts = RewardSystem.GetGiftsForRewardTier(saveService.playerData.highestLevelCompletedIndex, RewardSystem.GetBoxTypeForDay(m_streakDay));
			hud.rewardSequenceHud.PopRewards(gifts, RewardSequenceType.DAILYGIFT, null, false, CloseRewards);
		}

		void CloseRewards()
		{
			saveService.playerData.dailyGiftLastTimeAwarded = DateTimeOffset.Now;
			saveService.playerData.dailyGiftStreak = m_streakDay;
			saveService.Save();
			Finish();
		}
	}
}
