/*
 * Keeps the player's part in the active mini-map event in the shared save data. Win and loss
 * recording first call Join, which resets the stored progress, reward flag, start time and outcome
 * whenever the active event's id differs from the stored one, so progress never carries from one
 * event to the next. Outcomes and their time go through SetOutcome, which saves at once.
 */
using System;
using System.Collections.Generic;
using QuameVio.MinimapEvent;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The player's part in the mini-map event: the highest level won, the last level's outcome,
	/// and whether the reward was given and the event completed.
	/// </summary>
	public class LannodexMinimapEventService
	{
		public const string Won = "WON";
		public const string Lost = "LOST";

		public static LannodexMinimapEventService Instance { get; } = new LannodexMinimapEventService();

		private static LannodexPlayerData playerData
		{
			get { return LannodexSaveService.Instance.playerData; }
		}

		/// <summary>The active event, joined by the player (a new one starts from no progress); null when none.</summary>
		private static MinimapEventData Join()
		{
			MinimapEventData active = MinimapEventManager.Instance.GetActiveEvent();
			// No active event skips the reset; a matching id keeps the progress already stored.
			if (active != null && playerData.activeMinimapEventId != active.ID)
			{
				playerData.activeMinimapEventId = active.ID;
				playerData.activeMinimapEventProgress = 0;
				playerData.activeMinimapEventRewardsGiven = false;
				playerData.activeMinimapEventStartTime = DateTimeOffset.UtcNow;
				playerData.activeMinimapEventLastLevelOutcome = string.Empty;
			}
			return active;
		}

		public void RecordLevelWin(int levelNumber)
		{
			if (Join() == null)
			{
				return;
			}
			// Replaying an earlier level cannot lower progress: winning level 3 after level 5
			// leaves 5.
			playerData.activeMinimapEventProgress = Math.Max(playerData.activeMinimapEventProgress, levelNumber);
			SetOutcome(Won);
		}

		public void RecordLevelLoss()
		{
			if (Join() != null)
			{
				SetOutcome(Lost);
			}
		}

		public void ResetLevelWinStatus()
		{
			// This does not call Join, so it clears the outcome even when no event is active.
			SetOutcome(string.Empty);
		}

		private static void SetOutcome(string outcome)
		{
			playerData.activeMinimapEventLastLevelOutcome = outcome;
			playerData.activeMinimapLastLevelOutcomeDate = DateTimeOffset.UtcNow;
			LannodexSaveService.Instance.Save();
		}

		public string GetRewardIdForCurrentEvent()
		{
			MinimapEventData active = MinimapEventManager.Instance.GetActiveEvent();
			// This reads the event without joining it; null when none is active.
			return active != null ? active.rewardId : null;
		}

		public void RewardsGivenToUser()
		{
			playerData.activeMinimapEventRewardsGiven = true;
			LannodexSaveService.Instance.Save();
		}

		public void CompleteCurrentEvent()
		{
			if (playerData.minimapEventsPlayed == null)
			{
				playerData.minimapEventsPlayed = new List<string>();
			}
			// The stored event id is appended on each call.
			playerData.minimapEventsPlayed.Add(playerData.activeMinimapEventId);
			LannodexSaveService.Instance.Save();
		}
	}
}
