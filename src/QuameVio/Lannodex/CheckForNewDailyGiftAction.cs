using HutongGames.PlayMaker;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Collection FSM action: has the daily gift reloader watch for a new daily gift (the scene reloads
	/// when one is due), then finishes.
	/// </summary>
	[ActionCategory("Collection")]
	public class CheckForNewDailyGiftAction : CollectionAction
	{
		public override void OnEnter()
		{
			base.OnEnter();
			DailyGiftReloader.CheckForNewDailyGift(hud);
			Finish();
		}
	}
}
