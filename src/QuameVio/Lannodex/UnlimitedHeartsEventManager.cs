using System;
using System.Linq;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// The unlimited-hearts events, from the downloaded UnlimitedHeartsEventDatabase.json. The first
	/// time the running event is asked for, the player gets unlimited hearts for its hours.
	/// </summary>
	public static class UnlimitedHeartsEventManager
	{
		private const string FileName = "UnlimitedHeartsEventDatabase.json";

		/// <summary>The running event; null when none runs.</summary>
		public static UnlimitedHeartsEventData GetCurrentEvent()
		{
			UnlimitedHeartsEventData live = LiveEventCatalogue.Load<UnlimitedHeartsEventData>(FileName)
				.FirstOrDefault(e => LiveEventCatalogue.IsLive(e.start, e.end));
			LannodexPlayerData playerData = LannodexSaveService.Instance.playerData;
			if (live != null && playerData.currentUnlimitedHeartsEvent != live.id)
			{
				playerData.currentUnlimitedHeartsEvent = live.id;
				playerData.unlimitedHeartsEventTimeStamp = DateTimeOffset.UtcNow;
				playerData.unlimitedHeartsEventEndTime = DateTimeOffset.UtcNow.AddHours(live.hourDuration);
				LannodexSaveService.Instance.Save();
			}
			return live;
		}
	}
}
