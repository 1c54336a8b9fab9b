using QuameVio.BubbleShooter;

namespace QuameVio.Lannodex
{
	/// <summary>The player's progress in the running seasonal event; play advances it as its goal says.</summary>
	public class ActiveSeasonalEvent
	{
		/// <summary>The catalogue entry of the running event.</summary>
		public static SeasonalEventData seasonalEventData;

		public string seasonalEventId;
		public int progress;

		public ActiveSeasonalEvent(string seasonalEventId, int progress)
		{
			this.seasonalEventId = seasonalEventId;
			this.progress = progress;
		}

		public void BubblePopped(IBubble bubble)
		{
			if (seasonalEventData != null && seasonalEventData.CountsPop(bubble))
			{
				progress++;
			}
		}

		public void SuperActivated(string superType)
		{
			if (seasonalEventData != null && seasonalEventData.CountsSuper(superType))
			{
				progress++;
			}
		}

		public void WinLevel(string superType)
		{
			if (seasonalEventData != null && seasonalEventData.CountsWin(superType))
			{
				progress++;
			}
		}
	}
}
