using System;
using System.Collections.Generic;
using System.Linq;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The seasonal events, from the downloaded SeasonalEventDatabase.json. The player joins the
	/// running event the first time its state is asked for; an event whose goal is reached is
	/// completed until its rewards are given (its id then goes into seasonalEventsPlayed).
	/// </summary>
	public class SeasonalEventManager
	{
		private const string FileName = "SeasonalEventDatabase.json";

		private static LannodexPlayerData playerData
		{
			get { return LannodexSaveService.Instance.playerData; }
		}

		private static SeasonalEventData LiveEvent()
		{
			return LiveEventCatalogue.Load<SeasonalEventData>(FileName).FirstOrDefault(e => LiveEventCatalogue.IsLive(e.start, e.end));
		}

		public static bool seasonalEventInProgress
		{
			get { return LiveEvent() != null; }
		}

		public static bool HasCompletedSeasonalEvent
		{
			get
			{
				ActiveSeasonalEvent state = GetCurrentSeasonalEventState();
				return state != null && state.progress >= ActiveSeasonalEvent.seasonalEventData.amount
					&& (playerData.seasonalEventsPlayed == null || !playerData.seasonalEventsPlayed.Contains(state.seasonalEventId));
			}
		}

		/// <summary>The player's state in the running event; null when none runs.</summary>
		public static ActiveSeasonalEvent GetCurrentSeasonalEventState()
		{
			SeasonalEventData live = LiveEvent();
			ActiveSeasonalEvent.seasonalEventData = live;
			if (live == null)
			{
				return null;
			}
			if (playerData.activeSeasonalEventId != live.ID)
			{
				playerData.activeSeasonalEventId = live.ID;
				playerData.activeSeasonalEventProgress = 0;
				playerData.activeSeasonalEventSeenProgress = 0;
				playerData.activeSeasonalEventPlayerHasSeen = false;
				playerData.activeSeasonalEventPaidToWin = false;
				playerData.activeSeasonalEventPlayerStartTime = DateTime.UtcNow;
				LannodexSaveService.Instance.Save();
			}
			return new ActiveSeasonalEvent(live.ID, playerData.activeSeasonalEventProgress);
		}

		public static void SetNewSeasonalEventData(ActiveSeasonalEvent seasonalEvent)
		{
			if (seasonalEvent.seasonalEventId == playerData.activeSeasonalEventId)
			{
				playerData.activeSeasonalEventProgress = seasonalEvent.progress;
				LannodexSaveService.Instance.Save();
			}
		}

		/// <summary>Marks the running event's rewards as given.</summary>
		public static void RewardsGiven()
		{
			if (playerData.seasonalEventsPlayed == null)
			{
				playerData.seasonalEventsPlayed = new List<string>();
			}
			playerData.seasonalEventsPlayed.Add(playerData.activeSeasonalEventId);
			LannodexSaveService.Instance.Save();
		}
	}
}
