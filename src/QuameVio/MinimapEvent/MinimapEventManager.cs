using System.Linq;
using QuameVio.Lannodex;

namespace QuameVio.MinimapEvent
{
	/// <summary>
	/// The mini-map events, from the downloaded MinimapEventDatabase.json. The active event is the
	/// running one that the player has not completed; its reward is due once all its levels are
	/// won.
	/// </summary>
	public class MinimapEventManager
	{
		private const string FileName = "MinimapEventDatabase.json";

		public static MinimapEventManager Instance { get; } = new MinimapEventManager();

		private static LannodexPlayerData playerData
		{
			get { return LannodexSaveService.Instance.playerData; }
		}

		/// <summary>The running event; null when none runs or the player completed it.</summary>
		public MinimapEventData GetActiveEvent()
		{
			return LiveEventCatalogue.Load<MinimapEventData>(FileName).FirstOrDefault(e =>
				LiveEventCatalogue.IsLive(e.start, e.end) && (playerData.minimapEventsPlayed == null || !playerData.minimapEventsPlayed.Contains(e.ID)));
		}

		public bool ShouldRewardUserForTheCurrentEvent()
		{
			MinimapEventData active = GetActiveEvent();
			return active != null && playerData.activeMinimapEventId == active.ID
				&& playerData.activeMinimapEventProgress >= active.levels && !playerData.activeMinimapEventRewardsGiven;
		}
	}
}
